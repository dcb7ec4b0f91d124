/*
 * Shows a floor plan image and keeps one UIPinController for each pin in its data. initialize sets
 * the image URL and then rebuilds the pins, reusing existing instances, destroying extra ones and
 * creating missing ones from the prefab.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaneController : MonoBehaviour {

	public Main.PlanData data;
	public UIPinController pinPrefab;
	public RectTransform pinsContainer;
	public UIPinController[] pins;
	public CustomSlider page;
	public ImageLoader planeLoader;

	void Start () {

	}

	public void initialize(Main.PlanData data) {
		this.data = data;
		if(data != null) {
			planeLoader.url = Main.getUrlFromImageId(data.imageid);
			initializeNewPins();
		}
	}

	public void initializeNewPins() {
		Debug.Log ("--PlaneController-- initializeNewPins() ...");
		// With no pin data every pin object is destroyed but the array keeps its length; Unity
		// objects compare equal to null once destroyed, so a later call that has data recreates
		// them.
		if(data.pins == null) {
			for(int i = 0; i < pins.Length; i++) {
				if(pins[i] != null) {
					Debug.Log("--PlaneController-- Destroy [" + (i+1) + "/" + (pins.Length) +"]");
					Destroy(pins[i].gameObject);
				}
			}
			return;
		}

		// Extra instances are destroyed before Resize drops their slots; with 5 pins and 3 data
		// entries, indices 3 and 4 are destroyed.
		if(data.pins.Length < pins.Length) {
			for(int i = data.pins.Length ; i < pins.Length; i++) {
				if(pins[i] != null) {
					Debug.Log("--PlaneController-- Destroy [" + (i+1) + "/" + (pins.Length) +"]");
					Destroy(pins[i].gameObject);
				}
			}
		}

		if(pins.Length != data.pins.Length) {
			System.Array.Resize(ref pins,data.pins.Length);
		}

		Debug.Log("--PlaneController-- pins.Length = " + pins.Length);
		for(int i = 0; i < pins.Length; i++) {
			// Null slots, such as new ones from a grown Resize, get a prefab instance under
			// pinsContainer.
			if(pins[i] == null) {
				pins[i] = Instantiate(pinPrefab,pinsContainer.transform,false);
				Debug.Log ("--PlaneController-- Instantiate [" + (i+1) + "/" + (pins.Length) +"]");
			}
			pins[i].init(data.pins[i]);
			if(page != null) {
				pins[i].holderPage = page;
			}
		}
		Debug.Log ("--PlaneController-- initializeNewPins() complete");
	}

	public void updateAllPins() {
		for(int i = 0;i < pins.Length; i++) {
			pins[i].updatePosition();
		}
	}
}
