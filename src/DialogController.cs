/*
 * Loads dialog definitions from a JSON text asset and turns an ID into a dialog that is either
 * shown or queued. ShowDialogForID reads the entry's fields and builds a speech bubble, modal,
 * narrator box or yes/no box, or it reuses a scene Dialog; it then shows the dialog at once or
 * puts it in DialogList. Update shows queued dialogs one at a time, and only when
 * DisplayingDialogs is empty and each dialog's prerequisite and fire time are met. ShowDialog
 * records every showing in PlayerPrefs under the dialog ID. OnDialogHidden runs on dismissal,
 * chains the entry's next ID, hides its coachmark and raises GenericDialogHidden.
 */
using Facebook.MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DialogController : SA_Singleton<DialogController>
{
    public enum CoachmarkPosition
    {
        Apple,
        Map,
        Customizer,
        Tracker,
        MapMonster,
        Balloon,
        MonsterButton,
        None
    }

    public enum DialogPosition
    {
        NarratorUpperLeft,
        NarratorUpperRight,
        MonsterLowerLeft,
        MonsterLowerRight,
        NarratorHighLeft,
        NarratorRight
    }

    [SerializeField]
    private TextAsset DialogResourceFile;

    [HideInInspector]
    public bool ClickToDismissDialogEnabled = true;

    public GameObject NarratorPrefab;

    public GameObject SpeechBubbleRightPrefab;

    public GameObject SpeechBubbleLeftPrefab;

    public GameObject ModalPrefab;

    public GameObject GenericInputPrefab;

    public GameObject GenericYesNoPrefab;

    public GameObject GenericEditorPrefab;

    [SerializeField]
    private CoachmarkView[] Coachmarks;

    [SerializeField]
    private Dialog[] Dialogs;

    /// <summary>
    /// Top-level JSON object keyed by dialog ID; each value is an object of fields such as message,
    /// type, timeout and limit. It is null until Start runs, and stays null if the asset's root
    /// isn't an object.
    /// </summary>
    private Dictionary<string, object> JSONText;

    /// <summary>
    /// Dialogs waiting to be shown. ShowDialogForID inserts at the front and AddExternalDialog
    /// appends, so queued config dialogs are tried before queued generic messages.
    /// </summary>
    private List<DialogBase> DialogList = new List<DialogBase>();

    /// <summary>
    /// Dialogs shown through ShowDialog and not yet dismissed; while this list is non-empty, Update
    /// shows nothing from the queue and CanShowDialog returns false.
    /// </summary>
    private List<DialogBase> DisplayingDialogs = new List<DialogBase>();

    /// <summary>
    /// The sticky message's bubble, which stays until hideStickyGenericDialog.
    /// </summary>
    private DialogBase StickyDialog;

    /// <summary>
    /// When false, Update neither shows queued dialogs nor handles click-to-dismiss, and
    /// ShowDialogForID queues instead of showing unless the entry sets force.
    /// </summary>
    public bool AllowDialogs = true;

    public event Action DialogCanShow;

    public static event Action<string> GenericDialogHidden;

    public void OnDialogCanShow()
    {
        this.DialogCanShow?.Invoke();
    }

    public static void OnGenericDialogHidden(string dialogID)
    {
        DialogController.GenericDialogHidden?.Invoke(dialogID);
    }

    private void Start()
    {
        // A root that isn't a JSON object makes the as-cast give null, and every ShowDialogForID
        // call then logs an error and returns null.
        this.JSONText = (Json.Deserialize(this.DialogResourceFile.text) as Dictionary<string, object>);
        GlobalDispatcher.ui.dialog.showGenericDialog += this.ShowGenericDialog;
        GlobalDispatcher.ui.dialog.hideStickyGenericDialog += this.HideStickyGenericDialog;
    }

    /// <summary>
    /// A message of the monster's (its states, a reward) as a speech bubble queued behind the other
    /// dialogs, like a push message: on screen for its display time (a sticky one until hidden);
    /// AfterShowing runs once it is dismissed.
    /// </summary>
    private void ShowGenericDialog(BubbleMessageObject message)
    {
        // A sticky message gets a timeout of 0, so no timer hides it; isInterruptable becomes the
        // bubble's click-to-dismiss flag.
        DialogBase bubble = GenericSpeechBubbleScript.CreateDialogInstance(this.SpeechBubbleLeftPrefab, message.messageText, message.isSticky ? 0f : message.displayTime, true, message.isInterruptable);
        bubble.DialogDismissed += (dialog) => message.FireAfterShowing();
        // Only a sticky message replaces StickyDialog; a non-sticky one leaves the earlier sticky
        // bubble in place for HideStickyGenericDialog.
        this.StickyDialog = message.isSticky ? bubble : this.StickyDialog;
        // Appended, so it waits behind queued dialogs and shows once nothing else is displaying.
        this.AddExternalDialog(bubble);
    }

    private void HideStickyGenericDialog()
    {
        if (this.StickyDialog != null)
        {
            this.StickyDialog.HideDialog();
            this.StickyDialog = null;
        }
    }

    /// <summary>
    /// Returns the dialog whether it was shown or queued. Returns null when the ID is missing, its
    /// entry is null, the entry is disabled or its limit is reached. optionalReplace fills {1} in
    /// the message.
    /// </summary>
    public DialogBase ShowDialogForID(string ID, string optionalReplace = "")
    {
        DialogBase dialogBase = null;

        if (this.JSONText == null)
        {
            Debug.LogError("JSONText is null.");
            return null;
        }

        if (this.JSONText.ContainsKey(ID))
        {
            object entryValue = this.JSONText[ID];

            if (entryValue == null)
            {
                Debug.LogError("No contents!");
                return null;
            }

            Dictionary<string, object> entry = entryValue as Dictionary<string, object>;
            string message = string.Empty;
            string type = string.Empty;
            string header = string.Empty;
            string prerequisite = string.Empty;
            string nextID = string.Empty;
            CoachmarkPosition coachmark = CoachmarkPosition.None;
            float timeout = 0f;
            float minShowTime = 0f;
            float delay = 0f;
            int limit = 0;
            int showCount = 0;
            bool clickToDismiss = false;
            bool waitForOpening = false;
            bool enabled = true;
            bool force = false;

            // Stored count of earlier showings, which ShowDialog writes under the same ID.
            if (PlayerPrefs.HasKey(ID))
            {
                showCount = PlayerPrefs.GetInt(ID);
            }

            if (entry.ContainsKey("message"))
            {
                // {0} is the monster's name and {1} is optionalReplace; for example "Hi {0}, you
                // got {1}" with name Blob and "3 coins" gives "Hi Blob, you got 3 coins".
                message = string.Format(entry["message"].ToString(), UserModel.CurrentUser.Monster.Name, optionalReplace);
            }

            if (entry.ContainsKey("coachmark"))
            {
                // Enum.Parse is case-sensitive here and throws on a name that isn't a
                // CoachmarkPosition member.
                coachmark = (CoachmarkPosition)Enum.Parse(typeof(CoachmarkPosition), entry["coachmark"] as string);
            }

            if (entry.ContainsKey("timeout"))
            {
                // Values are unboxed as long, so timeout, delay, min-show-time and limit must be
                // numbers the parser stored as long for the cast to succeed.
                timeout = (long)entry["timeout"];
            }

            if (entry.ContainsKey("delay"))
            {
                delay = (long)entry["delay"];
            }

            if (entry.ContainsKey("min-show-time"))
            {
                minShowTime = (long)entry["min-show-time"];
            }

            if (entry.ContainsKey("header"))
            {
                header = (entry["header"] as string);
            }

            if (entry.ContainsKey("prerequisite"))
            {
                prerequisite = (entry["prerequisite"] as string);
            }

            if (entry.ContainsKey("next"))
            {
                nextID = (entry["next"] as string);
            }

            // Flags are read as strings such as "true" or "false". A value that isn't a JSON
            // string becomes null after the cast and converts to false.
            if (entry.ContainsKey("click-to-dismiss"))
            {
                clickToDismiss = Convert.ToBoolean(entry["click-to-dismiss"] as string);
            }

            if (entry.ContainsKey("enabled"))
            {
                enabled = Convert.ToBoolean(entry["enabled"] as string);

                if (!enabled)
                {
                    return null;
                }
            }

            if (entry.ContainsKey("force"))
            {
                force = Convert.ToBoolean(entry["force"] as string);
            }

            if (entry.ContainsKey("wait-for-opening"))
            {
                waitForOpening = Convert.ToBoolean(entry["wait-for-opening"] as string);
            }

            if (entry.ContainsKey("limit"))
            {
                // Example: limit 2 with two stored showings gives 2 >= 2, so the dialog is
                // skipped; without this key there is no limit.
                limit = (int)(long)entry["limit"];

                if (showCount >= limit)
                {
                    return null;
                }
            }

            if (entry.ContainsKey("type"))
            {
                type = entry["type"].ToString();

                if (type == "SpeechBubble")
                {
                    dialogBase = GenericSpeechBubbleScript.CreateDialogInstance(this.SpeechBubbleLeftPrefab, message, timeout, true, clickToDismiss, true, true);
                }
                else if (type == "SpeechBubbleRight")
                {
                    dialogBase = GenericSpeechBubbleScript.CreateDialogInstance(this.SpeechBubbleRightPrefab, message, timeout, true, clickToDismiss, true, true);
                }
                else if (type == "Modal")
                {
                    dialogBase = GenericExpandingDialogScript.CreateDialogInstance(message, header, timeout, true, clickToDismiss, true);
                }
                else if (type == "Narrator")
                {
                    dialogBase = GenericNarratorScript.CreateDialogInstance(this.NarratorPrefab, message, timeout, true, clickToDismiss, true);
                }
                else if (type == "YesNo")
                {
                    dialogBase = GenericExpandingYesNoModal.CreateDialogInstance(header, message, "Yes", "No", null);
                }
                else
                {
                    // Any other type names a DialogPosition; a scene Dialog at that position is
                    // reused with the new message, and the last match wins.
                    foreach (Dialog dialog in this.Dialogs)
                    {
                        if (dialog.Position.ToString() == type)
                        {
                            dialog.SetMessage(message);
                            dialogBase = dialog;
                        }
                    }
                }
            }

            // Covers both a missing type and a type that matched no scene Dialog; each falls back
            // to the expanding modal.
            if (dialogBase == null)
            {
                dialogBase = GenericExpandingDialogScript.CreateDialogInstance(message, header, timeout, true, clickToDismiss, true);
                dialogBase.DialogID = ID;
            }

            dialogBase.DialogID = ID;
            dialogBase.Prerequisite = prerequisite;
            dialogBase.NextID = nextID;
            dialogBase.MinShowTime = minShowTime;
            // The fire time is absolute: with delay 5 at Time.time 20, Update shows the dialog no
            // earlier than 25.
            dialogBase.FireTime = Time.time + delay;
            dialogBase.coachmark = coachmark;

            // Shown at once only if all of these hold: wait-for-opening is off or nothing is
            // displaying, the prerequisite is met, there is no delay, and dialogs are allowed or
            // forced. Otherwise the dialog drops through to the queue.
            if (!waitForOpening || this.DisplayingDialogs.Count == 0)
            {
                // A prerequisite is a PlayerPrefs key. ShowDialog writes one for each shown ID, so
                // naming another dialog's ID makes this one wait until that dialog has been shown
                // once.
                if (dialogBase.Prerequisite == string.Empty || PlayerPrefs.HasKey(dialogBase.Prerequisite))
                {
                    if (delay == 0f)
                    {
                        if (this.AllowDialogs || force)
                        {
                            this.ShowDialog(dialogBase);
                            return dialogBase;
                        }
                    }
                }
            }

            // Queued at the front, so it is tried before older queued items.
            this.DialogList.Insert(0, dialogBase);
        }
        else
        {
            Debug.LogError("Key not found: " + ID);
            return null;
        }

        return dialogBase;
    }

    public void AddExternalDialog(DialogBase dialog)
    {
        this.DialogList.Add(dialog);
    }

    /// <summary>
    /// Bypasses the queue, the show counts and coachmarks; every scene Dialog at NarratorUpperRight
    /// gets the message.
    /// </summary>
    public void ShowLegacyMessage(string messageToDisplay)
    {
        foreach (Dialog dialog in this.Dialogs)
        {
            if (dialog.Position == DialogPosition.NarratorUpperRight)
            {
                dialog.SetMessage(messageToDisplay);
                dialog.ShowDialog();
            }
        }
    }

    /// <summary>
    /// None is ignored; every coachmark view at the given position is shown.
    /// </summary>
    public void ShowCoachMark(CoachmarkPosition position)
    {
        if (position == CoachmarkPosition.None)
        {
            return;
        }

        foreach (CoachmarkView coachmarkView in this.Coachmarks)
        {
            if (coachmarkView.Position == position)
            {
                coachmarkView.Show();
            }
        }
    }

    public void HideCoachMark(CoachmarkPosition position)
    {
        if (position == CoachmarkPosition.None)
        {
            return;
        }

        foreach (CoachmarkView coachmarkView in this.Coachmarks)
        {
            if (coachmarkView.Position == position)
            {
                coachmarkView.Hide();
            }
        }
    }

    /// <summary>
    /// Only scene Dialogs are hidden; generic dialogs created from prefabs are left to their own
    /// click and timeout handling.
    /// </summary>
    public void HideAllDialog(bool hideCoachmarksToo = false)
    {
        foreach (Dialog dialog in this.Dialogs)
        {
            if (dialog.Visible)
            {
                dialog.HideDialog();
            }
        }

        if (hideCoachmarksToo)
        {
            foreach (CoachmarkView coachmarkView in this.Coachmarks)
            {
                coachmarkView.Hide();
            }
        }
    }

    public void HideDialog(DialogPosition position)
    {
        foreach (Dialog dialog in this.Dialogs)
        {
            if (dialog.Position == position)
            {
                dialog.HideDialog();
            }
        }
    }

    /// <summary>
    /// False if any scene Dialog is visible or any dialog shown through ShowDialog is still on
    /// screen.
    /// </summary>
    public bool CanShowDialog()
    {
        bool result = true;

        foreach (Dialog dialog in this.Dialogs)
        {
            if (dialog.Visible)
            {
                result = false;
            }
        }

        if (DisplayingDialogs.Count > 0)
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Subscribing before showing keeps the dismissal handler from missing the event; a scene Dialog
    /// shown again keeps one subscription. Each show raises the stored count used by "limit" and
    /// "prerequisite".
    /// </summary>
    private void ShowDialog(DialogBase dialog)
    {
        dialog.DialogDismissed -= OnDialogHidden;
        dialog.DialogDismissed += OnDialogHidden;
        dialog.ShowDialog();

        if (dialog.coachmark != CoachmarkPosition.None)
        {
            ShowCoachMark(dialog.coachmark);
        }

        // Increments the count, e.g. a stored 1 becomes 2; the limit check in ShowDialogForID
        // reads this value.
        int showCount = PlayerPrefs.HasKey(dialog.DialogID) ? PlayerPrefs.GetInt(dialog.DialogID) : 0;
        PlayerPrefs.SetInt(dialog.DialogID, showCount + 1);
        // Tracked until OnDialogHidden removes it; while it is tracked, Update shows nothing from
        // the queue.
        this.DisplayingDialogs.Add(dialog);
    }

    private void Update()
    {
        if (!this.AllowDialogs)
        {
            return;
        }

        // At most one queued dialog starts per frame, and only when nothing is displaying. A copy
        // is iterated so that the original list can be changed inside the loop.
        if (this.DialogList.Count > 0 && this.DisplayingDialogs.Count == 0)
        {
            foreach (DialogBase item in new List<DialogBase>(this.DialogList))
            {
                if (item.Prerequisite == string.Empty || PlayerPrefs.HasKey(item.Prerequisite))
                {
                    // Items that are not yet due, or whose prerequisites are unmet, stay queued
                    // and are passed over, so a later item can show first.
                    if (item.FireTime <= Time.time)
                    {
                        this.DialogList.Remove(item);
                        this.ShowDialog(item);
                        break;
                    }
                }
            }
        }

        // A press of the primary mouse button hides scene Dialogs only.
        if (this.ClickToDismissDialogEnabled && Input.GetMouseButtonDown(0))
        {
            this.HideAllDialog();
        }
    }

    private void OnDialogHidden(DialogBase sender)
    {
        string nextID = sender.NextID;

        // Runs before the sender leaves DisplayingDialogs. A next entry with wait-for-opening
        // therefore sees a dialog still displaying and is queued; Update shows it on a later frame
        // once the list is empty.
        if (nextID != string.Empty)
        {
            this.ShowDialogForID(nextID);
        }

        if (sender.coachmark != CoachmarkPosition.None)
        {
            this.HideCoachMark(sender.coachmark);
        }

        this.DisplayingDialogs.Remove(sender);
        // Raised for every dismissal of a dialog shown through ShowDialog, with the dialog's
        // configured ID.
        DialogController.OnGenericDialogHidden(sender.DialogID);
    }
}
