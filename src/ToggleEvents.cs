/*
 * Turns a toggle's value changes into two inspector events: `OnSelected` when the toggle is
 * switched on and `OnDeSelected` when it is switched off. Both are ignored while this component is
 * disabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ToggleEvents : MonoBehaviour {
	
	[HideInInspector]
	public Toggle toggle;
	public UnityEvent OnSelected;
	public UnityEvent OnDeSelected;
	//===============================
	// Use this for initialization
	private void Start()
	{
		init();
	}
	//===============================
	// Use this for initialization
	public void init()
	{
		// An unassigned toggle falls back to the Toggle on the same GameObject. If there is none,
		// no listener is added.
		if (toggle == null)
		{
			toggle = GetComponent<Toggle>();
		    if (toggle == null)
		    { 
                return;
			}
		}
		// Each call adds a new anonymous listener, which cannot be removed by reference later.
		toggle.onValueChanged.AddListener(delegate (bool value) {
			OnToggleChangeState(value);
		});
	}
	//===============================	
	public void OnToggleChangeState(bool selected)
	{
		// `enabled` is this component's flag, so disabling the component mutes both events without
		// unsubscribing.
		if (enabled == false)
            return;
		if (selected)
		{
			if (OnSelected != null)
				OnSelected.Invoke();
		}
		else
		{
			if (OnDeSelected != null)
				OnDeSelected.Invoke();
		}
	}
    //===============================
}
