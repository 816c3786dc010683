/*
 * Waits for its particle system to finish, checking every half second, then reports the source
 * object to the bubble system if one is set, and deactivates or destroys itself.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class AutoDestructParticles : MonoBehaviour
{

	public bool OnlyDeactivate=false;
	public GameObject source;

	void OnEnable()
	{
		StartCoroutine("CheckIfAlive");
	}

	IEnumerator CheckIfAlive()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.5f);
			// IsAlive(true) also counts child particle systems, so nested emitters keep the object
			// alive.
			if(!GetComponent<ParticleSystem>().IsAlive(true))
			{
				if(source != null){
					GlobalDispatcher.ui.bubbleSystem.onBubblePopAnimEnd(source);
				}
				if(OnlyDeactivate)
				{
					gameObject.SetActive(false);
				}
				else
				{
					Destroy(gameObject);
				}
				break;
			}
		}
	}
}
