/*
 * Drives pan, pinch-zoom, twist-rotation and double-tap zoom of a UI RectTransform from touch
 * input, with inertia after release and a soft pull back into a bounds rect. Each frame Update
 * runs updateInput, which turns touches into an offset, a scale ratio and an angle measured from
 * start values. Then updateScale, updatePosition and updateRotation set the target to its captured
 * base transform plus that gesture. The invalidate methods move that base onto the target's
 * current transform; they run when the finger count changes and when inertia moves the target,
 * since otherwise the next frame would snap it back. Unity events report input, clamping and zoom
 * crossings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

public class MoveController : MonoBehaviour
{
    /// <summary>
    /// Canvas units per screen pixel, recomputed in Start and reset; touch offsets in pixels are
    /// multiplied by it, e.g. 1334 / 2668 = 0.5.
    /// </summary>
    [HideInInspector]
    public float screenScale = 1f;

    /// <summary>
    /// Reference canvas height divided by Screen.height to get screenScale.
    /// </summary>
    public float canvasHeight = 1334f;

    /// <summary>
    /// Screen region in which touches count; when null, updateInput skips hit testing entirely, the
    /// event-system check included.
    /// </summary>
    [Header("MAIN")]
    public RectTransform hitArea;

    /// <summary>
    /// When set and an EventSystem exists, hitTest also rejects a point whose first UI raycast
    /// result is an object other than target.
    /// </summary>
    public bool useEventSystemInHittest;

    /// <summary>
    /// Finger count from the last accepted frame; a difference from Input.touchCount marks a
    /// gesture start and triggers a rebase.
    /// </summary>
    int touchCount;

    public RectTransform target;

    /// <summary>
    /// Gesture translation in screen pixels since startPosition: the midpoint shift for two
    /// fingers, the finger shift for one.
    /// </summary>
    public Vector2 offset = Vector2.zero;
    Vector2 startPosition = Vector2.zero;
    /// <summary>
    /// Vector from the target's anchored position to the gesture pivot in parent-local units;
    /// scaling and twisting are applied around this point.
    /// </summary>
    Vector2 startScaleOffset = Vector2.zero;

    public bool canPositionY = true;
    public bool canPosition = true;
    public bool canScale = true;
    public bool canDoubleTapScale = true;

    /// <summary>
    /// Ratio of current to starting finger distance, multiplied onto startTargetScale; 1 means no
    /// change.
    /// </summary>
    float scale = 1f;
    float startDistance;

    /// <summary>
    /// Twist angle in degrees since the gesture began.
    /// </summary>
    float zangle;
    Vector2 rotationVector = Vector2.up;
    Vector2 startRotationVector = Vector2.up;

    [Header("TRANSFORM PROPERTIES")]
    public bool freezPosition;
    public bool freezScale;
    public bool freezRotation;
    public bool invertOffset;
    /// <summary>
    /// When canPositionX and canPositionY differ, only the enabled axis follows the gesture; with
    /// the field defaults (X off, Y on) only Y moves.
    /// </summary>
    public bool canPositionX;
    public bool canRotate;

    /// <summary>
    /// Base transform captured by the invalidate methods; each frame the target is set to this plus
    /// the current gesture.
    /// </summary>
    Vector2 startTargetPosition = Vector2.zero;
    Vector3 startTargetScale = Vector3.one;
    Vector3 startTargetRotation = Vector3.up;

    [Header("BLOCK_RAYCAST")]
    public CanvasGroup blockGroup;

    /// <summary>
    /// Offset magnitude in screen pixels beyond which blockGroup becomes non-interactable during a
    /// drag.
    /// </summary>
    public float blockThreshold = 30f;

    [Header("INERTIA")]
    public bool inertiaPosition = true;

    public bool inertiaScale = true;
    public bool inertiaRotation = true;

    /// <summary>
    /// Share of release speed kept each frame: 0.1 means the speed is lerped 0.9 of the way to zero
    /// per frame.
    /// </summary>
    [Range(0f, 1f)]
    public float inertiaPosValue = 0.1f;

    /// <summary>
    /// Works like inertiaPosValue for the pull back into bounds; 0.1 moves 90% of the remaining
    /// distance per frame.
    /// </summary>
    [Range(0f, 1f)]
    public float inertiaPosOverflowValue = 0.1f;

    /// <summary>
    /// Lerp factor toward the last frame's displacement when that displacement is smaller than the
    /// stored speed; at 0 the speed holds its peak while dragging.
    /// </summary>
    [Range(0f, 1f)]
    public float inertiaSpeedLessValue;

    /// <summary>
    /// Lerp factor toward the last frame's displacement when it is larger than the stored speed; at
    /// 1 the speed jumps straight to it.
    /// </summary>
    [Range(0f, 1f)]
    public float inertiaSpeedMoreValue = 1f;

    [Range(0f, 1f)]
    public float inertiaScaleValue = 0.1f;

    [Range(0f, 1f)]
    public float inertiaRotValue = 0.1f;

    [Header("MIN-MAX")]
    public bool minMaxPosition = true;

    public bool minMaxOverflowX;
    public bool minMaxOverflowY;
    public bool minMaxScale = true;
    public bool minMaxRotation = true;

    /// <summary>
    /// Bounds rect; its sizeDelta times localScale is compared with the target's scaled size to
    /// decide the pull.
    /// </summary>
    public RectTransform positionMinMax;
    public float minScale = .1f;
    public float maxScale = 5f;

    /// <summary>
    /// Z-angle limits in degrees, compared against Mathf.DeltaAngle, which stays within -180..180,
    /// so the default ±270 limits never clamp.
    /// </summary>
    public float minAngle = -270;
    public float maxAngle = 270;

    /// <summary>
    /// Set by updateScale when clamping is on: false at or below minScale, true otherwise; read
    /// when the target sits back inside the X limits.
    /// </summary>
    bool zooming = false;

    /// <summary>
    /// Per-frame velocities estimated while fingers are down and decayed after release; the Old
    /// fields hold the transform from before this frame's write.
    /// </summary>
    Vector2 posSpeed;
    Vector3 scaleSpeed;
    Quaternion rotateSpeed;

    Vector2 posSpeedOld;
    Vector3 scaleSpeedOld;
    Quaternion rotateSpeedOld;

    float doubleTapTimeStart;
    bool doubleTapZooming;
    /// <summary>
    /// Time of the second tap of a double tap; float.MinValue keeps the first release from starting
    /// a zoom.
    /// </summary>
    float doubleTapTimeEnd = float.MinValue;

    [Header("DOUBLE TAP")]
    public float doubleTapZoom = 2f;

    public float doubleTapDuration = 0.2f;
    /// <summary>
    /// A new touch within this many seconds and screen pixels of the previous touch start counts as
    /// a double tap.
    /// </summary>
    public float doubleTapDeltaTimeSec = 0.5f;
    public float doubleTapDeltaPositionScreenPx = 50;

    Vector2 doubleTapPosition = Vector2.zero;

    Vector2 fpos;

    Vector2 fpos1;
    Vector2 fpos2;

    Vector2 p1;
    Vector2 p2;

    public UnityEvent OnInputDetected;
    public UnityEvent OnInputLost;
    public UnityEvent OnReset;
    public UnityEvent OnDisableEvent;
    public UnityEvent OnEnableEvent;
    public UnityEvent OnMinX;
    public UnityEvent OnMaxX;
    public UnityEvent OnBackToZoom;
    public UnityEvent OnStartZoom;
    public UnityEvent OnEndZoom;

    /// <summary>
    /// Keeps OnBackToZoom to one call until an X state from 1 to 4 clears it.
    /// </summary>
    bool backToZoom = false;

    Vector3 tmpPosition;

    /// <summary>
    /// Total screen pixels the offset must travel before lockCanvasGroup stops blocking raycasts.
    /// </summary>
    public float totalDistanceToLock = 5f;

    /// <summary>
    /// Extra lerp amount that makes a per-step factor power act as if applied once per
    /// fixedDeltaTime of elapsed frame time. It chains one step for each whole fixedDeltaTime in
    /// Time.deltaTime and scales a fractional last step. Example with power 0.9: a deltaTime equal
    /// to fixedDeltaTime gives 0; twice that gives (1 - 0.9) * 0.9 = 0.09, so power plus it is
    /// 0.99. A frame at or below fixedDeltaTime gives 0.
    /// </summary>
    public static float getLerpFPSDelta(float power, float fixedDeltaTime = 0.16f)
    {
        float sum = 0;
        float valPower = 0;
        for(float i = Time.deltaTime / fixedDeltaTime; i > 0; i--)
        {
            valPower = (1 - valPower) * power;
            // A fractional remaining step adds only that fraction of its amount.
            if (i < 1)
                valPower *= i;
            sum += valPower;
        }
        // Subtracts the first step, which callers add themselves, and never goes negative; the
        // total can exceed 1, where Lerp clamps it.
        return Mathf.Max(0f, sum - power);
    }

    void Start()
    {
        screenScale = canvasHeight / Screen.height;
    }

    /// <summary>
    /// Order matters: input yields offset, scale and angle, and updateScale clamps scale before
    /// updatePosition uses it in its pivot terms.
    /// </summary>
    void Update()
    {
        updateInput();
        updateScale();
        updatePosition();
        updateRotation();
    }

    /// <summary>
    /// Path length the offset has covered during the current touch, compared with
    /// totalDistanceToLock.
    /// </summary>
    float currentDistance;
    Vector2 lastOffset;

    public CanvasGroup lockCanvasGroup;
    /// <summary>
    /// Returns whether a screen point may drive the gesture. With the event-system option it fails
    /// when the first UI raycast result is not target; after that it passes when hitArea is null,
    /// and otherwise only inside hitArea, tested with a null camera.
    /// </summary>
    public bool hitTest(Vector2 hit)
    {
        if (useEventSystemInHittest)
            if (UnityEngine.EventSystems.EventSystem.current != null)
            {
                UnityEngine.EventSystems.PointerEventData pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
                pointerData.position = hit;
                System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult> results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
                UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerData, results);
                if (results.Count > 0)
                {
                    if (results[0].gameObject != target.gameObject)
                        return false;
                }
            }

        if (hitArea == null)
            return true;

        return RectTransformUtility.RectangleContainsScreenPoint(hitArea, hit);
    }

    /// <summary>
    /// Clears the zoom flag so that after re-enabling, the idle branch of updateInput rebases
    /// again.
    /// </summary>
    void OnDisable()
    {
        doubleTapZooming = false;
        if (OnDisableEvent != null)
            OnDisableEvent.Invoke();
    }
    
    void OnEnable()
    {
        if (OnEnableEvent != null)
            OnEnableEvent.Invoke();
    }

    /// <summary>
    /// Puts target at the anchor origin with no rotation and unit scale, keeping z at the parent's
    /// absolute local z. It then rebases all gesture state and zeroes every speed; the rebase must
    /// come after the transform writes because it captures them.
    /// </summary>
    public void reset()
    {
        screenScale = canvasHeight / Screen.height;
        if (target != null)
        {
            target.anchoredPosition3D = new Vector3(0f, 0f, Mathf.Abs(target.parent.localPosition.z));
            target.localRotation = Quaternion.identity;
            target.localScale = Vector3.one;
        }
        invalidateOffset();
        invalidateScale();
        invalidateRotation();
        if (OnReset != null)
            OnReset.Invoke();
    }

    /// <summary>
    /// Makes the current anchored position the new base and zeroes the offset, so the target stays
    /// where it is; passing false keeps position inertia running.
    /// </summary>
    public void invalidateOffset(bool andSpeed = true)
    {
        if (andSpeed)
        {
            posSpeedOld = Vector2.zero;
            posSpeed = Vector2.zero;
        }

        offset = Vector2.zero;
        startPosition = Vector2.zero;
        if (target != null)
            startTargetPosition = target.anchoredPosition;
    }

    public void invalidateScale(bool andSpeed = true)
    {
        if (andSpeed)
        {
            scaleSpeed = Vector3.zero;
            scaleSpeedOld = Vector3.zero;
        }

        // zangle is zeroed here and not in invalidateRotation, so this rebase also drops the twist
        // and its pivot term in updatePosition.
        zangle = 0f;
        startDistance = 0f;
        startScaleOffset = Vector2.zero;
        scale = 1f;
        if (target != null)
            startTargetScale = target.localScale;
    }

    /// <summary>
    /// Makes the current rotation the base and resets the twist direction; zangle itself is left to
    /// invalidateScale.
    /// </summary>
    public void invalidateRotation(bool andSpeed = true)
    {
        if (andSpeed)
        {
            rotateSpeed = Quaternion.identity;
            rotateSpeedOld = Quaternion.identity;
        }
        rotationVector = Vector2.up;
        startRotationVector = Vector2.up;

        if (target != null)
            startTargetRotation = target.localRotation.eulerAngles;
    }

    /// <summary>
    /// Animates a double-tap zoom about the tap point over doubleTapDuration seconds: into
    /// doubleTapZoom when x scale is exactly 1, otherwise back to unit scale. It only drives scale
    /// and startScaleOffset, and updateScale and updatePosition turn those into motion.
    /// doubleTapZooming stops updateInput's idle rebase from wiping them. updateInput starts and
    /// stops it by name.
    /// </summary>
    public IEnumerator doubleTapZoomLoop()
    {
        invalidateRotation();
        invalidateOffset();
        invalidateScale();

        // The tap point relative to the target's anchored position, in parent-local units, becomes
        // the scale pivot.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(target.parent as RectTransform, doubleTapPosition, null, out startScaleOffset);
        startScaleOffset -= target.anchoredPosition;
        startPosition = doubleTapPosition;

        doubleTapZooming = true;
        // Scale factor that brings startTargetScale back to 1, e.g. 1 / 2 = 0.5 when the target is
        // at scale 2.
        float antiScale = 1f / startTargetScale.x;

        float t = 0f;
        // Any x scale other than exactly 1 zooms out.
        bool scaleBack = target.localScale.x == 1f ? false : true;

        while (true)
        {
            t += Time.deltaTime * (1f / doubleTapDuration);
            // Linear blend from 1 to the goal; with duration 0.2 and zoom 2, t = 0.5 gives scale
            // 1.5.
            scale = (1f - t) + (scaleBack ? antiScale : doubleTapZoom) * t;
            if (t >= 1f)
            {
                scale = scaleBack ? antiScale : doubleTapZoom;
                // Holds the final scale for one frame so the other updates apply it before the
                // rebase.
                yield return null;
                if (scaleBack)
                {
                    // Zooming out ends with the target snapped to zero local position and unit
                    // scale.
                    target.localPosition = Vector3.zero;
                    target.localScale = Vector3.one;
                }
                // Makes the zoomed transform the new base so idle frames keep it.
                invalidateOffset();
                invalidateScale();
                invalidateRotation();
                doubleTapZooming = false;
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Turns touches into offset, scale and zangle relative to start values recorded when the
    /// finger count changes. On release it rebases and may start the double-tap zoom.
    /// </summary>
    public void updateInput()
    {
        if (Input.touchCount > 0)
        {
            p1 = Input.GetTouch(0).position;
            // p2 is refreshed only with two or more fingers; with one finger it keeps its old
            // value.
            if (Input.touchCount > 1)
                p2 = Input.GetTouch(1).position;

            // On a miss the whole frame's input is ignored, touchCount included, so no start is
            // recorded until the gesture enters the area.
            if (hitArea != null)
                if (Input.touchCount > 1)
                {
                    if (!hitTest((p1 + p2) * 0.5f))
                        return;
                }
                else
                {
                    if (!hitTest(p1))
                        return;
                }

            // Runs on first contact and whenever a finger is added or lifted while others remain,
            // so the gesture restarts from the current transform without a jump; speeds are kept.
            if (touchCount != Input.touchCount)
            {
                if (OnInputDetected != null)
                        OnInputDetected.Invoke();

                invalidateOffset(false);
                invalidateScale(false);
                invalidateRotation(false);

                touchCount = Input.touchCount;
                StopCoroutine("doubleTapZoomLoop");
                doubleTapZooming = false;
                // With two fingers the midpoint becomes pivot and start position, and the finger
                // distance and direction become the references for scale and twist.
                if (touchCount > 1)
                {
                    Vector2 sp = (p1 + p2) * 0.5f;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(target.parent as RectTransform, sp, null, out startScaleOffset);
                    startScaleOffset -= target.anchoredPosition;

                    startRotationVector = (Input.GetTouch(0).position - Input.GetTouch(1).position).normalized;

                    startPosition = sp;
                    startDistance = Vector2.Distance(p1, p2);
                }
                else
                {
                    // A touch that starts soon enough and near enough to the previous one records
                    // a double tap; the zoom itself starts on release.
                    if (Time.time - doubleTapTimeStart < doubleTapDeltaTimeSec && Vector2.Distance(doubleTapPosition, p1) < doubleTapDeltaPositionScreenPx)
                    {
                        doubleTapTimeEnd = Time.time;
                    }
                    doubleTapTimeStart = Time.time;
                    doubleTapPosition = p1;

                    startPosition = p1;

                    // Cancels any two-finger scale, so dropping from two fingers to one does not
                    // keep zooming.
                    invalidateScale(false);
                }

            }

            if (Input.touchCount > 1)
            {
                offset = (p1 + p2) * 0.5f - startPosition;

                // Skips scaling when both fingers started at one point. E.g. a start distance of
                // 200 and a current one of 300 give scale 1.5.
                if (startDistance != 0f)
                    scale = Vector2.Distance(p1, p2) / startDistance;

                rotationVector = (p1 - p2).normalized;
                // Difference of finger-direction angles in degrees, e.g. from (1,0) to (0,1) gives
                // 90.
                zangle = (Mathf.Atan2(rotationVector.y, rotationVector.x) - Mathf.Atan2(startRotationVector.y, startRotationVector.x)) * Mathf.Rad2Deg;
            }
            else
            {
                offset = p1 - startPosition;
            }

            if (lockCanvasGroup != null)
            {
                // Sums per-frame offset changes, so back-and-forth motion counts toward the lock
                // too.
                currentDistance += (offset - lastOffset).magnitude;
                lastOffset = offset;
                if (currentDistance > totalDistanceToLock)
                {
                    lockCanvasGroup.blocksRaycasts = false;
                }
            }
        }
        else
        {
            // First frame with no fingers after a gesture.
            if (touchCount > 0)
            {
                if (lockCanvasGroup != null)
                {
                    lockCanvasGroup.blocksRaycasts = true;
                }
                currentDistance = 0;
                touchCount = 0;
                invalidateOffset(false);
                invalidateScale(false);
                invalidateRotation(false);
                if (OnInputLost != null)
                    OnInputLost.Invoke();

                // Starts the zoom only if a double tap was recorded within doubleTapDeltaTimeSec
                // before this release.
                if (Time.time - doubleTapTimeEnd < doubleTapDeltaTimeSec && canDoubleTapScale)
                {
                    StopCoroutine("doubleTapZoomLoop");
                    StartCoroutine("doubleTapZoomLoop");
                }
            }
            else if (!doubleTapZooming)
            {
                // Idle frames rebase continuously, keeping the base equal to the target's current
                // transform.
                invalidateOffset(false);
                invalidateScale(false);
                invalidateRotation(false);
            }
        }
    }

    public void updatePosition()
    {
        if (target != null && canPosition)
        {
            // Lerp factor for decaying release speed; inertiaPosValue 0.1 gives 0.9.
            float inertiaFrameValue = (1f - inertiaPosValue);
            float lerpFPSDelta = getLerpFPSDelta(inertiaFrameValue, 0.16f);

            if (inertiaPosition && touchCount != 0)
            {
                // Position before this frame's write, used for the drag velocity below.
                posSpeedOld = target.anchoredPosition;
            }

            int invertOffsetInt = invertOffset ? -1 : 1;

            // Base plus the pixel offset in canvas units, plus a shift that holds the pivot under
            // scaling (pivot (100,0) at scale 2 gives (-100,0)), plus a shift that does the same
            // for the twist angle.
            tmpPosition = startTargetPosition + (freezPosition ? Vector2.zero : offset * screenScale * invertOffsetInt) +
                (freezScale ? Vector2.zero : ((1f - scale) * startScaleOffset)) +
                (freezRotation ? Vector2.zero : ((startScaleOffset - (Vector2)(Quaternion.Euler(0f, 0f, zangle) * startScaleOffset)) * scale));

            // When the axis flags match, both axes are written, including when both are false.
            if (canPositionX != canPositionY)
            {
                if (canPositionX)
                    {
                        target.anchoredPosition = (new Vector2(tmpPosition.x, target.anchoredPosition.y));

                    }
                else
                {
                        target.anchoredPosition = (new Vector2(target.anchoredPosition.x, tmpPosition.y));

                }
            }  
            else
            { 
                target.anchoredPosition = tmpPosition;
            }

            if (touchCount != 0)
            {
                // blockGroup stays non-interactable from a drag past blockThreshold until the
                // release speed falls below 1.
                if (offset.magnitude > blockThreshold && blockGroup != null)
                    blockGroup.interactable = false;
            }
            else
            {
                if (posSpeed.magnitude < 1f && blockGroup != null)
                    blockGroup.interactable = true;
            }

            if (inertiaPosition && touchCount != 0)
            {
                // Slowing drags use inertiaSpeedLessValue and speeding ones use
                // inertiaSpeedMoreValue.
                if ((target.anchoredPosition - posSpeedOld).magnitude < posSpeed.magnitude)
                    posSpeed = Vector2.Lerp(posSpeed, (target.anchoredPosition - posSpeedOld), inertiaSpeedLessValue + getLerpFPSDelta(inertiaSpeedLessValue, 0.16f));
                else
                    posSpeed = Vector2.Lerp(posSpeed, (target.anchoredPosition - posSpeedOld), inertiaSpeedMoreValue + getLerpFPSDelta(inertiaSpeedMoreValue, 0.16f));
            }

            if (inertiaPosition && touchCount == 0 && posSpeed.Equals(Vector2.zero) == false)
            {
                posSpeed = Vector2.Lerp(posSpeed, Vector2.zero, inertiaFrameValue + lerpFPSDelta);

                if (canPositionX != canPositionY)
                {
                    if (canPositionX)
                        target.anchoredPosition += new Vector2(posSpeed.x, 0);
                    else
                        target.anchoredPosition += new Vector2(0, posSpeed.y);
                }
                else
                {
                    target.anchoredPosition += posSpeed;
                }
                // Rebasing lets next frame's base-plus-offset write keep the inertia move instead
                // of undoing it.
                invalidateOffset(false);

                // Below one unit per frame the glide stops.
                if (posSpeed.magnitude < 1f)
                    posSpeed = Vector2.zero;
            }

            if (minMaxPosition && positionMinMax != null)
            {
                float xPosition = target.anchoredPosition.x;
                float yPosition = target.anchoredPosition.y;

                // Full scaled sizes, not halves, serve as extents in the X and overflow tests.
                Vector2 targetMinMax = new Vector2(target.sizeDelta.x * target.localScale.x, target.sizeDelta.y * target.localScale.y);
                Vector2 posMinMax = new Vector2(positionMinMax.sizeDelta.x * positionMinMax.localScale.x, positionMinMax.sizeDelta.y * positionMinMax.localScale.y);
                int xMinMaxState = -1;
                int yMinMaxState = -1;

                // Overflow mode pulls back only by these formulas: state 1 when target x minus its
                // width exceeds bounds x plus their width, state 2 the mirror case; each pulls
                // until that equality holds.
                if (minMaxOverflowX)
                {
                    if (target.anchoredPosition.x - targetMinMax.x > positionMinMax.anchoredPosition.x + posMinMax.x) 
                        xMinMaxState = 1; //In min
                    else
                    if (target.anchoredPosition.x + targetMinMax.x < positionMinMax.anchoredPosition.x - posMinMax.x)
                        xMinMaxState = 2; //In max
                }
                else
                {
                    // A target narrower than the bounds is centred on the bounds' x; otherwise
                    // state 3 or 4 fires when a gap opens on the min or max side, and the pull
                    // lines that side up.
                    if (targetMinMax.x < posMinMax.x)
                    {
                        xMinMaxState = 0; //Centered
                    }
                    else
                    {
                        if (target.anchoredPosition.x - targetMinMax.x > positionMinMax.anchoredPosition.x - posMinMax.x)
                            xMinMaxState = 3; //In min
                        else
                        if (target.anchoredPosition.x + targetMinMax.x < positionMinMax.anchoredPosition.x + posMinMax.x)
                            xMinMaxState = 4; //In max
                    }
              
                }

                if (minMaxOverflowY)
                {
                    if (target.anchoredPosition.y - targetMinMax.y > positionMinMax.anchoredPosition.y + posMinMax.y) 
                        yMinMaxState = 1;
                    else
                        if (target.anchoredPosition.y + targetMinMax.y < positionMinMax.anchoredPosition.y - posMinMax.y)
                        yMinMaxState = 2;
                }
                else
                {
                    if (targetMinMax.y < posMinMax.y)
                    {
                        yMinMaxState = 0;//Centered
                    }
                    else
                    {
                        // Y uses pivots for the edges: bottom is y minus height times pivot y, top
                        // is y plus height times (1 - pivot y). E.g. bounds at 0, height 1000,
                        // pivot 0.5: a 2000-tall target at 600 has bottom -400, above -500, so
                        // state 3 pulls it to 500.
                        if (target.anchoredPosition.y - targetMinMax.y * target.pivot.y> positionMinMax.anchoredPosition.y - posMinMax.y * positionMinMax.pivot.y)
                            yMinMaxState = 3;
                        else
                            if (target.anchoredPosition.y + targetMinMax.y * (1f-target.pivot.y) < positionMinMax.anchoredPosition.y + posMinMax.y*(1f-positionMinMax.pivot.y))
                            yMinMaxState = 4;
                    }
                }

                switch (xMinMaxState)
                {
                    case 0:
                        // Each pull moves (1 - inertiaPosOverflowValue) of the remaining distance
                        // per frame, plus the frame-time compensation.
                        xPosition = Mathf.Lerp(xPosition, positionMinMax.anchoredPosition.x, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        break;
                    case 1:
                        xPosition = Mathf.Lerp(xPosition, positionMinMax.anchoredPosition.x + posMinMax.x + targetMinMax.x, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        // OnMinX and OnMaxX fire on every single-finger frame spent outside, not
                        // just once.
                        if (touchCount == 1)
                            if (OnMinX != null)
                                OnMinX.Invoke();
                        backToZoom = false;
                        break;
                    case 2:
                        xPosition = Mathf.Lerp(xPosition, positionMinMax.anchoredPosition.x - posMinMax.x - targetMinMax.x, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        if (touchCount == 1)
                            if (OnMaxX != null)
                                OnMaxX.Invoke();
                        backToZoom = false;
                        break;
                    case 3:
                        xPosition = Mathf.Lerp(xPosition, positionMinMax.anchoredPosition.x - posMinMax.x + targetMinMax.x, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        if (touchCount == 1)
                            if (OnMinX != null)
                                OnMinX.Invoke();
                        backToZoom = false;
                        break;
                    case 4:
                        xPosition = Mathf.Lerp(xPosition, positionMinMax.anchoredPosition.x + posMinMax.x - targetMinMax.x, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        if (touchCount == 1)
                            if (OnMaxX != null)
                                OnMaxX.Invoke();
                        backToZoom = false;
                        break;
                    default:
                        // Inside the X limits, OnBackToZoom fires once while zooming is true.
                        if (!backToZoom)
                        {
                            if (zooming)
                            {
                                backToZoom = true;
                                if (OnBackToZoom != null)
                                    OnBackToZoom.Invoke();
                            }
                        }
                        break;
                }

                switch (yMinMaxState)
                {
                    case 0:
                        yPosition = Mathf.Lerp(yPosition, positionMinMax.anchoredPosition.y + posMinMax.y*positionMinMax.pivot.y, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        // Y pulls also damp the remaining position speed by the same factor.
                        if (!posSpeed.Equals(Vector2.zero))
                            posSpeed = Vector2.Lerp(posSpeed, Vector2.zero, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        break;
                    case 1:
                        yPosition = Mathf.Lerp(yPosition, positionMinMax.anchoredPosition.y + posMinMax.y + targetMinMax.y, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        if (!posSpeed.Equals(Vector2.zero))
                            posSpeed = Vector2.Lerp(posSpeed, Vector2.zero, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        break;
                    case 2:
                        yPosition = Mathf.Lerp(yPosition, positionMinMax.anchoredPosition.y - posMinMax.y - targetMinMax.y, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        if (!posSpeed.Equals(Vector2.zero))
                            posSpeed = Vector2.Lerp(posSpeed, Vector2.zero, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        break;
                    case 3:
                        yPosition = Mathf.Lerp(yPosition, positionMinMax.anchoredPosition.y - posMinMax.y * positionMinMax.pivot.y + targetMinMax.y * target.pivot.y, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        if (!posSpeed.Equals(Vector2.zero))
                            posSpeed = Vector2.Lerp(posSpeed, Vector2.zero, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        break; 
                    case 4:
                        yPosition = Mathf.Lerp(yPosition, positionMinMax.anchoredPosition.y + posMinMax.y * (1f-positionMinMax.pivot.y) - targetMinMax.y * (1f - target.pivot.y), (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        if (!posSpeed.Equals(Vector2.zero))
                            posSpeed = Vector2.Lerp(posSpeed, Vector2.zero, (1f - inertiaPosOverflowValue) + getLerpFPSDelta((1f - inertiaPosOverflowValue), 0.16f));
                        break;
                    default:
                        break;
                }

                // Only enabled axes are written; with both flags false the clamped values are
                // discarded.
                if (canPositionX && canPositionY)
                    target.anchoredPosition = new Vector2(xPosition, yPosition);
                else if (!canPositionX && canPositionY)
                    target.anchoredPosition = new Vector2(target.anchoredPosition.x, yPosition);
                else if(canPositionX && !canPositionY)
                    target.anchoredPosition = new Vector2(xPosition, target.anchoredPosition.y);
            }

        }
  
    }

    Vector3 lastScale = Vector3.zero;
    /// <summary>
    /// x scale whose upward crossing fires OnStartZoom and downward crossing fires OnEndZoom;
    /// lastScale starts at zero, so a first frame above it fires OnStartZoom.
    /// </summary>
    public float startZoomEventScale = 1.1f;

    public void updateScale()
    {
        if (target != null && canScale)
        {
            if (inertiaScale && touchCount > 1)
            {
                scaleSpeedOld = target.localScale;
            }

            // Base scale times pinch ratio, e.g. base 2 and ratio 1.5 give 3.
            target.localScale = startTargetScale * scale;

            if (lastScale.x < startZoomEventScale)
                if (target.localScale.x > startZoomEventScale)
                {
                    if (OnStartZoom != null)
                        OnStartZoom.Invoke();
                }
            if (lastScale.x > startZoomEventScale)
                if (target.localScale.x < startZoomEventScale)
                    if (OnEndZoom != null)
                        OnEndZoom.Invoke();

            lastScale = target.localScale;

            // During a pinch the speed eases 80% per frame toward this frame's scale change.
            if (inertiaScale && touchCount > 1)
                scaleSpeed = Vector3.Lerp(scaleSpeed, target.localScale - scaleSpeedOld, 0.8f);

            if (inertiaScale && touchCount <= 1 && !scaleSpeed.Equals(Vector3.zero))
            {
                // After release the speed decays by 1 - inertiaScaleValue per frame and is added,
                // then scale is rebased; that rebase also zeroes zangle.
                scaleSpeed = Vector3.Lerp(scaleSpeed, Vector3.zero, 1f - Mathf.Clamp01(inertiaScaleValue));
                target.localScale += scaleSpeed;
                invalidateScale(false);

                if (scaleSpeed.magnitude < 0.01f)
                    scaleSpeed = Vector3.zero;
            }

            // Clamping tests x only and writes a uniform scale; it is skipped when minScale
            // exceeds maxScale.
            if (minMaxScale && minScale <= maxScale)
            {
                if (target.transform.localScale.x <= minScale)
                {
                    target.transform.localScale = new Vector3(minScale, minScale, minScale);
                    // scale is rewritten so base times scale equals the limit, e.g. base 2 and max
                    // 5 give 2.5, keeping updatePosition's pivot term in step.
                    scale = minScale / startTargetScale.x;
                    zooming = false;
                    scaleLock = true;
                }
                else
                   if (target.transform.localScale.x > maxScale)
                {
                    target.transform.localScale = new Vector3(maxScale, maxScale, maxScale);
                    scale = maxScale / startTargetScale.x;
                    zooming = true;
                    scaleLock = true;
                }
                else
                {
                    scaleLock = false;
                    zooming = true;
                }
            }
        }
    }

    bool zoomingModeEnabled;
    bool _zoomingModeEnabled;
    bool scaleLock;

    public void updateRotation()
    {
        if (target != null && canRotate)
        {
            if (inertiaRotation && touchCount > 1)
            {
                rotateSpeedOld = target.localRotation;
            }

            // Base rotation followed by the twist about z.
            target.localRotation = Quaternion.Euler(startTargetRotation) * Quaternion.Euler(new Vector3(0f, 0f, zangle));

            if (inertiaRotation && touchCount > 1)
                rotateSpeed = Quaternion.Slerp(rotateSpeed, target.localRotation * Quaternion.Inverse(rotateSpeedOld), 0.8f);

            if (inertiaRotation && touchCount <= 1 && !rotateSpeed.Equals(Quaternion.identity))
            {
                // After release the delta decays by 1 - inertiaRotValue, is applied and the
                // rotation is rebased; below 0.1 degrees it stops.
                rotateSpeed = Quaternion.Slerp(rotateSpeed, Quaternion.identity, 1f - Mathf.Clamp01(inertiaRotValue));
                target.localRotation *= rotateSpeed;
                invalidateRotation(false);

                if (Quaternion.Angle(rotateSpeed, Quaternion.identity) < 0.1f)
                    rotateSpeed = Quaternion.identity;
            }

            if (minMaxRotation && minAngle <= maxAngle)
            {
                // DeltaAngle maps the z angle into -180..180 before it is compared with the
                // limits.
                if (Mathf.DeltaAngle(0f, target.transform.localRotation.eulerAngles.z) < minAngle)
                    target.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, minAngle));
                else
                   if (Mathf.DeltaAngle(0f, target.transform.localRotation.eulerAngles.z) > maxAngle)
                    target.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, maxAngle));
            }
        }  
    }
}
