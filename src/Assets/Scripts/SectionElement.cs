/*
 * One section toggle with a label. The label is black when the toggle is on and white when it is
 * off, and each change asks the section controller to rerun its filter 0.25 s later.
 */
using UnityEngine;
using UnityEngine.UI;

public class SectionElement : MonoBehaviour {
    public Text label;
    public Toggle toggle;

    void Awake() {
        toggle.onValueChanged.AddListener(OnvalueChanged);
    }

	void Start () {

    }

    public void initializeToggleEvent() {
        if (toggle == null)
            return;
        // Removing before adding keeps one registration alongside the one made in Awake.
        toggle.onValueChanged.RemoveListener(OnvalueChanged);
        toggle.onValueChanged.AddListener(OnvalueChanged);
    }

    void OnvalueChanged(bool value) {
        applyColor();
        // Restarting the timer merges changes to several toggles into one filter run.
        Main.instance.sectionController.CancelInvoke("applyFilter");
        Main.instance.sectionController.Invoke("applyFilter", 0.25f);
    }

    void OnEnable() {
        applyColor();
    }

    public void applyColor() {
        label.color = toggle.isOn ? Color.black : Color.white;
    }
}
