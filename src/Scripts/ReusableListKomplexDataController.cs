/*
 * Virtualizes a vertical list of complex data: the content height is sized for every entry, but at
 * most maximumReusableElements instances exist. On each scroll, updateLayout rebinds and moves
 * these pooled instances to cover the entries at the current offset. initialize stores the data,
 * and performInitializing, run then or later, must build the pool before updateLayout can do
 * anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReusableListKomplexDataController : MonoBehaviour {

	public ListKomplexDataElement elementPrefab;
	public ListKomplexDataElement[] reusableElements;
	public Main.KomplexData[] elementsData;
	public RectTransform content;

	public float viewportSize;
	public float position;

	public int maximumReusableElements = 10;
	public float elementSize = 1184;

	private float previewPosition = float.MinValue;

	void Start () {
	
	}

	public void performInitializing() {
		int reusableCount = Mathf.Min(elementsData.Length,maximumReusableElements);
		// Content height covers all entries even though only the pool exists; 25 entries at 1184
		// give 29600.
		content.sizeDelta = new Vector2(content.sizeDelta.x,elementsData.Length * elementSize);
		if(reusableElements == null) {
			reusableElements = new ListKomplexDataElement[reusableCount];
		}
		else if(reusableElements.Length != reusableCount) {
			if(reusableCount < reusableElements.Length) {
				int lastIndex = reusableElements.Length - 1;
				for(int i = lastIndex; i >= reusableCount; i--) {
					if(reusableElements[i] != null) {
						Destroy(reusableElements[i].gameObject);
					}
				}
			}
			System.Array.Resize(ref reusableElements,reusableCount);
		}
		for(int i = 0; i < reusableElements.Length; i++) {
			if(reusableElements[i] == null) {
				reusableElements[i] = Instantiate(elementPrefab,transform,false);
			}
		}
	}

	/// <summary>
	/// Without immediately, performInitializing must be called separately before the layout works.
	/// </summary>
	public void initialize(Main.KomplexData[] data,bool immediately = false) {
		elementsData = data;
		if(immediately) {
			performInitializing();
		}

	}

	public void OnScroll(RectTransform content) {
		updateLayout(content.anchoredPosition.y);
	}



	public void updateLayout(float position) {
		this.position = position;
		int reusableLength = reusableElements.Length;
		int elementsLength = elementsData.Length;
		
		float height = elementsLength * elementSize;
		if(elementsLength <= 0) {
			for(int i = 0;i < reusableLength;i ++) {
				if(reusableElements[i].gameObject.activeSelf) {
					reusableElements[i].gameObject.SetActive(false);
				}
			}
			return;
		}
		if(reusableLength == 0) {
			Debug.Log("--ListKomplexDataController-- updateLayout(" + position + ") reusableLength == 0. Please call performInitializing first");
			return;
		}
		// The first index is the offset divided by elementSize, clamped so the pool still fits
		// before the end; 20 entries, pool 10, position 13000 give floor(10.98)=10, min(10,10)=10,
		// and maxIndex 19.
		int minIndex = Mathf.Min(Mathf.FloorToInt(Mathf.Max(0,position)/ elementSize),Mathf.Max(0,elementsLength - reusableLength));
		int maxIndex = Mathf.Min((minIndex) + reusableLength - 1, elementsLength - 1);

		int reusableIndex = 0;
		for(int i = minIndex; i <= maxIndex; i++) {
			// Index modulo pool size gives each entry a fixed slot, so scrolling by one entry
			// moves only one instance; entry 12 with a pool of 10 uses slot 2.
			reusableIndex = i % reusableLength;
			// Rebinding happens only when the slot holds a different data object, compared by
			// reference.
			if(reusableElements[reusableIndex].data != elementsData[i]) {
				reusableElements[reusableIndex].initData(elementsData[i]);
			}
			if(!reusableElements[reusableIndex].gameObject.activeSelf) {
				reusableElements[reusableIndex].gameObject.SetActive(true);
			}
			// Entries stack downward, with entry i at y = -i * elementSize.
			reusableElements[reusableIndex].transform.localPosition = new Vector3(reusableElements[reusableIndex].transform.localPosition.x,-i * elementSize,reusableElements[reusableIndex].transform.localPosition.z);
		}
		// This happens only when the data shrank after the pool was built; slots from the entry
		// count upward are hidden.
		if(reusableLength > elementsLength) {
			for(int i = elementsLength;i < reusableLength;i ++) {
				if(reusableElements[i].gameObject.activeSelf) {
					reusableElements[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
