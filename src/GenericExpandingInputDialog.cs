/*
 * Input dialog built from GenericInputPrefab. Creation focuses the field and fills in the header,
 * prompt and default text. OnClick hides the dialog, then passes the field's text to the callback,
 * and the fade-out ends by destroying the object.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GenericExpandingInputDialog : DialogBase
{
    public Text HeaderText;
    public Text DisplayText;
    public InputField TextInput;
    public CanvasGroup GroupForAlpha;

    private Action<string> SubmitInput;

    private static GenericExpandingInputDialog _instance;

    public static GenericExpandingInputDialog CreateDialogFromToken(string token)
    {
        DialogController.instance.ShowDialogForID(token, string.Empty);
        return null;
    }

    /// <summary>
    /// Same as the four-argument form, with an empty default text.
    /// </summary>
    public static GenericExpandingInputDialog CreateDialogInstance(string header, string text, Action<string> callBack)
    {
        return CreateDialogInstance(header, text, string.Empty, callBack);
    }

    public static GenericExpandingInputDialog CreateDialogInstance(string header, string text, string defaultText, Action<string> callBack)
    {
        GameObject dialogObject = UnityEngine.Object.Instantiate(DialogController.instance.GenericInputPrefab);
        GenericExpandingInputDialog._instance = dialogObject.GetComponentInChildren<GenericExpandingInputDialog>();
        GenericExpandingInputDialog._instance.HeaderText.text = header;
        GenericExpandingInputDialog._instance.ClickToDismiss = true;
        GenericExpandingInputDialog._instance.SubmitInput = callBack;
        GenericExpandingInputDialog._instance.TextInput.ActivateInputField();
        GenericExpandingInputDialog._instance.SetDisplayText(text);
        // Set after the field is activated, so the field starts with this text; it is empty by
        // default.
        GenericExpandingInputDialog._instance.TextInput.text = defaultText;
        return GenericExpandingInputDialog._instance;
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
        // Any hide closes the dialog at once, with no one-second guard, and the object is always
        // destroyed after the fade.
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
        // Reads the text after HideDialog; the object lives until the 0.25 s fade completes.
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
        GenericExpandingInputDialog._instance = null;
    }
}
