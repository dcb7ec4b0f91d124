/*
 * Builds one toggle element per distinct apartment section name and turns the toggles that are on
 * into the section filter for the apartment list. init gathers the names, and performInitializing
 * creates, reuses or destroys elements to match them. applyFilter sends the checked names and runs
 * the list's filter half a second later.
 */
using System.Collections.Generic;
using UnityEngine;

public class SectionController : MonoBehaviour {
    public CollectionLayout collectionContainer;
    public SectionElement elementPrefab;
    public string[] elementsData;
    public SectionElement[] elements;

    public GameObject labelObject;

    bool _inited = false;

    public CanvasGroup fadeGroup;

	void Start () {
	}

    public bool getInited() {
        return _inited;
    }

    /// <summary>
    /// Fits the element array to elementsData: it reuses existing elements, destroys those past the
    /// new length before shrinking, and instantiates any missing ones in the layout container.
    /// </summary>
    public void performInitializing() {
        if (elements == null) {
            elements = new SectionElement[elementsData.Length];
        } else if (elementsData.Length != elements.Length) {
            if (elementsData.Length < elements.Length) {
                for (int i = elements.Length - 1; i >= elementsData.Length; i--) {
                    if (elements[i] != null)
                        Destroy(elements[i].gameObject);
                }
            }
            System.Array.Resize<SectionElement>(ref elements, elementsData.Length);
        }

        for (int i = 0; i < elements.Length; i++) {
            if (elements[i] == null)
                elements[i] = Instantiate(elementPrefab, collectionContainer.transform, false);

            elements[i].label.text = elementsData[i];
        }
        collectionContainer.doLayout();

		// With no sections, or one empty name, the label is hidden. With a single named section,
		// its toggle is switched off and the group cannot be used. With two or more, the group is
		// interactive.
		if (elements.Length == 0) {
			labelObject.SetActive(false);
			fadeGroup.interactable = false;
		} else if (elements.Length == 1) {
			if (string.IsNullOrEmpty(elements[0].label.text)) {
				labelObject.SetActive(false);
				fadeGroup.interactable = false;
			} else {
				labelObject.SetActive(true);
				elements[0].toggle.isOn = false;
				fadeGroup.interactable = false;
			}
		} else {
			labelObject.SetActive(true);
			fadeGroup.interactable = true;
		}
    }

    /// <summary>
    /// Collects trimmed section names in first-seen order, skipping empty names and repeats. With
    /// immediately false, the elements are built on the next OnEnable.
    /// </summary>
    public void init(Main.ApartmentData[] data, bool immediately = true) {
        _inited = true;

        List<string> sections = new List<string>();
        for (int i = 0; i < data.Length; i++) {
            string section = data[i].section.Trim();
            if (sections.Contains(section) || string.IsNullOrEmpty(section))
                continue;
            sections.Add(section);
        }
        elementsData = sections.ToArray();

        if (immediately)
            performInitializing();
	}

    void OnEnable() {
        performInitializing();
    }

    public void applyFilter() {
        CancelInvoke("applyFilter");

        List<string> sections = new List<string>();
        for (int i = 0; i < elements.Length; i++) {
            if (elements[i].toggle.isOn)
                sections.Add(elements[i].label.text);
        }
        Main.instance.apartmentsList.filterSections = sections.ToArray();
        Debug.Log("--SectionController-- applyFilter()");

        // Restarting the list's timer merges quick toggle changes into one list refresh.
        Main.instance.apartmentsList.CancelInvoke("applyFilter");
        Main.instance.apartmentsList.Invoke("applyFilter", 0.5f);
    }

    /// <summary>
    /// Turning each toggle on schedules applyFilter through SectionElement's listener; the direct
    /// call runs it now and cancels those pending calls. forceUpdateList refreshes the list at
    /// once, in addition to the delayed refresh.
    /// </summary>
    public void reset(bool forceUpdateList = false) {
        for (int i = 0; i < elements.Length; i++) {
            if (!elements[i].toggle.isOn)
                elements[i].toggle.isOn = true;
        }
        applyFilter();

        if (forceUpdateList)
            Main.instance.apartmentsList.applyFilter();
    }
}
