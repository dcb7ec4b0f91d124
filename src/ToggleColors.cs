/*
 * Keeps a label's colour in step with a toggle: black while the toggle is on, white while it is
 * off. The colour is reapplied each time the component is enabled and each time the toggle's value
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleColors: MonoBehaviour {
	
	public Text label;
	public Toggle toggle;
	//=======================
	//=======================
	void Awake()
	{
		// Subscribes once at wake-up. `initializeToggleEvent` can resubscribe later, for example
		// after the toggle reference has been replaced.
		toggle.onValueChanged.AddListener(OnvalueChanged);
	}
	//=======================
	// Use this for initialization
	void Start()
	{

	}
	//=======================
	//=======================
	void OnEnable()
	{
		applyColor();
	}
	//=======================
	//=======================
	void OnvalueChanged(bool value)
	{
		applyColor();
	}
	//=======================
	//=======================
	public void initializeToggleEvent()
	{
        // Without a toggle there is nothing to listen to, so the method returns quietly.
        if (toggle == null)
        { 
        	return;
        }
		// Removing before adding keeps repeated calls from stacking duplicate listeners.
		toggle.onValueChanged.RemoveListener (OnvalueChanged);
		toggle.onValueChanged.AddListener (OnvalueChanged);
	}
	//=======================
	//=======================
	public void applyColor()
	{
		label.color = toggle.isOn ? Color.black : Color.white;
	}
	//=======================
	//=======================
}
