/*
 * Handles a door through a single gate Transform. Init caches its Animator, the show and hide
 * methods toggle its active state, and OpenDoor sets the Open parameter. It also maps each Gate to
 * the World it belongs to.
 */
using UnityEngine;

public class GateController : MonoBehaviour {

	[SerializeField] private Transform _gateTransform;

	private Animator _animator;

	// Use this for initialization
	void Start () {
		Init();
	}

	// Update is called once per frame
	void Update () {

	}

	public void Init()
	{
		// Without a transform, _animator stays unset, and OpenDoor relies on Init having found it.
		if (_gateTransform != null)
		{
			_animator = _gateTransform.gameObject.GetComponent<Animator>();
		}
		else 
		{
			Debug.LogError("Door Controller: Door couldn't be initialized, missing transform");
		}
	}

	/// <summary>
	/// pParent is not used; the pose matches the one in GateActionsController.SetPosition.
	/// </summary>
	public void SetPosition(Transform pParent)
	{
		if (_gateTransform != null) {
			_gateTransform.position = new Vector3 (0,-5.1f, 10.5f);
			_gateTransform.rotation = Quaternion.Euler(0f, 180f, 0f);
		}
			
	}

	public void ShowDoor()
	{
		_gateTransform.gameObject.SetActive(true);
	}

	private void HideDoor()
	{
		_gateTransform.gameObject.SetActive(false);
	}

	public void OpenDoor()
	{
		_animator.SetBool("Open", true);
	}

	/// <summary>
	/// Both AlienCity gates map to the single AlienCity world, which is also returned for any
	/// unlisted value.
	/// </summary>
	public static World GetWorldForGate(Gate gate)
	{
		switch(gate)
		{
			case Gate.IceWorld:
				return World.IceWorld;
			case Gate.FruitForest:
				return World.FruitForest;
			case Gate.DinoBeach:
				return World.DinoBeach;
			case Gate.AlienCity1:
			case Gate.AlienCity2:
				return World.AlienCity;
		}

		return World.AlienCity;
	}
}
