/*
 * Reacts to 2D collisions with another rigidbody by working out a break radius from this body's
 * kinetic energy at the first contact and the relative speed there. It plays a shatter sound for
 * contacts within two orthographic sizes of the camera vertically. For radii of at least 10 it
 * shakes the camera and cuts the mesh at the contact after the frame ends. RB is taken from SHP,
 * so that must be set before any collision.
 */
using System.Collections;
using UnityEngine;

public class ShapeSelfScatter : MonoBehaviour {

    public Rigidbody2D RB;
    private Shape Shp;
    private float Radius;

    public Shape SHP {
        get {
            return Shp;
        }
        set {
            Shp = value;
            RB = value.RB;
        }
    }

    private void OnCollisionEnter2D(Collision2D Col) {

        if (Col.rigidbody == null) return;

        Vector2 A = RB.GetPointVelocity(Col.contacts[0].point);
        Vector2 B = Col.rigidbody.GetPointVelocity(Col.contacts[0].point);

        // Relative speeds up to 5 give 0 and 6 or more give the full factor; e.g. energy 40000 and
        // relative speed 5.5 give 20 × 0.5 = 10, capped at 100.
        Radius = Mathf.Min(100, (KineticEnergy(RB, Col.contacts[0].point) / 2000f) * Mathf.Clamp01((B - A).magnitude - 5f));
        float D = Mathf.Abs(Col.contacts[0].point.y - Camera.main.transform.position.y);

        if (D < Camera.main.orthographicSize * 2f) {
            SoundControl.Control.PlaySound(Col.contacts[0].point, SoundControl.Control.Shatters[Random.Range(0, SoundControl.Control.Shatters.Length)],
            Mathf.Clamp01(D * 2 / Camera.main.orthographicSize * Radius * 0.1f), Random.Range(-0.4f, 0.4f));
        }

        // Smaller impacts only make a sound.
        if (Radius >= 10f) {
            StartCoroutine(DelayCut(Col.contacts[0].point, Radius, 8));

            GameControl.Control.CM.StartCoroutine(GameControl.Control.CM.Shack(Mathf.Clamp01((Vector2.Distance(Col.contacts[0].point, Camera.main.transform.position) / 50f) * 30f) * Mathf.Clamp01(Mathf.Sqrt(Radius) / 10f), 0.5f));

        }
    }

    private float KineticEnergy(Rigidbody2D rb, Vector3 position) {
        return 0.5f * rb.mass * Mathf.Pow(rb.GetPointVelocity(position).magnitude, 2f);
    }

    private IEnumerator DelayCut(Vector3 Position, float Radius, int ShapeResolution) {
        // The cut waits for the end of the frame, so it runs after this frame's rendering.
        yield return new WaitForEndOfFrame();
        MeshGenerator.MG.MeshSlicer.Cut(Position, Radius, ShapeResolution);
        yield return null;
    }

}
