/*
 * Tweens a RectTransform's anchored position, euler angles and scale, plus an Image color, between
 * start and end values set in the inspector. Each of these has its own enable flag. StartAnimation
 * drives UpdateValue with a 0-to-1 tween, or 1-to-0 when reversed, and toggles the activeOnStart
 * and activeOnEnd objects around it. shiftCallback moves the caller's callback earlier (negative)
 * or later (positive) than completion. SkipAnimation jumps to the end values and Reset to the
 * start values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class UIAnimationBox : MonoBehaviour
{
    public bool autoStart = false;
    /// <summary>
    /// When false, a forward run starts from the current transform and image values instead of the
    /// start fields.
    /// </summary>
    public bool resetOnPlay = true;

    public float time = 1.0f;
    /// <summary>
    /// Values other than 1 are passed to setRepeat.
    /// </summary>
    public int loopTime = 1;
    public int sequenceGroup = 0;

    public RectTransform cacheRectTransform;

    public bool anchoredPosition;
    public Vector2 startPos;
    public Vector2 endPos;


    public bool eulerAngles;
    public Vector3 startAng;
    public Vector3 endAng;


    public bool scale;
    public Vector3 startScale;
    public Vector3 endScale;

    public bool imageColor;
    public Image targetImage;
    public Color startColor;
    public Color endColor;


    public float delay = 0.0f;
    public bool pingPong = false;
    public LeanTweenType easingType = LeanTweenType.notUsed;
    public AnimationCurve easingCurve;
    public GameObject[] activeOnStart;
    public GameObject[] activeOnEnd;
    public float activeDelay = 0f;
    /// <summary>
    /// Negative values fire the callback that many seconds before the tween ends, or at once if the
    /// shift reaches the duration. Positive values fire it after completion; zero fires it on
    /// completion.
    /// </summary>
    public float shiftCallback = 0f;
    /// <summary>
    /// Set once a negative shift has scheduled the callback, so the completion handler does not
    /// call it again; only Reset clears it.
    /// </summary>
    private bool callbackShifted = false;

    private Tweener tweener;

    /// <summary>
    /// Interpolation origins captured when a run starts; UpdateValue blends from these toward the
    /// end fields.
    /// </summary>
    private Vector2 currentPos;
    private Vector3 currentAng;
    private Vector3 currentScale;
    private Color currentColor;

    public void StartAnimation(System.Action callback = null, bool reverse = false)
    {
        if (reverse)
        {
            startReverseAnimation(callback);
        } else
        {
            startAnimation(callback);
        }

    }

    public void StopAnimation()
    {
        if (tweener != null)
            tweener.cancel();
    }

    private void startAnimation(System.Action callback = null)
    {
        if (resetOnPlay)
        {
            currentPos = startPos;
            currentAng = startAng;
            currentScale = startScale;
            currentColor = startColor;
        }
        else
        {
            if (cacheRectTransform != null)
            {
                // Transform values are captured only when the rect exists, and the color only when
                // targetImage exists.
                currentPos = cacheRectTransform.anchoredPosition;
                currentAng = cacheRectTransform.localEulerAngles;
                currentScale = cacheRectTransform.localScale;
            }
            if (targetImage != null)
            {
                currentColor = targetImage.color;
            }

        }

        // Start objects are switched on before the tween is created.
        ActiveGameObject(activeOnStart, true);

        tweener = TweenBridge.value(this.gameObject, UpdateValue, 0f, 1f, time);

        if (loopTime != 1)
            tweener.setRepeat(loopTime);

        if (delay > 0f)
            tweener.setDelay(this.delay);

        if (pingPong)
            tweener.setLoopPingPong();

        if (easingType == LeanTweenType.animationCurve)
        {
            tweener.setEase(easingCurve);
        }
        else if (easingType != LeanTweenType.notUsed)
        {
            tweener.setEase(easingType);
        }


        if (shiftCallback < 0)
        {
            callbackShifted = true;
            // Example: time 1.0 with shiftCallback -0.3 schedules the callback at 0.7 s, while
            // -1.5 calls it immediately.
            if (this.time + shiftCallback > 0)
            {
                TweenBridge.delayedCall(this.time + shiftCallback, callback);
            } else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }

        tweener.setOnComplete(() =>
        {
            ActiveGameObject(activeOnEnd, true);
            if (!callbackShifted && callback != null)
            {
                // A positive shift such as 0.5 calls the callback half a second after completion.
                if (shiftCallback == 0)
                {
                    callback();
                }
                else
                {
                    TweenBridge.delayedCall(shiftCallback, callback);
                }
            }
        });



    }

    /// <summary>
    /// Always starts from the start fields regardless of resetOnPlay. No repeat or ping-pong is
    /// applied.
    /// </summary>
    private void startReverseAnimation(System.Action callback = null)
    {
        currentPos = startPos;
        currentAng = startAng;
        currentScale = startScale;
        currentColor = startColor;

        // Mirrors the forward run: end objects are hidden first and start objects when the tween
        // completes.
        ActiveGameObject(activeOnEnd, false);

        // t runs from 1 to 0, so UpdateValue moves from the end values back to the start fields.
        tweener = TweenBridge.value(this.gameObject, UpdateValue, 1f, 0f, time);

        if (delay > 0f)
            tweener.setDelay(this.delay);

        if (easingType == LeanTweenType.animationCurve)
        {
            tweener.setEase(easingCurve);
        }
        else if (easingType != LeanTweenType.notUsed)
        {
            tweener.setEase(easingType);
        }


        if (shiftCallback < 0)
        {
            callbackShifted = true;
            if (this.time + shiftCallback > 0)
            {
                TweenBridge.delayedCall(this.time + shiftCallback, callback);
            } else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }

        tweener.setOnComplete(() =>
        {
            ActiveGameObject(activeOnStart, false);
            if (!callbackShifted && callback != null)
            {
                if (shiftCallback == 0)
                {
                    callback();
                }
                else
                {
                    TweenBridge.delayedCall(shiftCallback, callback);
                }
            }
        });

    }

    public void ActiveGameObject(GameObject[] objectList, bool isActive)
    {
        // A null array throws; each entry is switched to isActive.
        foreach (GameObject goj in objectList)
        {
            goj.SetActive(isActive);
        }
    }

    void UpdateValue(float t)
    {
        if (anchoredPosition)
        {
            // Linear blend. With currentPos (0,0), endPos (100,0) and t 0.25, the position is
            // (25,0).
            cacheRectTransform.anchoredPosition = currentPos + (endPos - currentPos) * t;
        }

        if (eulerAngles)
        {
            cacheRectTransform.localEulerAngles = currentAng + (endAng - currentAng) * t;
        }

        if (scale)
        {
            cacheRectTransform.localScale = currentScale + (endScale - currentScale) * t;
        }

        if (imageColor)
        {
            // Color is blended per channel, alpha included.
            targetImage.color = currentColor * (1f - t) + endColor * t;
        }

    }

    void Awake()
    {
        if (cacheRectTransform == null)
        {
            // Falls back to this object's own RectTransform; on a non-UI object the cast leaves it
            // null.
            cacheRectTransform = this.transform as RectTransform;
        }
    }

    void Start()
    {
        if (autoStart)
        {
            // Runs forward with no callback.
            StartAnimation();
        }
    }

    public void SkipAnimation()
    {
        // Sets the enabled channels to their end values without cancelling a running tween.
        if (anchoredPosition)
        {
            cacheRectTransform.anchoredPosition = endPos;
        }

        if (eulerAngles)
        {
            cacheRectTransform.localEulerAngles = endAng;
        }

        if (scale)
        {
            cacheRectTransform.localScale = endScale;
        }

        if (imageColor)
        {
            targetImage.color = endColor;
        }

        ActiveGameObject(activeOnStart, true);
        ActiveGameObject(activeOnEnd, true);
    }

    public void Reset()
    {
        // Clearing the flag lets the next completion handler call its callback again.
        this.callbackShifted = false;
        if (anchoredPosition)
        {
            cacheRectTransform.anchoredPosition = startPos;
        }

        if (eulerAngles)
        {
            cacheRectTransform.localEulerAngles = startAng;
        }

        if (scale)
        {
            cacheRectTransform.localScale = startScale;
        }

        if (imageColor)
        {
            targetImage.color = startColor;
        }

        ActiveGameObject(activeOnStart, false);
        ActiveGameObject(activeOnEnd, false);
    }

}
