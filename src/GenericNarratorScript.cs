/*
 * Narrator box made from a given prefab. CreateDialogInstance sets the text and options and keeps
 * the box inactive, ShowDialog fades it in and may start a timeout, and HideDialog closes it only
 * after it has been shown for a second. Closing stops the timer, calls OnDialogDismissed and fades
 * out, destroying the object only if DestroyOnClose is set.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GenericNarratorScript : DialogBase
{
    public Text DisplayText;

    public CanvasGroup GroupForAlpha;

    private bool DestroyOnClose;

    private bool FadeInAndOut;

    private float TimeOut;

    private static GenericNarratorScript _instance;

    public static GenericNarratorScript CreateDialogInstance(GameObject prefab, string text, float timeOut = 0f, bool destroy = true, bool closeOnClick = true, bool crossFade = true)
    {
        GameObject dialogObject = UnityEngine.Object.Instantiate(prefab);
        // The component must sit on the prefab's root object, because GetComponent doesn't search
        // children.
        GenericNarratorScript._instance = dialogObject.GetComponent<GenericNarratorScript>();
        GenericNarratorScript._instance.SetDisplayText(text);
        GenericNarratorScript._instance.DestroyOnClose = destroy;
        GenericNarratorScript._instance.ClickToDismiss = closeOnClick;
        GenericNarratorScript._instance.FadeInAndOut = crossFade;
        // Kept inactive until ShowDialog.
        GenericNarratorScript._instance.gameObject.SetActive(false);
        GenericNarratorScript._instance.TimeOut = timeOut;
        return GenericNarratorScript._instance;
    }

    public override void ShowDialog()
    {
        base.ShowDialog();
        this.ShowTime = Time.time;
        base.gameObject.SetActive(true);

        // crossFade selects a 0.25 s fade-in; without it, alpha jumps straight to 1.
        if (this.FadeInAndOut)
        {
            this.GroupForAlpha.DOFade(1f, 0.25f);
        }
        else
        {
            this.GroupForAlpha.alpha = 1f;
        }

        if (this.TimeOut > 0f)
        {
            this.DisappearOnTime(this.TimeOut);
        }
    }

    public override void HideDialog()
    {
        base.HideDialog();

        // A hide within one second of ShowTime is ignored: if shown at 5.0, a click at 5.5 does
        // nothing.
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

    /// <summary>
    /// The timeout is real seconds after showing; a click that closes it first stops it.
    /// </summary>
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
        // Cancels the pending timeout so it can't hide the box again.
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
