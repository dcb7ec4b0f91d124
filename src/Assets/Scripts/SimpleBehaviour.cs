/*
 * Shows or hides its GameObject. With offOnOff set, disabling just this component, while the
 * object is still active, also deactivates the object.
 */
using UnityEngine;

public class SimpleBehaviour : MonoBehaviour {
    public bool offOnOff = false;

	void Start () {

	}
	
    void OnDisable() {
        if (offOnOff && gameObject.activeInHierarchy)
            off();
    }

    public void off() {
        this.gameObject.SetActive(false);
    }

    public void on() {
        this.gameObject.SetActive(true);
    }
}
