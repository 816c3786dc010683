using UnityEngine;

/// <summary>
/// The main screen's More button. The tutorial keeps it from appearing until the map step.
/// </summary>
public class MainMoreButton : MonoBehaviour
{
	public bool okayToAppear = true;
}
