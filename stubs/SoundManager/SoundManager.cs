// Stand-in for the Soundmanager script: plays nothing; keeps named sets and records the last clip played (LastPlayed).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum SoundInterruptType { DontCare, DontInterrupt, Interrupt }

public class SoundManager : MonoBehaviour
{
	private static SoundManager _instance;
	/// <summary>Stand-in: the length given to every clip (there is no audio data).</summary>
	private const float ClipLength = 0.5f;

	private readonly Dictionary<string, string[]> sets = new Dictionary<string, string[]>();
	public float sfxVolume = 1f;

	/// <summary>Stand-in: name of the clip last played.</summary>
	public string LastPlayed { get; private set; }

	public static SoundManager Get()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType<SoundManager>();
			if (_instance == null) _instance = new GameObject("SoundManager").AddComponent<SoundManager>();
		}
		return _instance;
	}

	public void playSfx(string clipName) { playSfx(clipName, sfxVolume, SoundInterruptType.DontCare); }

	public void playSfx(string clipName, float volume, SoundInterruptType interruptType) { LastPlayed = getSfxByName(clipName).name; }

	public void playSfxDelayed(string clipName, float delayTime) { StartCoroutine(PlayLater(clipName, delayTime)); }

	private IEnumerator PlayLater(string clipName, float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
		playSfx(clipName);
	}

	/// <summary>A clip of that name (never null).</summary>
	public AudioClip getSfxByName(string name) { return AudioClip.Create(name, (int)(ClipLength * 44100), 1, 44100, false); }

	public void createSet(string setName, string[] clipNames) { sets[setName] = clipNames; }

	/// <summary>Plays one clip of the set, picked at random.</summary>
	public void playRandomSfxFromSetInterruptAllSet(string setName)
	{
		string[] set;
		if (sets.TryGetValue(setName, out set) && set.Length > 0) playSfx(set[Random.Range(0, set.Length)]);
	}
}
