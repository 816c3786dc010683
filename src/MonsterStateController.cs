/*
 * Builds the shared static state machine on the assigned animator and ticks it from the shared
 * Update event.
 */
using UnityEngine;

public class MonsterStateController : MonoBehaviour {
	public Animator animator;
	public static StateMachine monsterStateMachine;
	
	public void StartMonsterStateMachine(){
		monsterStateMachine = new StateMachine (animator);
        GlobalDispatcher.SharedMonoBehavior.Update +=monsterStateMachine.Update;
	}
}
