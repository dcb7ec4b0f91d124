/*
 * On a pointer click, raycasts every event-system target under the pointer and invokes onClick on
 * the first result, in result order, that has a Button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class PinRaycaster : MonoBehaviour,IPointerClickHandler {

	void Start () {
	
	}

	public void OnPointerClick(PointerEventData eventData) {
				List<RaycastResult> results = new List<RaycastResult>();
				EventSystem.current.RaycastAll (eventData, results);

				for (int i = 0; i < results.Count; i++) {
						RaycastResult cur = results [i];
			Button btn = cur.gameObject.GetComponent<Button>();
			if(btn != null) {
                btn.onClick.Invoke();
                break;
            }
				}
		}
}
