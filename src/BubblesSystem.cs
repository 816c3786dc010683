/*
 * Spawns, places and pops reward bubbles held in a fixed pool of 15 objects. Award events from the
 * global dispatcher add to static queue counters. A 3-second coroutine, plus each coin award call,
 * runs checkSpawnBubbles, which activates pooled bubbles, fits them into free spots inside the
 * spawn box and hands out queued coin values and apples. A poke raycasts against the bubble layer
 * to start a pop, and the pop-animation-end event then calls popBubble, which shows the award,
 * destroys the object and, once nothing is queued or on screen, re-enables UI and poking. Wind and
 * device tilt are published as static vectors.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BubblesSystem : MonoBehaviour
{

						//====================ED SECTION
						private const int maxBubbles = 15;
						public GameObject ed_bubblePrefab;
						public GameObject ed_spawnBox;
						public Camera ed_camera;
						public GameObject ed_spawnParent;
						public GameObject ed_bubbleViewArea;



						//====================PUBlIC VARS
						public static int currentBubbleCount = 0;
						public static int totalPoppedBubbles = 0;
						public static int totalStuckBubbles = 0;
						public static int totalOnScreenPops = 0;


						public static int bubblesWaitingToGo = 0;
						public static int totalRequestedBubbles = 0;
						public static int totalAttemptedSpawn = 0;


						public static Vector3 wind = Vector3.zero;
						public static int bubbleMaxAwardBatch = 12;
						public static int bubbleMinAward = 8;
						public static Vector3 bubblesGravityVal = new Vector3(0, 1, 0);


						//==================PRIVATE VARS
						private int applesWaitingToGo = 0;					

						private List<int> valuesWaitingToGo = new List<int>();
						private GameObject[] bubblePool = new GameObject[maxBubbles];
						private int inputPriorityBubbles = 1;
						public static System.Action<GameObject> onReportStuckOutOfScreenBubble;
						public static System.Action<GameObject> onReportBubbleSelfKill;

						private int bubbleCollisionsLayer;
						private int bubbleCollisionsLayerMask;
						private float explosionRadiusEffect = 0.05f;
						private float explodePower = 0.14f;
						private float windMin = 0.001f;
						private float windMax = 0.01f;

						private float randomBubbleRadiusMax = .8f;
						private float randomBubbleRadiusMin = .5f;

						private float bubbleAccelerateMultiplier = 0.02f;
						private float bubbleAntiGravityValue = 0.5f;

						private bool applyWind = true;


	void Start()
	{

		// These and the two reports' subscriptions below are removed in OnDestroy.
		GlobalDispatcher.ui.bubbleSystem.onAwardBubbles += doAwardBubbles;
		GlobalDispatcher.ui.bubbleSystem.onAwardBubblesArray += doAwardBubblesArray;
		GlobalDispatcher.ui.bubbleSystem.onBubblePopAnimEnd += onBubblePopEndAnim;
		GlobalDispatcher.ui.bubbleSystem.awardAppleBubbles += doAwardAppleBubbles;


		// Both coroutines restart themselves after each wait, so spawning is checked every 3
		// seconds and wind changes every 5 seconds for the component's lifetime.
		StartCoroutine(startBubbleSpawnWait());
		StartCoroutine(startRandomWindChangeWait());
		onReportStuckOutOfScreenBubble += bubbleMightBeStuck;
		onReportBubbleSelfKill += bubbleSelfPopped;

		bubbleCollisionsLayer = LayerMask.NameToLayer("bubbleCollision");
		// Mask with only the bubble layer's bit set, so the poke raycast ignores colliders on
		// every other layer.
		bubbleCollisionsLayerMask = 1 << bubbleCollisionsLayer;

		// Both the start of a poke and its held-down positions raycast, so dragging across bubbles
		// pops each one touched.
		InputManager.listenToPoke(InputManager.pokeStartList, new InputReciever(inputPriorityBubbles, onStartPoke));
		InputManager.listenToPoke(InputManager.pokeDownPosList, new InputReciever(inputPriorityBubbles, onDownPosPoke));
	}

	void OnDestroy()
	{
		GlobalDispatcher.ui.bubbleSystem.onAwardBubbles -= doAwardBubbles;
		GlobalDispatcher.ui.bubbleSystem.onAwardBubblesArray -= doAwardBubblesArray;
		GlobalDispatcher.ui.bubbleSystem.onBubblePopAnimEnd -= onBubblePopEndAnim;
		GlobalDispatcher.ui.bubbleSystem.awardAppleBubbles -= doAwardAppleBubbles;
		onReportStuckOutOfScreenBubble -= bubbleMightBeStuck;
		onReportBubbleSelfKill -= bubbleSelfPopped;
	}
	void onStartPoke(InputVector2ValueObject inputObj)
	{
		doRayCastForBubblePop(inputObj);
	}
	void onDownPosPoke(InputVector2ValueObject inputObj)
	{
		doRayCastForBubblePop(inputObj);
	}

	void doRayCastForBubblePop(InputVector2ValueObject inputObj)
	{
		RaycastHit hit;
		Ray ray = ed_camera.ScreenPointToRay(inputObj.value);
		if (Physics.Raycast(ray, out hit, 1000.0f, bubbleCollisionsLayerMask))
		{
			if (hit.collider.gameObject.GetComponent<BubbleParticle>() != null)
			{
				// Set only when the hit object has a BubbleParticle; a miss or a hit on another
				// collider leaves the input untouched.
				inputObj.hasBeenBlocked = true;
				startBubblePop(hit.collider.gameObject);
			}
		}
	}

	void FixedUpdate()
	{
		// Tilt is scaled down, then its vertical part halved again: an acceleration of (0, -1, 0)
		// becomes (0, -0.02, 0), then (0, -0.01, 0).
		bubblesGravityVal = Input.acceleration * bubbleAccelerateMultiplier;
		bubblesGravityVal.y *= bubbleAntiGravityValue;
	}

	IEnumerator startRandomWindChangeWait()
	{
		yield return new WaitForSeconds(5);
		wind = Random.onUnitSphere * Random.Range(windMin, windMax);
		// A random direction with magnitude 0.001 to 0.01, its vertical part made non-negative so
		// wind never pushes bubbles downward.
		wind.y = Mathf.Abs(wind.y);
		
		StartCoroutine(startRandomWindChangeWait());		
	}

	IEnumerator startBubbleSpawnWait()
	{
		yield return  new WaitForSeconds(3f);
		checkSpawnBubbles();
		StartCoroutine(startBubbleSpawnWait());
	}

	void checkSpawnBubbles()
	{
		// Spawning waits while any active bubble still sits inside the spawn box, so new bubbles
		// are not dropped on top of old ones.
		bool gonnaSpawnWhenBubblesAreOutOfSpawnBox = checkBubblesInsideSpawnBox();
		if (gonnaSpawnWhenBubblesAreOutOfSpawnBox) { return; }		

		int slotsAvailable = maxBubbles - currentBubbleCount;
		if (slotsAvailable == 0) { return; }

		// With 12 bubbles out, 3 slots remain; if 5 are waiting, 3 spawn now and 2 stay queued for
		// a later check.
		int bubblesToSpawnNow = Mathf.Min(slotsAvailable, bubblesWaitingToGo);
		bubblesWaitingToGo = Mathf.Max(0, bubblesWaitingToGo - bubblesToSpawnNow);

		if (bubblesToSpawnNow > 0)
		{
			// Input is locked while bubbles are out; popBubble restores the UI and poking once the
			// queue and the screen are both empty.
			GlobalDispatcher.ui.global.disableUi();
			GlobalDispatcher.monster.to.disableInteraction();
			GlobalDispatcher.monster.to.disableRotation();
			GlobalDispatcher.monster.to.disablePoking();
		}

		totalAttemptedSpawn += bubblesToSpawnNow;

		for (int i = 0; i < bubblesToSpawnNow; i++)
		{	
			GameObject reusableBubble = getBubbleSlotFromPool();
			// Null means all 15 slots hold active bubbles, and this spawn is skipped.
			if (reusableBubble == null)
			{
				continue;
			}
			reusableBubble.layer = 9;
			reusableBubble.SetActive(true);
			positionInEmptySpaceAndFinish(reusableBubble);
			reusableBubble.GetComponent<BubbleParticle>().resetBubble();
			// Queued coin values are taken first-in first-out, one per spawned bubble.
			if (valuesWaitingToGo.Count > 0){
				int value = valuesWaitingToGo[0];
				valuesWaitingToGo.RemoveAt(0);
				reusableBubble.GetComponent<BubbleParticle>().coins = value;
			}
			// Apples go only to bubbles without coins, one apple per bubble.
			if (applesWaitingToGo > 0 && reusableBubble.GetComponent<BubbleParticle>().coins == 0){
				applesWaitingToGo--;
				reusableBubble.GetComponent<BubbleParticle>().apples = 1;
			}
		}
	}

	bool checkBubblesInsideSpawnBox()
	{
		for (int i = 0; i < maxBubbles; i++)
		{
			if (bubblePool[i] != null && bubblePool[i].activeInHierarchy)
			{
				if (ed_spawnBox.GetComponent<Collider>().bounds.Contains(bubblePool[i].transform.position))
				{
					return true;
				}
			}
		}
		return false;
	}

	void positionInEmptySpaceAndFinish(GameObject targetBubble)
	{
		BubbleParticle reusableParticleController = targetBubble.GetComponent<BubbleParticle>();
		Transform targetTransform = targetBubble.transform;
		Vector3 newScale;
		// The current scale is multiplied by a random factor from 0.5 to 0.8, so a unit-scale
		// prefab ends up between 0.5 and 0.8, and that scale is kept as startingRadius.
		targetTransform.localScale = newScale = targetTransform.localScale * Random.Range(randomBubbleRadiusMin, randomBubbleRadiusMax);
		reusableParticleController.startingRadius = newScale;
		
		targetBubble.GetComponent<BubbleParticle>().bubbleViewArea = ed_bubbleViewArea;
		// Placement finishes asynchronously, because fitting may need several retries.
		StartCoroutine(attemptFitBubble(targetBubble));
	}
	/// <summary>
	/// Tries random points within the spawn box's x and y bounds, at the box's own depth, every 0.1
	/// seconds until one is free. If the bubble is destroyed meanwhile, Unity's null comparison
	/// ends the loop and skips placement.
	/// </summary>
	IEnumerator attemptFitBubble(GameObject targetBubble)
	{
		bool fit = false;
		Vector3 testPosition = Vector3.zero;

		if (targetBubble != null)
		{
			while (fit == false)
			{
				testPosition = new Vector3(ed_spawnBox.transform.position.x + Random.Range(-ed_spawnBox.GetComponent<Collider>().bounds.extents.x, ed_spawnBox.GetComponent<Collider>().bounds.extents.x),
					ed_spawnBox.transform.position.y + Random.Range(-ed_spawnBox.GetComponent<Collider>().bounds.extents.y, ed_spawnBox.GetComponent<Collider>().bounds.extents.y),
					ed_spawnBox.transform.position.z);
				if (targetBubble != null)
				{
					fit = isGoodPosition(testPosition, targetBubble.transform.localScale.x, targetBubble);
				}
				if (fit == false)
				{
					if (targetBubble != null)
					{
						yield return new WaitForSeconds(0.1f);
					}
					else
					{
						break;
					}
				}
			}
			if (targetBubble != null)
			{
				targetBubble.transform.parent = ed_spawnParent.transform;
				targetBubble.transform.position = testPosition;
				// The mesh child is shown only once the bubble is placed, and startBubblePop
				// treats a visible mesh as "not yet popping".
				targetBubble.transform.FindChild("hm_bubbble_mesh").gameObject.SetActive(true);
			}
		}
		// The bubble is counted here, when fitting ends, not when it is taken from the pool.
		currentBubbleCount++;
	}
	/// <summary>
	/// Only the centre point is tested against the bounds of the other active bubbles. The target
	/// itself is excluded because its own collider may already cover the point.
	/// </summary>
	bool isGoodPosition(Vector3 pos, float radius, GameObject targetBubble)
	{
		for (int i = 0; i < maxBubbles; i++)
		{
			if (bubblePool[i] != null && bubblePool[i].activeInHierarchy && bubblePool[i] != targetBubble)
			{
			
				if (bubblePool[i].GetComponent<Collider>().bounds.Contains(pos))
				{
					return false;
				}	
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the first inactive bubble, or creates an instance in the first empty slot.
	/// </summary>
	GameObject getBubbleSlotFromPool()
	{
		for (int i = 0; i < maxBubbles; i++)
		{
			if (bubblePool[i] != null && !bubblePool[i].activeInHierarchy)
			{
				return bubblePool[i];
			}
			else if (bubblePool[i] == null)
			{
				// A slot whose object was destroyed by popBubble compares equal to null in Unity,
				// so it is refilled here with a new instance.
				bubblePool[i] = Instantiate(ed_bubblePrefab);
				return bubblePool[i];
			}
		}
		return null;
	}

	void doAwardAppleBubbles(int apples){
		// Nothing is spawned here; the next 3-second check picks up these bubbles.
		bubblesWaitingToGo += apples;
		applesWaitingToGo += apples;
	}
	void doAwardBubbles(int bubblesToSpawn)
	{
		bubblesWaitingToGo += bubblesToSpawn;
		totalRequestedBubbles += bubblesToSpawn;
		checkSpawnBubbles();
	}

	void doAwardBubblesArray(int[] bubblesWithCoins)
	{
		// Coin values are queued in array order and handed to bubbles in that order by
		// checkSpawnBubbles.
		for (int i = 0; i < bubblesWithCoins.Length; i++) {
			bubblesWaitingToGo ++;
			totalRequestedBubbles++;
			if (bubblesWithCoins[i] > 0){
				bubblesWaitingToGo ++;
				valuesWaitingToGo.Add(bubblesWithCoins[i]);
			}
		}
		checkSpawnBubbles();
	}

	public void startBubblePop(GameObject bubble)
	{
		Transform poppedBubble = bubble.transform.FindChild("hm_bubbble_mesh");
		// A hidden or missing mesh means the pop has already started, so repeated pokes and
		// self-kill reports are ignored.
		if (poppedBubble == null || !poppedBubble.gameObject.activeInHierarchy) { return; }
		totalOnScreenPops++;
		poppedBubble.gameObject.SetActive(false);
		bubble.GetComponent<BubbleParticle>().doExplode();
		SoundManager.Get().playSfx("BubblePop", SoundManager.Get().sfxVolume / 2, SoundInterruptType.DontCare);
		// The object itself stays active until the pop-animation-end event calls popBubble.
		explodeAddSomeVelocityToNeighbors(bubble.transform.position);
	}
	public void explodeAddSomeVelocityToNeighbors(Vector3 point)
	{
		for (int i = 0; i < maxBubbles; i++)
		{
			if (bubblePool[i] != null && bubblePool[i].activeInHierarchy)
			{
				// A neighbour of scale 0.6 within 0.65 of the point gets 0.14 added to its
				// velocity, pointing directly away. The popped bubble is at distance 0, and its
				// zero direction normalizes to zero, so its own velocity is unchanged.
				if (Vector3.Distance(bubblePool[i].transform.position, point) < bubblePool[i].transform.localScale.x + explosionRadiusEffect)
				{
					bubblePool[i].GetComponent<Rigidbody>().velocity +=
						(bubblePool[i].transform.position - point).normalized * explodePower;
				}
			}
		}
	}

	public void popBubble(GameObject bubble)
	{
		for (int i = 0; i < maxBubbles; i++)
		{
			// Matched by reference; an object not found in the pool is ignored.
			if (bubblePool[i] == bubble)
			{
				bubblePool[i].SetActive(false);
				currentBubbleCount--;
				totalPoppedBubbles++;
				int value = bubble.GetComponent<BubbleParticle>().coins;
				if (value > 0)
				{
					GlobalDispatcher.ui.bubbleSystem.showCoinAward(value, bubble.transform.position);
				}
				int apples = bubble.GetComponent<BubbleParticle>().apples;
				if (apples > 0){
					GlobalDispatcher.ui.bubbleSystem.showAppleAward(apples, bubble.transform.position);
				}
				// The slot keeps a destroyed reference, which getBubbleSlotFromPool later
				// replaces.
				Destroy(bubblePool[i]);
				// Runs once the last bubble is gone and none are queued.
				if (bubblesWaitingToGo < 1 && currentBubbleCount < 1)
				{
					GlobalDispatcher.ui.global.enableUi();
					GlobalDispatcher.monster.to.enablePoking();
					GlobalDispatcher.ui.bubbleSystem.noBubblesRemain();
				}
				break;
			}
		}
	}

	void bubbleSelfPopped(GameObject bubble)
	{		
		startBubblePop(bubble);
	}

	/// <summary>
	/// A stuck bubble's coins and apple are requeued and one more bubble is requested, then it is
	/// removed without awarding, so its value reappears in a fresh bubble.
	/// </summary>
	void bubbleMightBeStuck(GameObject bubble)
	{		
		int value = bubble.GetComponent<BubbleParticle>().coins;
		if (value > 0)
		{
			valuesWaitingToGo.Add(value);
		}
		bubble.GetComponent<BubbleParticle>().coins = 0;
		applesWaitingToGo += bubble.GetComponent<BubbleParticle>().apples;
		bubble.GetComponent<BubbleParticle>().apples = 0;

		bubblesWaitingToGo++;
		totalStuckBubbles++;
		Transform bubbleMesh = bubble.transform.FindChild("hm_bubbble_mesh");
		
		// Hidden before popBubble, so a pop requested on this object afterwards returns early.
		bubbleMesh.gameObject.SetActive(false);

		popBubble(bubble);
	}

	void onBubblePopEndAnim(GameObject bubbleAnimObject)
	{
		popBubble(bubbleAnimObject);
	}

	void Update()
	{
		if (applyWind)
		{
			for (int i = 0; i < maxBubbles; i++)
			{
				// Wind is added every frame, so a bubble's velocity keeps growing in the wind
				// direction while the wind vector stays the same. Only bubbles on the collision
				// layer are affected.
				if (bubblePool[i] != null && bubblePool[i].activeInHierarchy && bubblePool[i].layer == bubbleCollisionsLayer)
				{
					bubblePool[i].GetComponent<Rigidbody>().velocity += wind;
				}
			}
		}
	}
}
