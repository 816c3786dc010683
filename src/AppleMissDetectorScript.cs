using UnityEngine;

public class AppleMissDetectorScript : MonoBehaviour
{
	public GameObject MissPrefab;
	
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}
	
	/// <summary>
	/// Every apple entering this trigger instantiates a MissPrefab. Only apples that have not
	/// already hit the target get the MISS display and AppleMissedTarget.
	/// </summary>
	void OnTriggerEnter(Collider collider)
	{
		//Get the collider's game object
		GameObject colliderObject = collider.gameObject;
		if(colliderObject.tag == "apple")
		{
			Debug.Log ("Miss!");
			GameObject missSprite = GameObject.Instantiate(MissPrefab);
			FadingScoreScript missSpriteScript = missSprite.GetComponent<FadingScoreScript>();
			// Assumes every object tagged "apple" carries ApplePhysicsScript.
			ApplePhysicsScript applePhysics = colliderObject.GetComponent<ApplePhysicsScript>();
			
			if(!applePhysics.hitTarget)
			{
				Vector3 missPos = collider.ClosestPointOnBounds(collider.gameObject.transform.position);
				missSpriteScript.gameObject.transform.position = missPos;
				missSpriteScript.ScoreDisplay.text = "MISS!";
				missSpriteScript.gameObject.SetActive(true);
				missSpriteScript.StartFade();
				applePhysics.AppleMissedTarget(missPos);
			}
		}
	}
}
