/*
 * Plays a sound each time the animator state this behaviour is attached to is entered, picking one
 * clip at random from AudioClips and playing it through the AudioSource on the animator's object.
 */
using UnityEngine;

/// <summary>
/// Animation audio player.
/// </summary>
public class AnimationAudioPlayer : StateMachineBehaviour {

    [Tooltip("A random audio clip will play from this array when entering the attached state.")]
    public AudioClip[] AudioClips = new AudioClip[1] { null };
    [Tooltip("Check this if you want the audio clip to play completely regardless of any currently playing audio clip.")]
    public bool PlayAsOneShot;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AudioSource audioSource = animator.GetComponent<AudioSource>();
        // With int arguments Random.Range excludes the upper bound, so three clips give index 0, 1
        // or 2.
        AudioClip clip = AudioClips[Random.Range(0, AudioClips.Length)];

        if (PlayAsOneShot)
            audioSource.PlayOneShot(clip);
        else
        {
            // Stopping first makes the new clip replace whatever was playing, unlike PlayOneShot,
            // which layers over it.
            audioSource.Stop();
            audioSource.clip = clip;
            audioSource.Play();
        }
    }
}
