/*
 * Shows one residential complex record as a list card with an optional clip mark and lazy image
 * loading. initData fills the texts and image url, updateClip shows the mark from isClipOn, which
 * the controller sets, and displayLoop loads or clears the image as the card moves between the
 * viewports. A click makes this card Main's selected complex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class ListKomplexDataElement : MonoBehaviour
{
	public Main.KomplexData data;
	public Text label;
	public Text label2;
	public Text adres;
	public Text year;
	public Image clip;
	public bool jpg = true;

	public ImageLoader imageLoader;

	public RectTransform displayViewport;
	public RectTransform clearViewport;

	private bool loadCall;

	/// <summary>
	/// Set by the list controller; has no effect until updateClip runs.
	/// </summary>
	public bool isClipOn;

	void Start()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			// Remove then add keeps exactly one OnClick listener.
			button.onClick.RemoveListener(OnClick);
			button.onClick.AddListener(OnClick);
		}
	}

	public void initData(Main.KomplexData data)
	{
		this.data = data;
		initData();
	}

	public void initData()
	{
		// A null record also clears any loaded image and resets loadCall, so a reused card shows
		// nothing stale.
		if (data == null)
		{
			loadCall = false;
			imageLoader.clear();
			imageLoader.url = null;
			label.text = string.Empty;
			label2.text = string.Empty;
			adres.text = string.Empty;
			year.text = string.Empty;
			return;
		}

		string url = Main.getUrlFromImageId(data.imageId, jpg);

		// A changed url drops the old image so displayLoop loads the new one when visible.
		if (imageLoader.url != url)
		{
			loadCall = false;
			imageLoader.clear();
		}

		imageLoader.url = url;
		updateClip();

		label.text = data.label;
		label2.text = data.label2;
		adres.text = data.adres;
		year.text = data.year.ToString();
	}

	/// <summary>
	/// No clip image assigned means the mark is skipped.
	/// </summary>
	public void updateClip()
	{
		if (clip != null)
		{
			clip.gameObject.SetActive(isClipOn);
		}
	}



	/// <summary>
	/// Restarted because deactivation stops coroutines.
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

			// Checked every 0.25 s: loads once inside displayViewport, clears only outside
			// clearViewport, and neither happens while a load is running.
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
			Debug.Log("--ListKomplexDataElement-- OnClick() " + name + " data is null");
			return;
		}

		Main.instance.selectedKomplex = this;
		Main.instance.clickOnKomplex();
	}
}
