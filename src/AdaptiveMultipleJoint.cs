/*
 * Fixes several shapes to one anchor shape. The object's own position picks the anchor, and every
 * child transform is an attach point on another shape. CreateJoint can run again: it removes old
 * FixedJoint2D components and destroys attach points with no collider or no Shape under them. It
 * adds one FixedJoint2D per remaining point on that point's shape, connects each to the anchor's
 * rigidbody, and registers this joint once in each shape's AJs. With no anchor or no attach point
 * left, it destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AdaptiveMultipleJoint : AdaptiveJoint {

    private List<FixedJoint2D> FJs = new List<FixedJoint2D>();
    private List<Transform> AttachPoint = new List<Transform>();
    public Rigidbody2D RB1;
    public Rigidbody2D RB2;
    private List<Shape> AttachedShapes = new List<Shape>();
    private Collider2D ShapeCol;
    private List<Collider2D> ShapesCol = new List<Collider2D>();

    void Start () {

        Transform[] AllT = gameObject.GetComponentsInChildren<Transform>();
        // Index 0 of GetComponentsInChildren is this object's own transform, so it is skipped;
        // with one child, AT has one entry.
        Transform[] AT = new Transform[AllT.Length - 1];

        for (int i = 0; i < AT.Length; i++) {
            AT[i] = AllT[i + 1];
            
        }
        AttachPoint.AddRange(AT);
        CreateJoint();
	}
	
    
    public override void CreateJoint()
    {

        transform.SetParent(null);

        for (int i = FJs.Count-1; i > -1; i--)
        {
            if (FJs[i] != null) {
                Destroy(FJs[i]);
            }
            FJs.RemoveAt(i);
        }
        ShapeCol = Physics2D.OverlapPoint(transform.position, MeshGenerator.MG.ShapeLayers);

        ShapesCol.Clear();
        for (int i = 0; i < AttachPoint.Count; i++) {
            ShapesCol.Add(Physics2D.OverlapPoint(AttachPoint[i].position, MeshGenerator.MG.ShapeLayers));
        }
        // Walks backward so RemoveAt does not shift indices still to be checked, keeping ShapesCol
        // and AttachPoint aligned entry for entry.
        for (int i = ShapesCol.Count - 1; i > -1; i--)
        {
            if (ShapesCol[i] == null) {
                ShapesCol.RemoveAt(i);
                Destroy(AttachPoint[i].gameObject);
                AttachPoint.RemoveAt(i);
            }
        }

        if (ShapeCol == null || ShapesCol.Count == 0)
        {

            for (int i = FJs.Count - 1; i > -1; i--)
            {
                if (FJs[i] != null)
                {
                    Destroy(FJs[i]);
                    FJs.RemoveAt(i);
                }
            }
            Destroy(gameObject);
            return;
        }

        for (int i = 0; i < ShapesCol.Count; i++) {
            FJs.Add(ShapesCol[i].gameObject.AddComponent<FixedJoint2D>());
        }

        AttachedShape = ShapeCol.gameObject.GetComponent<Shape>();
        AttachedShapes.Clear();
        for (int i = 0; i < AttachPoint.Count; i++) {
            AttachedShapes.Add(ShapesCol[i].gameObject.GetComponent<Shape>());
        }
        for (int i = AttachedShapes.Count-1; i > -1; i--)
        {
            if (AttachedShapes[i] == null) {
                ShapesCol.RemoveAt(i);
                Destroy(AttachPoint[i].gameObject);
                AttachPoint.RemoveAt(i);
                AttachedShapes.RemoveAt(i);
            }
        }

        transform.SetParent(ShapeCol.transform);

        

        if (AttachedShape == null || AttachedShapes.Count==0)
        {
            for (int i = FJs.Count - 1; i > -1; i--)
            {
                if (FJs[i] != null)
                {
                    Destroy(FJs[i]);
                    FJs.RemoveAt(i);
                }
            }
            for (int i = AttachPoint.Count - 1; i > -1; i--)
            {
                Destroy(AttachPoint[i].gameObject);
                AttachPoint.RemoveAt(i);
            }
            Destroy(gameObject);

            return;
        }
        // These Contains checks stop repeated CreateJoint calls, and two points on the same shape,
        // from adding this joint twice.
        if (!AttachedShape.AJs.Contains(this))
        {
            AttachedShape.AJs.Add(this);
        }
        for (int i = 0; i < AttachedShapes.Count; i++) {
            if (!AttachedShapes[i].AJs.Contains(this))
            {
                AttachedShapes[i].AJs.Add(this);
            }
        }


        for (int i = 0; i < FJs.Count; i++) {
            FJs[i].enableCollision = true;
            // Each joint lives on an attached shape and links to the anchor, so the anchor holds
            // every attached shape in place; enableCollision keeps them colliding with it.
            FJs[i].connectedBody = ShapeCol.attachedRigidbody;
        }
       
    }

    
}
