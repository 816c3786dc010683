/*
 * Animates a gem slot filling. Update scrolls the material's main texture offset down from 0.17 to
 * below zero while a sparkle object travels a path. When the path mover raises EndMotion, the
 * effect stops after animationStopDelay. StartAnimation resets the offset and the path location so
 * the effect can replay, and StopAnimation hides the sparkles.
 */
using UnityEngine;

public class GateGemFillEfect : MonoBehaviour {

	/// <summary>
	/// Starting vertical texture offset; at 0.1 per second the fill reaches zero after about 1.7 s.
	/// </summary>
	private const float INIT_VALUE = 0.17f;
	private const float FILL_COLOR_SPEED = 0.1f;
	private const float SPARKLES_MOVE_SPEED = 5f; // If we need more time for the sparkles path, it is better to change this value that the position duration in the Tween component
	
	[SerializeField] private GameObject _sparkleEffect;

	[SerializeField] private AudioSource sparklesSFX;
	[SerializeField] private float animationStopDelay = 1f;
	private WhiteCat.PathDriver _pathDriver;
	private GameObject _pathGO;
	private Renderer _myRenderer;
	/// <summary>
	/// True while the offset scrolls; cleared once the offset drops below zero or on stop.
	/// </summary>
	private bool _moving;
	private float _offset;

	// Use this for initialization
	void Start ()
	{
		_pathDriver = _sparkleEffect.GetComponent<WhiteCat.PathDriver>();
		_offset = INIT_VALUE;
		_myRenderer = GetComponent<Renderer>();
		_sparkleEffect.SetActive(false);

		_pathGO = _pathDriver.path.gameObject;
		_pathGO.SetActive(false);

		_sparkleEffect.GetComponent<MoveObjectAlongPath>().EndMotion += StopAnimationDelayed;
	}

	// Update is called once per frame
	void Update () 
	{
		if(_moving)
		{
			Vector2 offset = _myRenderer.material.GetTextureOffset("_MainTex");
			// The new offset is still applied on the frame it goes negative, so it ends up to one
			// frame's step below zero.
			_offset -= FILL_COLOR_SPEED * Time.deltaTime;
			if(_offset < 0)
			{
				_moving = false;
			}
			offset.y = _offset;
			_myRenderer.material.SetTextureOffset("_MainTex",offset);
		}
	}

	void OnDestroy()
	{
		_sparkleEffect.GetComponent<MoveObjectAlongPath>().EndMotion -= StopAnimationDelayed;

	}

	public void StartAnimation()
	{
		_offset = INIT_VALUE;

		_moving = true;
		// Rewinding the driver makes each replay start the sparkles from the beginning of the
		// path.
		_pathDriver.location = 0;
		_pathGO.SetActive(true);
		_sparkleEffect.GetComponent<MoveObjectAlongPath>().speed = SPARKLES_MOVE_SPEED;
		_sparkleEffect.SetActive(true);
		sparklesSFX.Play();
	}

	public void StopAnimation(GameObject sender)
	{
		_moving = false;
		_offset = INIT_VALUE;
		_sparkleEffect.SetActive(false);
	}
	private void StopAnimationDelayed(GameObject sender)
	{
		// The delay keeps the sparkles visible briefly after they reach the end of the path.
		Invoke("InvokedStopAnimation",animationStopDelay);
	}
	private void InvokedStopAnimation()
	{		
		StopAnimation(gameObject);
	}
}
