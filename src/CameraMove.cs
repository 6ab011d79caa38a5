using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main camera: follows the centre of its live targets, keeping its own z, and shakes on demand.
/// </summary>
public class CameraMove : MonoBehaviour
{
    public List<Rigidbody2D> Target = new List<Rigidbody2D>();
    private Vector3 Center;
    private Vector3 ShakeOffset;

    void Awake()
    {
        Center = transform.position;
    }

    void Update()
    {
        // With no live target the camera stays where it was last.
        Vector2 Sum = Vector2.zero;
        int Count = 0;
        for (int i = 0; i < Target.Count; i++)
        {
            if (Target[i] != null)
            {
                Sum += (Vector2)Target[i].transform.position;
                Count++;
            }
        }
        if (Count > 0)
        {
            Center = new Vector3(Sum.x / Count, Sum.y / Count, Center.z);
        }
        transform.position = Center + ShakeOffset;
    }

    /// <summary>
    /// Offsets the camera by up to Strength units on each axis, fading to nothing over Duration.
    /// </summary>
    public IEnumerator Shack(float Strength, float Duration)
    {
        float T = 0;
        while (T < Duration)
        {
            float Fade = Strength * (1 - T / Duration);
            ShakeOffset = new Vector3(Random.Range(-Fade, Fade), Random.Range(-Fade, Fade), 0);
            transform.position = Center + ShakeOffset;
            T += Time.deltaTime;
            yield return null;
        }
        ShakeOffset = Vector3.zero;
        transform.position = Center;
    }
}
