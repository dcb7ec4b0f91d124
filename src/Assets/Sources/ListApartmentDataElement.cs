/*
 * Shows one apartment record as a list card and loads its picture only while the card is near the
 * visible area. The controller sets the viewports and calls initData; displayLoop, restarted on
 * every enable, then loads the image when the card's image target enters displayViewport and
 * clears it once the target leaves clearViewport. Clicks hand the card to Main as the selected
 * apartment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class ListApartmentDataElement : MonoBehaviour
{
	public Main.ApartmentData data;

	public Text label;
	public Text section;
	public Text style;
	public Text area;
	public Text floor;
	public bool jpg = true;

	public Button planeButton;
	public ImageLoader imageLoader;

	public RectTransform displayViewport;
	public RectTransform clearViewport;

	public CanvasGroup fadeGroup;

	/// <summary>
	/// True once loadImage has been requested for the current url; guards displayLoop against
	/// loading twice or clearing an image it never asked for.
	/// </summary>
	private bool loadCall;


	void Start()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			// Removing first keeps a repeated Start or re-wiring from adding a second listener.
			button.onClick.RemoveListener(OnClick);
			button.onClick.AddListener(OnClick);
		}

		if (planeButton != null)
		{
			planeButton.onClick.RemoveListener(OnPlaneButtonClick);
			planeButton.onClick.AddListener(OnPlaneButtonClick);
		}
	}

	public void initData(Main.ApartmentData data)
	{
		this.data = data;
		initData();
	}

	/// <summary>
	/// A null record blanks every text and the image url, with area shown as "0".
	/// </summary>
	public void initData()
	{
		if (data == null)
		{
			imageLoader.url = null;
			label.text = string.Empty;
			style.text = string.Empty;
			section.text = string.Empty;
			floor.text = string.Empty;
			area.text = "0";
			return;
		}

		string url = Main.getUrlFromImageId(data.imageId, jpg);

		// A new url clears the old picture and resets loadCall, so displayLoop loads the new one
		// next time the card is in view.
		if (imageLoader.url != url)
		{
			loadCall = false;
			imageLoader.clear();
		}

		imageLoader.url = url;
		label.text = data.label;
		section.text = "Секция " + data.section;
		style.text = data.style;
		floor.text = " / этаж " + data.floor + (data.rooms == 0 ? string.Empty : " / комнат" + getRusOkonchanieKomnat(data.rooms) + " " + data.rooms);
		area.text = data.area + "м";
	}

	/// <summary>
	/// Picks the word ending from the last two digits, or from the last digit when those are 20 or
	/// more. Examples: 1 gives "а", 3 gives "ы", 12 gives empty, and 21 → 21 % 10 = 1 gives "а".
	/// </summary>
	public string getRusOkonchanieKomnat(int value)
	{
		value = Mathf.Abs(value);
		value = value % 100;
		if (value < 20)
		{
			if (value == 1) { return "а"; }
			if (value == 2) { return "ы"; }
			if (value == 3) { return "ы"; }
			if (value == 4) { return "ы"; }

			return string.Empty;
		}
		else
		{
			value = value % 10;
			if (value == 1) { return "а"; }
			if (value == 2) { return "ы"; }
			if (value == 3) { return "ы"; }
			if (value == 4) { return "ы"; }

			return string.Empty;
		}
	}

	public void OnPlaneButtonClick()
	{
		// The page switch happens only when Main accepts the apartment.
		if (Main.instance.clickOnApartment(this, false))
		{
			Main.instance.apartmentsPage.setNextSlider(Main.instance.vrPlanPreview);
			Main.instance.vrPlanPreview.setNextSlider(Main.instance.apartmentsPage);
			Main.instance.apartmentsPage.hide();
		}
	}



	/// <summary>
	/// Unity stops coroutines when the object is deactivated, so the loop is restarted each time
	/// the card becomes active again.
	/// </summary>
	private void OnEnable()
	{
		StopCoroutine("displayLoop");
		StartCoroutine("displayLoop");
	}

	public IEnumerator displayLoop()
	{
		bool needDisplay = false;
		bool needClear = false;

		while (true)
		{
			yield return new WaitForSeconds(0.25f);

			// With a null camera the world position is used directly as a screen point, which
			// matches a screen-space overlay canvas.
			Vector2 screenPointPosition = RectTransformUtility.WorldToScreenPoint(null, imageLoader.target.transform.position);
			needDisplay = RectTransformUtility.RectangleContainsScreenPoint(displayViewport, screenPointPosition);
			needClear = !RectTransformUtility.RectangleContainsScreenPoint(clearViewport, screenPointPosition);

			if (needDisplay)
			{
				if (!imageLoader.isLoading() && !loadCall)
				{
					loadCall = true;
					imageLoader.loadImage();
				}
			}
			else
			{
				// Between the two viewports the image is neither loaded nor cleared, so small
				// scrolls do not reload it.
				if (needClear)
				{
					if (!imageLoader.isLoading() && loadCall)
					{
						loadCall = false;
						imageLoader.clear();
					}
				}
			}
		}
	}

	public void OnClick()
	{
		if (data == null)
		{
			Debug.Log("--ListApartmentDataElement-- OnClick() " + name + " data is null");
			return;
		}

		Main.instance.selectedApartment = this;
		Main.instance.clickOnApartment();
	}
}
