/*
 * Forwards user changes of this object's Toggle to Main.instance.setClip; setValue sets the Toggle
 * while settingValue suppresses that call.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClipController : MonoBehaviour
{
    bool settingValue;

    void Awake()
    {
        GetComponent<Toggle>().onValueChanged.AddListener(OnValueChanged);
    }

    public void setValue(bool value)
    {
        settingValue = true;
        GetComponent<Toggle>().isOn = value;
        settingValue = false;
    }

    void OnValueChanged(bool value)
    {
        if (settingValue)
        {
            return;
        }
        Main.instance.setClip(value);
    }
}
