/*
 * Filters a complex list from a text field, with a one-second delay after typing. Finishing the
 * edit applies the filter at once, and each run cancels any filter still pending so it does not
 * run twice.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchKomplexController : MonoBehaviour {
    public InputField inputField;

	// Use this for initialization
	void Start () {
        initializeInputFieldEvents();
	}

    public void initializeInputFieldEvents() {
        if (inputField == null) {
            Debug.Log ("--SearchKomplexController-- initializeInputFieldEvents() inputField is null (please assign this field in inspector)");
            return;
        }
        // Removing before adding keeps a single listener when this is called more than once.
        inputField.onValueChanged.RemoveListener(OnValueChanged);
        inputField.onValueChanged.AddListener(OnValueChanged);
        inputField.onEndEdit.RemoveListener(OnEndEdit);
        inputField.onEndEdit.AddListener(OnEndEdit);
    }

    public void OnValueChanged(string value) {
        // Restarting the timer on each keystroke means the filter runs only after one second with
        // no typing.
        CancelInvoke ("applyFilter");
        Invoke("applyFilter", 1f);
    }

    public void OnEndEdit(string value) {
        applyFilter();
    }

    public void applyFilter() {
        CancelInvoke("applyFilter");
        // The text is lowercased before it goes to the list.
        Main.instance.komplexesList.filterString = inputField.text.ToLower();
        Main.instance.komplexesList.applyFilter();
    }

    public void openKeyboard() {
        Debug.Log("openKeyboard");
        inputField.text = string.Empty;
        inputField.ActivateInputField();
    }

    public void reset() {
        inputField.text = string.Empty;
        applyFilter();
    }
}
