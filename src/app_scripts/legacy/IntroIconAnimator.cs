/*
 * Animates an icon from a CustomSlider's pageIndex. Between minPageIndex and maxPageIndex, the
 * icon's local position and z rotation move from the min pose to the max pose. Its CanvasGroup
 * alpha rises until centerPageIndex, stays full until centerPageIndex2 and falls to zero at
 * maxPageIndex. Outside that window the icon is hidden and placed at the nearer end pose.
 */
using UnityEngine;

 
public class IntroIconAnimator : MonoBehaviour
{
    public CanvasGroup group;
    public CustomSlider slider;
    public float centerPageIndex = 0, centerPageIndex2;

    [Header("Положение и угол в пространстве")]
    public Vector3
        minPagePosition,
        maxPagePosition;

    public float minPageAngle = 0,
        maxPageAngle;

    public float  minPageIndex = -0.1f;
    public float  maxPageIndex = 0.2f;

    void Start()
    {

    }

    
    void Update()
    {
        // Stops an inverted range by collapsing max and center onto min.
        if (minPageIndex > maxPageIndex)
        {
            maxPageIndex = minPageIndex;
            centerPageIndex = minPageIndex;
        }

        centerPageIndex = Mathf.Clamp(centerPageIndex, minPageIndex, maxPageIndex);


        // Example: min -0.1, max 0.2 and pageIndex 0.05 give t = 0.15 / 0.3 = 0.5, halfway between
        // the poses.
        float t = Mathf.Clamp01((slider.pageIndex - minPageIndex) / (maxPageIndex - minPageIndex));

        if (group == null)
        {
            // Without a group the component turns itself off and stops updating.
            enabled = false;
        }
        else
        {
            if (slider.pageIndex <= minPageIndex || slider.pageIndex >= maxPageIndex)
            {
                group.alpha = 0;
                if (slider.pageIndex <= minPageIndex)
                {
                    transform.localPosition = minPagePosition;
                    transform.localRotation = Quaternion.Euler(new Vector3(0, 0, minPageAngle));
                }
                else
                {
                    transform.localPosition = maxPagePosition;
                    transform.localRotation = Quaternion.Euler(new Vector3(0, 0, maxPageAngle));
                }
            }
            else if (slider.pageIndex > minPageIndex && slider.pageIndex <= centerPageIndex)
            {
                // Example: min -0.1, center 0 and pageIndex -0.05 give alpha 0.05 / 0.1 = 0.5.
                group.alpha = Mathf.Abs((slider.pageIndex - minPageIndex) / (centerPageIndex - minPageIndex));
                transform.localPosition = Vector3.Lerp(minPagePosition, maxPagePosition, t);
                transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Lerp(minPageAngle, maxPageAngle, t)));
            }
            else if (slider.pageIndex > centerPageIndex && slider.pageIndex <= centerPageIndex2)
            {
                group.alpha = 1;
                transform.localPosition = Vector3.Lerp(minPagePosition, maxPagePosition, t);
                transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Lerp(minPageAngle, maxPageAngle, t)));
            }
            else if (slider.pageIndex > centerPageIndex2 && slider.pageIndex <= maxPageIndex)
            {
                // Example: centerPageIndex2 0.1, max 0.2 and pageIndex 0.15 give alpha 0.05 / 0.1
                // = 0.5.
                group.alpha = Mathf.Abs((maxPageIndex - slider.pageIndex) / (maxPageIndex - centerPageIndex2));
                transform.localPosition = Vector3.Lerp(minPagePosition, maxPagePosition, t);
                transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Lerp(minPageAngle, maxPageAngle, t)));
            }
        }
    }
}
