/*
 * Pooled audio player. Setting Sound plays the clip once and starts a loop that sets the pitch
 * from GameTime.GTime until the clip ends; KillSound then drops the player from SoundControl's
 * ActiveSounds and fades it over 0.25 s of game time before Delete.
 */
using UnityEngine;
using System.Collections;

public class SoundPlayer : PoolObject {

	public AudioSource AS;

	private AudioClip sound;
	public AudioClip Sound
	{
		get {return sound;}
		set
		{
			sound = value;
			AS.PlayOneShot(value);
			StartCoroutine("PlayingSound");
		}
	}

	public float RandomPitch;

	void Awake()
	{
		if (AS == null)
		{
			AS = gameObject.AddComponent<AudioSource>();
		}
		else
		{
			AS = gameObject.GetComponent<AudioSource>();
		}
	}

	public void KillSound()
	{
		SoundControl.Control.ActiveSounds.Remove(this);
		StopCoroutine("PlayingSound");
		// A coroutine cannot start on an inactive object, so an inactive player only leaves the
		// list.
		if (gameObject.activeSelf)
		{
			StartCoroutine("FadingOut");
		}
	}

	IEnumerator PlayingSound()
	{
		while (AS.isPlaying || AS.loop)
		{
			AS.pitch = GameTime.GTime + RandomPitch;
            yield return null;
		}

		KillSound();
	}

	IEnumerator FadingOut()
	{
		float T = 0;
		float FadeTime = 0.25f;
		float InitialVolume = AS.volume;
		while (T < FadeTime && AS.isPlaying)
		{
			T += Time.deltaTime * GameTime.GTime;
			float TRatio = T/FadeTime;
			AS.pitch = GameTime.GTime + RandomPitch;
			AS.volume = Mathf.Lerp(InitialVolume, 0, TRatio);
			yield return null;
		}
		Delete();
	}

	public override void Delete()
	{
		StopAllCoroutines();
		base.Delete();
	}
}
