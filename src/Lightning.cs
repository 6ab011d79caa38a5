/*
 * A pooled bolt effect. On reuse it aims a jagged line at the nearest shape in the controller's
 * electric list, roughening the zigzag over TimeToHit. It then strikes by slicing the shapes the
 * final line crosses, shakes the camera, fades and returns itself with Delete. Each frame the line
 * is rebuilt by repeated midpoint subdivision and turned into a tapered ribbon mesh. All timing is
 * scaled by GameTime.GTime.
 */
using System.Collections.Generic;
using UnityEngine;

public class Lightning : PoolObject
{

    public float MinLighPart; // We will cut part of the line bigger thant this value.
    public float OffsetRatio; // It's the offset multiplier of the points we create to create our Lightning effects.
    public Color LightColor;
    public Vector2 LightStart;
    public Vector2 LightEnd;
    Vector2[] LightningLine;
    Vector2[] TempLightningLine;

    public float TimeToHit = 1.5f;
    public float TimeToFade = 1f;

    int Iteration;

    MeshRenderer MR;
    MeshFilter MF;
    Mesh Msh;

    float Distance;
    float ClosestDistance;
    Shape ClosestObject;

    private void Awake()
    {
        MR = gameObject.GetComponent<MeshRenderer>();
        MF = gameObject.GetComponent<MeshFilter>();
        MR.material.SetColor("_Color", LightColor);

        LightStart = Vector2.zero;
        // Local-space endpoints; the end is replaced each frame by the target's position.
        LightEnd = Vector2.right * 35f;
    }

    public override void OnObjReuse()
    {
        base.OnObjReuse();
        StartCoroutine(LightningShape());
    }

    

    System.Collections.IEnumerator LightningShape()
    {
        Debug.Log("Start Lightning");

        float T = 0;
        // Alpha stays at 0.3 while the bolt tracks its target.
        MR.material.color = new Color(MR.material.color.r, MR.material.color.g, MR.material.color.b, 0.3f);

        while (T < TimeToHit)
        {
            float TRatio = T / TimeToHit;
            // Jaggedness grows with the cube of progress: (0.6 × 0.5)³ ≈ 0.027 halfway and about
            // 0.216 near the end, then a fixed 0.2 for the strike.
            OffsetRatio = Mathf.Pow(TRatio * 0.6f, 3f);
            Shape ClosestElectric = ClosestElectricObject();
            // With no electric shapes left the bolt returns to the pool at once.
            if (ClosestElectric == null)
            {
                Debug.Log("NoElectricalShape");
                Delete();
                yield break;
            }
            LightEnd = transform.InverseTransformPoint(ClosestElectric.transform.position);
            CreateLightning();
            T += Time.deltaTime * GameTime.GTime;
            yield return null;
        }
        OffsetRatio = 0.2f;
        CreateLightning();
        GameControl.Control.CM.StartCoroutine(GameControl.Control.CM.Shack(3f, 0.2f));

        // The final line's points are taken to world space, and each segment is raycast from its
        // point back to the previous one, collecting hits on the shape layers.
        Vector2[] LightningCut = new Vector2[LightningLine.Length];

        List<Shape> LightningShapeHits = new List<Shape>();
        List<RaycastHit2D> LightningColHits = new List<RaycastHit2D>();

        for (int i = 0; i < LightningLine.Length; i++)
        {
            LightningCut[i] = transform.TransformPoint(LightningLine[i]);
            if (i > 0)
            {
                LightningColHits.AddRange(Physics2D.RaycastAll(LightningCut[i], LightningCut[i - 1] - LightningCut[i], (LightningCut[i - 1] - LightningCut[i]).magnitude, MeshGenerator.MG.ShapeLayers));
            }
        }

        for (int i = 0; i < LightningColHits.Count; i++)
        {
            LightningShapeHits.Add(LightningColHits[i].collider.gameObject.GetComponent<Shape>());
            // Earlier copies of the newest entry are removed; since each addition clears its
            // duplicate, the list holds each shape once, at its latest position.
            for (int j = LightningShapeHits.Count - 2; j > -1; j--)
            {
                if (LightningShapeHits[LightningShapeHits.Count - 1] == LightningShapeHits[j])
                {
                    LightningShapeHits.RemoveAt(j);
                    j--;
                }
            }
        }

        MeshGenerator.MG.MeshSlicer.SliceMeshes(LightningCut, LightningShapeHits.ToArray(), false);

        T = 0;
        while (T < TimeToFade)
        {
            float TRatio = T / TimeToFade;
            // Alpha falls linearly from 1 to 0 across TimeToFade.
            MR.material.color = new Color(MR.material.color.r, MR.material.color.g, MR.material.color.b, 1f - TRatio);
            T += Time.deltaTime * GameTime.GTime;
            yield return null;
        }

        Delete();
    }

    /// <summary>
    /// Linear scan for the nearest electric shape; ties keep the earlier entry, and an empty list
    /// gives null.
    /// </summary>
    Shape ClosestElectricObject()
    {
        if (GameControl.Control.AllElectric.Count == 0) return null;
        ClosestDistance = Mathf.Infinity;
        ClosestObject = null;
        for (int i = 0; i < GameControl.Control.AllElectric.Count; i++)
        {
            Distance = Vector2.Distance(GameControl.Control.AllElectric[i].transform.position, transform.position);
            if (Distance < ClosestDistance)
            {
                ClosestDistance = Distance;
                ClosestObject = GameControl.Control.AllElectric[i];
            }
        }
        return ClosestObject;
    }

    void CreateLightning()
    {
        // Each pass inserts a displaced midpoint into every segment, so 2 points become 3, 5, 9.
        // The pass count is ClosestPowerOfTwo of length over MinLighPart, so a 35-unit bolt with
        // MinLighPart 10 gets 3 passes and 8 segments.
        LightningLine = new Vector2[2] { LightStart, LightEnd };
        Iteration = ClosestPowerOfTwo(((LightEnd - LightStart).magnitude) / MinLighPart);
        for (int j = 0; j < Iteration; j++)
        {
            TempLightningLine = LightningLine;
            LightningLine = new Vector2[TempLightningLine.Length * 2 - 1];
            for (int k = 0; k < TempLightningLine.Length - 1; k++)
            {
                LightningLine[k * 2] = TempLightningLine[k];
                LightningLine[k * 2 + 1] = FindMiddlePoint(TempLightningLine[k], TempLightningLine[k + 1]);
            }
            LightningLine[LightningLine.Length - 1] = TempLightningLine[TempLightningLine.Length - 1];
        }
        // Each redraw replaces the bolt's mesh, so the one before it is destroyed.
        if (Msh != null) Destroy(Msh);
        Msh = MeshFromLine(LightningLine);
        MF.mesh = Msh;
    }

    /// <summary>
    /// Shifts the midpoint along the segment's left-hand normal by a random amount within ±half the
    /// segment length times OffsetRatio.
    /// </summary>
    Vector2 FindMiddlePoint(Vector2 P1, Vector2 P2)
    {
        Vector2 Dir = P2 - P1;
        Vector2 Norm = new Vector2(-Dir.y, Dir.x).normalized;

        float Offset = Random.Range(-Dir.magnitude * OffsetRatio * 0.5f, Dir.magnitude * OffsetRatio * 0.5f);

        return P1 + Dir * 0.5f + Norm * Offset;

    }

    /// <summary>
    /// Counts doublings of i from 1 until it reaches N: for N = 3, i goes 1, 2, 4 and n ends at 3;
    /// any N up to 1 gives 1.
    /// </summary>
    int ClosestPowerOfTwo(float N)
    {
        int n = 1;
        for (float i = 1f; N > i || n == 10; i = Mathf.Pow(2f, n), n++)
        {
        }
        return n;
    }

    /// <summary>
    /// Builds a ribbon with two vertices per point and two triangles per segment; UV u is 0 at the
    /// start, 0.5 inside and 1 at the end.
    /// </summary>
    Mesh MeshFromLine(Vector2[] Line)
    {
        int Length = Line.Length;
        Mesh tempMesh = new Mesh();

        Vector3[] vertices = new Vector3[Length * 2];
        Vector2[] UVs = new Vector2[Length * 2];
        int[] tris = new int[(Length - 1) * 6];


        for (int i = 0; i < Length; i++)
        {
            Vector2 dirPrevious, dirNext, tangent, perpendicular;

            if (i == 0)
            {
                tangent = Line[1] - Line[0];
                UVs[i * 2] = new Vector2(0, 0);
                UVs[i * 2 + 1] = new Vector2(0, 1);
            }
            else if (i == Length - 1)
            {
                tangent = Line[Length - 1] - Line[Length - 2];
                UVs[i * 2] = new Vector2(1, 0);
                UVs[i * 2 + 1] = new Vector2(1, 1);
            }
            else
            {
                dirPrevious = (Line[i] - Line[i - 1]).normalized;
                dirNext = (Line[i + 1] - Line[i]).normalized;
                // Inner points use the sum of the unit directions in and out, so the ribbon edge
                // bisects the bend.
                tangent = dirPrevious + dirNext;
                UVs[i * 2] = new Vector2(.5f, 0);
                UVs[i * 2 + 1] = new Vector2(.5f, 1);
            }

            tangent.Normalize();
            perpendicular = new Vector2(-tangent.y, tangent.x);
            // Half-width shrinks linearly from 1 at the start to 1/Length at the last point, e.g.
            // 1/9 for nine points.
            vertices[i * 2] = Line[i] + perpendicular * Mathf.Lerp(1, 0, (float)i / Length);
            vertices[i * 2 + 1] = Line[i] - perpendicular * Mathf.Lerp(1, 0, (float)i / Length);

            if (i < Length - 1)
            {

                tris[i * 6] = i * 2;
                tris[i * 6 + 1] = i * 2 + 2;
                tris[i * 6 + 2] = i * 2 + 1;

                tris[i * 6 + 3] = i * 2 + 2;
                tris[i * 6 + 4] = i * 2 + 3;
                tris[i * 6 + 5] = i * 2 + 1;
            }
        }

        tempMesh.vertices = vertices;
        tempMesh.triangles = tris;
        tempMesh.uv = UVs;
        tempMesh.RecalculateNormals();
        tempMesh.RecalculateBounds();
        return tempMesh;
    }
}
