/*
 * Shows one pod member's slot: a tinted image, name, step count, share of daily goal, percent to
 * the next world and a progress bar. Assigning PlayerPublicUserModel or PlayerUserModel enables or
 * disables the slot and hooks the model's PropertyChanged event. Those events, a ten-second
 * repeating timer hooked in Start, and EnablePlayer/DisablePlayer all lead to
 * RedrawGamePodMateView. That method runs a redraw helper only for each UI reference that is set,
 * so layouts can leave some fields out. Clicking an empty slot opens an invite dialog guarded by
 * InviteLock, and clicking a filled slot opens the detail panel.
 */
using Parse;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GamePodMateView : MonoBehaviour
{
    /// <summary>
    /// PlayerColor tints the placeholder and name while the slot is enabled. PlayerHighlightColor
    /// is only passed on to the detail panel.
    /// </summary>
    public Color PlayerColor;
    public Color PlayerHighlightColor;
    public Image PlayerImage;

    /// <summary>
    /// Any of these may be left unassigned in the inspector; RedrawGamePodMateView checks each one
    /// before its helper touches it.
    /// </summary>
    [SerializeField] private Image PlayerPlaceholder;
    [SerializeField] private Text PlayerNameTextField;
    [SerializeField] private Text StepCountTextField;
    [SerializeField] private Text PercentOfDailyGoalTextField;
    [SerializeField] private Text PercentToNextWorldTextField;
    [SerializeField] private MultisegmentBarView MultiSegmentProgressGraph;
    [SerializeField] private PodDisclosurePanel PodUserDetail;

    /// <summary>
    /// Most redraw helpers branch on this flag. It is set only through EnablePlayer and
    /// DisablePlayer, and each of those redraws at once.
    /// </summary>
    private bool PlayerEnabled;
    /// <summary>
    /// While an invite dialog is open this stays true, so further clicks open no second dialog.
    /// Both submitting and dismissing clear it.
    /// </summary>
    private bool InviteLock = false;

    private PublicUserModel _playerPublicUserModel;

    public PublicUserModel PlayerPublicUserModel
    {
        get { return _playerPublicUserModel; }
        set
        {
            // Assigning the same model again does nothing, so the handler is not added twice. The
            // old model loses its handler before the swap, and PlayerPublicModelUpdated hooks the
            // new one or disables the slot on null.
            if (_playerPublicUserModel != value)
            {
                if (_playerPublicUserModel != null)
                {
                    _playerPublicUserModel.PropertyChanged -= PlayerPublicModelChanged;
                }
                _playerPublicUserModel = value;
                PlayerPublicModelUpdated();
            }
        }
    }

    private UserModel _playerUserModel;

    public UserModel PlayerUserModel
    {
        get { return _playerUserModel; }
        set
        {
            // Only a changed reference reaches PlayerModelUpdated, which enables the slot for a
            // model and disables it for null.
            if (_playerUserModel != value)
            {
                _playerUserModel = value;
                PlayerModelUpdated();
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // Draws once before the first frame, then again on each tick of the shared ten-second
        // event.
        RedrawGamePodMateView();
        GlobalDispatcher.SharedMonoBehavior.RepeatEveryTenSeconds += RedrawGamePodMateView;
    }

    void OnDestroy()
    {
        // Removes the handler so a model that outlives this view no longer calls into it.
        if (_playerPublicUserModel != null)
        {
            _playerPublicUserModel.PropertyChanged -= PlayerPublicModelChanged;
        }
    }

    public void DisablePlayer()
    {
        PlayerEnabled = false;
        RedrawGamePodMateView();
    }

    public void EnablePlayer()
    {
        PlayerEnabled = true;
        RedrawGamePodMateView();
    }

    public void ClickPodMate()
    {
        // A disabled slot stands for an empty seat, so a click offers an invite instead of
        // details.
        if (!PlayerEnabled)
        {
            // Invite
            if (!InviteLock && GamePodController.CanInvitePodMates())
            {
                InviteLock = true;

                // The callback gets the entered text, sends the invite and releases the lock. The
                // DialogDismissed handler below also releases it, so cancelling does not leave
                // invites blocked.
                var createDialog = GenericExpandingEditorDialog.CreateDialogInstance("Invite", "Join My Pod!", (inviteString) =>
                {
                    GamePodController.InviteToGamePod(inviteString);
                    InviteLock = false;
                });

                createDialog.DialogDismissed += (obj) =>
                {
                    InviteLock = false;
                };
            }
        }
        else
        {
            // Enable details
            PodUserDetail.ShowPodMateDetail(PlayerPublicUserModel, PlayerColor, PlayerHighlightColor);
        }
    }

    /// <summary>
    /// Enables or disables the slot to match the assigned public model. Either path redraws.
    /// </summary>
    private void PlayerPublicModelUpdated()
    {
        if (PlayerPublicUserModel != null)
        {
            EnablePlayer();

            // Taken off again when another model is assigned or the view is destroyed.
            PlayerPublicUserModel.PropertyChanged += PlayerPublicModelChanged;
        }
        else
        {
            Debug.Log("Disabling user");
            DisablePlayer();
        }
    }

    private void PlayerPublicModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        RedrawGamePodMateView();
    }

    private void PlayerModelUpdated()
    {
        if (PlayerUserModel != null)
        {
            EnablePlayer();

            // Only changes to TodaysStepTotal on this model cause a redraw; other properties are
            // ignored here.
            PlayerUserModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "TodaysStepTotal")
                {
                    RedrawGamePodMateView();
                }
            };
        }
        else
        {
            DisablePlayer();
        }
    }

    /// <summary>
    /// Each helper below runs only when its target field is wired. This lets one component serve
    /// both a full slot and a reduced one.
    /// </summary>
    private void RedrawGamePodMateView()
    {
        if (PlayerPublicUserModel != null && PlayerPublicUserModel.IsCurrentUsersData)
        {
        }

        if (PlayerPlaceholder != null)
        {
            RedrawPlayerImage();
        }

        if (PlayerNameTextField != null)
        {
            RedrawPlayerName();
        }

        if (StepCountTextField != null)
        {
            RedrawStepCountText();
        }

        if (PercentToNextWorldTextField != null)
        {
            RedrawPercentToNextWorld();
        }

        if (PercentOfDailyGoalTextField != null)
        {
            RedrawPercentOfDailyGoal();
        }

        if (MultiSegmentProgressGraph != null)
        {
            RedrawMultiSegmentBarGraph();
        }
    }

    private void RedrawPlayerImage()
    {
        // A disabled slot hides the player image and turns the placeholder grey.
        PlayerImage.gameObject.SetActive(PlayerEnabled);

        if (PlayerEnabled)
        {
            PlayerPlaceholder.color = PlayerColor;
        }
        else
        {
            PlayerPlaceholder.color = Color.gray;
        }
    }

    private void RedrawPlayerName()
    {
        // A name is shown only for an enabled slot with a model, and a null MonsterName falls back
        // to "New Player". An empty slot shows the invite label when invites are allowed and is
        // blank otherwise, grey in both cases.
        if (PlayerEnabled && PlayerPublicUserModel != null)
        {
            PlayerNameTextField.color = PlayerColor;
            if (PlayerPublicUserModel.MonsterName != null)
            {
                PlayerNameTextField.text = PlayerPublicUserModel.MonsterName;
                PlayerNameTextField.color = PlayerColor;
            }
            else
            {
                PlayerNameTextField.text = "New Player";
            }
        }
        else
        {
            if (GamePodController.CanInvitePodMates())
            {
                PlayerNameTextField.text = StringService.Invite;
                PlayerNameTextField.color = Color.gray;
            }
            else
            {
                PlayerNameTextField.text = string.Empty;
                PlayerNameTextField.color = Color.gray;
            }
        }
    }

    private void RedrawStepCountText()
    {
        // Steps come from PlayerUserModel, which PodSummaryView assigns only to the current user's
        // slot. An enabled slot without it logs a warning and shows "ERROR".
        if (PlayerEnabled)
        {
            if (PlayerUserModel != null)
            {
                StepCountTextField.text = PlayerUserModel.TodaysStepTotal.ToString();
            }
            else
            {
                Debug.LogWarning("Trying to show step count for a user other than UserModel.CurrentUser!");
                StepCountTextField.text = "ERROR";
            }

        }
        else
        {
            StepCountTextField.text = string.Empty;
        }
    }

    private void RedrawPercentOfDailyGoal()
    {
        if (PlayerEnabled && PlayerPublicUserModel != null)
        {
            PercentOfDailyGoalTextField.gameObject.SetActive(true);

            float floobitPercentage = 0;

            // The stored percentage counts only if the model was updated on today's local date;
            // otherwise 0 is shown. With P0 a value of 0.45 displays as 45 percent with no
            // decimals.
            if (PlayerPublicUserModel.UpdatedAt.ToLocalTime().Date == System.DateTime.Now.Date)
            {
                floobitPercentage = PlayerPublicUserModel.PercentageOfDailyGoal;
            }

            PercentOfDailyGoalTextField.text = string.Format("{0:P0}", floobitPercentage);
        }
        else
        {
            PercentOfDailyGoalTextField.gameObject.SetActive(false);
        }
    }

    private void RedrawPercentToNextWorld()
    {

        // This is not gated on PlayerEnabled. With no model, the field keeps whatever text it had.
        if (PlayerPublicUserModel != null)
        {
            PercentToNextWorldTextField.text = string.Format("{0:P0}", PlayerPublicUserModel.PercentageToNextWorld);
        }
    }

    private void RedrawMultiSegmentBarGraph()
    {
        // The bar is hidden for an empty slot or a missing model.
        if (PlayerEnabled == false || PlayerPublicUserModel == null)
        {
            MultiSegmentProgressGraph.gameObject.SetActive(false);
            return;
        }

        MultiSegmentProgressGraph.gameObject.SetActive(true);

        float maxGraphValue;
        List<float> graphSegmentValues = new List<float>();
        // For the current user the bar spans all floobits between the last world and the next,
        // scaled for display, and the filled part is the amount already covered. For example, 1000
        // in all with 400 remaining and a scale of 0.5 gives a maximum of 500 and a segment of
        // 300. The int casts drop any fraction first.
        if (PlayerPublicUserModel.IsCurrentUsersData)
        {
            float floobitsEarnedToday = PlayerPublicUserModel.Floobits;
            float floobitScale = SA_Singleton<StepCalculator>.instance.GetFloobitScale();

            int currentWorld = PlayerPublicUserModel.CurrentWorld;
            int floobitsRemainingInCurrentWorld = (int)JourneyController.GetFloobitsRemainingToNextWorld(floobitsEarnedToday, currentWorld);
            int floobitsInAll = (int)JourneyController.GetFloobitsBetweenLastWorldAndNext(currentWorld);
            float floobitsForDisplay = floobitsInAll * floobitScale;
            float earnedTodayForDisplay = (floobitsInAll - floobitsRemainingInCurrentWorld) * floobitScale;
            maxGraphValue = floobitsForDisplay;
            graphSegmentValues.Insert(0, earnedTodayForDisplay);

        }
        else
        {
            // Other players show only their stored fraction against a maximum of 1.
            maxGraphValue = 1;
            graphSegmentValues.Insert(0, PlayerPublicUserModel.PercentageToNextWorld);
        }

        MultiSegmentProgressGraph.SetGraphData(maxGraphValue, graphSegmentValues);
    }
}
