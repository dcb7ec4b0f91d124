/*
 * Places a pin on a sphere around its parent using the normalized coordinates in its data, hides
 * it, and passes clicks on its button to the VR scene so the linked panorama opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinController : MonoBehaviour {

	public Button pinButton;
	public CanvasGroup canvasGroup;
	public Main.PinData data;
	public Image progressBar;


	void Start () {
	
	}

	public void init(Main.PinData data) {
		this.data = data;
		updatePosition();
		if(pinButton == null) {
			pinButton = GetComponentInChildren<Button>();
		}
		if(pinButton != null) {
			// Removing the listener first stops repeated init calls from registering onClick more
			// than once.
			pinButton.onClick.RemoveListener(onClick);
			pinButton.onClick.AddListener(onClick);
		}


	}

	public virtual void updatePosition() {
		if(data == null) {
			Debug.Log("--PinController-- updatePosition() data == null (call init first)");
			return;
		}
		// x from 0 to 1 maps to yaw from -90 to 270 degrees, and y to pitch from -90 to 90;
		// x=0.25, y=0.5 gives yaw 0, pitch 0.
		float x = data.x * 360 - 90;
		float y = (data.y - 0.5f) * 180;

		Quaternion rotationOfPin = Quaternion.Euler(new Vector3(y, x, 0));
		transform.localRotation = rotationOfPin;
		// Puts the pin 3 units out along its own facing direction, expressed in its parent's
		// space.
		transform.localPosition = transform.parent.InverseTransformDirection(transform.forward) * 3;

		if(canvasGroup != null) {
			canvasGroup.alpha = 0;
		}
		else {
			Debug.Log("--PinController-- " + name + " updatePosition() canvasGroup is null (please assign this property in inspector)");
		}
	}

	public virtual void onClick() {
		Main.instance.vrScene.gotoPanorama(data.imageId, progressBar);
	}
}
