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
	/// Only apples that have not already hit the target get a MissPrefab with the MISS display and
	/// AppleMissedTarget.
	/// </summary>
	void OnTriggerEnter(Collider collider)
	{
		//Get the collider's game object
		GameObject colliderObject = collider.gameObject;
		if(colliderObject.tag == "apple")
		{
			Debug.Log ("Miss!");
			// Assumes every object tagged "apple" carries ApplePhysicsScript.
			ApplePhysicsScript applePhysics = colliderObject.GetComponent<ApplePhysicsScript>();
			
			if(!applePhysics.hitTarget)
			{
				GameObject missSprite = GameObject.Instantiate(MissPrefab);
				FadingScoreScript missSpriteScript = missSprite.GetComponent<FadingScoreScript>();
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
