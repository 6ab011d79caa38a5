/*
 * Attaches a thruster to the shape under it. On every physics step it pushes that shape along the
 * thruster's up direction with an impulse sized to support a share of the shape's mass against
 * gravity.
 */
using UnityEngine;
using System.Collections;

public class AdaptiveThruster : AdaptiveJoint {
    private float MassToHold = 0;
    public float PercentMassToHold = 50;

	// Use this for initialization	
	void Start () {
        
        CreateJoint();
        SR = GetComponent<SpriteRenderer>();
	}

    IEnumerator Thrusting() {
        while (AttachedShape != null)
        {

            AttachedShape.RB.AddForceAtPosition((transform.up * GameControl.Control.Gravity * AttachedShape.RB.gravityScale * MassToHold * Time.fixedDeltaTime), transform.position, ForceMode2D.Impulse);
            yield return new WaitForFixedUpdate();
        }
    }
    public override void CreateJoint()
    {
        transform.SetParent(null);
        Collider2D ShapeCol = Physics2D.OverlapPoint(transform.position, MeshGenerator.MG.ShapeLayers);
        if (ShapeCol == null)
        {
            Destroy(gameObject);
            return;

        }
        AttachedShape = ShapeCol.gameObject.GetComponent<Shape>();

        if (AttachedShape == null)
        {
            Destroy(gameObject);
            return;

        }

        if (AttachedShape.Mass < MinMassBeforDestroy)
        {
            Destroy(gameObject);
            return;
        }

        if (MassToHold == 0) {
            // Set only on the first successful attach, so later calls keep the share of the
            // original mass; for example, Mass 20 at 50 percent gives 10.
            MassToHold = AttachedShape.Mass * 0.01f * PercentMassToHold;
        }
        // Stopping first keeps a rerun of CreateJoint from starting a second thrust loop.
        StopCoroutine("Thrusting");
        StartCoroutine("Thrusting");

        transform.SetParent(ShapeCol.transform);
        AttachedShape.AJs.Add(this);
    }
}
