/*
 * Builds a state machine on this component with two states, and advances it each frame by the
 * frame's delta time.
 */
using UnityEngine;
using Prime31.StateKit;

public class HMStateMachine : MonoBehaviour {
	private SKStateMachine<MonoBehaviour> Machine;
	
	void Start () {
		Machine = new SKStateMachine<MonoBehaviour>( this, new LoggingInState());
		Machine.addState(new LoggedInState());
	}

	void Update () {
		if (Machine != null) {
			Machine.update(Time.deltaTime);
		}
	}
}
