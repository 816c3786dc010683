/*
 * Holds one speech-bubble message with its display flags, timings and two one-shot callbacks. The
 * two shorter constructors derive displayTime from the text length, while the full constructor
 * takes every timing as given and skips that calculation. FireBeforeShowing and FireAfterShowing
 * each invoke their callback at most once per instance, so callers may call them repeatedly.
 */
using System;
using UnityEngine;

public class BubbleMessageObject
{
    public float showSpeed = 1f;
    public float hideSpeed = 1f;
    public float displayTime = 6f;
    public float interruptHideSpeed = 0.5f;
    private const int BASE_MESSAGE_DISPLAY_SECONDS = 2;
    private const int CHARACTERS_READ_PER_SECOND = 15;

	public string messageText;
	public bool isSticky;
	public bool isInterruptable;
	public bool isShareable;

    private bool beforeShowingFired = false;
    private bool afterShowingFired = false;
	
	public BubbleMessageObject(string message)
	{
		messageText = message;
        CalculateDisplayTime();
	}
	
	public BubbleMessageObject(string message, bool sticky, bool interruptable, bool shareable = false)
	{
		messageText = message;
		isSticky = sticky;
		isInterruptable = interruptable;
		isShareable = shareable;
        CalculateDisplayTime();
	}

    public BubbleMessageObject(string message, bool sticky, bool interruptable, float in_showSpeed, float in_hideSpeed,
        float in_displayTime, float in_interruptHideSpeed, bool shareable = false)
    {
        messageText = message;
        isSticky = sticky;
        isInterruptable = interruptable;
        showSpeed = in_showSpeed;
        hideSpeed = in_hideSpeed;
        displayTime = in_displayTime;
        interruptHideSpeed = in_interruptHideSpeed;
        isShareable = shareable;
    }

    /// <summary>
    /// Empty delegates let the Fire methods invoke the actions without a null check.
    /// </summary>
    public System.Action BeforeShowing = delegate {  };
    public System.Action AfterShowing = delegate {  };

    public void FireAfterShowing()
    {
        if (afterShowingFired == false)
        {
            afterShowingFired = true;
            AfterShowing();
        }
    }

    public void FireBeforeShowing()
    {
        if (beforeShowingFired == false)
        {
            beforeShowingFired = true;
            BeforeShowing();
        }
    }

    void CalculateDisplayTime()
    {
        displayTime = BASE_MESSAGE_DISPLAY_SECONDS;
        // Integer division drops the remainder: a 40-character message gives 2 + 40 / 15 = 2 + 2 =
        // 4 seconds, replacing the default of 6.
        displayTime += messageText.Length / CHARACTERS_READ_PER_SECOND;
    }
}
