/*
 * Builds pooled 2D polygon shapes from outline points. CreateNewShape takes a pooled object and
 * copies properties from the sliced parent when slice info is given. CreateMesh then triangulates
 * the outline, sets UVs and stores the total area in the shared Area field, which CreateNewShape
 * reads right afterwards to drop pieces under MinimalSize. Pieces that pass go through
 * CreatePhysics, which recentres mesh and collider on the center of mass, carries over the
 * parent's motion and registers the shape in Shapes. One instance is kept in MG across scene
 * loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshGenerator : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; later copies destroy themselves.
    /// </summary>
    public static MeshGenerator MG;
    public SliceMesh MeshSlicer;
    public Material PathMaterial, ShapeMaterial, DangerMaterial, ElectricMaterial, OutlineMaterial;
    public float PathWidth;
    public PhysicsMaterial2D ShapePhMat;
    public LayerMask ShapeLayers, DangerLayer;
    public GameObject ShapePrefab;
    public List<Shape> Shapes = new List<Shape>();
    public float MinimalSize = 0.1f;
    /// <summary>
    /// Triangle area total of the mesh most recently built by CreateMesh, reset on each call; only
    /// valid right after that call.
    /// </summary>
    private float Area;
    private LineRenderer Path;

    void Awake()
	{
        // Keeps one instance across scene loads; a duplicate destroys its own object and goes no
        // further.
        if (MG == null)
        {
            DontDestroyOnLoad(gameObject);
            MG = this;
        }
        else if (MG != this)
        {
            Destroy(gameObject);
            return;
        }
        // Asks the pool to prepare ShapePrefab copies (20000) so shapes are reused through
        // ReuseObject rather than instantiated one by one.
        PoolControl.Control.CreatePool(ShapePrefab, 20000);
        Path = gameObject.AddComponent<LineRenderer>();
        Path.startWidth = PathWidth;
        // End width copies start width so the path has one constant width.
        Path.endWidth = Path.startWidth;
        Path.material = PathMaterial;
        Path.receiveShadows = false;
        Path.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    /// <summary>
    /// Returns null for outlines under three points and for pieces whose area is below MinimalSize.
    /// Otherwise it returns a shape with mesh, collider and rigidbody set up. With SliceInfos,
    /// density and the other flags come from SliceInfos.InitShape and Density is ignored.
    /// </summary>
    public Shape CreateNewShape(Vector2[] Points, Vector2[] Uvs, Material Mat, ShapeSlice SliceInfos, float Density, bool IsFixed)
    {
        if(Points.Length >= 3)
        {
            Shape newShape = PoolControl.Control.ReuseObject(ShapePrefab, Vector3.zero, Quaternion.identity).GetComponent<Shape>();
            newShape.IsFixed = IsFixed;
            newShape.gameObject.layer = 10;
            newShape.gameObject.tag = "Sliceable";
            if(SliceInfos != null)
            {
                // Danger pieces go on layer 12, all others stay on layer 10.
                newShape.gameObject.layer = SliceInfos.InitShape.IsDanger ? 12 : 10;
                newShape.SliceInfos = SliceInfos;
                newShape.Density = SliceInfos.InitShape.Density;
                newShape.Temperature = SliceInfos.InitShape.Temperature;
                newShape.Hit = SliceInfos.InitShape.Hit;
                newShape.IsDanger = SliceInfos.InitShape.IsDanger;
                newShape.IsElectric = SliceInfos.InitShape.IsElectric;
                if (newShape.IsElectric)
                {
                    GameControl.Control.AllElectric.Add(newShape);
                }
            }
            else
            {
                newShape.Density = Density;
            }
            CreateMesh(Points, Uvs, Mat, newShape, SliceInfos != null ? SliceInfos.InitShape : null);
            // Area here is the value CreateMesh has just written. A piece that is too small is
            // deleted before CreatePhysics, so it never enters Shapes.
            if(Area < MinimalSize)
            {
                newShape.Delete();
                return null;
            }
            return CreatePhysics(Points, newShape, SliceInfos, Density, IsFixed);
         }
        return null;
    }

    /// <summary>
    /// The pooled object sits at the origin with no rotation, so the local center of mass found by
    /// auto mass is also its world position. Moving the transform there and shifting every vertex
    /// and collider point back by the same offset leaves the shape in place while making it rotate
    /// about its true center.
    /// </summary>
    Shape CreatePhysics(Vector2[] points, Shape newShape, ShapeSlice SliceInfos, float Density, bool IsFixed)
    {
        Vector2 NewCenterOffset = Vector2.zero;
        Vector3[] properVertices = new Vector3[points.Length];
        Vector2[] properPoints = new Vector2[points.Length];
        newShape.CLD.sharedMaterial = ShapePhMat;
        newShape.CLD.points = points;

        newShape.RB.useAutoMass = true;
        newShape.RB.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
        NewCenterOffset = newShape.transform.TransformPoint(newShape.RB.centerOfMass);
        newShape.transform.position = NewCenterOffset;
        // vertexCount matches points.Length because CreateMesh builds one vertex per point.
        for (int i = 0; i < newShape.MF.mesh.vertexCount; i++)
        {
            properVertices[i] = newShape.MF.mesh.vertices[i] - (Vector3)NewCenterOffset;
            properPoints[i] = points[i] - NewCenterOffset;
        }
        newShape.MF.mesh.vertices = properVertices;
        newShape.MF.mesh.RecalculateBounds();
        newShape.MSH = newShape.MF.mesh;
        newShape.CLD.points = properPoints;
        if (SliceInfos != null)
        {
            newShape.RB.gravityScale = SliceInfos.InitShape.RB.gravityScale;
            if (!newShape.RB.isKinematic)
            {
                newShape.RB.velocity = SliceInfos.InitShape.RB.velocity;
                newShape.RB.angularVelocity = SliceInfos.InitShape.RB.angularVelocity;
                newShape.VelocityAtPause = SliceInfos.InitShape.VelocityAtPause;
                newShape.AngularVelocityAtPause = SliceInfos.InitShape.AngularVelocityAtPause;
                newShape.OTime = SliceInfos.InitShape.OTime;
            }
            if (SliceInfos.SliceNormal.sqrMagnitude > 0.0f)
            {
                // The push scales with the parent's mass, capped at 100: a parent of mass 50 gives
                // 0.5 × 3000 = 1500 along the slice normal, and a mass of 200 still gives 3000. A
                // zero normal adds no force.
                newShape.RB.AddForce(SliceInfos.SliceNormal * Mathf.Clamp01(SliceInfos.InitShape.RB.mass / 100f) * 3000.0f);
            }
        }
        newShape.Mass = newShape.RB.mass;
        // Mass is read while auto mass still holds the collider-based value, then frozen so later
        // changes don't recompute it.
        newShape.RB.useAutoMass = false;
        newShape.SetTime();
        Shapes.Add(newShape);
        ShapeSelfScatter FragmentScatter = newShape.gameObject.GetComponent<ShapeSelfScatter>();
        FragmentScatter.SHP = newShape;
        newShape.CreateOutline();
        return newShape;
    }

    void CreateMesh(Vector2[] points, Vector2[] uvs, Material material, Shape SHP, Shape InitShape)
    {
        // UVs default to the point positions and are replaced by uvs when its length matches. With
        // a parent shape, both are overridden by interpolating the parent's texture mapping.
        Triangulator tr = new Triangulator(points);
        int[] indices = tr.Triangulate();
        Vector3[] vertices = new Vector3[points.Length];
        Vector2[] newuvs = new Vector2[points.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = new Vector3(points[i].x, points[i].y);
            newuvs[i] = points[i];
        }
        if (uvs.Length == points.Length)
        {
            newuvs = uvs;
        }
        if (InitShape != null)
        {
            Vector2 r0 = InitShape.MF.mesh.vertices[0];
            Vector2 r1 = InitShape.MF.mesh.vertices[1];
            Vector2 r2 = InitShape.MF.mesh.vertices[2];
            Vector2 t0 = InitShape.MF.mesh.uv[0];
            Vector2 t1 = InitShape.MF.mesh.uv[1];
            Vector2 t2 = InitShape.MF.mesh.uv[2];
            Vector3 R0 = Vector3.Cross(r0 - r1, r0 - r2);
            float RV = R0.magnitude;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2 v = InitShape.transform.InverseTransformPoint(points[i]);
                Vector2 tr0 = r0 - v;
                Vector2 tr1 = r1 - v;
                Vector2 tr2 = r2 - v;
                Vector3 r20 = Vector3.Cross(tr1, tr2);
                Vector3 r01 = Vector3.Cross(tr2, tr0);
                Vector3 r12 = Vector3.Cross(tr0, tr1);
 
                // Barycentric weights against the parent's first three vertices, taken in the
                // parent's local space. Each weight is a sub-triangle area over the full area, and
                // the dot sign makes it negative outside, so the parent's mapping extends across
                // the plane. Example: v equal to r0 gives l0 = 1 and l1 = l2 = 0, so the UV is t0.
                float l0 = r20.magnitude / RV * Mathf.Sign(Vector3.Dot(R0, r20));
                float l1 = r01.magnitude / RV * Mathf.Sign(Vector3.Dot(R0, r01));
                float l2 = r12.magnitude / RV * Mathf.Sign(Vector3.Dot(R0, r12));
                newuvs[i] = t0 * l0 + t1 * l1 + t2 * l2;
            }
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.uv = newuvs;
        mesh.triangles = indices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        if(material == null)
        {
            SHP.MR.material = ShapeMaterial;
        }
        else
        {
            SHP.MR.material = material;
        }
        SHP.MF.mesh = mesh;
        // Judged from the first vertex normal: if it points along +z, the second and third index
        // of every triangle are swapped, reversing the winding so the normals face -z.
        if(SHP.MF.mesh.normals[0].z == 1)
        {
            int[] newIndices = new int[indices.Length];
            for (int i = 0; i < indices.Length / 3; i++)
            {
                newIndices[i * 3] = indices[i * 3];
                newIndices[i * 3 + 1] = indices[i * 3 + 2];
                newIndices[i * 3 + 2] = indices[i * 3 + 1];
            }
            mesh.triangles = newIndices;
            mesh.RecalculateNormals();
            SHP.MF.mesh = mesh;
        }

        Area = 0.0f;
        float a, b, c, s;
        // Heron's formula per triangle; winding doesn't affect it. A 3-4-5 triangle gives s = 6
        // and sqrt(6·3·2·1) = 6.
        for (int i = 0; i < indices.Length / 3; i++)
        {
            a = Vector2.Distance(vertices[indices[i * 3]], vertices[indices[i * 3 + 1]]);
            b = Vector2.Distance(vertices[indices[i * 3 + 1]], vertices[indices[i * 3 + 2]]);
            c = Vector2.Distance(vertices[indices[i * 3 + 2]], vertices[indices[i * 3]]);
            s = 0.5f * (a + b + c);
            Area += Mathf.Sqrt(s * (s - a) * (s - b) * (s - c));
        }
    }

    /// <summary>
    /// True when segments p1-p2 and p3-p4 meet, endpoints included. For (0,0)-(2,2) against
    /// (0,2)-(2,0): denominator −8, uNum −4 and t −4, both within range, so it returns true.
    /// </summary>
    public bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
    {
        Vector2 p;
        float d1x = p2.x - p1.x, nd2x = p3.x - p4.x, mx, Mx, d1y = p2.y - p1.y, nd2y = p3.y - p4.y, my, My, d1XPd2X;
        float tX, tY, uNum, t;
        // Cheap rejection first: the segments' x ranges, then their y ranges, must overlap.
        if (d1x < 0)
        { Mx = p1.x; mx = p2.x; }
        else
        { Mx = p2.x; mx = p1.x; }
        if (nd2x > 0)
        {
            if (Mx < p4.x || mx > p3.x) return false;
        }
        else
        {
            if (Mx < p3.x || mx > p4.x) return false;
        }
        if (d1y < 0)
        { My = p1.y; my = p2.y; }
        else
        { My = p2.y; my = p1.y; }
        if (nd2y > 0)
        {
            if (My < p4.y || my > p3.y) return false;
        }
        else
        {
            if (My < p3.y || my > p4.y) return false;
        }
        tX = p1.x - p3.x; tY = p1.y - p3.y;
        // d1XPd2X is the cross-product denominator. uNum and t are the two segment parameters
        // scaled by it, checked against 0 and the denominator with no division, with the
        // comparisons flipped when it is negative.
        uNum = (nd2y * tX - nd2x * tY); d1XPd2X = d1y * nd2x - d1x * nd2y;
        if (d1XPd2X > 0)
        {
            if (uNum < 0 || uNum > d1XPd2X) return false;
        }
        else
        {
            if (uNum > 0 || uNum < d1XPd2X) return false;
        }
        t = (d1x * tY - d1y * tX);
        if (d1XPd2X > 0)
        {
            if (t < 0 || t > d1XPd2X) return false;
        }
        else
        {
            if (t > 0 || t < d1XPd2X) return false;
        }
        // Parallel or collinear segments reach here only with zero numerators and are rejected.
        if (d1XPd2X == 0) return false;
        t = uNum * d1x;
        p.x = p1.x + t / d1XPd2X;
        t = uNum * d1y;
        p.y = p1.y + t / d1XPd2X;
        return true;
    }
}
