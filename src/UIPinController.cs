/*
 * Places a map pin inside a UI rectangle from the normalized coordinates in its data. When
 * clicked, it hides the page holding it, or the plan view if no page is set, and opens the pin's
 * panorama in the VR scene.
 */
using UnityEngine;

public class UIPinController : PinController
{
	//=============================
	public CustomSlider holderPage;
	public RectTransform pinSpace;
	//=============================
	//=============================
	private void Start()
	{

	}
	//=============================
	//=============================
	public override void updatePosition()
	{
		// Falls back to the parent rect when no pin space is assigned.
		if (pinSpace == null)
			pinSpace = (RectTransform)transform.parent;
		if (data == null)
		{
			transform.localPosition = Vector3.zero;
			Debug.Log("--UIPinController-- updatePosition() data is null (init data first)");
			return;
		}

		// Converts from the top-left origin of `data` to local coordinates around the pivot. For
		// example, with width 1000, height 800, pivot (0.5, 0.5) and data (0.75, 0.25): x = 1000 ×
		// 0.25 = 250 and y = 800 × (1 − 0.25 − 0.5) = 200. Data y 0 maps to the top edge.
		var pos = new Vector3
		(
			pinSpace.rect.width * (data.x - pinSpace.pivot.x),
			pinSpace.rect.height * (1f - data.y - pinSpace.pivot.y),
			0f
		);
		transform.localPosition = pos;
	}
	//=============================
	//=============================
	public override void onClick()
	{
		// Both branches differ only in which view is hidden and given the VR UI as its next
		// slider.
		if (holderPage != null)
		{
			holderPage.hide();
			holderPage.setNextSlider(Main.instance.vrui);
			// Clearing the flag stops `show` from replacing the chosen panorama with the first
			// one.
			Main.instance.vrScene.setNeedGotoFirstPanorama(false);
			Main.instance.vrScene.gotoPanorama(data.imageId);
		}
		else
		{
			Main.instance.vrPlan.hide();
			Main.instance.vrPlan.setNextSlider(Main.instance.vrui);
			Main.instance.vrScene.setNeedGotoFirstPanorama(false);
			Main.instance.vrScene.gotoPanorama(data.imageId);
		}
	}
	//=============================
}
