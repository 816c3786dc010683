using UnityEngine;

/// <summary>
/// Apple coin test.
/// </summary>
public class AppleCoinTest : MonoBehaviour {

    /// <summary>
    /// These references are only set in the Inspector and are not used yet.
    /// </summary>
    [SerializeField]
    RectTransform Apple;
    [SerializeField]
    RectTransform Coin;

	void Start () {
	
	}
	
	void Update () {
	
	}
}
