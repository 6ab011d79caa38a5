/*
 * A pooled 2D physics piece that keeps itself in GameControl's shared lists of timables and
 * rigidbodies, scales its rigidbody's motion to a local time rate, and animates heat and an
 * outline. The time rate used everywhere here is the smaller of GameTime.GTime and OTime.
 * OnObjReuse runs Init, which first calls Kill and then re-adds the piece to the lists, and then
 * SetTime so the body matches the current rate. Delete detaches children, calls Kill, and asks
 * each attached AdaptiveJoint to rebuild itself. Setting Temperature restarts a cooling loop that
 * sends the falling heat to the material's "_Heat" property.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Shape : PoolObject , ITimable {

    /// <summary>
    /// HitMechanics and HitMineral both match this signature.
    /// </summary>
    public delegate void HitDelegate(Vector3 Position, float Radius);
    public HitDelegate Hit;

    public delegate void DamageDelegate();
    public DamageDelegate Damage;

    [HideInInspector] public int PoolID;
    public Mesh MSH;
    public MeshRenderer MR;
    public MeshFilter MF;
    public PolygonCollider2D CLD;
    public Rigidbody2D RB;
    public ShapeSlice SliceInfos;
    public float Mass;
    public Color OutlineColor;
    private bool IsCooling;
    private float temperature;
    /// <summary>
    /// Only an upper cap of 1 is applied, and every set restarts cooling from the new value.
    /// </summary>
    public float Temperature {
        get {
            return temperature;
        }
        set {
            temperature = Mathf.Min(1, value);
            // Stopping by name works because Cooling is also started by name; without it, two
            // loops would each lower the temperature every frame.
            StopCoroutine("Cooling");
            StartCoroutine("Cooling");
        }
    }

    private IEnumerator Cooling() {

        IsCooling = true;

        while (Temperature > 0) {

            // Heavier pieces cool more slowly: at rate 1 with Mass 2 and deltaTime 0.02, each
            // frame removes 0.05, so a full 1 cools in 20 frames; at rate 0 it holds and the loop
            // keeps waiting.
            temperature -= 5 * Mathf.Min(GameTime.GTime, OTime) * Time.deltaTime / Mass;
            MR.material.SetFloat("_Heat", Temperature);
            yield return null;
        }

        // The last step can go below zero, so the shader is given exactly 0.
        MR.material.SetFloat("_Heat", 0);
        IsCooling = false;
    }
    public float Density;
    public bool IsFixed;
    public bool IsDanger;
    public bool IsElectric;

    private LineRenderer LR;

    public override void OnObjReuse() {
        base.OnObjReuse();

        Init();

        SetTime();
    }

    /// <summary>
    /// Children are detached first so they are not pooled along with this piece.
    /// </summary>
    public override void Delete() {

        transform.DetachChildren();

        gameObject.layer = 1;

        base.Delete();

        Kill();

        // A copy of the list is walked so the loop does not rely on AJs staying the same while
        // joints are recreated; the list is then emptied so a reused piece starts with no joints.
        AdaptiveJoint[] AllJoints = AJs.ToArray();

        for (int i = 0; i < AllJoints.Length; i++) {
            if (AllJoints[i] != null) AllJoints[i].CreateJoint();
        }

        AJs.Clear();
    }

    public float TimeToGlow = 1f;
    public float OutlineThickness = 0.5f;
    public float OTime = 1f;


    /// <summary>
    /// Fades from white to OutlineColor with square-root easing, so a quarter of the way through
    /// the blend is already halfway; progress follows the time rate and stalls while it is 0.
    /// </summary>
    private IEnumerator GlowingOutline() {

        float T = 0f;
        float TRatio = 0f;

        while (T < TimeToGlow) {

            TRatio = (T / TimeToGlow);

            LR.material.color = Color.Lerp(Color.white, OutlineColor, Mathf.Pow(TRatio, 0.5f));

            T += Time.deltaTime * Mathf.Min(GameTime.GTime, OTime);

            yield return null;
        }

        LR.material.color = OutlineColor;
    }

    public void CreateOutline()
    {
        StopCoroutine("GlowingOutline");

        // The LineRenderer is made once and kept across pool reuse; its material is a copy so
        // colour changes do not touch the shared OutlineMaterial.
        if (LR == null)
        {
            LR = gameObject.AddComponent<LineRenderer>();

            LR.material = Instantiate(MeshGenerator.MG.OutlineMaterial);

            LR.sortingOrder = 100;
            LR.loop = true;
            LR.useWorldSpace = false;

            LR.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            LR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            LR.receiveShadows = false;
        }

        // The size is reset on every call so the outline follows the current mesh; loop joins the
        // last vertex back to the first.
        LR.positionCount = MSH.vertices.Length;

        LR.material.color = new Color(0.33f, 0.33f, 0.33f, 1f);
        AnimationCurve AC = new AnimationCurve();
        for (int i = 0; i < MSH.vertices.Length; i++)
        {
            AC.AddKey((float)i / MSH.vertices.Length, Random.Range(0.2f, 0.25f));
            // Points are in local space and pushed one unit along -z, in front of the mesh.
            LR.SetPosition(i, MSH.vertices[i] - Vector3.forward);
        }

        LR.startWidth = OutlineThickness;
        LR.endWidth = LR.startWidth;
        StartCoroutine("GlowingOutline");
    }

    public void Init() {
        // A piece reused while still in play is taken off the lists first.
        Kill();
        // Flags are cleared only after Kill, which still needs the old IsElectric to take the
        // piece off AllElectric.
        IsFixed = false;
        IsDanger = false;
        IsElectric = false;
        GameControl.Control.AllTimables.Add(this);
        GameControl.Control.AllRBs.Add(RB);
    }

    public void Kill() {

        // AllElectric is only touched for pieces flagged as electric.
        if (IsElectric) GameControl.Control.AllElectric.Remove(this);

        GameControl.Control.AllTimables.Remove(this);

        GameControl.Control.AllRBs.Remove(RB);
    }

    public List<AdaptiveJoint> AJs = new List<AdaptiveJoint>();

    public void HitMechanics(Vector3 Position, float Radius) {


    }

    public void HitMineral(Vector3 Position, float Radius) {

    }

    /// <summary>
    /// Filled in when the time rate reaches 0 so motion can be restored on unpause.
    /// </summary>
    [HideInInspector]
    public Vector2 VelocityAtPause;
    [HideInInspector]
    public float AngularVelocityAtPause;
    [HideInInspector]
    public bool KinematicAtPause;
    private float CurrentTime = GameTime.GTime;
    private float PreviousTime = GameTime.GTime;
    private float TimeAtPause = GameTime.GTime;
    private float CurrentOverPreviousTime;


    /// <summary>
    /// Rescales motion by the ratio of new to old rate and sets mass to Mass divided by the rate.
    /// Example: going from 1 to 0.5 halves velocity and doubles mass; going from 0.5 to 0 stores
    /// velocity, records 0.5 as TimeAtPause and freezes the body; going from 0 to 1 restores the
    /// stored velocity times 2.
    /// </summary>
    public void SetTime() {

        CurrentTime = Mathf.Min(GameTime.GTime, OTime);

        // A frozen piece stays frozen until the time scale is above 0 again.
        if (RB != null && (PreviousTime > 0 || CurrentTime > 0)) {

            // Resuming from a pause rescales against the rate that was in effect before the pause.
            if (PreviousTime == 0) {
                RB.isKinematic = false;
                CurrentOverPreviousTime = CurrentTime / TimeAtPause;
                RB.velocity = VelocityAtPause * CurrentOverPreviousTime;
                RB.angularVelocity = AngularVelocityAtPause * CurrentOverPreviousTime;
                RB.mass = Mass / CurrentTime;
            }
            else {
                if (CurrentTime > 0) {
                    CurrentOverPreviousTime = CurrentTime / PreviousTime;
                    RB.velocity *= CurrentOverPreviousTime;
                    RB.angularVelocity *= CurrentOverPreviousTime;
                    RB.mass = Mass / CurrentTime;
                }
                else {
                    VelocityAtPause = RB.velocity;
                    AngularVelocityAtPause = RB.angularVelocity;
                    TimeAtPause = PreviousTime;
                    RB.velocity = Vector2.zero;
                    RB.angularVelocity = 0;
                    RB.isKinematic = true;
                }
            }

            // Only updated inside the guard, so 0 followed by 0 changes nothing.
            PreviousTime = CurrentTime;
        }
    }

    /// <summary>
    /// A coroutine form of SetTime that logs first, leaves RB.mass unchanged on resume, and then
    /// waits for the next fixed update.
    /// </summary>
    private IEnumerator SettingTime() {

        Debug.Log("Shouldn't do that");

        CurrentTime = Mathf.Min(GameTime.GTime, OTime);

        if (RB != null) {

            if (PreviousTime == 0) {
                RB.isKinematic = false;
                CurrentOverPreviousTime = CurrentTime / TimeAtPause;
                RB.velocity = VelocityAtPause * CurrentOverPreviousTime;
                RB.angularVelocity = AngularVelocityAtPause * CurrentOverPreviousTime;
            }
            else {
                if (CurrentTime > 0) {
                    CurrentOverPreviousTime = CurrentTime / PreviousTime;
                    RB.velocity *= CurrentOverPreviousTime;
                    RB.angularVelocity *= CurrentOverPreviousTime;
                    RB.mass = Mass / CurrentTime;
                }
                else {
                    VelocityAtPause = RB.velocity;
                    AngularVelocityAtPause = RB.angularVelocity;
                    TimeAtPause = PreviousTime;
                    RB.velocity = Vector2.zero;
                    RB.angularVelocity = 0;
                    RB.isKinematic = true;
                }
            }

            PreviousTime = CurrentTime;
        }

        yield return new WaitForFixedUpdate();
    }
}
