/*
 * Holds the clips that the game plays and sets itself as the static instance on Awake; Play hands
 * a clip to a source as a one-shot.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

	public static SoundManager instance;

	public AudioClip land;
	public AudioClip stickpole;
	public AudioClip jump;
	public AudioClip nearRecord;
	public AudioClip[] footSteps;

	public AudioSource FXAudioSource;

	void Awake()
	{
		instance = this;
	}

	public void Play(AudioClip clip, AudioSource source)
	{
		source.PlayOneShot(clip);
	}
}
