/*
 * Builds and filters a scrolling list of apartment cards from an array of Main.ApartmentData, and
 * lets the user pull the list down to reload data. initialize stores the data, finds its parent
 * complex in Main.instance.DATA and sets the header; performInitializing then creates or reuses
 * one card per record, syncs the clip control and resets every filter. Filter changes run through
 * applyFilterLater or applyFilter into filterLoop, which fades the list out, reapplies the room,
 * section and floor filters, then fades it back in. updateReloading tracks the content's vertical
 * drag and starts reloadingLoop when a pull passes reloadThershold.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class ListApartmentDataController : MonoBehaviour
{
	public ListApartmentDataElement elementPrefab;
	public ListApartmentDataElement[] elements;
	public Main.ApartmentData[] elementsData;

	public RectTransform content;
	public RectTransform displayViewport;
	public RectTransform clearViewport;

	public Text headerLabel;

	public Toggle[] roomToggles;

	public string[] filterSections;
	public float[] filterFloors;

	public CanvasGroup nothingObject;
	public CanvasGroup fadeGroup;

	/// <summary>
	/// Position of elementsData inside Main.instance.DATA, found by reference in initialize; -1
	/// when no complex owns this exact array.
	/// </summary>
	private int dataIndex = -1;



	void Start()
	{

	}

	/// <summary>
	/// Reuses the cards already in elements so a new data set only creates, destroys or re-inits
	/// what changed; elementsData must be set, normally by initialize, before this runs.
	/// </summary>
	public void performInitializing()
	{
		if (elements == null)
		{
			elements = new ListApartmentDataElement[elementsData.Length];
		}
		else
		{
			if (elementsData.Length != elements.Length)
			{
				// Surplus cards are destroyed before Array.Resize, because the resize drops their
				// references and would leave them in the scene.
				if (elementsData.Length < elements.Length)
				{
					int index = elements.Length - 1;
					for (int i = index; i >= elementsData.Length; i--) // from end to begin
					{
						if (elements[i] != null)
						{
							Debug.Log("Destroy(elements[" + (i + 1) + "/" + elements.Length + "]);");
							Destroy(elements[i].gameObject);
						}
					}
				}

				System.Array.Resize(ref elements, elementsData.Length);
			}
		}

		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i] == null)
			{
				// New cards are parented to this transform with worldPositionStays false, so they
				// take the layout of the list.
				elements[i] = Instantiate(elementPrefab, transform, false);
			}

			elements[i].displayViewport = displayViewport;
			elements[i].clearViewport = clearViewport;

			// A card is re-initialized only when its record differs, which keeps its loaded image
			// when the data is unchanged.
			if (!elements[i].data.Equals(elementsData[i]))
			{
				elements[i].initData(elementsData[i]);
			}
		}



		// clip
		if (PlayerPrefs.HasKey(Main.CLIP))
		{
			string clipValue = PlayerPrefs.GetString(Main.CLIP);
			string komplexClip = string.Empty;
			bool isClipOn = false;

			// The clip is on only when the saved value equals id + "_" + imageId of the complex
			// whose apartments array is this very elementsData instance.
			Main.KomplexData[] komplexes = Main.instance.DATA;
			for (int i = 0; i < komplexes.Length; i++)
			{
				komplexClip = komplexes[i].id + "_" + komplexes[i].imageId;
				if (clipValue == komplexClip && komplexes[i].apartments == elementsData)
				{
					isClipOn = true;
					break;
				}
			}

			Main.instance.clipController.setValue(isClipOn);
		}
		else
		{
			Main.instance.clipController.setValue(false);
		}



		// The floor and section controllers are filled from the first data set only; later data
		// sets keep their earlier choices.
		if (!Main.instance.floorsController.getInited())
		{
			Main.instance.floorsController.init(elementsData, true);
		}

		if (!Main.instance.sectionController.getInited())
		{
			Main.instance.sectionController.init(elementsData, true);
		}

		for (int i = 0; i < roomToggles.Length; i++)
		{
			roomToggles[i].isOn = true;
		}
		// Drops any filter still pending from applyFilterLater, so it cannot hide cards right
		// after the reset.
		CancelInvoke("applyFilter");

		filterSections = null;
		filterFloors = null;

		// With all room toggles on and the section and floor filters cleared, this pass re-enables
		// every card except those filtered out by room count.
		filterRoomsImmediately(false);

		fadeGroup.alpha = 1;
	}

	/// <summary>
	/// Debounce: each call restarts a 0.25 s timer, so rapid changes produce a single applyFilter.
	/// </summary>
	public void applyFilterLater()
	{
		CancelInvoke("applyFilter");
		Invoke("applyFilter", 0.25f);
	}

	public void applyFilter()
	{
		Debug.Log("--ListApartmentDataController-- applyFilter()");

		CancelInvoke("applyFilter");

		// Started by name so that StopCoroutine by name can cancel a fade already running before
		// this restart.
		StopCoroutine("filterLoop");
		StartCoroutine("filterLoop");
	}

	public IEnumerator filterLoop()
	{
		// Starting from 1 - alpha resumes a fade already in progress; at speed 4 a full fade out
		// from alpha 1 takes about 0.25 s.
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

		// The room pass runs non-lazy and re-shows cards, then the section and floor passes run
		// lazy and only hide, so a card stays visible only if all three filters accept it.
		filterRoomsImmediately(false);
		filterSectionImmediately(true);
		filterFloorImmediately(true);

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

	/// <summary>
	/// With lazy true, only cards outside filterSections are hidden and no card is re-shown; a null
	/// or empty filter leaves everything as it is.
	/// </summary>
	public void filterSectionImmediately(bool lazy = true)
	{
		if (filterSections == null) { return; }
		if (filterSections.Length == 0) { return; }

		for (int i = 0; i < elements.Length; i++)
		{
			if (System.Array.IndexOf(filterSections, elements[i].data.section) < 0)
			{
				elements[i].gameObject.SetActive(false);
			}
			else if (!lazy)
			{
				elements[i].gameObject.SetActive(true);
			}
		}

		nothingDisplayCheck();
	}

	/// <summary>
	/// Cards are matched by data.area against filterFloors; null skips the filter, but an empty
	/// array hides every card.
	/// </summary>
	public void filterFloorImmediately(bool lazy = true)
	{
		if (filterFloors == null) { return; }

		for (int i = 0; i < elements.Length; i++)
		{
			if (System.Array.IndexOf(filterFloors, elements[i].data.area) < 0)
			{
				elements[i].gameObject.SetActive(false);
			}
			else if (!lazy)
			{
				elements[i].gameObject.SetActive(true);
			}
		}

		nothingDisplayCheck();
	}

	/// <summary>
	/// Toggle i stands for a room count of i + 1, and any count of 5 or more falls under the toggle
	/// for 5. Example: toggles 0 and 2 on give conditions {1, 3}, so a 2-room card is hidden and a
	/// 7-room card is hidden unless 5 is in conditions. With no toggles on, conditions is empty and
	/// every card takes the show branch.
	/// </summary>
	public void filterRoomsImmediately(bool lazy = false)
	{
		int[] conditions;

		int count = 0;
		for (int i = 0; i < roomToggles.Length; i++)
		{
			if (roomToggles[i].isOn)
			{
				count++;
			}
		}

		conditions = new int[count];
		int index = 0;
		for (int i = 0; i < roomToggles.Length; i++)
		{
			if (roomToggles[i].isOn)
			{
				conditions[index] = i + 1;
				index++;
			}
		}

		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i].data.rooms >= 5 && conditions.Length > 0)
			{
				if (System.Array.IndexOf(conditions, 5) >= 0)
				{
					if (!lazy)
					{
						elements[i].gameObject.SetActive(true);
					}
				}
				else
				{
					elements[i].gameObject.SetActive(false);
				}
			}
			else if (System.Array.IndexOf(conditions, elements[i].data.rooms) < 0 && conditions.Length > 0 && elements[i].data.rooms <= 5)
			{
				elements[i].gameObject.SetActive(false);
			}
			else
			{
				if (!lazy)
				{
					elements[i].gameObject.SetActive(true);
				}
			}
		}

		nothingDisplayCheck();
	}

	/// <summary>
	/// Only assigns the data and header unless immediately is true; otherwise performInitializing
	/// must be called later.
	/// </summary>
	public void initialize(Main.ApartmentData[] data, bool immediately = false)
	{
		elementsData = data;

		// indexing
		dataIndex = -1;
		// Matched by reference (==), not by content, so a copy of the same apartments array is not
		// found.
		for (int i = 0; i < Main.instance.DATA.Length; i++)
		{
			if (Main.instance.DATA[i].apartments == elementsData)
			{
				dataIndex = i;
				break;
			}
		}

		if (headerLabel != null)
		{
			if (dataIndex >= 0)
			{
				headerLabel.text = Main.instance.DATA[dataIndex].label;
			}
			else
			{
				headerLabel.text = string.Empty;
			}
		}

		if (immediately)
		{
			performInitializing();
		}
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
	}

	public void resetRoomsFilter(bool forceApplyFilter = false)
	{
		for (int i = 0; i < roomToggles.Length; i++)
		{
			roomToggles[i].isOn = true;
		}

		if (forceApplyFilter)
		{
			applyFilter();
		}
	}

	public RectTransform reloadingIcon;
	/// <summary>
	/// Pull distance, in content units, past which releasing the drag starts a reload.
	/// </summary>
	public float reloadThershold = 1200f;
	public RectTransform rectTransform;
	/// <summary>
	/// Content y recorded while a touch is active; checked on release, then set back to 0.
	/// </summary>
	private float reloadPositionY;
	private bool isReloading;
	public void updateReloading()
	{
		if (!isReloading)
		{
			// Icon y is threshold - 173 + content y, clamped to [-173, 37]. With threshold 1200:
			// content y 0 gives 37, -1000 gives 27, and -1200 or lower gives -173.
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


		// On release the last recorded drag is checked; a pull deeper than -reloadThershold starts
		// the reload, and isReloading blocks a second start until reloadingLoop finishes.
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
	/// Asks Main to reload, waits 0.1 s, then polls every frame until its status leaves LOADING
	/// before re-enabling pulls and hiding the icon.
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
