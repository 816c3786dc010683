using UnityEngine;

/// <summary>
/// Base of the step meter buttons on the main screen.
/// </summary>
public class StepMeterButton : MonoBehaviour
{
	/// <summary>
	/// Seconds a meter takes to slide to a new value.
	/// </summary>
	[SerializeField]
	protected float FillTweenDuration = 1f;
}
