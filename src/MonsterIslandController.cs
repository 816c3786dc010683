/*
 * Keeps the monster locked until the intro's tutorial-finished event, which IntroController also
 * raises when the tutorial is skipped. That handler unlocks the monster, attaches the button and
 * panel handlers and shows the three main-screen buttons. Opening the customizer, feedback or
 * share panel hides the buttons and disables interaction. The feedback and share hide handlers
 * restore both.
 */
using UnityEngine;
using DG.Tweening;

public class MonsterIslandController : MonoBehaviour {

    /// <summary>
    /// Set only by onTutorialFinished; until then, clearing the bubbles does not unlock the
    /// monster.
    /// </summary>
    private bool tutorialIsFinished;

    /// <summary>
    /// Subscribing before announcing the load means a finish raised synchronously in response is
    /// still caught.
    /// </summary>
    void Start()
    {
        GlobalDispatcher.ui.intro.onTutorialFinished += onTutorialFinished;
        GlobalDispatcher.monster.to.disableInteraction();
        GlobalDispatcher.monster.to.disableRotation();
        GlobalDispatcher.ui.intro.onMonsterIslandLoaded.Invoke();
    }

    /// <summary>
    /// Runs once, from onTutorialFinished, so these handlers stay detached during the tutorial.
    /// </summary>
    void addListeners()
    {
        GlobalDispatcher.ui.mainScreenButtons.centerButton.onButtonClicked += onCenterButtonClicked;
        GlobalDispatcher.ui.mainScreenButtons.rightButton.onButtonClicked += onRightButtonClicked;
        GlobalDispatcher.ui.mainScreenButtons.leftButton.onButtonClicked += onLeftButtonClicked;

        GlobalDispatcher.ui.monstie.photo.onHidden += onMonstiePhotoHidden;
        GlobalDispatcher.ui.monstie.share.onHidden += onMonstieShareHidden;

        GlobalDispatcher.ui.customizer.onHidden += onCustomizerHidden;

        GlobalDispatcher.ui.bubbleSystem.noBubblesRemain += onBubblesCleared;

		GlobalDispatcher.ui.customizer.feedbackButton.onfeedbackPicked += onFeedBackPicked;
		GlobalDispatcher.ui.feedbackPanel.onHidden += onFeedBackHidden;
    }

    /// <summary>
    /// Re-enables rotation and interaction when the bubble system reports that none remain, guarded
    /// by the tutorial flag.
    /// </summary>
    void onBubblesCleared()
    {
        if (tutorialIsFinished)
        {
            GlobalDispatcher.monster.to.enableRotation();
            GlobalDispatcher.monster.to.enableInteraction();
        }
    }

    /// <summary>
    /// Unsubscribes first, so a second raise of the event does not attach the button handlers
    /// again.
    /// </summary>
    void onTutorialFinished()
    {
        tutorialIsFinished = true;
        GlobalDispatcher.ui.intro.onTutorialFinished -= onTutorialFinished;
        GlobalDispatcher.monster.to.enableInteraction();
        GlobalDispatcher.monster.to.enableRotation();
        addListeners();
        GlobalDispatcher.ui.mainScreenButtons.centerButton.show();
        GlobalDispatcher.ui.mainScreenButtons.rightButton.show();
        GlobalDispatcher.ui.mainScreenButtons.leftButton.show();
        GlobalDispatcher.ui.bubbleSystem.showCoinCounter();
    }

    void onCenterButtonClicked()
    {
    
    }

    /// <summary>
    /// Disables interaction without hiding the buttons; interaction comes back through
    /// onBubblesCleared or a panel's hide handler.
    /// </summary>
    void onLeftButtonClicked()
    {
        GlobalDispatcher.monster.to.disableInteraction();
        GlobalDispatcher.ui.dialog.hideStickyGenericDialog();
    }

    /// <summary>
    /// Clears the main screen (buttons, sticky dialog and interaction) before showing the
    /// customizer.
    /// </summary>
    void onRightButtonClicked()
    {
        GlobalDispatcher.ui.mainScreenButtons.centerButton.hide();
        GlobalDispatcher.ui.mainScreenButtons.rightButton.hide();
        GlobalDispatcher.ui.mainScreenButtons.leftButton.hide();
        GlobalDispatcher.monster.to.disableInteraction();
        GlobalDispatcher.ui.dialog.hideStickyGenericDialog();
        GlobalDispatcher.ui.customizer.show();
    }

	/// <summary>
	/// Closes the customizer and the main-screen controls, then opens the feedback panel;
	/// onFeedBackHidden restores them.
	/// </summary>
	void onFeedBackPicked () {
        GlobalDispatcher.ui.customizer.hide();
	    GlobalDispatcher.ui.mainScreenButtons.centerButton.hide();
	    GlobalDispatcher.ui.mainScreenButtons.rightButton.hide();
	    GlobalDispatcher.ui.mainScreenButtons.leftButton.hide();
        GlobalDispatcher.ui.dialog.hideStickyGenericDialog();
        GlobalDispatcher.monster.to.disableInteraction();
        GlobalDispatcher.ui.feedbackPanel.show();
	}

	/// <summary>
	/// Sets the message before showing the share panel, so the panel opens with the given text.
	/// </summary>
	void onShowBadgeShare (string message) {
		GlobalDispatcher.ui.monstie.share.setMessage( message );
		GlobalDispatcher.ui.customizer.hide();
		GlobalDispatcher.ui.mainScreenButtons.centerButton.hide();
		GlobalDispatcher.ui.mainScreenButtons.rightButton.hide();
		GlobalDispatcher.ui.mainScreenButtons.leftButton.hide();
        GlobalDispatcher.ui.dialog.hideStickyGenericDialog();
        GlobalDispatcher.monster.to.disableInteraction();
		GlobalDispatcher.ui.monstie.share.show();
	}

    /// <summary>
    /// True goes straight into the share panel, and the buttons stay hidden until that panel's own
    /// hide handler runs; false returns to the main screen.
    /// </summary>
    void onMonstiePhotoHidden( bool showNextMonstieScreen )
    {
        if ( showNextMonstieScreen )
        {
			GlobalDispatcher.ui.monstie.share.show();
        }
        else
        {
            GlobalDispatcher.ui.mainScreenButtons.centerButton.show();
            GlobalDispatcher.ui.mainScreenButtons.rightButton.show();
            GlobalDispatcher.ui.mainScreenButtons.leftButton.show();
            GlobalDispatcher.monster.to.enableInteraction();
        }
    }

    void onMonstieShareHidden( bool doShare )
    {
        GlobalDispatcher.ui.mainScreenButtons.centerButton.show();
        GlobalDispatcher.ui.mainScreenButtons.rightButton.show();
        GlobalDispatcher.ui.mainScreenButtons.leftButton.show();
        GlobalDispatcher.monster.to.enableInteraction();
    }

    void onCustomizerHidden( string showAnotherWindow )
    {

    }

	void onFeedBackHidden () {
	    GlobalDispatcher.ui.mainScreenButtons.centerButton.show();
		GlobalDispatcher.ui.mainScreenButtons.rightButton.show();
		GlobalDispatcher.ui.mainScreenButtons.leftButton.show();
		GlobalDispatcher.monster.to.enableInteraction();
	}
}
