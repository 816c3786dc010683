/*
 * Speech bubble made from a given prefab. It works like the narrator box: inactive until shown, an
 * optional timeout, a one-second hide guard, and a fade-out followed by an optional destroy. It
 * also lowers the bubble for the MINI monster model. DialogController uses it for left and right
 * bubbles and for GlobalDispatcher messages.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GenericSpeechBubbleScript : DialogBase
{
    public Text DisplayText;

    public CanvasGroup GroupForAlpha;

    public GameObject MainDialog;

    private bool DestroyOnClose;

    private bool FadeInAndOut;

    private float TimeOut;

    private static GenericSpeechBubbleScript _instance;

    private static Canvas _canvas;

    /// <summary>
    /// Routes through DialogController.ShowDialogForID; the caller always gets null.
    /// </summary>
    public static GenericSpeechBubbleScript CreateDialogFromToken(string token)
    {
        DialogController.instance.ShowDialogForID(token, string.Empty);
        return null;
    }

    public static GenericSpeechBubbleScript CreateDialogInstance(GameObject prefab, string text, float timeOut = 0f, bool destroy = true, bool closeOnClick = true, bool crossFade = true, bool leftSide = true)
    {
        GameObject dialogObject = UnityEngine.Object.Instantiate(prefab);
        // Needs the component on the prefab's root object.
        GenericSpeechBubbleScript._instance = dialogObject.GetComponent<GenericSpeechBubbleScript>();
        GenericSpeechBubbleScript._instance.SetDisplayText(text);
        GenericSpeechBubbleScript._instance.DestroyOnClose = destroy;
        GenericSpeechBubbleScript._instance.ClickToDismiss = closeOnClick;
        GenericSpeechBubbleScript._instance.FadeInAndOut = crossFade;
        GenericSpeechBubbleScript._instance.gameObject.SetActive(false);
        GenericSpeechBubbleScript._instance.TimeOut = timeOut;
        return GenericSpeechBubbleScript._instance;
    }

    public override void ShowDialog()
    {
        base.ShowDialog();

        // The shift is relative to the current position, so each ShowDialog on the same bubble
        // lowers MainDialog by another 100 units; a fresh bubble moves once.
        if (UserModel.CurrentUser.Monster.Model == EvolutionController.MonsterModel.MINI)
        {
            RectTransform bubbleRect = this.MainDialog.GetComponent<RectTransform>();
            bubbleRect.anchoredPosition = new Vector2(bubbleRect.anchoredPosition.x, bubbleRect.anchoredPosition.y - 100f);
        }

        this.ShowTime = Time.time;
        base.gameObject.SetActive(true);

        if (this.FadeInAndOut)
        {
            this.GroupForAlpha.DOFade(1f, 0.25f);
        }
        else
        {
            this.GroupForAlpha.alpha = 1f;
        }

        // A timeout of 0, as sticky generic messages use, starts no timer, so the bubble stays
        // until it is hidden.
        if (this.TimeOut > 0f)
        {
            this.DisappearOnTime(this.TimeOut);
        }
    }

    public override void HideDialog()
    {
        base.HideDialog();

        // Hides in the first second are ignored: if shown at 3.0, a hide at 3.4 is dropped and one
        // at 4.1 closes the bubble.
        if (Time.time - this.ShowTime < 1f)
        {
            return;
        }

        this.CloseDialog();
    }

    public void SetDisplayText(string textToDisplay)
    {
        this.DisplayText.text = textToDisplay;
    }

    public void DisappearOnTime(float time)
    {
        this.StartCoroutine(this.WaitThenDisappear(time));
    }

    private IEnumerator WaitThenDisappear(float time)
    {
        yield return new WaitForSeconds(time);
        this.HideDialog();
    }

    public void OnClick()
    {
        this.HideDialog();
    }

    private void CloseDialog()
    {
        // Stops the timeout so it can't call HideDialog after closing.
        this.StopAllCoroutines();
        this.OnDialogDismissed();
        this.GroupForAlpha.DOFade(0f, 0.25f).OnComplete(this.DoneFadeout);
    }

    private void DoneFadeout()
    {
        // Without DestroyOnClose, the object stays active at alpha 0.
        if (this.DestroyOnClose)
        {
            UnityEngine.Object.Destroy(gameObject);
            _instance = null;
        }
    }
}
