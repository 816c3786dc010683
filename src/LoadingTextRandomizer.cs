/*
 * Replaces the loading text with a random quip every QuipFrequency seconds until the component is
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
public class LoadingTextRandomizer : MonoBehaviour {

	[SerializeField] private Text QuipDisplayText;
	[SerializeField] private float QuipFrequency;
	private string[] quips = new string[] {"Calculating habits...", "Doing the monster mash...", "Counting monster limbs...", "Reticulating eyeballs...", "Loading the scary UI...", "Teleporting your monster...", "Demonstrating monsters..."};
	
	void Start () 
	{
		StartRandomizing();	
	}

	public void StartRandomizing()
	{
		QuipDisplayText.enabled = true;
		StartCoroutine(waitSomeTime());	
	}

	IEnumerator waitSomeTime()
	{
		yield return new WaitForSeconds(QuipFrequency);
		doRandomText();
		// Each pass starts the next, forming an endless loop that StopAllCoroutines in OnDestroy
		// ends.
		StartCoroutine(waitSomeTime());
	}

	void doRandomText()
	{
		// Integer Random.Range excludes the max, so each quip index can be picked.
		int index = Random.Range(0, quips.Length);
		QuipDisplayText.text = quips[index];
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}
}
