/*
 * Sets the button group's alpha from pageIndex of the CustomSlider on this object, holding it at 1
 * for any index above 1.
 */
using UnityEngine;

public class NextButtonFadeController : MonoBehaviour {

	CustomSlider introPage;
	public CanvasGroup buttonGroup;
	void Start () {
		buttonGroup.alpha = 0;
		introPage = GetComponent<CustomSlider>();
	}
	
	// Update is called once per frame
	void Update () {
		if (introPage == null)
			return;
	    if (introPage.pageIndex <= 1)
		{
			buttonGroup.alpha = introPage.pageIndex;
		}
		else
		{
			buttonGroup.alpha = 1f;
		}
	}
}
