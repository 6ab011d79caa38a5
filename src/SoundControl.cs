/*
 * Persistent sound controller. The first instance survives scene loads, builds the SoundPlayer
 * pool and starts the looping music; PlaySound plays clips on pooled players and keeps
 * ActiveSounds at about twenty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundControl : MonoBehaviour {

	// SINGLETON
	public static SoundControl Control;

	public GameObject SoundPlayerPrefab;

	// SOUND "LIBRARY"
	public List<SoundPlayer> ActiveSounds = new List<SoundPlayer>();
	public AudioClip[] Shatters;
	public AudioClip Jump;
	public AudioClip Dash;
	public AudioClip BadHit;
	public AudioClip Music;

	void Awake()
	{
		if (Control == null)
		{
			DontDestroyOnLoad(gameObject);
			Control = this;
		}
		else if (Control != this)
		{
			Destroy(gameObject);
			// A duplicate stops here, so only the first instance builds the pool and the music.
			return;
		}

		PoolControl.Control.CreatePool(SoundPlayerPrefab, 1000);
		StartCoroutine(LaunchMusic());
	}

	IEnumerator LaunchMusic()
	{
		SoundPlayer SP = new GameObject().AddComponent<SoundPlayer>();
		// The music lives as long as this controller, across scene loads too.
		SP.transform.parent = transform;

		SP.AS.clip = Music;
		SP.AS.loop = true;
        SP.AS.volume = 0.25f;
		SP.AS.Play();

		while (true)
		{
            // Mathf.Lerp clamps its factor, so pitch runs from 0.75 at GTime 0 to 1 at GTime 1 or
            // above.
            SP.AS.pitch = Mathf.Lerp(0.75f, 1, GameTime.GTime);
            yield return null;
		}
	}

	public void PlaySound(Vector3 Position, AudioClip Sound, float Volume, float RandomPitch)
	{
        SoundPlayer sp = PoolControl.Control.ReuseObject(SoundPlayerPrefab, Position, Quaternion.identity).GetComponent<SoundPlayer>();

        sp.RandomPitch = Random.Range(-RandomPitch, RandomPitch);
		sp.Sound = Sound;
        sp.AS.volume = Volume;
        
		// With 25 players active, i runs from 5 down to 0 and fades the six oldest; counting down
		// keeps the lower indices valid while KillSound removes each player from the list.
		for (int i = ActiveSounds.Count-20; i > -1; i--)
		{
			ActiveSounds[i].KillSound();
		}

		ActiveSounds.Add(sp);
	}
}
