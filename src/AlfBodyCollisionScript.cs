/*
 * Fires an animation trigger on the parent Animator when something enters this trigger collider or
 * when an object tagged "apple" hits this body. A hitting apple is either deactivated or stopped
 * dead, and a flag on its ApplePhysicsScript limits each apple to one collision-fired trigger.
 */
using UnityEngine;

/// <summary>
/// Alf body collision script.
/// </summary>
public class AlfBodyCollisionScript : MonoBehaviour {

    public string AnimationTrigger = string.Empty;
    public bool DisappearApple;

    private ParticleSystem HitParticles;
    private Animator alfimator;

    void Start(){
        // GetComponentInParent also checks this object itself; if no Animator is found, both
        // handlers skip the trigger.
        alfimator = GetComponentInParent<Animator>();
    }

    void OnTriggerEnter(Collider collider){
      if(alfimator != null && AnimationTrigger != string.Empty)
        alfimator.SetTrigger(AnimationTrigger);
    }

    void OnCollisionEnter(Collision collisionObject){
        if(collisionObject.gameObject.tag=="apple"){
            var physicsScript = collisionObject.gameObject.GetComponent<ApplePhysicsScript>();
            if (DisappearApple)
                collisionObject.gameObject.SetActive(false);
            else {
                Rigidbody rb = collisionObject.gameObject.GetComponent<Rigidbody>();
                rb.velocity = Vector3.zero;
            }

            if (AnimationTrigger != string.Empty && alfimator != null && !physicsScript.triggeredAnimation){
                // The flag is set before firing, so a later collision from the same apple, such as
                // a second bounce, does not retrigger.
                physicsScript.triggeredAnimation = true;
                alfimator.SetTrigger(AnimationTrigger);
            }
        }
    }
}
