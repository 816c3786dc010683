using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A ring filled to a fraction: the ring behind takes the base colour, the filled arc the highlight.
/// </summary>
public class RadialDisplayScript : MonoBehaviour
{
	public Image Background;
	public Image Fill;

	/// <summary>
	/// value is a fraction, 0 to 1; more than 1 shows a full ring.
	/// </summary>
	public void SetDisplayValue(float value, Color baseColor, Color highlightColor)
	{
		Background.color = baseColor;
		Fill.color = highlightColor;
		Fill.fillAmount = Mathf.Clamp01(value);
	}
}
