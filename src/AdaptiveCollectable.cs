/*
 * Makes an object that sticks to a heavy enough shape under its position, or otherwise flies to
 * the first player and disappears. Start hides the trail and calls CreateJoint. When no qualifying
 * shape is found, CreateJoint starts Collecting, which animates the flight, parents the object to
 * the player, shrinks the trail to nothing over half a second and destroys the object.
 */
using UnityEngine;
using System.Collections;

public class AdaptiveCollectable : AdaptiveJoint {

    public AnimationCurve TowardPlayerMovementCurve;

    private TrailRenderer TR;

    public float TimeToCollect = 2;


    void Start () {
        TR = GetComponent<TrailRenderer>();
        TR.enabled = false;
        CreateJoint();
    }
	
    /// <summary>
    /// The path blends two lerps: a quick sideways swing that reaches a point 20 units away within
    /// the first quarter of the time, and a quadratic ease toward the player's current position.
    /// Weighting the second by TRatio makes the path end on the player; at TRatio 0.5 the swing is
    /// complete and the ease is a quarter of the way.
    /// </summary>
    IEnumerator Collecting() {
        TR.enabled = true;
        float T = 0;
        float TRatio = 0;
        Vector3 InitialPos = transform.position;
        Vector3 PerpendicularF = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0).normalized;
        Vector3 PerpendicularPoint = transform.position - PerpendicularF * 20;
        while (T < TimeToCollect) {
            TRatio = T / TimeToCollect;
            
            Vector3 PerpendicularPointPos = Vector3.Lerp(InitialPos, PerpendicularPoint, Mathf.Min(TRatio * 4, 1));
            Vector3 FollowPlayerPos = Vector3.Lerp(InitialPos, GameControl.Control.PLs[0].transform.position, Mathf.Pow(TRatio, 2));

            Vector3 FinalPos = Vector3.Lerp(PerpendicularPointPos, FollowPlayerPos, TRatio);

            transform.position = FinalPos;

            T += Time.deltaTime;
            yield return null;
        }

        transform.SetParent(GameControl.Control.PLs[0].transform);
        transform.localPosition = Vector3.zero;

        T = 0;
        float InitialTrailTime = TR.time;
        while (T < 0.5f) {
            TRatio = T / 0.5f;
            TR.time = Mathf.Lerp(InitialTrailTime, 0, TRatio);
            T += Time.deltaTime;
            yield return null;
        }

        Destroy(gameObject);
    }

    public override void CreateJoint() {
        transform.SetParent(null);
        Collider2D ShapeCol = Physics2D.OverlapPoint(transform.position, MeshGenerator.MG.ShapeLayers);
        if (ShapeCol == null) {
            StartCoroutine(Collecting());
            return;
        }
        AttachedShape = ShapeCol.gameObject.GetComponent<Shape>();

        if (AttachedShape == null) {
            StartCoroutine(Collecting());
            return;

        }

        if (AttachedShape.Mass < MinMassBeforDestroy)
        {
            StartCoroutine(Collecting());
            return;
        }
        transform.SetParent(ShapeCol.transform);
        AttachedShape.AJs.Add(this);
    }

   
}
