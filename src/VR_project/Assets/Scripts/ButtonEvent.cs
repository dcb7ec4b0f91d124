/*
 * Lets callers fire this object's Button by invoking its onClick listeners directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonEvent : MonoBehaviour {

	public void ButtonOnClick() {
		GetComponent<Button>().onClick.Invoke();
	}
}
