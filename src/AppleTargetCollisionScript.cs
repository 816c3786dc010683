using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scores apple hits on a ringed target. Value depends on XY distance from the target image's
/// centre and the angle measured from straight up.
/// </summary>
public class AppleTargetCollisionScript : MonoBehaviour
{
    public int Score;
    public AppleMiniGame GameController;
    public float BullseyeRadius;
    public float MidRingRadius;
    public float OuterRingRadius;
    public GameObject ScoreSpritePrefab;
    public GameObject ParticlePrefab;
    public GameObject TargetImage;
    public GameObject Reticle;

    //List to keep track of holes so we can destroy them with the target
    private List<GameObject> decals = new List<GameObject>();
    private ParticleSystem HitParticles;
    private SpriteRenderer TargetImageRenderer;

    void Start()
    {
        // One particle system is shared by all hits; each hit moves it before Play.
        GameObject particleEffect = GameObject.Instantiate( ParticlePrefab );
        HitParticles = particleEffect.GetComponent<ParticleSystem>();
        TargetImageRenderer = TargetImage.GetComponent<SpriteRenderer>();
    }

    void Update()
    {
    }

    void OnDisable()
    {
        //Destroy any holes in the target when it disapears
        foreach ( GameObject decal in decals )
            GameObject.Destroy( decal );
    }

    void OnTriggerEnter( Collider appleCollider )
    {
        if ( appleCollider.gameObject.tag != "apple" )
            return;

        ApplePhysicsScript appleObject = appleCollider.gameObject.GetComponent<ApplePhysicsScript>();

        if ( appleObject == null )
			return;

        //Tell the apple that it has hit the target
        appleObject.AppleHitTarget();

        Vector3 hitPoint = appleCollider.ClosestPointOnBounds( appleCollider.gameObject.transform.position );

        //Place the score slightly in front of the target
        hitPoint.z = TargetImageRenderer.bounds.center.z - 0.32f;

        Vector2 hitPoint2D = hitPoint;

        Vector2 targetPos = TargetImageRenderer.bounds.center;

        // Z is dropped when converting to Vector2, so scoring only looks at the target's XY plane.
        Vector2 normDif = (hitPoint2D - targetPos);

        float hitDistance = normDif.magnitude;

        //Figure out if the angle off of center was left or right
        float leftRight = Vector2.Dot( normDif.normalized, Vector2.right ) > 0 ? 1 : -1;

        //Can be positive or negative
        int ringValue = 0;
        //Up is towards 0 angle, down is towards 180 angle.
        float upDownAngle = Vector2.Angle( normDif, Vector2.up ) * leftRight;

        // Order matters. The bullseye wins at any angle. The mid-ring check then applies only in
        // the top wedge and beyond ±65°.
        if ( hitDistance <= BullseyeRadius ) //Center
        {
            ringValue = 50;
        }
        else if ( upDownAngle > -15 && upDownAngle < 15 ) //Above or Below Center
        {
            // Within 15° of straight up: 60 outside the mid ring, 20 inside.
            if ( hitDistance > MidRingRadius )
            {
                ringValue = 60;
            }
            else
            {
                ringValue = 20;
            }
        }
        else if ( upDownAngle > -65 && upDownAngle < 65 ) //Diagonal from Center
        {
            // 15° to 65° either side scores 5 at any distance.
            ringValue = 5;
        }
        else if ( hitDistance <= MidRingRadius )
        {
            // Past 65° and inside the mid ring scores 10. Outside it: 65–135° gives 15, 135–165°
            // gives 30, and the bottom wedge past 165° gives 5.
            ringValue = 10;
        }
        else if ( upDownAngle > -135 && upDownAngle < 135 )
        {
            ringValue = 15;
        }
        else if ( upDownAngle > -165 && upDownAngle < 165 )
        {
            ringValue = 30;
        }
        else
        {
            ringValue = 5;
        }

        GameController.EndThrow( ringValue );

        //Score Display
        GameObject scoreSprite = GameObject.Instantiate( ScoreSpritePrefab );
        GameObject targetReticle = GameObject.Instantiate( Reticle );
        decals.Add( scoreSprite );
        decals.Add( targetReticle );

        FadingScoreScript script = scoreSprite.GetComponent<FadingScoreScript>();
        FadingScoreScript reticleScript = targetReticle.GetComponent<FadingScoreScript>();
        script.ScoreDisplay.text = ringValue.ToString() + " POINTS";
        script.transform.position = hitPoint;
        reticleScript.transform.position = hitPoint;
        script.AnimateUp = true;
        script.FinalScale = 2.0f;
        script.StartFade();
        reticleScript.StartFade();

        // Moves 3 units from the hit toward the camera, stopping at the camera if it is closer.
        Vector3 particlePos = Vector3.MoveTowards( script.transform.position, Camera.main.transform.position, 3 );
        HitParticles.transform.position = particlePos;

        //Hit Animations
        //Default is Idle
        string MechanimTrigger = "AppleIdle";
        //If they hit the bullseye, swallow!
        if ( hitDistance < BullseyeRadius )
        {
            // Uses < while scoring uses <=. A hit exactly on BullseyeRadius scores 50 but plays a
            // wince instead of EatApple.
            MechanimTrigger = "EatApple";
            appleCollider.gameObject.SetActive( false );
        }
        //Winci left or right if they hit left or right, otherwise wince down.
        else if ( upDownAngle > -120 && upDownAngle < 120 )
        {
            // Within 120° of up the apple is hidden. Lower hits leave it active and play
            // AppleDown.
            appleCollider.gameObject.SetActive( false );
            //Wince top for center hits
            if ( upDownAngle > -45 && upDownAngle < 45 )
                MechanimTrigger = "AppleUp";
            else if ( leftRight > 0 )
                MechanimTrigger = "AppleLeft";
            else
                MechanimTrigger = "AppleRight";
        }
        else
        {
            MechanimTrigger = "AppleDown";
        }

        SA_Singleton<InteractionController>.instance.SetMechanimTrigger( MechanimTrigger );
        HitParticles.Play();

        //Debug
        Debug.Log( string.Format( "score: {0}, angle {1}, distance {2}", ringValue, upDownAngle, hitDistance ) );
    }
}
