/*
 * Pins an object to the shape under it with a kinematic rigidbody and a motorised hinge. With
 * Fixed set, the motor has infinite torque and the default speed, so it holds the angle; otherwise
 * it spins at 500. CreateJoint connects the hinge to the shape's rigidbody, or destroys the object
 * when no shape of enough mass is there.
 */
using UnityEngine;

public class AdaptiveFixedJoint : AdaptiveJoint {

    private HingeJoint2D HJ;
    private JointMotor2D JM;
    private Rigidbody2D RB;
    public bool Fixed =true;
	void Start () {

        // Kinematic so forces do not move this object's own body, while the hinge still has a
        // Rigidbody2D to sit on.
        RB = gameObject.AddComponent<Rigidbody2D>();
        RB.isKinematic = true;

        HJ = gameObject.AddComponent<HingeJoint2D>();

        if (Fixed)
        {
            HJ.useMotor = true;
            JM = HJ.motor;
            JM.maxMotorTorque = Mathf.Infinity;
            HJ.motor = JM;
        }
        else {
            HJ.useMotor = true;
            JM = HJ.motor;
            JM.maxMotorTorque = Mathf.Infinity;
            JM.motorSpeed = 500;
            HJ.motor = JM;
        }


        CreateJoint();
	}
	
    
    public override void CreateJoint()
    {
        Collider2D ShapeCol = Physics2D.OverlapPoint(transform.position, MeshGenerator.MG.ShapeLayers);
        if (ShapeCol == null)
        {
            Destroy(gameObject);
            return;

        }
        AttachedShape = ShapeCol.gameObject.GetComponent<Shape>();

        if (AttachedShape == null || AttachedShape.Mass < MinMassBeforDestroy)
        {
            Destroy(gameObject);
            return;
        }

        AttachedShape.AJs.Add(this);
        HJ.connectedBody = ShapeCol.attachedRigidbody;
    }

    public override void DestroyJoint()
    {
        Destroy(HJ);
        Destroy(gameObject);
    }

    
}
