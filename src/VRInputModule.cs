using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// The input of VR mode (a headset viewer): the pointer is the gaze, the centre of the screen where both eyes look.
// A tap on the screen (a touch counts as the mouse button, as the viewer's button gives it) is a click on the screen's
// UI under the finger where that takes clicks, else on what the gaze is on.
public class VRInputModule : BaseInputModule {
    bool pressed;
    Vector2 tapPosition;

    public override void Process()
    {
        if (Input.GetMouseButton(0))
        {
            pressed = true;
            tapPosition = Input.mousePosition;
            return;
        }
        if (!pressed)
            return;
        pressed = false;

        var eventData = new PointerEventData(EventSystem.current);
        var handler = handlerAt(eventData, tapPosition, true) ?? handlerAt(eventData, new Vector2(Screen.width / 2f, Screen.height / 2f), false);
        if (handler != null)
            handler.OnPointerClick(eventData);
    }

    // What takes clicks at that screen point: the topmost object hit or its nearest parent; onScreen: only the
    // screen's UI, not the world seen through a canvas' camera.
    IPointerClickHandler handlerAt(PointerEventData eventData, Vector2 position, bool onScreen)
    {
        eventData.position = position;
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        if (results.Count == 0 || onScreen && results[0].gameObject.GetComponentInParent<Canvas>().worldCamera != null)
            return null;
        return results[0].gameObject.GetComponentInParent<IPointerClickHandler>();
    }
}
