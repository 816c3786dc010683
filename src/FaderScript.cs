using DG.Tweening;
using UnityEngine;

public class FaderScript : MonoBehaviour
{
    /// <summary>
    /// Unity does not call a method named Enable itself, so this runs only when invoked explicitly.
    /// </summary>
    private void Enable()
    {
        SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
        // Fades to transparent over one second, then destroys the object.
        sr.DOFade(0f, 1f).OnComplete(DestroySelf);
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
