using Prime31.StateKit;
using UnityEngine;

public class IdleState : SKMecanimState<TutorialContext>
{
	static TKSwipeRecognizer upRecognizer;
	static TKSwipeRecognizer downRecognizer;
	static TKTapRecognizer tapRecognizer;
	private bool listening = false;
	private bool blockListen = false;
	
	
	/// <summary>
	/// Static, so listeners are added by the first IdleState that begins. end() clears it, so the
	/// next IdleState that begins adds them again.
	/// </summary>
	static bool wasInitialized = false;
    public override void begin()
    {
		if (!wasInitialized){
			wasInitialized = true;
			addListeners();
 		}
    }

    public override void end()
    {
		removeListeners();
		wasInitialized = false;
		
    } 
    public void addListeners() {
	    // blockListen keeps disabled interaction from re-adding the handler; listening stops a
	    // second subscription.
	    if (!listening && !blockListen) {
		    listening = true;
		   	GlobalDispatcher.ui.bubbleSystem.doMonsterReward += onMonsterAward;
	    }
    }
	void onDisableInteraction() {
		blockListen = true;
		removeListeners();
	}
	void onEnableInteraction() {
		blockListen = false;
		addListeners();
	}	
    public void removeListeners() {
	    if (listening) {
		    listening = false;
		    GlobalDispatcher.ui.bubbleSystem.doMonsterReward -= onMonsterAward;
	    }
	}    

	void onMonsterAward(string message, int coins, int apples) {
	}

	public override void update(float deltaTime, AnimatorStateInfo stateInfo) {
	}
}
