using UnityEngine;
using System.Collections;

public class SpriteAnimation : MonoBehaviour {

	public Sprite[] AnimationFrames;
	public float FrameTime = 0.032f;
	private int currentFrameIndex = 0;
	private SpriteRenderer SR;

	private int CurrentFrameIndex
	{
		get{ return currentFrameIndex;}
		set
		{
			// The check uses the old index: the last frame is shown for one FrameTime, and the
			// step after it destroys this object.
			if (currentFrameIndex < AnimationFrames.Length-1)
			{
				currentFrameIndex = value;
 				SR.sprite = AnimationFrames[value];
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}

	void Awake()
	{
		SR = gameObject.GetComponent<SpriteRenderer>();
		StartCoroutine(Animating());
	}

	IEnumerator Animating()
	{
		float T = 0;

		while (true)
		{
			// Scaled game time; leftover time is dropped when T resets, so frames may play
			// slightly slower than FrameTime.
			T += Time.deltaTime * GameTime.GTime;
			if (T >= FrameTime)
			{
				CurrentFrameIndex++;
				T = 0;
			}

			yield return null;
		}
	}
}
