/*
 * Shows a detail panel for one pod mate: ShowPodMateDetail fills it from a PublicUserModel and
 * opens it, and the click handlers then act on that stored user. ShowPodMateDetail must run before
 * sending a message or renaming, because those handlers read CurrentPublicUser. Messages go out as
 * Parse push notifications, and a rename updates the local models of both the shown user and the
 * current user.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Parse;

public class PodDisclosurePanel : MenuVisibility
{

	public RadialDisplayScript DisplayInner;
	public RadialDisplayScript DisplayOuter;
	public Text Name;
	public Text Message;
	public Image Thumbnail;
	public Button TakePictureButton;
	public Button SendMessageButton;
	public Button EditButton;

	private bool MessageLock = false;
	PublicUserModel CurrentPublicUser;

	// Use this for initialization
	public void Start () {
		// The panel starts hidden and becomes visible only through ShowPodMateDetail.
		gameObject.SetActive(false);
	}

    public void ShowPodMateDetail(PublicUserModel userData, Color baseColor, Color highlightColor)
	{
        // A current game pod is required, and CurrentPublicUser is stored here for the later click
        // handlers.
        new Assert(GamePodController.CurrentGamePod).IsNotNull();
		CurrentPublicUser = userData;
		gameObject.SetActive(true);
		DisplayInner.SetDisplayValue(userData.PercentageOfDailyGoal, baseColor, highlightColor);
		DisplayOuter.SetDisplayValue(userData.PercentageToNextWorld, baseColor, highlightColor);
		Name.text = userData.MonsterName;
		Thumbnail.color = baseColor;

		// The user's own entry gets the rename button and no message controls, while another pod
		// mate gets the message button and contribution text.
		if(userData.IsCurrentUsersData){
		    SendMessageButton.gameObject.SetActive(false);
			TakePictureButton.enabled = false;
            TakePictureButton.interactable = false;
			Message.gameObject.SetActive(false);
			Thumbnail.gameObject.SetActive(true);
			EditButton.gameObject.SetActive(true);
		}else{
		    SendMessageButton.gameObject.SetActive(true);
			TakePictureButton.enabled = true;
			TakePictureButton.interactable = false;
			Message.gameObject.SetActive(true);
			// The contribution is Floobits times the step calculator's scale times 0.1, so 500
			// Floobits at scale 2 gives 100 before formatting.
			Message.text = string.Format("Contributed {0} steps", HumanReadableNumbers.ConvertFloatToHumanText(userData.Floobits * SA_Singleton<StepCalculator>.instance.GetFloobitScale() * 0.1f, 1));
			Thumbnail.color = baseColor;
			Thumbnail.gameObject.SetActive(true);
			EditButton.gameObject.SetActive(false);

		}
		
		ShowMenu();
	}

	public void ClickSendMessageButton()
	{
	    // MessageLock stops a second message dialog from opening while one is still open, and it
	    // is cleared on send or on dismissal.
	    if (!MessageLock)
	    {
	        MessageLock = true;
	        var dialog = GenericExpandingEditorDialog.CreateDialogInstance("Message", string.Empty, (message) =>
	        {
                var pushMessage = string.Format("Your friend {0} says: {1}", UserModel.CurrentUser.Monster.Name, message);

                // Targets devices of users whose public model is the shown user and who have
                // notifications enabled.
                var userQuery = ParseUser.Query.WhereEqualTo("publicModel", ParseObject.CreateWithoutData<ParsePublicUser>(CurrentPublicUser.ParseObjectId)).WhereEqualTo("notificationsEnabled", true);
                var push = new ParsePush();
                push.Query = ParseInstallation.Query.WhereMatchesQuery("user", userQuery);
                push.Data = new Dictionary<string, object> {
                    {"title", "Friend Message"},
                    {"alert", "A friend has sent you a message"},
                    {"message", pushMessage}
                };

                // The send is not awaited, so the lock is released as soon as it starts.
                push.SendAsync();
                MessageLock = false;
            });
            dialog.DialogDismissed += (obj) => MessageLock = false;
	    }
	}

	public void ClickEditName()
	{
		var dialog = GenericExpandingInputDialog.CreateDialogInstance("Rename Monster", "Enter the new name for your monster", CurrentPublicUser.MonsterName, (newName) =>
		{
		    // Only an exactly empty string is rejected, and it shows an error dialog instead of
		    // renaming.
		    if (newName != string.Empty)
		    {
                Name.text = newName;
                CurrentPublicUser.MonsterName = newName;
                UserModel.CurrentUser.Monster.Name = newName;
		    }
		    else
		    {
		        GenericExpandingDialogScript.CreateDialogInstance("Monster name cannot be empty.", "Error").ShowDialog();
		    }
        });
	}

	public void ClickTakePicture()
	{
        SA_Singleton<UIEvents>.instance.OnMonstieClicked();
	}

}
