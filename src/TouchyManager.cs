using UnityEngine;

/// <summary>
/// The apple game's touch settings: whether throws are allowed now and the apple prefab to throw.
/// The game turns its object off while no apples are left.
/// </summary>
public class TouchyManager : SA_Singleton<TouchyManager>
{
	public bool AllowThrows { get; set; }

	public GameObject SpawnObject { get; set; }
}
