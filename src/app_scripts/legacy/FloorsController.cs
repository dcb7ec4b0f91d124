/*
 * Drives a two-slider range picker over the distinct area values collected from apartment data,
 * and sends the values that fall inside the chosen range to the shared apartments list as its
 * filterFloors filter. init builds the sorted value array and, unless told to wait, calls
 * performInitializing. That method hooks both sliders so that any change raises a flag, and Update
 * turns the flag into an updateSliders pass. updateSliders keeps the sliders apart, sizes their
 * rects as one bar and schedules applyFilter a quarter second later, so a fast drag ends in one
 * filter call. applyFilter then schedules the list's own applyFilter half a second later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FloorsController : MonoBehaviour
{
    /// <summary>
    /// Distinct area values, sorted ascending by init; the last entry is the top of the selectable
    /// range.
    /// </summary>
    public float[] elementsData;
    public Slider minSlider, maxSlider;
    public Text minLabel, maxLabel;
    private RectTransform minRect, maxRect, rect;
    /// <summary>
    /// Starts true so the first Update lays out the sliders even if no slider event has fired.
    /// </summary>
    private bool needUpdateSliders = true;
    /// <summary>
    /// Chooses which slider gives way when the two meet: true moves the min slider down, false
    /// pushes the max slider up.
    /// </summary>
    public bool minIsDragged = false;
    private bool _inited;
    void Start()
    {
        
    }


    public bool getInited()
    {
        return _inited;
    }

    public void setIsDragged(bool value)
    {
        minIsDragged = value;
    }
    /// <summary>
    /// Removing before adding means repeated calls leave one listener per slider, not a growing
    /// stack.
    /// </summary>
    public void performInitializing()
    {
        minSlider.onValueChanged.RemoveListener(onvalueChanged);
        maxSlider.onValueChanged.RemoveListener(onvalueChanged);

        minSlider.onValueChanged.AddListener(onvalueChanged);
        maxSlider.onValueChanged.AddListener(onvalueChanged);

        updateSliders();
    }

    void onvalueChanged(float value) {
        needUpdateSliders = true;
    }

	void Update ()
    {
        if (needUpdateSliders)
        {
            updateSliders();
        }
	}

    public void updateSliders()
    {
        // Cleared first because setting slider values below fires onvalueChanged when a value
        // changes, which sets the flag again and gives one follow-up pass next frame.
        needUpdateSliders = false;
        if (rect == null) rect = GetComponent<RectTransform>();
        if (minRect == null) minRect =  minSlider.GetComponent<RectTransform>();
        if (maxRect == null) maxRect = maxSlider.GetComponent<RectTransform>();

        if (rect == null || minRect == null || maxRect == null)
        {
            Debug.Log("--FloorsController--  updateSliders() rect == null || minRect == null || maxRect == null");
            return;
        }

        // With no data both sliders are disabled and given fixed ranges 1–50 and 50–100; labels
        // and rects are left as they were.
        if (elementsData.Length == 0)
        {
            if (minSlider.interactable == true)
            {
                minSlider.interactable = false;
            }

            if (maxSlider.interactable == true)
            {
                maxSlider.interactable = false;
            }

            minSlider.minValue = 1;
            minSlider.maxValue = 50;
            minSlider.value = 1;

            maxSlider.minValue = 50;
            maxSlider.maxValue = 100;
            maxSlider.value = 100;
        }
        else
        {
            float min = 1;
            float max = elementsData[elementsData.Length-1];

            if (minSlider.interactable == false)
            {
                minSlider.interactable = true;
            }

            if (maxSlider.interactable == false)
            {
                maxSlider.interactable = true;
            }

            // Example: min 5 and max 5 gives 4 < 5, so a dragged min becomes 4, otherwise max
            // becomes 6.
            if (( maxSlider.value - 1) < minSlider.value)
            {
                if (minIsDragged)
                {
                    minSlider.value = maxSlider.value- 1;
                }
                else
                {
                    maxSlider.value = minSlider.value + 1;
                }

            }

            minSlider.minValue = min;
            // The min slider can reach one step past its current value and never more than max -
            // 1; with max 40 and min at 10 its top is 11.
            minSlider.maxValue = Mathf.Min(max-1, minSlider.value + 1);

            // The max slider cannot go below wherever the min slider currently sits.
            maxSlider.minValue = minSlider.value;
            maxSlider.maxValue = max;

            minLabel.text = minSlider.value.ToString();
            maxLabel.text = maxSlider.value.ToString();

            // Sizes are fractions of this rect's width over maxSlider.maxValue: with max 40, width
            // 400 and min at 10, the min rect is (11 - 1) / 40 * 400 = 100 wide, and the max rect
            // starts at 10 / 40 * 400 = 100 and is (1 - 10 / 40) * 400 = 300 wide.
            minRect.sizeDelta = new Vector2((minSlider.maxValue - 1) / maxSlider.maxValue * rect.rect.width, minRect.sizeDelta.y);
            maxRect.anchoredPosition = new Vector2(minSlider.value / maxSlider.maxValue * rect.rect.width, maxRect.anchoredPosition.y);
            maxRect.sizeDelta = new Vector2((1 - maxSlider.minValue / maxSlider.maxValue) * rect.rect.width, minRect.sizeDelta.y);
        }

        // Cancelling before re-invoking debounces the filter, so only the last update within 0.25
        // s reaches applyFilter.
        CancelInvoke("applyFilter");
        Invoke("applyFilter", 0.25f);
    }

    /// <summary>
    /// With immediately false, listener setup and the first layout wait for a later
    /// performInitializing call, though _inited is already true.
    /// </summary>
    public void init(Main.ApartmentData[] data, bool immediately = true)
    {
        _inited = true;
        
        System.Collections.Generic.List<float> list = new System.Collections.Generic.List<float>();

        float maxArea = 0;

        for (int i = 0; i < data.Length; i++)
        {
            float area = data[i].area;
            // Duplicates are skipped, so areas 3, 1, 3 end up as [1, 3] after sorting.
            if (!list.Contains(area)) list.Add(area);
            if (maxArea < area) maxArea = area;
        }

        list.Sort(delegate (float a, float b)
        {
            if (a > b) return 1;
            else if (a < b)  return -1;
            else return 0;
        });

        elementsData = list.ToArray();

        if (elementsData.Length > 0)
        {
            minSlider.value = 1;
            // The max slider's top becomes the largest area and both sliders are moved to the ends
            // of the range.
            maxSlider.maxValue = elementsData[Mathf.Max(0, elementsData.Length-1)];
            maxSlider.value = maxSlider.maxValue;
        }

        // Hidden when the largest area is below 3, which includes empty data, where maxArea stays
        // 0.
        gameObject.SetActive(maxArea >= 3);

        if (immediately)
        {
            performInitializing();
        }
    }

    /// <summary>
    /// Keeps values inside [min, max] inclusive. The array is stored even when inactive, but the
    /// list's own filter is scheduled only while this object is active in the hierarchy.
    /// </summary>
    public void applyFilter()
    {
        // Cancels any pending debounced call so a direct call is not followed by a duplicate.
        CancelInvoke("applyFilter");

        System.Collections.Generic.List <float> res = new System.Collections.Generic.List<float>();

        for (int i = 0; i < elementsData.Length; i++)
        {
            if (elementsData[i] >= minSlider.value && elementsData[i] <= maxSlider.value)
            {
                res.Add(elementsData[i]);
            }
        }

        Main.instance.apartmentsList.filterFloors = res.ToArray();

        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        Debug.Log("--FloorsController-- applyFilter()");
        Main.instance.apartmentsList.CancelInvoke("applyFilter");
        Main.instance.apartmentsList.Invoke("applyFilter", 0.5f);
    }



    /// <summary>
    /// Moves both sliders to their extremes and applies at once; forceUpdateList also runs the
    /// list's filter now, as well as the delayed call that applyFilter schedules.
    /// </summary>
    public void reset(bool forceUpdateList = false)
    {
        minSlider.value = minSlider.minValue;
        maxSlider.value = maxSlider.maxValue;

        updateSliders();
        applyFilter();

        if (forceUpdateList)
        {
            Main.instance.apartmentsList.applyFilter();
        }
    }
}
