/*
 * Joins two shapes with a hinge. This object marks the pivot on the first shape, and AttachPoint,
 * the first transform found below it, marks a point on the second. CreateJoint can run again: it
 * unparents this object and AttachPoint's children and drops any old hinge. It then either
 * rebuilds the hinge on the first shape, connected to the second, or destroys both markers when a
 * point has no collider or no Shape.
 */
using UnityEngine;

public class AdaptiveHingeJoint : AdaptiveJoint {

    public HingeJoint2D HJ;
    public Rigidbody2D RB1;
    public Rigidbody2D RB2;
    private Shape AttachedShape2;
    private Transform AttachPoint;
    private Collider2D ShapeCol1;
    private Collider2D ShapeCol2;

    void Start () {
        AttachPoint = gameObject.GetComponentsInChildren<Transform>()[1];
        CreateJoint();
	}
	
    
    public override void CreateJoint()
    {

        transform.SetParent(null);
        foreach (Transform T in AttachPoint) {
            T.SetParent(null);
        }
        
        if (HJ != null) {
            Destroy(HJ);
        }
        ShapeCol1 = Physics2D.OverlapPoint(transform.position, MeshGenerator.MG.ShapeLayers);
        ShapeCol2 = Physics2D.OverlapPoint(AttachPoint.position, MeshGenerator.MG.ShapeLayers);
        if (ShapeCol1 == null || ShapeCol2 == null) {

            if (HJ != null) {
                Destroy(HJ);
            }
            Destroy(AttachPoint.gameObject);
            Destroy(gameObject);
           
            return;
        }
        HJ = ShapeCol1.gameObject.AddComponent<HingeJoint2D>();

        AttachedShape = ShapeCol1.gameObject.GetComponent<Shape>();
        AttachedShape2 = ShapeCol2.gameObject.GetComponent<Shape>();

        transform.SetParent(ShapeCol1.transform);
        AttachPoint.SetParent(ShapeCol2.transform);

        if (AttachedShape == null || AttachedShape2 == null)
        {

            if (HJ != null)
            {
                Destroy(HJ); 
            }
            Destroy(AttachPoint.gameObject);
            Destroy(gameObject);
            return;
        }
        AttachedShape.AJs.Add(this);
        AttachedShape2.AJs.Add(this);


        HJ.enableCollision = true;
       
        HJ.connectedBody = ShapeCol2.attachedRigidbody;
        // The anchor is in the first shape's local space. It equals this object's localPosition
        // because the object was just parented to that shape.
        HJ.anchor = transform.localPosition;
    }

   
}
