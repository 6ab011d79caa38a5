/*
 * Scales the object with a damped spring. Each frame the speed gains SizeFrequency times the gap
 * to SizeDestination, is multiplied by SizeBounce, and moves Size, which never drops below 0. The
 * scale becomes Size times the starting x scale. From Size 0 toward 1 with the defaults, the first
 * frame gives 0.21.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Logo : MonoBehaviour
{
    [HideInInspector]
    public float SizeDestination;
    [HideInInspector]
    protected float SizeDistance;
    [HideInInspector]
    protected float SizeSpeed;
    [HideInInspector]
    public float Size;
    [HideInInspector]
    protected float RealSize;
    public float SizeBounce = 0.7f;
    public float SizeFrequency = 0.3f;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(BounceScale());
    }
    protected IEnumerator BounceScale()
    {
        RealSize = transform.localScale.x;
        transform.localScale = new Vector3(Size, Size, Size);
        while (true)
        {
            SizeDistance = (SizeDestination - Size) * SizeFrequency;
            SizeSpeed += SizeDistance;
            SizeSpeed *= SizeBounce;
            Size += SizeSpeed;
            if (Size <= 0)
            {
                Size = 0;
            }
            transform.localScale = new Vector3(Size * RealSize, Size * RealSize, Size * RealSize);
            yield return null;
        }
    }
}
