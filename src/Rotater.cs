/*
 * On start, rotates this object's x to 28.5 over 5 seconds, ping-ponging endlessly.
 */
using UnityEngine;

public class Rotater : MonoBehaviour {

	// Use this for initialization
	void Start () {

        iTween.RotateTo(this.gameObject, iTween.Hash("x", 28.5, "time", 5, "easeType", "easeInOutQuad", "loopType", "pingPong"));
	}
}
