/*
 * Simulates a rising water surface as a row of points joined by springs and draws it as a filled
 * mesh plus a line. Awake spaces the points across the width of the first Light transform and
 * builds the mesh. Each frame the body moves up. Floating shapes and the player push on the
 * points, and shapes get buoyancy back. Velocities spread to neighbours through two swapped
 * buffers, then spring toward rest, take damping and move the points. The vertices and line are
 * then rewritten from the points.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(LineRenderer))]

public class Water : MonoBehaviour
{
    public int WaterPointNbr;
    public float WaterFrequency = 0.2f;
    public float WaterBounce = 0.8f;
    public float WaterDisipation = 0.5f;

    public float WaveMaxHeight;

    public float Boyuancy = 1000f;
    public float WaterSpeed = 10f;

    Vector3[] WaterPointsPosition;
    float[] WaterPointsDestination;
    float[] WaterPointsDistance;
    float[] WaterPointsYVel;
    float[] WaterPointsYVelTemp;

    /// <summary>
    /// Width is used both as the span of the surface and as the depth of the mesh bottom below the
    /// origin.
    /// </summary>
    float Width;

    //Mesh stuff:
    Vector3[] MshVertices;
    Vector2[] MshUvs;
    int[] MshTris;
    Mesh Msh;

    MeshRenderer MR;
    MeshFilter MF;
    LineRenderer LR;

    public Transform[] Light;
    MeshRenderer[] LightMR;
    public Color LightColor;

    void Awake()
    {
        MR = gameObject.GetComponent<MeshRenderer>();
        MF = gameObject.GetComponent<MeshFilter>();
        LR = gameObject.GetComponent<LineRenderer>();

        WaterPointsPosition = new Vector3[WaterPointNbr];
        WaterPointsDestination = new float[WaterPointNbr];
        WaterPointsDistance = new float[WaterPointNbr];
        WaterPointsYVel = new float[WaterPointNbr];
        WaterPointsYVelTemp = new float[WaterPointNbr];

        // Points run evenly from -Width/2 to Width/2. For example, 5 points over a width of 10 sit
        // at x = -5, -2.5, 0, 2.5 and 5. The divisor needs at least two points.
        Width = Light[0].transform.localScale.x;
        for (int p = 0; p < WaterPointNbr; p++)
        {
            WaterPointsPosition[p] = new Vector2(-Width * 0.5f + Width * (p / (WaterPointNbr - 1f)), 0f);
            WaterPointsDestination[p] = WaterPointsPosition[p].y;
        }
        GenerateMesh(WaterPointsPosition);
    }

    void Update()
    {
        transform.Translate(Vector3.up * WaterSpeed * Time.deltaTime * GameTime.GTime);
        if (Input.GetMouseButtonDown(0))
        {
            // A click kicks a random point downward, which then spreads as a ripple.
            WaterPointsYVel[Random.Range(0, WaterPointNbr)] = -10f;
        }
        UpdateWaterLine();
    }

    void UpdateWaterLine()
    {
        for (int i = 0; i < WaterPointNbr; i++)
        {
            // The probe is 2 units below each surface point. Only bodies under mass 1000 are
            // pushed, and each must carry a Shape component.
            Collider2D Col = Physics2D.OverlapPoint(transform.TransformPoint(WaterPointsPosition[i] + Vector3.down * 2f), MeshGenerator.MG.ShapeLayers);
            if (Col != null)
            {
                if (Col.attachedRigidbody.mass < 1000f)
                {
                    Shape S = Col.gameObject.GetComponent<Shape>();
                    // The push fades as the point's spring term nears WaveMaxHeight: at a quarter
                    // of it, 75% applies; at or beyond it, none.
                    WaterPointsYVel[i] += ((Col.attachedRigidbody.GetPointVelocity(transform.TransformPoint(WaterPointsPosition[i])).y * S.Mass * 0.03f) - (WaterSpeed * 2f * GameTime.GTime)) * Time.deltaTime * (1f - Mathf.Clamp01(Mathf.Abs(WaterPointsDistance[i]) / WaveMaxHeight));
                    Col.attachedRigidbody.AddForceAtPosition(Vector3.up * Boyuancy * Time.deltaTime * S.Mass, transform.TransformPoint(WaterPointsPosition[i]));
                }
            }
        }
        // Each point adds both neighbours' scaled velocities onto what the other buffer already
        // holds; end points receive from one side only. With 3 points: p=1 feeds points 0 and 2
        // into 1, and p=2 feeds point 1 into 2 and into 0.
        for (int p = 1; p < WaterPointNbr; p++)
        {
            WaterPointsYVelTemp[p] += WaterPointsYVel[p - 1] * WaterDisipation * GameTime.GTime;
            WaterPointsYVelTemp[(WaterPointNbr - p) - 1] += WaterPointsYVel[WaterPointNbr - p] * WaterDisipation * GameTime.GTime;
            }
        // The buffers swap: the spread velocities are used, the old ones take the next spread.
        float[] WaterPointsYVelSwap = WaterPointsYVelTemp;
        WaterPointsYVelTemp = WaterPointsYVel;
        WaterPointsYVel = WaterPointsYVelSwap;
        
        for (int i = 0; i < WaterPointNbr; i++)
        {
            // A sine term in x and GClock adds a travelling swell on top of the springs.
            WaterPointsYVel[i] +=  Mathf.Sin(WaterPointsPosition[i].x * 0.2f - GameTime.GClock * 2f) * 0.1f * GameTime.GTime;
            // Mathf.Lerp clamps its factor, so the spring strength is WaterFrequency once GTime
            // reaches 1 and zero when GTime is 0.
            WaterPointsDistance[i] = (WaterPointsDestination[i] - WaterPointsPosition[i].y) * Mathf.Lerp(0f, WaterFrequency, GameTime.GTime);
            WaterPointsYVel[i] += WaterPointsDistance[i];
            WaterPointsYVel[i] *= WaterBounce;
            // Velocity is added once per frame without deltaTime, so wave speed depends on frame
            // rate.
            WaterPointsPosition[i] = new Vector3(WaterPointsPosition[i].x, WaterPointsPosition[i].y + WaterPointsYVel[i], 0f);
        }
        UpdateMesh(WaterPointsPosition);
    }

    void UpdateMesh(Vector3[] SurfaceLine)
    {
        // Vertices interleave: even indices take the surface points and odd indices the bottom at
        // -Width, matching GenerateMesh's layout of two vertices per point.
        Vector3[] NewVerts = new Vector3[Msh.vertices.Length];
        for (int p = 0; p < WaterPointNbr; p++)
        {
            NewVerts[p * 2] = new Vector3(SurfaceLine[p].x, SurfaceLine[p].y, 0f);
            NewVerts[p * 2 + 1] = new Vector3(SurfaceLine[p].x, -Width, 0f);
        }
        Msh.vertices = NewVerts;
        Msh.RecalculateBounds();

        LR.SetPositions(SurfaceLine);
    }

    void GenerateMesh(Vector3[] SurfaceLine)
    {
        MshVertices = new Vector3[SurfaceLine.Length * 2];
        MshUvs = new Vector2[SurfaceLine.Length * 2];
        MshTris = new int[(SurfaceLine.Length - 1) * 6];

        for (int i = 0; i < SurfaceLine.Length; i++)
        {
            // U runs i / Length, so for 5 points the columns get 0, 0.2, 0.4, 0.6 and 0.8.
            float X = (float)i / SurfaceLine.Length;
            MshVertices[i * 2] = SurfaceLine[i]; 
            MshVertices[i * 2 + 1] = new Vector3(SurfaceLine[i].x, -Width, 0f);

            MshUvs[i * 2] = new Vector2(X, 1f); 
            MshUvs[i * 2 + 1] = new Vector2(X, 0f);
        }
        // Each strip triangle uses vertices i2, i2+1 and i2+2, with the order flipped on odd i2 to
        // keep one winding. For example, triangle 0 is (0,2,1) and triangle 1 is (1,2,3). With 5
        // points, 24 × 0.333 gives 8 triangles.
        for (int i2 = 0; i2 < MshTris.Length * 0.333f; i2++)
        {
            MshTris[i2 * 3] = i2;
            MshTris[i2 * 3 + 1] = (i2 % 2 == 0) ? i2 + 2 : i2 + 1;
            MshTris[i2 * 3 + 2] = (i2 % 2 == 0) ? i2 + 1 : i2 + 2;
        }
        Msh = new Mesh();
        Msh.vertices = MshVertices;
        Msh.uv = MshUvs;
        Msh.triangles = MshTris;
        MF.mesh = Msh;

        //Set all Color
        LightMR = new MeshRenderer[Light.Length];
        for (int p = 0; p < Light.Length; p++)
        {
            LightMR[p] = Light[p].gameObject.GetComponent<MeshRenderer>();
            LightMR[p].material.SetColor("_Color", LightColor);
        }

        MR.material.color = LightColor;
        MR.sortingLayerName = "Water";

        // The line renderer needs this count set before UpdateMesh hands it the point array.
        LR.positionCount = WaterPointNbr;
    }

    void OnTriggerEnter2D(Collider2D Col)
    {
        if (Col.gameObject.layer == (int)BlewLayers.Player)
        {
            // The player's local x maps to the nearest point index, clamped to the range. With
            // Width 10, 5 points and x = 1.2, (6.2 / 10) × 4 = 2.48, which gives point 2. Falling
            // (negative y velocity) pushes it down in proportion to mass.
            WaterPointsYVel[Mathf.Clamp(Mathf.RoundToInt(((transform.InverseTransformPoint(Col.transform.position).x + Width * 0.5f) / Width) * (WaterPointNbr - 1)), 0, WaterPointNbr - 1)] += ((Col.attachedRigidbody.velocity.y) * 0.015f * Col.attachedRigidbody.mass);
        }
    }
}
