/*
 * Plays the gate's reveal effects as a timed chain: a first sparkle burst, a second burst, then
 * the plane animation with its sound. timeSequence holds three delays, each counted from the
 * previous step, so it needs at least three entries. The plane stays hidden until its step and is
 * reset by ResetPlaneParam.
 */
using UnityEngine;

public class GateGFX : MonoBehaviour {

    public ParticleSystem sparkles1, sparkles2;
    public Animator planeAnimator;
    public AudioSource appearSfx;
    
    public float[] timeSequence;

	private GameObject planeGO;
	// Use this for initialization
	void Start () {

        // Non-looping, so each Play call gives a single burst.
        sparkles1.loop = false;
        sparkles2.loop = false;

		planeGO = planeAnimator.gameObject;
		planeGO.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void PlayGFXSequence()
    {
        // Example: {0.5, 1, 2} starts the first sparkles at 0.5 s, the second at 1.5 s and the
        // plane at 3.5 s.
        Invoke("PlaySparkles1", timeSequence[0]);
    }

    private void PlaySparkles1()
    {
        sparkles1.Play();
        Invoke("PlaySparkles2",timeSequence[1]);
    }

    private void PlaySparkles2()
    {
        sparkles2.Play();
        Invoke("PlayPlaneAnimation",timeSequence[2]);
    }

    private void PlayPlaneAnimation()
    {
        appearSfx.Play();
        planeAnimator.SetBool("play", true);
        planeGO.SetActive(true);
    }

    public void ResetPlaneParam()
    {
        planeGO.SetActive(false);
        planeAnimator.SetBool("play", false);
    }
}
