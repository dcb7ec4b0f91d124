/*
 * Builds the list of residential complex cards from Main.KomplexData records, marks the saved
 * clip, and filters the list by a text search. performInitializing waits until Main has read its
 * data, then creates or reuses one card per record and clears the search. applyFilter runs
 * filterLoop, which fades the list out, filters by filterString and fades it back in. Each
 * visibility check also makes the first card Main's selected complex. The pull-to-reload handling
 * is the same as in the apartment list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class ListKomplexDataController : MonoBehaviour
{
	public ListKomplexDataElement elementPrefab;
	public ListKomplexDataElement[] elements;
	public Main.KomplexData[] elementsData;

	public RectTransform content;
	public RectTransform displayViewport;
	public RectTransform clearViewport;

	public CanvasGroup nothingObject;

	public CanvasGroup fadeGroup;

	public string filterString;


	/// <summary>
	/// Polls every 0.1 s until Main has read its data, then retries initialization.
	/// </summary>
	IEnumerator WaitingRead()
	{
		while (!Main.instance.dataReaded)
		{
			yield return new WaitForSeconds(0.1f);
		}

		performInitializing();
	}

	void Start()
	{

	}

	public void performInitializing()
	{
		// Returns early and defers to WaitingRead, so calling this before the data is read is
		// allowed.
		if (!Main.instance.dataReaded)
		{
			StartCoroutine(WaitingRead());
			return;
		}

		if (elements == null)
		{
			elements = new ListKomplexDataElement[elementsData.Length];
		}
		else
		{
			if (elementsData.Length != elements.Length)
			{
				// Surplus cards are destroyed from the end before Array.Resize drops their
				// references.
				if (elementsData.Length < elements.Length)
				{
					int index = elements.Length - 1;
					for (int i = index; i >= elementsData.Length; i--) // from end to begin
					{
						if (elements[i] != null)
						{
							Destroy(elements[i].gameObject);
						}
					}
				}

				System.Array.Resize(ref elements, elementsData.Length);
			}
		}




		// clip
		bool hasClip = PlayerPrefs.HasKey(Main.CLIP);
		// Stays empty when no clip is saved; hasClip also gates the match below, so an empty clip
		// value cannot mark a card.
		string clipValue = string.Empty;
		if (hasClip)
		{
			clipValue = PlayerPrefs.GetString(Main.CLIP);
		}




		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i] == null)
			{
				elements[i] = Instantiate(elementPrefab, transform, false);
			}

			//clip
			if (hasClip && clipValue == elementsData[i].id + "_" + elementsData[i].imageId)
			{
				// Marked when the saved value equals the record's id and imageId joined by "_";
				// every other card is unmarked, so at most the matching records show the clip.
				elements[i].isClipOn = true;
			}
			else
			{
				elements[i].isClipOn = false;
			}



			elements[i].displayViewport = displayViewport;
			elements[i].clearViewport = clearViewport;

			// Re-init only for changed records, keeping images already loaded.
			if (!elements[i].data.Equals(elementsData[i]))
			{
				elements[i].initData(elementsData[i]);
			}

			// Called on every pass because isClipOn can change even when the record does not.
			elements[i].updateClip();
		}

		// An empty search matches every card, since Contains of an empty string is true.
		filterString = string.Empty;
		filterKomplexesImmediately(filterString, false);
	}

	public void initialize(Main.KomplexData[] data, bool immediately = false)
	{
		elementsData = data;

		if (immediately)
		{
			performInitializing();
		}
	}

	public void applyFilter()
	{
		StopCoroutine("filterLoop");
		StartCoroutine("filterLoop");
	}

	public IEnumerator filterLoop()
	{
		// Resumes from the current alpha; each fade lasts about 0.25 s at speed 4.
		float t = 1 - fadeGroup.alpha;
		float speedFadeOut = 4f;
		while (true)
		{
			t += Time.deltaTime * speedFadeOut;
			fadeGroup.alpha = Mathf.Clamp01(1 - t);
			nothingObject.alpha = Mathf.Clamp01(1 - t);
			if (t >= 1)
			{
				t = 1;
				break;
			}
			yield return null;
		}

		filterKomplexesImmediately(filterString, false);

		float speedFadeIn = 4f;
		t = 0;
		while (true)
		{
			t += Time.deltaTime * speedFadeIn;
			fadeGroup.alpha = Mathf.Clamp01(t);
			nothingObject.alpha = Mathf.Clamp01(t);
			if (t >= 1)
			{
				t = 1;
				break;
			}
			yield return null;
		}
	}

	public void filterKomplexesImmediately(string filterString, bool lazy = false)
	{
		string s = string.Empty;
		string label = string.Empty;
		string label2 = string.Empty;
		string adres = string.Empty;
		for (int i = 0; i < elements.Length; i++)
		{
			// Label, second label and address are lowercased and joined into one string, and the
			// filter must appear inside it as given. Example: "park" matches a complex whose label
			// is "Park".
			label = string.IsNullOrEmpty(elements[i].data.label) ? string.Empty : elements[i].data.label.ToLower();
			label2 = string.IsNullOrEmpty(elements[i].data.label2) ? string.Empty : elements[i].data.label2.ToLower();
			adres = string.IsNullOrEmpty(elements[i].data.adres) ? string.Empty : elements[i].data.adres.ToLower();
			s = label + label2 + adres;

			if (s.Contains(filterString) && !lazy)
			{
				elements[i].gameObject.SetActive(true);
			}
			else
			{
				elements[i].gameObject.SetActive(false);
			}
		}

		nothingDisplayCheck();
	}

	public void nothingDisplayCheck()
	{
		bool anyVisible = false;
		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i].gameObject.activeSelf)
			{
				anyVisible = true;
				break;
			}
		}

		nothingObject.gameObject.SetActive(!anyVisible);

		if (elements.Length == 0)
		{
			return;
		}
		// Selects elements[0] whether or not it is visible, and notifies Main on every check; an
		// empty list skips this.
		Main.instance.selectedKomplex = elements[0];
		Main.instance.clickOnKomplex();
	}

	public RectTransform reloadingIcon;
	public float reloadThershold = 1200f;
	public RectTransform rectTransform;
	private float reloadPositionY;
	private bool isReloading;
	public void updateReloading()
	{
		if (!isReloading)
		{
			// Same pull mapping as the apartment list: with threshold 1200, content y -1000 puts
			// the icon at 27 and anything at or below -1200 puts it at -173.
			reloadingIcon.anchoredPosition = new Vector2(reloadingIcon.anchoredPosition.x, Mathf.Clamp(reloadThershold - 173 + rectTransform.anchoredPosition.y, -173, 37));
			if (!reloadingIcon.gameObject.activeSelf)
			{
				reloadingIcon.gameObject.SetActive(true);
				Animator a = reloadingIcon.GetComponent<Animator>();
				if (a != null)
				{
					Debug.Log("Stop");
					a.Stop();
				}
				reloadingIcon.localRotation = Quaternion.identity;
			}
		}


		if (Input.touchCount == 0 && !isReloading)
		{
			if (reloadPositionY < -reloadThershold)
			{
				isReloading = true;
				reloadingIcon.gameObject.SetActive(true);
				reloadingIcon.anchoredPosition = new Vector2(reloadingIcon.anchoredPosition.x, -173);
				Animator a = reloadingIcon.GetComponent<Animator>();
				if (a != null)
				{
					Debug.Log("reload play");
					a.enabled = false;
					a.enabled = true;
					a.Play("reload", 0, 0f);
				}
				StartCoroutine(reloadingLoop());
			}
			reloadPositionY = 0;
		}
		else
		{
			reloadPositionY = rectTransform.anchoredPosition.y;
		}
	}
	/// <summary>
	/// Waits 0.1 s after starting the load, then until Main's status leaves LOADING, before
	/// allowing another pull.
	/// </summary>
	public IEnumerator reloadingLoop()
	{
		Main.instance.loadDataInternet(true);
		yield return new WaitForSeconds(0.1f);
		while (Main.instance.status == Main.LoadingStatus.LOADING)
		{
			yield return null;
		}
		isReloading = false;
		reloadingIcon.gameObject.SetActive(false);
	}
}
