/*
 * Base for objects attached to the shape under their position. Awake removes the sprite and Start
 * calls CreateJoint. CreateJoint parents the object to that shape and registers it in the shape's
 * AJs, or destroys the object when there is no Shape with Mass of at least MinMassBeforDestroy.
 */
using UnityEngine;

public class AdaptiveJoint : MonoBehaviour {

    protected Shape AttachedShape;
    public float MinMassBeforDestroy = 6.25f;
    protected SpriteRenderer SR;
    
    void Awake() {
        SR = GetComponent<SpriteRenderer>();
        Destroy(SR);
    }
    protected virtual void Start () {
        CreateJoint();
	}
	
    public virtual void CreateJoint() {
        transform.SetParent(null);
        Collider2D ShapeCol = Physics2D.OverlapPoint(transform.position, MeshGenerator.MG.ShapeLayers);
        if (ShapeCol == null) {
           
            Destroy(gameObject);
            return;
        }
        AttachedShape = ShapeCol.gameObject.GetComponent<Shape>();

        if (AttachedShape == null) {
            Destroy(gameObject);
            return;
                
        }

        if (AttachedShape.Mass < MinMassBeforDestroy)
        {
           
            Destroy(gameObject);
            return;
        }
        transform.SetParent(ShapeCol.transform);
        AttachedShape.AJs.Add(this);
    }
  

    /// <summary>
    /// Empty by default; subclasses override it.
    /// </summary>
    public virtual void DestroyJoint() {

    }
}
