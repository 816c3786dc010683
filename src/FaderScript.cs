/*
 * On each enable, fades the object's SpriteRenderer to transparent over one second, then destroys
 * the object.
 */
using DG.Tweening;
using UnityEngine;

public class FaderScript : MonoBehaviour
{
    private void OnEnable()
    {
        SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
        sr.DOFade(0f, 1f).OnComplete(DestroySelf);
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
