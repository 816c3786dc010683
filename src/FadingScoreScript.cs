/*
 * Runs a one-off score popup. StartFade records the object's position, scale and colours, then
 * tweens it upward and toward FinalScale over FadeWaitTime plus FadeTime. A coroutine waits
 * FadeWaitTime before fading the sprite and text to transparent over FadeTime. A second coroutine
 * then restores the recorded values and destroys or deactivates the object, so a deactivated one
 * can be shown again.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Fading score script.
/// Attach to score display object which will fade <sprite, score display, or both> and scale up
/// from beginning location - at end of animation, resetting location, scale, and opacity and
/// disabling the gameObject.
/// </summary>
public class FadingScoreScript : MonoBehaviour {
    public TextMesh ScoreDisplay;
    public float FadeTime;
    public float FadeWaitTime = 0.5f;
    public float FinalScale;
    public bool AnimateUp = true;
    public bool DestroyOnFinish;
    public SpriteRenderer sprite;

    private Vector3 originalScale;
    private Vector3 originalPoint;
    private Color originalColor;
    private Color originalSpriteColor;

    public void StartFade()
    {
        originalPoint = gameObject.transform.position;
        originalScale = gameObject.transform.localScale;
        // Missing displays fall back to white so the restore step always has a value to hold.
        originalColor = ScoreDisplay != null ? ScoreDisplay.color : Color.white;
        originalSpriteColor = sprite != null ? sprite.color : Color.white;

        // Movement and scaling span the whole display, e.g. a 0.5 s wait plus a 1 s fade gives 1.5
        // s.
        float timescale = FadeTime + FadeWaitTime;

        if (AnimateUp)
            gameObject.transform.DOLocalMoveY(5f, timescale);
        gameObject.transform.DOScale(new Vector3(FinalScale, FinalScale, FinalScale), timescale);

        StartCoroutine(WaitThenFade());
    }

    private IEnumerator WaitThenFade()
    {
        yield return new WaitForSeconds(FadeWaitTime);
        if (sprite != null)
            sprite.DOFade(0f, FadeTime);
        if (ScoreDisplay != null)
            DOTween.To(() => ScoreDisplay.color, x => ScoreDisplay.color = x, new Color(originalColor.r, originalColor.g, originalColor.b, 0f), FadeTime);
        StartCoroutine(FadeComplete());
    }

    private IEnumerator FadeComplete()
    {
        yield return new WaitForSeconds(FadeTime);
        // This runs once the wait and fade have both elapsed, which is when the move and scale
        // tweens also end, so the reset is not overwritten.
        gameObject.transform.position = originalPoint;
        gameObject.transform.localScale = originalScale;
        if (ScoreDisplay != null)
            ScoreDisplay.color = originalColor;
        if (sprite != null)
            sprite.color = originalSpriteColor;

        if (DestroyOnFinish)
            Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }
}
