/*
 * Drags a RectTransform with one or two fingers, lets it glide after release, and springs it back
 * inside a viewport; it also keeps a scrollbar in step and switches off raycasts on a CanvasGroup
 * while scrolling. Each Update first runs updateInput, which turns touches into a screen-pixel
 * offset from the touch start point. Then updatePosition applies that offset to the position the
 * target had at touch start. invalidateOffset is shared by both: it zeroes the offset and rebases
 * the start position onto wherever the target now sits. getLerpFPSDelta adds to each per-frame
 * lerp factor when frames run longer than 16 ms.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Profiling;
using UnityEngine.Events;

public class ScrollController : MonoBehaviour {
    /// <summary>
    /// Overwritten in Start with the screen DPI divided by 295; it scales blockThreshold so the
    /// drag distance needed to block taps is alike across screens.
    /// </summary>
    public float 
        dpiFactor = 1;

    /// <summary>
    /// Canvas units per screen pixel, recomputed in Start and reset; for example 1334 / 667 = 2, so
    /// a 100 px finger move shifts the target 200 units.
    /// </summary>
    [HideInInspector]
    public float screenScale = 1;

    public float canvasHeight = 1334;

    public Scrollbar scrollBar;

    /// <summary>
    /// Milliseconds the main thread sleeps at the start of each Update; 0 skips the sleep.
    /// </summary>
    [Range(0,100)]
    public int sleepTime;

    /// <summary>
    /// Finger (or two-finger midpoint) displacement in screen pixels from startPosition, rebuilt
    /// each frame by updateInput.
    /// </summary>
    public Vector2
        offset = Vector2.zero;

    Vector2
        startPosition = Vector2.zero,
        startScaleOffset = Vector2.zero,
        rotationVector = Vector2.up,
        startRotationVector = Vector2.up,
        startTargetPosition = Vector2.zero;

    [Header ("MAIN")]
    public RectTransform hitArea;

    public bool useEventSystemInHittest;

    int touchCount = 0;

    public RectTransform target;

    float startDistance = 0;

    [Header ("TRANSFORM PROPERTIES")]
    public bool freezPosition = false;

    public bool
        invertOffset = false,
        canPosition = true,
        canPositionX = false,
        canPositionY = true;

    [Range(1, 300)]
    public float blockThreshold = 30;

    [Range(1, 100)]
    public float
        blockSpeedThreshold = 30,
        blockStartSpeedThreshold = 15;

    [Header ("BLOCK_RAYCAST")]
    public CanvasGroup blockGroup;

    [Header ("INERTIA")]
    public bool inertiaPosition = true;

    [Range(0, 1)]
    public float
        inertiaPosValue = .98f,
        inertiaSpeedMoreValue = .99f,
        inertiaPosOverflowValue = .8f,
        inertiaSpeedLessValue = .75f,
        inertiaScaleValue = .8f,
        inertiaRotValue = .8f;

    [Header ("BOUNCES")]
    public bool bouncePosition = true;

    public RectTransform viewport;

    /// <summary>
    /// posSpeed is the per-frame velocity in canvas units used for the glide after release;
    /// fingerSpeed is the target's movement this frame and oldfingerSpeed is that value from the
    /// previous frame.
    /// </summary>
    Vector2
        posSpeed = Vector2.zero,
        fingerSpeed = Vector2.zero,
        oldfingerSpeed = Vector2.zero;

    public Vector2 inertedFingerSpeed = Vector2.zero;

    public UnityEvent OnScroll;
    public float OnScrollThreshold = 1.0f;

    public GameObject blockText;

    /// <summary>
    /// Returns the amount to add to a per-frame lerp factor so that a long frame catches up with
    /// several 16 ms steps; a frame of 16 ms or less adds nothing.
    /// </summary>
    public static float getLerpFPSDelta(float power, float fixedDeltaTime = 0.016f) {
        float lastFramesDelta = 0;
        float nextFramesDelta = 0;
        // Counts down in steps of 16 ms, and a fractional last step is weighted by its fraction.
        // At 32 ms with power 0.02: step 1 adds 0.02, step 2 adds 0.98 * 0.02; subtracting the
        // first step gives 0.0196.
        for (float index = Time.deltaTime / fixedDeltaTime; index > 0; index--) {
            nextFramesDelta = (1 - nextFramesDelta) * power;

            if (index < 1) {
                nextFramesDelta *= index;
            }

            lastFramesDelta += nextFramesDelta;
        }

        return Mathf.Max(0, lastFramesDelta - power);
    }

    void Start () {
        screenScale = canvasHeight / Screen.height;
        // A DPI of 0 (unknown) is treated as 300, giving about 1.02.
        dpiFactor   = (Screen.dpi == 0 ? 300 : Screen.dpi) / 295;
    }

    // Update is called once per frame
    void Update () {
        if (sleepTime > 0)
            Thread.Sleep (sleepTime);

        // Input must run first so updatePosition sees this frame's offset.
        updateInput ();
        updatePosition ();
    }

    Vector2
        fpos    = Vector2.zero,
        fpos1   = Vector2.zero,
        fpos2   = Vector2.zero,
        p1      = Vector2.zero,
        p2      = Vector2.zero;


    /// <summary>
    /// Returns whether a screen point may start a drag. With the EventSystem option on and raycasts
    /// not blocked, it passes when nothing is hit, when the target itself is hit, or when the top
    /// hit lies under the target. In every other case it only checks that the point is inside
    /// hitArea, and it passes when hitArea is unset.
    /// </summary>
    public bool hitTest(Vector2 hit) {
        if (useEventSystemInHittest && blockGroup.blocksRaycasts && EventSystem.current != null) {
            PointerEventData ped = new PointerEventData (EventSystem.current);
            ped.position = hit;
            List<RaycastResult> rrList = new List<RaycastResult> ();
            EventSystem.current.RaycastAll (ped, rrList);

            // Walks up the parents of the topmost hit; reaching the root without meeting the
            // target means another element is on top.
            if (rrList.Count > 0 && rrList [0].gameObject != target.gameObject) {
                Transform parent = rrList [0].gameObject.transform.parent;
                while (parent != null) {
                    if (parent == target.transform)
                        return true;
                    parent = parent.parent;
                }
                return false;
            }
            return true;
        } else {
            if (hitArea == null)
                return true;
            return RectTransformUtility.RectangleContainsScreenPoint (hitArea, hit);
        }
    }

    void OnEnable() {
        if (OnScroll != null)
            OnScroll.Invoke ();
    }

    /// <summary>
    /// Snaps the target to the origin, keeping the depth as the parent's absolute local z, and
    /// clears rotation, scale and glide speed.
    /// </summary>
    public void reset() {
        screenScale = canvasHeight / Screen.height;

        if (target != null) {
            target.anchoredPosition3D = new Vector3 (0, 0, Mathf.Abs (target.transform.parent.localPosition.z));
            target.localRotation = Quaternion.identity;
            target.localScale = Vector3.one;
        }

        invalidateOffset (true);
    }

    /// <summary>
    /// Rebasing startTargetPosition on the current position lets later offsets build on it, so a
    /// new drag or a glide frame never jumps the target back.
    /// </summary>
    public void invalidateOffset(bool andSpeed = true) {
        if (andSpeed)
            posSpeed = Vector2.zero;
        offset = Vector2.zero;
        startPosition = Vector2.zero;
        if (target != null)
            startTargetPosition = target.anchoredPosition;


    }

    private bool backToZoom     = false;

    private Vector3 tmpPosition = Vector3.zero;

    public void updateInput() {
        if (Input.touchCount > 0) {
            p1 = Input.GetTouch (0).position;
            if (Input.touchCount > 1)
                p2 = Input.GetTouch (1).position;


            // The hit test runs only when the finger count changes. On a miss, touchCount is left
            // as it was, so the test repeats on each following frame, and the offset stays
            // unchanged until a point passes.
            if (touchCount != Input.touchCount) {   //touch began/ended

                if (hitArea != null) {
                    if (Input.touchCount > 1) {
                        if (!hitTest ((p1 + p2) * .5f))
                            return;
                    } else {
                        if (!hitTest (p1))
                            return;
                    }
                }
                // Speed is kept here (false), so a finger landing mid-glide keeps posSpeed until
                // updatePosition replaces it with the smoothed finger speed.
                invalidateOffset (false);
                touchCount = Input.touchCount;
                if (touchCount > 1) {   //if currently new finger touch

                    Vector2 p = (p1 + p2) * .5f;
                    // Records the pinch midpoint in the parent's local space relative to the
                    // target, together with the finger direction and distance at pinch start.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle (target.parent as RectTransform, p, null, out startScaleOffset);
                    startScaleOffset -= target.anchoredPosition;

                    startRotationVector = Input.GetTouch (0).position - Input.GetTouch (1).position;
                    startRotationVector.Normalize ();

                    startPosition = p;

                    startDistance = Vector2.Distance (p1, p2);

                } else {
                    startPosition = p1;
                }
                // Clearing the speeds stops the jump to the new start point from counting as
                // finger motion.
                fingerSpeed     = Vector2.zero;
                inertedFingerSpeed = Vector2.zero;
                oldfingerSpeed  = Vector2.zero;
            }

            if (Input.touchCount > 1) {
                offset = (p1 + p2) * .5f - startPosition;
                rotationVector = (p1 - p2);
                rotationVector.Normalize ();
            } else {
                offset = p1 - startPosition;
            }
        } else {

            // With no touches the offset is zeroed every frame, so updatePosition's base position
            // follows the gliding target.
            if (touchCount > 0) {
                touchCount = 0;
                invalidateOffset (false);
            } else {
                invalidateOffset (false);
            }
        }
    }

    float currentSpeed      = 0.0f;
    Vector2 oldPosition     = Vector2.zero;
    Vector2 lastOffset      = Vector2.zero;

    /// <summary>
    /// Moves the target from the offset, then smooths the speed and runs the glide, toggles raycast
    /// blocking, and springs the target back into the viewport. After that it fires OnScroll and
    /// updates the scrollbar; those steps run even when canPosition is off.
    /// </summary>
    public void updatePosition() {

        if (target != null && canPosition) {
            float
                inertiaFrameValue = (1 - inertiaPosValue),
                lerpFPSDelta = getLerpFPSDelta (inertiaFrameValue, 0.016f);

            // After release the offset is zero, so this is simply the current position and the
            // glide below does the moving.
            tmpPosition     = startTargetPosition + (freezPosition ? Vector2.zero : offset * screenScale * (invertOffset ? -1 : 1));
            fingerSpeed     = target.anchoredPosition;
            // If exactly one axis flag is set, only that axis moves. If the flags are equal, both
            // axes take tmpPosition.
            if (canPositionX != canPositionY) {
                target.anchoredPosition = canPositionX? new Vector2(tmpPosition.x, target.anchoredPosition.y):new Vector2(target.anchoredPosition.x, tmpPosition.y); 
            } else {
                target.anchoredPosition = tmpPosition;
            }
            // The target's displacement this frame, in canvas units.
            fingerSpeed     = target.anchoredPosition - fingerSpeed;

            // Smoothing is asymmetric. While slowing, the smoothed speed moves 25% of the way to
            // the finger speed per 16 ms frame with the default 0.75. While speeding up it moves
            // only 1% with the default 0.99, so a brief jerk does not launch a long glide.
            if (fingerSpeed.magnitude <= oldfingerSpeed.magnitude) {
                inertedFingerSpeed = Vector2.Lerp (inertedFingerSpeed, fingerSpeed, 1 - inertiaSpeedLessValue + getLerpFPSDelta (1 - inertiaSpeedLessValue));
            } else {
                inertedFingerSpeed = Vector2.Lerp (inertedFingerSpeed, fingerSpeed, 1 - inertiaSpeedMoreValue + getLerpFPSDelta (1 - inertiaSpeedMoreValue));
            }
            oldfingerSpeed  = fingerSpeed;

            if (inertiaPosition && touchCount != 0)
                posSpeed = inertedFingerSpeed;

            // The glide decays posSpeed by 1 - inertiaPosValue per 16 ms frame. With the default
            // 0.98, a speed of 20 becomes 19.6, and it is cut to zero once below 0.1.
            if (inertiaPosition && touchCount == 0 && !posSpeed.Equals (Vector2.zero)) {

                posSpeed    = Vector2.Lerp (posSpeed, Vector2.zero, inertiaFrameValue + lerpFPSDelta);
                if (canPositionX != canPositionY) {
                    target.anchoredPosition += canPositionX? new Vector2(posSpeed.x,0):new Vector2(0,posSpeed.y);
                } else {
                    target.anchoredPosition += posSpeed;
                }
                // Rebases the start position so the next frame's tmpPosition does not undo the
                // glide step.
                invalidateOffset (false);
                if (posSpeed.magnitude < .1f)
                    posSpeed = Vector2.zero;
            }

            // While a finger is down, raycasts are switched off once the drag passes
            // blockThreshold * dpiFactor pixels or the speed passes blockStartSpeedThreshold; they
            // stay off until release. After release they stay off while the glide is faster than
            // blockSpeedThreshold, and come back on once it is at or below that speed.
            if (touchCount != 0) {
                if (offset.magnitude > blockThreshold * dpiFactor || posSpeed.magnitude > blockStartSpeedThreshold)
                    blockGroup.blocksRaycasts   = false;
            } else if (posSpeed.magnitude > blockSpeedThreshold && blockGroup.blocksRaycasts) {
                blockGroup.blocksRaycasts       = false;
            } else if (posSpeed.magnitude <= blockSpeedThreshold) {
                blockGroup.blocksRaycasts       = true;
            }

            // Springs back only after release. Each state pulls one axis toward a limit by 1 -
            // inertiaPosOverflowValue per 16 ms frame: with the default 0.8, a 100-unit overshoot
            // shrinks to 80.
            if (bouncePosition && viewport != null && touchCount == 0) {
                float 
                    resPosX = target.anchoredPosition.x,
                    resPosY = target.anchoredPosition.y;

                // Sizes include localScale, so a scaled target is bounded by its visible size.
                Vector2 conSize = new Vector2 (target.rect.width * target.localScale.x, target.rect.height * target.localScale.y);
                Vector2 winSize = new Vector2 (viewport.rect.width * viewport.localScale.x, viewport.rect.height * viewport.localScale.y);

                int
                    xBounceState = -1,
                    yBounceState = -1;

                // X states: 2 means the content is narrower than the window, so it is centred on
                // the viewport's x. 3 and 4 mean an edge has passed the window's limit, and the
                // content is pulled back to it. These x tests do not use the pivots.
                if (conSize.x < winSize.x) {
                    xBounceState = 2;
                } else if (target.anchoredPosition.x - conSize.x > viewport.anchoredPosition.x - winSize.x) {
                    xBounceState = 3;
                } else if (target.anchoredPosition.x + conSize.x < viewport.anchoredPosition.x + winSize.x) {
                    xBounceState = 4;
                }

                // Y states use the pivots to find the edges. State 4 means the content's top is
                // below the window's top, and the tops are aligned. State 3 means the content's
                // bottom is above the window's bottom, and the bottoms are aligned. The top is
                // tested first.
                if (conSize.y < winSize.y) {
                    yBounceState = 2;
                } else if (target.anchoredPosition.y + conSize.y * (1 - target.pivot.y) < viewport.anchoredPosition.y + winSize.y * (1 - viewport.pivot.y)) {
                    yBounceState = 4;
                } else if (target.anchoredPosition.y - conSize.y * target.pivot.y > viewport.anchoredPosition.y - winSize.y * viewport.pivot.y) {
                    yBounceState = 3;
                }
                switch (xBounceState) {

                case 2:
                    resPosX = Mathf.Lerp (resPosX, viewport.anchoredPosition.x, 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    break;

                case 3:
                    resPosX = Mathf.Lerp (resPosX, viewport.anchoredPosition.x - winSize.x + conSize.x, 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    break;

                case 4:
                    resPosX = Mathf.Lerp (resPosX, viewport.anchoredPosition.x + winSize.x - conSize.x, 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    break;
                }

                switch (yBounceState) {

                case 2:
                    resPosY = Mathf.Lerp (resPosY, viewport.anchoredPosition.y, 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    // On the y axis the bounce also damps the glide speed at the same rate, so a
                    // fling does not keep pushing past the edge.
                    if (!posSpeed.Equals (Vector2.zero))
                        posSpeed = Vector2.Lerp (posSpeed, Vector2.zero, 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    break;

                case 3:
                    resPosY = Mathf.Lerp (resPosY, viewport.anchoredPosition.y - winSize.y * viewport.pivot.y + conSize.y * target.pivot.y, 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    if (!posSpeed.Equals (Vector2.zero))
                        posSpeed = Vector2.Lerp (posSpeed, Vector2.zero, 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    break;

                case 4:
                    resPosY = Mathf.Lerp (resPosY, viewport.anchoredPosition.y + winSize.y * (1 - viewport.pivot.y) - conSize.y * (1 - target.pivot.y), 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    if (!posSpeed.Equals (Vector2.zero))
                        posSpeed = Vector2.Lerp (posSpeed, Vector2.zero, 1 - inertiaPosOverflowValue + getLerpFPSDelta (1 - inertiaPosOverflowValue, 0.016f));
                    break;
                }
                // Writes back only the axes that may move; with both flags off, the bounce result
                // is dropped.
                if(canPositionX && canPositionY)
                    target.anchoredPosition = new Vector2 (resPosX, resPosY);
                if (!canPositionX && canPositionY)
                    target.anchoredPosition = new Vector2 (target.anchoredPosition.x, resPosY);
                if (canPositionX && !canPositionY)
                    target.anchoredPosition = new Vector2 (resPosX, target.anchoredPosition.y);
            }

        }

        if (target == null)
            return;

        // OnScroll fires on any frame in which the target moved, including moves made by the glide
        // and the spring-back.
        currentSpeed        = (target.anchoredPosition - this.oldPosition).magnitude;
        this.oldPosition    = target.anchoredPosition;

        if (currentSpeed > 0.0f && OnScroll != null)
            OnScroll.Invoke ();

        if (scrollBar != null && viewport != null) {
            // With content 2000 tall, viewport 1000 and y = 500, the value is 1 - 500 / 1000 =
            // 0.5, and y = 0 gives 1. The size is 0.5 here and never drops below 0.05.
            scrollBar.value = 1 - target.anchoredPosition.y / (target.rect.height - viewport.rect.height);
            scrollBar.size = Mathf.Max(0.05f, viewport.rect.height / target.rect.height);
            // The bar is hidden while the viewport shows over 90% of the content.
            if (scrollBar.size > 0.9f) {
                if (scrollBar.gameObject.activeSelf)
                    scrollBar.gameObject.SetActive (false);
            } else {
                if (!scrollBar.gameObject.activeSelf)
                    scrollBar.gameObject.SetActive (true);
            }
        }
    }
}
