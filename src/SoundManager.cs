using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the game's clips by name: one-shot sounds, and the background music looped. It is made in
/// the title scene and lives across both scenes.
/// </summary>
public class SoundManager : MonoBehaviour {

	public List<AudioClip> clips = new List<AudioClip>();
	public AudioSource sourceSound;
	public AudioSource sourceBGM;

	public static SoundManager Instance;

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void PlayingSound(string clipName)
	{
		sourceSound.PlayOneShot(clips.Find(c => c.name == clipName));
	}

	public void PlayingBGM(string clipName)
	{
		sourceBGM.clip = clips.Find(c => c.name == clipName);
		sourceBGM.loop = true;
		sourceBGM.Play();
	}
}
