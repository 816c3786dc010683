/*
 * Plays a timed sequence of messages on the attached Text and raises RSGDone once. DisplayItem
 * shows each message for TotalDuration divided by the message count. When DoneTime equals
 * TotalDuration, DisplayItem raises the event itself; otherwise SendDone raises it after DoneTime.
 * Whichever of the two ends later hides the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ReadySetGoScript : MonoBehaviour 
{
	Text TextObject;
	public float TotalDuration;
	public float DoneTime;
	public string[] Messages;

	Tweener tween;
	public event Action RSGDone;
	void Start()
	{
		TextObject = GetComponent<Text>();
	}
	public void DoCountdown ()
	{
		// With no messages, no Text found in Start, or a non-positive duration, nothing runs and
		// RSGDone is never raised.
		if (Messages.Length > 0 && TextObject != null && TotalDuration > 0f)
		{
			gameObject.SetActive(true);
			StartCoroutine(
				DisplayItem());
			if (TotalDuration != DoneTime)
			{
				StartCoroutine(SendDone());
			}
		}	
	}

	IEnumerator DisplayItem ()
	{
		foreach(string item in Messages)
		{
			TextObject.text = item;
			// Example: three messages over a TotalDuration of 3 show one per second.
			yield return new WaitForSeconds(TotalDuration/Messages.Length);
		}
		if (RSGDone != null && TotalDuration == DoneTime)
		{
			RSGDone();
		}
		// A done call still to come hides the object itself: hiding it now would stop that call.
		if (DoneTime <= TotalDuration)
		{
			gameObject.SetActive(false);
		}
	}


	IEnumerator SendDone ()
	{
		yield return new WaitForSeconds(DoneTime);
		if (RSGDone != null)
		{
			RSGDone();
		}
		if (DoneTime > TotalDuration)
		{
			HideObject();
		}
	}
	void HideObject()
	{
		gameObject.SetActive(false);
	}
}
