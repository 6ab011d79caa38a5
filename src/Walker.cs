/*
 * Swings two groups of hinge-joint motors back and forth in opposite directions. Start launches
 * one coroutine. After a one-second wait, it turns on the motor of each non-null joint with a very
 * large torque cap and zero speed. It then sets the motor speeds every frame from a sine of
 * GameTime.GClock, scaled by GameTime.GTime. The motor arrays hold each joint's settings at the
 * same index as the joint. OnDestroy zeroes their speed and torque.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Walker : MonoBehaviour {

    public AdaptiveHingeJoint[] LeftJoints;
    public AdaptiveHingeJoint[] RightJoints;

    JointMotor2D[] LeftMotors;
    JointMotor2D[] RightMotors;

    void Start()
    {
        StartCoroutine(UpdateMotors());
    }

    IEnumerator RotationTest()
    {
        while (true)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Until this wait ends, LeftMotors and RightMotors stay null, which is why OnDestroy checks
    /// them.
    /// </summary>
    IEnumerator UpdateMotors()
    {
        yield return new WaitForSeconds(1f);

    LeftMotors = new JointMotor2D[LeftJoints.Length];
    for (int i = 0; i < LeftJoints.Length; i++)
    {
            if (LeftJoints[i] != null)
            {
                LeftJoints[i].HJ.useMotor = true;
                // JointMotor2D is a struct, so this is a copy, and it only takes effect once it is
                // written back to HJ.motor below.
                LeftMotors[i] = LeftJoints[i].HJ.motor;
                LeftMotors[i].maxMotorTorque = 20000000000f;
                LeftMotors[i].motorSpeed = 0f;
                LeftJoints[i].HJ.motor = LeftMotors[i];
            }
    }

    RightMotors = new JointMotor2D[RightJoints.Length];
    for (int i = 0; i < RightJoints.Length; i++)
    {
            if (RightJoints[i] != null)
            {
                RightJoints[i].HJ.useMotor = true;
                RightMotors[i] = RightJoints[i].HJ.motor;
                RightMotors[i].maxMotorTorque = 20000000000f;
                RightMotors[i].motorSpeed = 0f;
                RightJoints[i].HJ.motor = RightMotors[i];
            }
    }

        while (true)
        {
            for (int i = 0; i < LeftJoints.Length; i++)
            {
                if (LeftJoints[i] != null)
                {
                    // Example: GClock = π/2 and GTime = 1 give a left speed of 30, and 93 gives a
                    // right speed of -25; GTime = 0 stops both sides.
                    LeftMotors[i].motorSpeed = Mathf.Sin(GameTime.GClock * 1f) * 30f * GameTime.GTime;
                    LeftJoints[i].HJ.motor = LeftMotors[i];
                }
            }

            for (int i = 0; i < RightJoints.Length; i++)
            {
                if (RightJoints[i] != null)
                {
                    RightMotors[i].motorSpeed = -Mathf.Sin(GameTime.GClock * 1f) * 25f * GameTime.GTime;
                    RightJoints[i].HJ.motor = RightMotors[i];
                }
            }


            yield return null;
        }
    }

    void OnDestroy()
    {
        // This covers an object destroyed during the first second, before the coroutine has built
        // the motor arrays.
        if (LeftMotors == null || RightMotors == null)
            return;

        for (int i = 0; i < LeftJoints.Length; i++)
        {
            if (LeftJoints[i] != null)
            {
                LeftMotors[i].motorSpeed = 0f;
                // Zeroing the torque cap, not just the speed, leaves the motor unable to hold the
                // joint.
                LeftMotors[i].maxMotorTorque = 0f;
                LeftJoints[i].HJ.motor = LeftMotors[i];
            }
        }

        for (int i = 0; i < RightJoints.Length; i++)
        {
            if (RightJoints[i] != null)
            {
                RightMotors[i].motorSpeed = 0f;
                RightMotors[i].maxMotorTorque = 0f;
                RightJoints[i].HJ.motor = RightMotors[i];
            }
        }
    }

    /// <summary>
    /// Signed squares of the dot products with Aim and with Aim's perpendicular give Hor and Vert.
    /// The result is (1 - Hor) / 2, signed by Vert, where Mathf.Sign(0) is 1. Example:
    /// InitDirection (1,0), Aim (0,1) gives Hor 0, Vert -1 and a result of -0.5; Aim (1,0) gives 0.
    /// </summary>
    float CalculateAimDot(Vector2 InitDirection, Vector2 Aim)
    {
        float Hor = Mathf.Pow(Vector2.Dot(InitDirection, Aim), 2f) * Mathf.Sign(Vector2.Dot(InitDirection, Aim));
        float Vert = Mathf.Pow(Vector2.Dot(InitDirection, new Vector2(-Aim.y, Aim.x)), 2f) * Mathf.Sign(Vector2.Dot(InitDirection, new Vector2(-Aim.y, Aim.x)));
        return ((-Hor + 1f) * 0.5f) * Mathf.Sign(Vert);
    }
}
