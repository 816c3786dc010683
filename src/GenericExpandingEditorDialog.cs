/*
 * Text-editing dialog built from GenericEditorPrefab. Creation focuses the input field and opens
 * the on-screen keyboard with the given text. OnClick hides the dialog, then hands the field's
 * text to the callback, and the object is destroyed once the fade-out ends.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GenericExpandingEditorDialog : DialogBase
{
    public Text HeaderText;

    public Text DisplayText;

    public InputField TextInput;

    public CanvasGroup GroupForAlpha;

    private TouchScreenKeyboard keyboard;

    private Action<string> SubmitInput;

    private static GenericExpandingEditorDialog _instance;

    public static GenericExpandingEditorDialog CreateDialogFromToken(string token)
    {
        DialogController.instance.ShowDialogForID(token, string.Empty);
        return null;
    }

    public static GenericExpandingEditorDialog CreateDialogInstance(string header, string text, Action<string> callBack)
    {
        // Unlike the modal, the object isn't deactivated here, and the keyboard opens at creation
        // rather than at ShowDialog.
        GameObject dialogObject = UnityEngine.Object.Instantiate(DialogController.instance.GenericEditorPrefab);
        GenericExpandingEditorDialog._instance = dialogObject.GetComponentInChildren<GenericExpandingEditorDialog>();
        GenericExpandingEditorDialog._instance.HeaderText.text = header;
        GenericExpandingEditorDialog._instance.ClickToDismiss = true;
        GenericExpandingEditorDialog._instance.SubmitInput = callBack;
        GenericExpandingEditorDialog._instance.TextInput.ActivateInputField();
        GenericExpandingEditorDialog._instance.keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default);
        GenericExpandingEditorDialog._instance.SetDisplayText(text);
        return GenericExpandingEditorDialog._instance;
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
        // There is no one-second guard, so any hide closes the dialog at once.
        base.HideDialog();
        this.CloseDialog();
    }

    public void SetDisplayText(string textToDisplay)
    {
        this.DisplayText.text = textToDisplay;
    }

    public void OnClick()
    {
        this.HideDialog();
        // The field is read after HideDialog; the object still exists at that point because
        // destruction waits for the 0.25 s fade.
        this.SubmitInput(this.TextInput.text);
    }

    private void CloseDialog()
    {
        this.OnDialogDismissed();
        this.GroupForAlpha.DOFade(0f, 0.25f).OnComplete(this.DoneFadeout);
    }

    private void DoneFadeout()
    {
        UnityEngine.Object.Destroy(gameObject);
        GenericExpandingEditorDialog._instance = null;
    }
}
