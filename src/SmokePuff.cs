/*
 * Pooled puff that grows its scale by 10% over AnmTime of game-scaled time while feeding the
 * material's _Threshold from the curve, read from 1 down toward 0; when the time is up it calls
 * Delete.
 */
using UnityEngine;
using System.Collections;

public class SmokePuff : PoolObject {

	public MeshRenderer MR;
	public AnimationCurve AnmCurve;

	private float anmPosition;

	public float AnmPosition
	{
		get { return anmPosition;}
		set
		{
			anmPosition = value;
			MR.material.SetFloat("_Threshold", value);
		}
	}

	private float anmTime = 0.2f;

	public float AnmTime
	{
		get { return anmTime;}
		set
		{
			anmTime = value;
			// Setting the time restarts the animation, and the restart takes the current scale as
			// its starting size.
			StopCoroutine("Playing");
			StartCoroutine("Playing");
		}
	}

	void Awake()
	{
		StartCoroutine("Playing");
	}

	IEnumerator Playing()
	{
		Vector3 CurrentSize = transform.localScale;
		Vector3 FinalSize = transform.localScale * 1.1f;
		
		float T = 0;
		float TRatio = 0;

		while(T < AnmTime)
		{
			TRatio = T/AnmTime;
			AnmPosition = AnmCurve.Evaluate(1-TRatio);
			transform.localScale = Vector3.Lerp(CurrentSize, FinalSize, TRatio);
			T += GameTime.GTime * Time.deltaTime;
			yield return null;
		}

		Delete();
	}
}
