/*
 * Moves a bubble with hand-tuned physics. Each frame it adds gravity to the rigidbody velocity
 * unless the bubble is stopped, applies friction, eases the scale back toward the starting size
 * and plays out any collision squish. It reports itself to BubblesSystem when it falls too low,
 * stalls off screen or outlives a random lifetime. resetBubble starts that lifetime, and entering
 * a trigger restarts it and switches the layer.
 */
using UnityEngine;

public class BubbleParticle : MonoBehaviour {

	public Vector3 startingRadius;
	public GameObject bubbleViewArea;
	private Vector3 lastPosition, lastPositionQuick;
	private bool isStopped;
	/// <summary>
	/// These values are per-frame amounts, because Update adds or multiplies them into the velocity
	/// without Time.deltaTime.
	/// </summary>
	private float bubbleHasStoppedRange=0.01f, minCollisionVelocity=0.002f, genericSquishVelocity=0.05f, maxSquish=0.75f, minSquishVelocity=0.01f, startingVelocityVal=-0.25f, friction=0.98f, maxDistanceBubbleYBeforeConsiderKill=-3.5f;
	private float howOftenShouldWeCheckIfBubbleIsStopped=1;

	private int bubbleCollisionLayer=11;

	private float lastTimeCheck, squishVelocity, restoreBubbleScaleVelocity = 0.05f;
	private float bubbleSquishVelocityDecay = 0.98f;
	private Vector3 defaultGravity = new Vector3(0,-0.0075f,0);

	/// <summary>
	/// The value -1 means no lifetime has started, so Update skips the self-kill check until
	/// resetBubble or a trigger entry sets it.
	/// </summary>
	private float startedLife = -1;
	private float lifeTime;
	public float minLifeTime = 1;
	public float maxLifeTime=2.5f;

	public int coins;
	public int apples;
	public GameObject ed_explodeParticlePrefab;
	public void resetBubble()
	{
		setup ();
	}

	private void setup()
	{
		startedLife = Time.time;
		lifeTime = Random.Range (minLifeTime, maxLifeTime);
		GetComponent<Rigidbody>().velocity+=(Vector3.up*startingVelocityVal);
		lastTimeCheck=Time.time;
		startingRadius=transform.localScale;
		isStopped=false;
		coins=0;
		apples=0;
	}

	private void checkIfStopped()
	{
		// Compares against the position saved at the previous check, about one second earlier, not
		// the previous frame.
		if(Vector3.Distance(lastPosition,transform.position)<bubbleHasStoppedRange)
		{
			isStopped=true;
			Transform bubbleMesh = transform.FindChild ("hm_bubbble_mesh");
			if(!bubbleMesh.GetComponent<Renderer> ().isVisible && bubbleMesh.gameObject.activeInHierarchy)
			{
				BubblesSystem.onReportStuckOutOfScreenBubble(gameObject);
			}
			else if(!bubbleViewArea.GetComponent<Collider>().bounds.Contains(transform.position))
			{
				BubblesSystem.onReportStuckOutOfScreenBubble(gameObject);
			}
		}
		else
		{
			isStopped=false;
		}
		lastPosition=transform.position;
	}

	void Update()
	{
		if(!isStopped)
		{
			// Bubbles on layer 11, which is set on trigger entry, use the shared gravity from
			// BubblesSystem; others use defaultGravity.
			GetComponent<Rigidbody>().velocity+=gameObject.layer==bubbleCollisionLayer ? BubblesSystem.bubblesGravityVal : defaultGravity;
		}
		// Friction applies even while stopped, so velocity shrinks by 2% per frame; for example,
		// 1.0 becomes about 0.82 after ten frames.
		GetComponent<Rigidbody>().velocity*=friction;
		restoreScale();
		doSquish();

		if(this.transform.position.y < maxDistanceBubbleYBeforeConsiderKill )
		{
			BubblesSystem.onReportStuckOutOfScreenBubble(gameObject);
		}

		if(Time.time-lastTimeCheck>howOftenShouldWeCheckIfBubbleIsStopped)
		{
			checkIfStopped();
			lastTimeCheck=Time.time;
		}

		if (startedLife != -1)
		{
			if (startedLife + lifeTime < Time.time)
			{
				BubblesSystem.onReportBubbleSelfKill(gameObject);
			}
		}
	}

	void LateUpdate()
	{
		lastPositionQuick=transform.position;
	}

	void OnCollisionEnter(Collision coll)
	{
		// lastPositionQuick was saved in the previous LateUpdate, so this is the reverse of the
		// last frame's movement; reflecting it about the contact normal adds a bounce.
		Vector3 vel = lastPositionQuick - transform.position;
		if(vel.magnitude>minCollisionVelocity)
		{
			squishVelocity=genericSquishVelocity;
			GetComponent<Rigidbody>().velocity+=Vector3.Reflect(vel,coll.contacts[0].normal);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		startedLife = Time.time;
		gameObject.layer = bubbleCollisionLayer;
	}

	void restoreScale()
	{
		// A lerp factor of 0.05 closes 5% of the gap each frame; for example, scale 0.75 heading
		// toward 1 becomes 0.7625.
		float newScale= Mathf.Lerp(transform.localScale.x,startingRadius.x,restoreBubbleScaleVelocity);
		transform.localScale=new Vector3(newScale,newScale,newScale);
	}

	void doSquish()
	{
		if(squishVelocity==0)
		{
			return;
		}
		// With a starting scale of 1, a squish of 0.05 shrinks the bubble by 0.05 per frame and
		// decays by 0.98 each frame. It stops once the scale would reach 0.75 or the speed drops
		// below 0.01, while restoreScale, which runs first, pulls the scale back.
		float deltaSquish = (squishVelocity*startingRadius.x);
		if(transform.localScale.x-deltaSquish<=maxSquish*startingRadius.x)
		{
			squishVelocity=0;
			return;
		}
		else
		{
			float newScale = Mathf.Max(maxSquish*startingRadius.x,transform.localScale.x-deltaSquish);
			transform.localScale=new Vector3(newScale,newScale,newScale);
			squishVelocity*=bubbleSquishVelocityDecay;
			if(squishVelocity<minSquishVelocity)
			{
				squishVelocity=0;
			}
		}
	}

	public void doExplode()
	{
		// The spawned effect's AutoDestructParticles gets this bubble as its source, so the bubble
		// is reported to the bubble system when the effect ends.
		GameObject particlesPopped = Instantiate(ed_explodeParticlePrefab,transform.position,transform.rotation);
		var auto=particlesPopped.GetComponent<AutoDestructParticles>();
		auto.source = gameObject;
	}

}
