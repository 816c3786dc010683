/*
 * On each left mouse click, asks the main camera's CameraTestClean to take a snapshot and, once
 * the frame ends, shows that snapshot in the preview image.
 */
using UnityEngine;
using System.Collections;

public class monstieTest : MonoBehaviour {

	#region Serialized fields

	[SerializeField] private Canvas monstieCanvas;
	[SerializeField] private UnityEngine.UI.RawImage preview;

	#endregion

	#region Private fields
	CameraTestClean CamTestScript;
	#endregion

	#region Unity callbacks

	void Start()
	{
		monstieCanvas.worldCamera=Camera.main;
		CamTestScript= Camera.main.GetComponent<CameraTestClean>();

	}

	void Update()
	{
		if(Input.GetMouseButtonDown(0)){
			Debug.LogWarning("Click!");
			CamTestScript.TakeSnapShot();
			StartCoroutine( WaitThenSetSnapshot());
		}
	}

	#endregion
	
	IEnumerator WaitThenSetSnapshot(){
		// Snapshot is read only after the frame has finished rendering.
		yield return new WaitForEndOfFrame();
		preview.texture=CamTestScript.Snapshot;
	}
}
