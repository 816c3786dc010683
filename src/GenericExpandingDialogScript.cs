/*
 * A fading modal with a header and text, built from DialogController's ModalPrefab.
 * CreateDialogInstance sets it up inactive, ShowDialog fades it in and may start a timeout, and
 * HideDialog closes it only once it has been up for a second. Closing stops the timer and calls
 * OnDialogDismissed, then fades out and destroys the object if DestroyOnClose is set.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GenericExpandingDialogScript : DialogBase
{
    public Text DisplayText;

    public Text HeaderText;

    public CanvasGroup GroupForAlpha;

    private bool DestroyOnClose;

    private bool FadeInAndOut;

    private float TimeOut;

    private static GenericExpandingDialogScript _instance;

    private static Canvas _canvas;

    /// <summary>
    /// Routes through DialogController.ShowDialogForID with the token as the ID; the caller always
    /// gets null.
    /// </summary>
    public static GenericExpandingDialogScript CreateDialogFromToken(string token)
    {
        DialogController.instance.ShowDialogForID(token, string.Empty);
        return null;
    }

    public static GenericExpandingDialogScript CreateDialogInstance(string text, string header = "", float timeOut = 0f, bool destroy = true, bool closeOnClick = true, bool crossFade = true)
    {
        GameObject dialogObject = UnityEngine.Object.Instantiate(DialogController.instance.ModalPrefab);
        // The static field holds the most recently created instance and is replaced on each call.
        GenericExpandingDialogScript._instance = dialogObject.GetComponentInChildren<GenericExpandingDialogScript>();
        GenericExpandingDialogScript._instance.SetDisplayText(text);
        GenericExpandingDialogScript._instance.HeaderText.text = header;
        GenericExpandingDialogScript._instance.DestroyOnClose = destroy;
        GenericExpandingDialogScript._instance.ClickToDismiss = closeOnClick;
        GenericExpandingDialogScript._instance.FadeInAndOut = crossFade;
        // Stays inactive until ShowDialog, so a queued dialog isn't seen early.
        GenericExpandingDialogScript._instance.gameObject.SetActive(false);
        GenericExpandingDialogScript._instance.TimeOut = timeOut;
        return GenericExpandingDialogScript._instance;
    }

    public override void ShowDialog()
    {
        base.ShowDialog();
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

        if (this.TimeOut > 0f)
        {
            this.DisappearOnTime(this.TimeOut);
        }
    }

    public override void HideDialog()
    {
        base.HideDialog();

        // A hide within one second of showing is ignored: if shown at 10.0, a hide at 10.6 does
        // nothing, while one at 11.2 closes it. base.HideDialog still runs before this check.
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

    private void ClickHandler(InteractionController.Interaction interaction)
    {
        if (interaction == InteractionController.Interaction.Tap)
        {
            this.HideDialog();
        }
    }

    private IEnumerator WaitThenDisappear(float time)
    {
        yield return new WaitForSeconds(time);
        this.HideDialog();
    }

    public void OnClick()
    {
        // The UI event is raised before hiding, even when the one-second rule keeps the dialog
        // open.
        UIEvents.instance.OnGenericExpandingDialogButtonClicked();
        this.HideDialog();
    }

    private void CloseDialog()
    {
        // Stops a pending timeout so it can't call HideDialog again after closing.
        this.StopAllCoroutines();
        this.OnDialogDismissed();
        InteractionController.GenericInteractionEvent -= ClickHandler;
        // With DestroyOnClose false, the object stays active at alpha 0 after the fade.
        this.GroupForAlpha.DOFade(0f, 0.25f).OnComplete(this.DoneFadeout);
    }

    private void DoneFadeout()
    {
        if (this.DestroyOnClose)
        {
            UnityEngine.Object.Destroy(gameObject);
            _instance = null;
        }
    }
}
