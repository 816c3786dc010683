/*
 * Draws one arc of a ring from three filled Images: the background and border span the segment's
 * share of the circle, and the fill shows progress inside that share. Initialize must run before
 * SetProgress, because maxValue scales the progress value.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleSegment : MonoBehaviour 
{
    public Color MainColor, BackgroundColor;
    public Image background, fill, border;

    /// <summary>
    /// Fraction of the full circle this segment covers, as set by Initialize.
    /// </summary>
    float maxValue;

    // Use this for initialization
    void Start() 
    {
        background.color = BackgroundColor;
        fill.color = MainColor;
        border.color = MainColor;
    }

    public void Reset()
    {
        fill.fillAmount = 0;
        background.fillAmount = maxValue;
        border.fillAmount = maxValue;
    }

    public void Initialize(float rotation, float max)
    {
        maxValue = max;
        // Example: max 0.25 gives 90 degrees, so the border image is turned -90 degrees about z.
        float degreesToFill = maxValue * 360f;

        border.transform.localRotation = Quaternion.Euler(0f, 0f, -degreesToFill);
        transform.rotation = Quaternion.Euler(0f, 0f, -rotation);

        Reset();
    }

    public float GetProgress()
    {
        return fill.fillAmount;
    }

    public void SetProgress(float progress)
    {
        // Progress 0..1 maps to 0..maxValue; for example, 0.5 with max 0.25 fills 0.125 of the
        // circle.
        fill.fillAmount = progress * maxValue;
    }
}
