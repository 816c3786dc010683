/*
 * Two-button question built from GenericYesNoPrefab. The header, text and button labels are set at
 * creation. OnClick(bool) hides the dialog and then reports the choice, and the fade-out ends by
 * destroying the object.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GenericExpandingYesNoModal : DialogBase
{
    public Text HeaderText;
    public Text DisplayText;
    public Text YesButtonText;
    public Text NoButtonText;
    public CanvasGroup GroupForAlpha;

    public Action<bool> ClickYesOrNo;

    private static GenericExpandingYesNoModal _instance;

    /// <summary>
    /// Routes through DialogController.ShowDialogForID; the caller always gets null.
    /// </summary>
    public static GenericExpandingYesNoModal CreateDialogFromToken(string token)
    {
        DialogController.instance.ShowDialogForID(token, string.Empty);
        return null;
    }

    public static GenericExpandingYesNoModal CreateDialogInstance(string header, string text, string yesButton, string noButton, Action<bool> callBack)
    {
        GameObject dialogObject = UnityEngine.Object.Instantiate(DialogController.instance.GenericYesNoPrefab);
        GenericExpandingYesNoModal._instance = dialogObject.GetComponentInChildren<GenericExpandingYesNoModal>();
        GenericExpandingYesNoModal._instance.SetDisplayText(text);
        GenericExpandingYesNoModal._instance.HeaderText.text = header;
        // Not click-to-dismiss, so only an answer closes it.
        GenericExpandingYesNoModal._instance.ClickToDismiss = false;
        GenericExpandingYesNoModal._instance.ClickYesOrNo = callBack;
        GenericExpandingYesNoModal._instance.YesButtonText.text = yesButton;
        GenericExpandingYesNoModal._instance.NoButtonText.text = noButton;
        return GenericExpandingYesNoModal._instance;
    }

    public override void ShowDialog()
    {
        base.ShowDialog();
        this.ShowTime = Time.time;
        base.gameObject.SetActive(true);
        this.GroupForAlpha.DOFade(1f, 0.25f);
    }

    public override void HideDialog()
    {
        // Any hide closes the dialog at once; there is no one-second guard here.
        base.HideDialog();
        this.CloseDialog();
    }

    public void SetDisplayText(string textToDisplay)
    {
        this.DisplayText.text = textToDisplay;
    }

    private void ClickHandler(InteractionController.Interaction interaction)
    {
        if (interaction == InteractionController.Interaction.Tap)
        {
            this.HideDialog();
        }
    }

    public void OnClick(bool yesOrNo)
    {
        this.HideDialog();
        // Invoked after hiding and skipped when null. The YesNo entries built by ShowDialogForID
        // pass no callback.
        this.ClickYesOrNo?.Invoke(yesOrNo);
    }

    private void CloseDialog()
    {
        this.OnDialogDismissed();
        InteractionController.GenericInteractionEvent -= ClickHandler;
        this.GroupForAlpha.DOFade(0f, 0.25f).OnComplete(this.DoneFadeout);
    }

    private void DoneFadeout()
    {
        UnityEngine.Object.Destroy(gameObject);
        GenericExpandingYesNoModal._instance = null;
    }
}
