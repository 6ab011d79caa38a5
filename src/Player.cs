/*
 * Controls one player-driven blob. Each frame it reads that player's input axes and buttons, which
 * are named "P" plus PLNbr + 1 (for example "P1_Jump" for PLNbr 0). It applies drag, run force and
 * wall-slide friction, and starts coroutines for jumping, dashing, grabbing and throwing nearby
 * shapes, and being stunned. The coroutines share the flags Dashing, IsFalling and Shoot, and
 * Update starts new actions and movement only when none of those flags is set. ActionPoints refill
 * to 8 while touching ground or a wall, and jumps and dashes spend them. Start builds the display
 * mesh that Update reshapes from velocity, and it launches a loop that slows time for shapes near
 * the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour {
    public Rigidbody2D RB;
    [HideInInspector]
    public Collider2D CLD;

    /// <summary>
    /// Seconds the stun in Falling lasts.
    /// </summary>
    public float StunTime = 2f;
    private int pLNbr;
    [HideInInspector]
    public int PLNbr {
        get {
            return pLNbr;
        }
        set {
            pLNbr = value;
            MR.material.color = GameControl.Control.PlayerColors[value];
            Seal.gameObject.GetComponent<SpriteRenderer>().sprite = GameControl.Control.PlayerSeals[value];
        }
    }

    public Logo Seal;
    public Logo UIDisplay;
    public Logo DashDisplay;
    private Vector2 InputVector;
    private Vector2 TouchInputVector;
    private bool Grounded;
    private bool RightTouch;
    private bool LeftTouch;
    public LayerMask WhatIsGround;
    public float JumpingTime = 0.5f;
    private float LastJumpTime;
    /// <summary>
    /// Seconds of jump force applied so far. A value of 0 means no jump loop is running, which
    /// Update requires before it starts a new jump.
    /// </summary>
    private float CurrentJumpTime;
    public int JumpePower = 500;
    private Vector2 JumpDirection;
    public int JumpCost = 4;
    public AnimationCurve DashCurve;
    public float TimeBeforeDashEnd;
    public int DashDistance = 5;
    public float DashTime = 1f;
    [HideInInspector]
    public bool Dashing;
    private float LastDashTime;
    public int DashCost = 4;
    private float InitGravityScale;
    private float InitDrag;
    public Transform Light;
    public Color LightColor;
    public MeshRenderer LightMR;
    public MeshRenderer OutlineDisplay;
    /// <summary>
    /// Public backing field; writing it directly skips the DashDisplay update that the ActionPoints
    /// setter performs.
    /// </summary>
    public int actionPoints = 8;
    /// <summary>
    /// The dash icon grows to full size when at least DashCost points remain and shrinks to 0
    /// otherwise; with DashCost 4, a value of 8 shows it and 3 hides it.
    /// </summary>
    public int ActionPoints {
        get {
            return actionPoints;
        }
        set {
            actionPoints = value;
            if (value >= DashCost) {
                DashDisplay.SizeDestination = 1f;
            } else {
                DashDisplay.SizeDestination = 0f;
            }
        }
    }
    public GameObject Display;

    public float DisplayRotation;

    private float InitSize;
    public int Speed = 200;
    private MeshFilter MF;
    public MeshRenderer MR;
    private Mesh Msh;
    private bool IsFalling;
    private bool Shoot;

    public AnimationCurve TimeBubbleCurve;

    /// <summary>
    /// These are per-frame velocity multipliers used in Update; a value of 1 means no damping,
    /// which is what Falling sets during a stun.
    /// </summary>
    [Range(0, 1)]
    public float XDrag = .5f;
    [Range(0, 1)]
    public float YDrag = .5f;
    [Range(0, 1)]
    public float WallSlideFriction = .5f;
    [Range(0, 1)]
    public float XGroundDrag = .8f;
    private bool JumpReleased = true;
    private float InitialXDrag;
    private float InitialYDrag;
    private float InitialMass;
    private Color playerColor;
    private int PlayerNbr;
    [HideInInspector]
    public Color PlayerColor {
        get {
            return playerColor;
        }
        set {
            playerColor = value;
        }
    }

    void Start() {
        MF = Display.GetComponent<MeshFilter>();
        InitSize = transform.localScale.x;
        Msh = new Mesh();
        InitializeMesh();
        CLD = gameObject.GetComponent<Collider2D>();
        PlayerColor = GameControl.Control.PlayerColors[PLNbr];
        // The original physics values are saved so Shooting, Dash and Falling can restore them
        // afterwards.
        InitGravityScale = RB.gravityScale;
        InitDrag = RB.drag;
        InitialXDrag = XDrag;
        InitialYDrag = YDrag;
        InitialMass = RB.mass;
        LightMR = Light.gameObject.GetComponent<MeshRenderer>();
        // Instantiating the material gives this outline its own copy, so setting its color leaves
        // other renderers that share the asset unchanged.
        OutlineDisplay.material = Instantiate(OutlineDisplay.material);
        OutlineDisplay.material.color = Color.white;
        // This loop runs for the player's whole life and updates the time factor of nearby shapes
        // every frame.
        StartCoroutine(TimeScallingNearPlayer());
    }

    private void Update() {
        // Dropping more than 4 units below the water surface removes this player from the game.
        if (transform.position.y < GameControl.Control.WaterControl.transform.position.y - 4f) {
            GameControl.Control.RemovePlayer(PLNbr);
        }
        // Records the highest y reached by any player in GameControl.
        if (transform.position.y > GameControl.Control.BestHeight) {
            GameControl.Control.BestHeight = transform.position.y;
        }

        // Horizontal speed is damped every frame, but vertical speed only while rising, so falls
        // are never slowed; for example, XDrag 0.5 halves x speed each frame.
        RB.velocity = new Vector2(RB.velocity.x * XDrag, RB.velocity.y);
        if (RB.velocity.y > 0) {
            RB.velocity = new Vector2(RB.velocity.x, RB.velocity.y * YDrag);
        }
        // Three ground probes sit 0.7 below the center at x offsets -0.3, 0 and 0.3, and any hit
        // counts as grounded. Walls use single probes 0.6 to each side.
        Grounded = Physics2D.OverlapPoint((Vector2)transform.position + Vector2.down * .7f + Vector2.right * .3f, WhatIsGround)
            || Physics2D.OverlapPoint((Vector2)transform.position + Vector2.down * .7f + Vector2.right * -.3f, WhatIsGround)
            || Physics2D.OverlapPoint((Vector2)transform.position + Vector2.down * .7f, WhatIsGround);
        LeftTouch = Physics2D.OverlapPoint((Vector2)transform.position + Vector2.left * .6f, WhatIsGround);
        RightTouch = Physics2D.OverlapPoint((Vector2)transform.position + Vector2.right * .6f, WhatIsGround);

        // Any contact refills the points, so jumps and dashes are limited only while airborne.
        if (Grounded || LeftTouch || RightTouch) {
            ActionPoints = 8;
        }

        // This is read outside the gate below so that Shooting can aim with the current stick
        // while Shoot is set.
        InputVector = new Vector2(Input.GetAxis("P" + (PLNbr + 1) + "_Horizontal"), Input.GetAxis("P" + (PLNbr + 1) + "_Vertical"));

        if (!Dashing && !IsFalling && !Shoot) {
            if (Input.GetButtonDown("P" + (PLNbr + 1) + "_Dash") && ActionPoints >= DashCost) {
                // The dash direction is snapped to eight directions. A neutral stick gives zero,
                // which Dash treats as no movement even though DashCost is still spent.
                StartCoroutine(Dash(GetSteppedVector(InputVector)));
            }
            if (Input.GetButtonDown("P" + (PLNbr + 1) + "_Action")) {
                StartCoroutine(Shooting());
            }
            // The button is checked as held rather than just pressed, so holding it jumps again on
            // the next contact once the previous loop has reset CurrentJumpTime.
            if (Input.GetButton("P" + (PLNbr + 1) + "_Jump") && CurrentJumpTime == 0) {
                if (Grounded || LeftTouch || RightTouch) {
                    StartCoroutine("Jumping");
                }
            }
            // Stick input pushes with a force; with the stick released, the extra XGroundDrag
            // multiplier applies, in the air as well.
            if (InputVector.x != 0) {
                RB.AddForce(Vector2.right * InputVector.x * Speed);
            } else {
                RB.velocity = new Vector2(RB.velocity.x * XGroundDrag, RB.velocity.y);
            }

            // While falling and pushing into a touched wall, downward speed is multiplied by
            // WallSlideFriction each frame.
            if (!Grounded) {
                if (RB.velocity.y < 0) {
                    if (LeftTouch && InputVector.x < 0 || RightTouch && InputVector.x > 0) {
                        RB.velocity = new Vector2(RB.velocity.x, RB.velocity.y * WallSlideFriction);
                    }
                }
            }
        }
        LastVelocity = RB.velocity;
        UpdateShape();
    }

    private IEnumerator Jumping() {
        float RadiusExplosion = 10f;

        // Wall contact is checked first, so a wall jump wins over a ground jump when both apply.
        if (LeftTouch || RightTouch) {
            // The jump points up and away from the wall: touching only the left wall gives (0.5,
            // 1) normalized, about (0.45, 0.89), and touching both walls cancels out to straight
            // up.
            JumpDirection = new Vector2((LeftTouch ? .5f : 0) + (RightTouch ? -.5f : 0), 1).normalized;
            // The explosion is cut into the wall on the touched side, and the impulse center sits
            // 10 units into the wall so shapes are pushed away from it.
            Vector2 Point = (Vector2)transform.position + Vector2.right * (LeftTouch ? -.6f : .6f);
            Vector2 Center = (Vector2)transform.position + Vector2.right * (LeftTouch ? -RadiusExplosion : RadiusExplosion);
            FXControl.Control.CreatePuff(transform.position, RadiusExplosion * .5f, Color.white);
            MeshGenerator.MG.MeshSlicer.Explosion(LeftTouch ? 90 : -90, Point, RadiusExplosion, 9, null, true, 1f);
            StartCoroutine(Impulse(Center, RadiusExplosion * 2f, 3000));
        } else {
            if (Grounded) {
                JumpDirection = Vector2.up;
                JumpReleased = false;
                LastJumpTime = Time.time;
                Vector2 Point = (Vector2)transform.position + Vector2.down * .6f;
                FXControl.Control.CreatePuff(transform.position, RadiusExplosion * .5f, Color.white);
                MeshGenerator.MG.MeshSlicer.Explosion(0, Point, RadiusExplosion, 9, null, true, 1f);
                StartCoroutine(Impulse((Vector2)transform.position + Vector2.down * RadiusExplosion, RadiusExplosion * 2f, 3000));
            } else {
                // With neither contact by the time the coroutine runs, there is no cost and no
                // sound, and CurrentJumpTime stays 0.
                yield break;
            }
        }
        SoundControl.Control.PlaySound(transform.position, SoundControl.Control.Jump, 1f, 0.5f);
        ActionPoints -= JumpCost;
        // Force is applied once per physics step while the button stays held, for at most
        // JumpingTime. The loop ends early if a dash, stun or grab starts.
        while (!Dashing && !IsFalling && !Shoot && Input.GetButton("P" + (PLNbr + 1) + "_Jump") && CurrentJumpTime < JumpingTime) {
            CurrentJumpTime += Time.fixedDeltaTime;
            // Force falls off with the square of the remaining fraction; with JumpingTime 0.5, at
            // 0.25 s the factor is (1 - 0.5)^2 = 0.25.
            RB.AddForce(JumpDirection * JumpePower * Time.fixedDeltaTime * Mathf.Pow((1 - Mathf.Clamp01(CurrentJumpTime / JumpingTime)), 2));
            yield return new WaitForFixedUpdate();
        }
        // Resetting this lets Update start the next jump.
        CurrentJumpTime = 0;
    }

    /// <summary>
    /// Waits 0.1 s, then pushes every shape collider within radius of point directly away from it
    /// with the same force.
    /// </summary>
    private IEnumerator Impulse(Vector2 point, float radius, float power) {
        yield return new WaitForSeconds(0.1f);
        Collider2D[] Cols = Physics2D.OverlapCircleAll(point, radius, MeshGenerator.MG.ShapeLayers);
        for (int i = 0; i < Cols.Length; i++) {
            Cols[i].attachedRigidbody.AddForce(((Vector2)Cols[i].transform.position - point).normalized * power);
        }
        yield break;
    }

    /// <summary>
    /// Snaps a direction to the nearest multiple of 45 degrees and returns a unit vector, or zero
    /// for zero input. For example, (1, 1) gives Atan2(-1, 1) = -45, so the step is -45 and the
    /// result is (sin 45, cos 45), about (0.71, 0.71). Input (0, 1) gives step -90 and returns (0,
    /// 1).
    /// </summary>
    private Vector2 GetSteppedVector(Vector2 Direction) {
        if (Direction.sqrMagnitude != 0) {
            int Step = (Mathf.RoundToInt((Mathf.Atan2(-Direction.y, Direction.x) * Mathf.Rad2Deg) / 45)) * 45;
            return new Vector2(Mathf.Sin((90 + Step) * Mathf.Deg2Rad), Mathf.Cos((90 + Step) * Mathf.Deg2Rad));
        } else {
            return Vector2.zero;
        }
    }

    private IEnumerator Shooting() {
        Shoot = true;
        Seal.SizeDestination = 1f;
        // The initial aim follows the current motion and is taken before velocity is zeroed.
        // Standing still gives zero, so the aim point stays on the player until the stick moves.
        Vector2 Direction = GetSteppedVector(RB.velocity);
        RB.velocity = Vector2.zero;
        // The player hovers while the button is held, and gravity returns at the end.
        RB.gravityScale = 0;
        List<Shape> Projectiles = new List<Shape>();
        float MaxEnergy = 100;
        float Energy = 0;
        // Runs once per frame until the button is released or a stun starts.
        while (Input.GetButton("P" + (PLNbr + 1) + "_Action") && !IsFalling) {
            if (InputVector.sqrMagnitude > 0) {
                Direction = GetSteppedVector(InputVector);
            }
            Vector3 AimPos = transform.position + (Vector3)Direction * 10;

            // Collects non-danger shapes within 10 units while their masses total below 100. A
            // shape is taken only if its Mass is below the remaining capacity: with 70 already
            // held, a mass of 30 is refused and 29 is accepted.
            if (Energy < MaxEnergy) {
                Collider2D[] NearShapeColliders = Physics2D.OverlapCircleAll(transform.position, 10f, MeshGenerator.MG.ShapeLayers);
                for (int i = 0; i < NearShapeColliders.Length; i++) {
                    if (Vector2.Distance(transform.position, NearShapeColliders[i].transform.position) < 10) {
                        Shape PotentialProjectile = NearShapeColliders[i].GetComponent<Shape>();
                        if (!PotentialProjectile.IsDanger) {
                            if (PotentialProjectile.Mass < MaxEnergy - Energy) {
                                Energy += PotentialProjectile.Mass;
                                PotentialProjectile.RB.gravityScale = 0;
                                // Grabbed shapes leave their layer and stop colliding with the
                                // player. A later scan masked by ShapeLayers finds them again only
                                // if that mask includes layer 0.
                                PotentialProjectile.gameObject.layer = 0;
                                Physics2D.IgnoreCollision(PotentialProjectile.CLD, CLD);
                                Projectiles.Add(PotentialProjectile);
                            }
                        }
                    }
                }
            }

            // Each frame, every grabbed shape gets an impulse of twice its offset to the aim
            // point, which lies 10 units out along Direction. It then keeps 95% of its velocity,
            // so the group settles around that point.
            for (int i = 0; i < Projectiles.Count; i++) {
                Projectiles[i].RB.AddForce((AimPos - Projectiles[i].transform.position) * 2, ForceMode2D.Impulse);
                Projectiles[i].CreateOutline();
                Projectiles[i].RB.velocity = Projectiles[i].RB.velocity * 0.95f;
            }
            yield return null;
        }

        // On release, shapes regain collisions with the player, move to layer 10 and get gravity
        // scale 1.
        for (int i = 0; i < Projectiles.Count; i++) {
            Physics2D.IgnoreCollision(Projectiles[i].CLD, CLD, false);
            Projectiles[i].gameObject.layer = 10;
            Projectiles[i].RB.gravityScale = 1;
            // Shapes are thrown only while the stick is held, at 100 times GameTime.GTime along
            // Direction, and the player then recoils by an impulse equal to the collected energy;
            // otherwise the shapes simply drop.
            if (InputVector.sqrMagnitude > 0) {
                Projectiles[i].RB.velocity = Direction * 100 * GameTime.GTime;
            }
        }
        if (InputVector.sqrMagnitude > 0) {
            RB.AddForce(-Direction * Energy, ForceMode2D.Impulse);
        }
        Seal.SizeDestination = 0f;
        Shoot = false;
        RB.gravityScale = InitGravityScale;
    }
    /// <summary>
    /// Every frame, each shape within 20 units gets OTime lerped from 1 toward 0.25 by
    /// TimeBubbleCurve of its distance divided by 20, and SetTime then applies it. For example, a
    /// shape 10 units away has ratio 0.5, and if the curve gives 0.5 there, OTime is 0.625. Every
    /// collider on ShapeLayers is expected to carry a Shape.
    /// </summary>
    private IEnumerator TimeScallingNearPlayer() {
        float DistanceMax = 20f;
        while (true) {
            Collider2D[] CloseColliders = Physics2D.OverlapCircleAll(transform.position, DistanceMax, MeshGenerator.MG.ShapeLayers);
            Shape[] CloseShapes = new Shape[CloseColliders.Length];
            for (int i = 0; i < CloseShapes.Length; i++) {
                CloseShapes[i] = CloseColliders[i].GetComponent<Shape>();
                CloseShapes[i].OTime = Mathf.Lerp(1f, .25f, TimeBubbleCurve.Evaluate(Mathf.Clamp01(Vector2.Distance(CloseShapes[i].transform.position, transform.position) / DistanceMax)));
                CloseShapes[i].SetTime();
            }
            yield return null;
        }
    }
    private IEnumerator Dash(Vector2 Direction) {
        // Points are spent before any check, so a zero direction or a fully blocked path still
        // costs DashCost.
        ActionPoints -= DashCost;

        float PlayerRadius = .4f;
        if (Direction.sqrMagnitude != 0) {
            Vector3 StartPosition = transform.position;
            Vector3 EndPosition = transform.position + (Vector3)Direction * DashDistance;
            float ActualDashTime;
            // This OverlapCircle has no layer mask, so a collider of any layer at the end point
            // blocks it.
            if (Physics2D.OverlapCircle(EndPosition, PlayerRadius)) {
                // When the end point is blocked, the code backs off in tenths of DashDistance from
                // the far end and takes the first free spot. With DashDistance 5 the steps are
                // 0.5, and a first free spot at i = 6 (3 units) gives ActualDashTime = 1 / (5 / 3)
                // = 0.6 s, which keeps full-dash speed.
                int Steps = 10;
                float StepDistance = DashDistance / (float)Steps;
                for (int i = Steps - 1; i > -1; i--) {
                    EndPosition = transform.position + (Vector3)Direction * StepDistance * i;
                    if (!Physics2D.OverlapCircle(EndPosition, PlayerRadius)) {
                        Debug.Log(i);
                        break;
                    }
                }
                ActualDashTime = DashTime / (DashDistance / Vector2.Distance(StartPosition, EndPosition));
                // If no spot is free, the loop ends at i = 0 with a distance of 0, so the division
                // yields infinity and the time becomes 0. The dash is then cancelled here before
                // any state is changed.
                if (ActualDashTime <= Mathf.Epsilon || ActualDashTime == Mathf.Infinity) {
                    yield break;
                }
            } else {
                EndPosition = transform.position + (Vector3)Direction * DashDistance;
                ActualDashTime = DashTime;
            }
            SoundControl.Control.PlaySound(transform.position, SoundControl.Control.Dash, .75f, .4f);
            // Gravity and the collider are turned off so the scripted movement passes through
            // everything; both are restored after the slice.
            RB.velocity = Vector2.zero;
            RB.gravityScale = 0;
            CLD.enabled = false;
            Dashing = true;
            float T = 0;
            float TRatio = 0;
            FXControl.Control.CreateDisplacementRing(transform.position, 1);
            // Each physics step, the position follows DashCurve over normalized time, so the
            // player ends on EndPosition only if the curve reaches 1 there.
            while (T < ActualDashTime) {
                T += Time.fixedDeltaTime;
                TRatio = T / ActualDashTime;
                RB.MovePosition(Vector3.Lerp(StartPosition, EndPosition, DashCurve.Evaluate(TRatio)));
                yield return new WaitForFixedUpdate();
            }
            Vector2[] Cut = new Vector2[2];
            // Shapes within DashDistance of the path's midpoint are sliced along the path line,
            // which is extended 2 units past each end.
            Collider2D[] ShapesCo = Physics2D.OverlapCircleAll((StartPosition + EndPosition) * .5f, DashDistance, MeshGenerator.MG.ShapeLayers);
            Shape[] Shapes = new Shape[ShapesCo.Length];
            for (int i = 0; i < ShapesCo.Length; i++) {
                Shapes[i] = ShapesCo[i].gameObject.GetComponent<Shape>();
            }
            Cut[0] = StartPosition - (Vector3)Direction * 2f;
            Cut[1] = EndPosition + (Vector3)Direction * 2f;
            MeshGenerator.MG.MeshSlicer.SliceMeshes(Cut, Shapes, false);
            CLD.enabled = true;
            RB.gravityScale = InitGravityScale;
            Dashing = false;
        }
    }
    private Vector2 LastVelocity = Vector2.zero;
    /// <summary>
    /// Speed normalized to the range 0 to 1, reaching 1 at 50 units/s or more; UpdateShape uses it
    /// to stretch the mesh.
    /// </summary>
    private float GetVelFactor() {
        return Mathf.Clamp01(RB.velocity.magnitude / 50);
    }

    /// <summary>
    /// Six vertices form a unit square split into a lower and an upper quad that share the middle
    /// row (vertices 1 and 4), so UpdateShape can narrow the middle and stretch the top separately.
    /// U runs from 1 on the left to 0 on the right.
    /// </summary>
    private void InitializeMesh() {
        Msh = new Mesh();
        Vector3[] vertices = new Vector3[]{ new Vector3(-0.5f, -0.5f, 0),    //0
                                            new Vector3(-0.5f, 0, 0),         //1
                                            new Vector3(-0.5f, 0.5f, 0),      //2
                                            new Vector3(0.5f, 0.5f, 0),       //3
                                            new Vector3(0.5f, 0, 0),          //4
                                            new Vector3(0.5f, -0.5f, 0)};     //5
        Vector2[] uvs = new Vector2[]{new Vector2(1, 0),  //0
                                      new Vector2(1, .5f),    //1
                                      new Vector2(1, 1),    //2
                                      new Vector2(0, 1),  //3
                                      new Vector2(0, .5f),  //4
                                      new Vector2(0, 0)       //5  
                                      };
        int[] triangles = new int[]{0, 1, 4,
                                    4, 5, 0,
                                    1, 2, 3,
                                    3, 4, 1};
        Msh.vertices = vertices;
        Msh.uv = uvs;
        Msh.triangles = triangles;
        Msh.RecalculateBounds();
        Msh.RecalculateNormals();
        MF.mesh = Msh;
    }

    /// <summary>
    /// Only vertex positions are rebuilt; the triangles and UVs from InitializeMesh stay. At factor
    /// 0 the half-widths are 0.5, 0.495 and 0.5 with the top at y 0.5, and at factor 1 they are
    /// 0.375, 0.33 and 0.25 with the top at y 2.
    /// </summary>
    private void UpdateShape() {
        Vector3[] vertices = new Vector3[] {
            new Vector3(-0.5f * ((1 - GetVelFactor()) * .25f + .75f), -0.5f, 0), //0
            new Vector3(-0.5f * ((1 - GetVelFactor()) * .33f + .66f), 0, 0), //1
            new Vector3(-0.5f * ((1 - GetVelFactor()) * .5f + .5f), .5f + 1.5f * GetVelFactor(),0),      //2
            new Vector3( 0.5f * ((1 - GetVelFactor()) * .5f + .5f), .5f + 1.5f * GetVelFactor(),0),       //3
            new Vector3( 0.5f * ((1 - GetVelFactor()) * .33f + .66f), 0, 0),          //4
            new Vector3( 0.5f * ((1 - GetVelFactor()) * .25f + .75f),-0.5f, 0)     //5
        };
        Msh.vertices = vertices;
        Msh.RecalculateBounds();
        Msh.RecalculateNormals();
        MF.mesh = Msh;

        // The +90 turns the mesh's local up opposite to the velocity, so the stretched top trails
        // behind the motion. At rest, Atan2(0, 0) is 0 and the top points left.
        DisplayRotation = Mathf.Atan2(RB.velocity.y, RB.velocity.x) * Mathf.Rad2Deg + 90;
        Display.transform.rotation = Quaternion.AngleAxis(DisplayRotation, Vector3.forward);
    }

    /// <summary>
    /// Stun: setting IsFalling halts input, jump force and grabbing, and UIDisplay is shown. Global
    /// time is reset to normal, and the drag multipliers become 1. One frame later mass is
    /// multiplied by 10 for StunTime seconds, after which every value saved in Start is restored.
    /// </summary>
    private IEnumerator Falling() {
        IsFalling = true;
        UIDisplay.SizeDestination = 1f;
        if (GameControl.Control.TimeAim != 1) {
            GameControl.Control.TimeAim = 1;
            GameTime.GTime = 1;
        }
        XDrag = 1;
        YDrag = 1;
        yield return null;
        RB.mass = RB.mass * 10;
        yield return new WaitForSeconds(StunTime);
        XDrag = InitialXDrag;
        YDrag = InitialYDrag;
        RB.mass = InitialMass;
        UIDisplay.SizeDestination = 0f;
        IsFalling = false;
        yield break;
    }

    /// <summary>
    /// Contact with a layer-12 collider stuns the player unless already stunned. It always knocks
    /// the player back with an impulse of 300 away from the first contact point.
    /// </summary>
    void OnCollisionEnter2D(Collision2D Col) {
        if (Col.collider.gameObject.layer == 12) {
            if (!IsFalling) {
                SoundControl.Control.PlaySound(transform.position, SoundControl.Control.BadHit, 1, 0);
                FXControl.Control.CreatePuff(transform.position, 10, MeshGenerator.MG.DangerMaterial.GetColor("_Color"));
                StartCoroutine(Falling());
            }
            RB.AddForce(((Vector2)transform.position - Col.contacts[0].point).normalized * 300, ForceMode2D.Impulse);
        }
    }
}
