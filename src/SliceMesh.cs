/*
 * Lets the player draw closed polygons and slicing polylines with the mouse and turns them into
 * shapes through MeshGenerator.MG. It merges each newly drawn polygon with the previous one when
 * their outlines cross exactly twice. It also splits existing shapes along a drawn line, an
 * explosion circle or a series of random cuts. Update starts DrawShape on the left button and
 * CreateSliceLine on the right; both sample the cursor each frame, reject segments that cross
 * earlier ones through LineIntersection, and preview the path on the LineRenderer. SliceMeshes and
 * AddMeshes walk shape outlines in world space, treating mesh vertices as an ordered loop, and
 * read the crossing point that LineIntersection leaves in the shared Intersection field. The
 * scratch lists kept in fields are reused by every slice and merge, so each pass clears them
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Events;


public class SliceMesh : MonoBehaviour
{
    /// <summary>
    /// Crossing points of the slice with the current shape's outline, ordered by slice segment and
    /// then by outline edge index; even indices are entries, odd ones exits.
    /// </summary>
    private List<Vector2> Intersections = new List<Vector2>();
    /// <summary>
    /// Output of LineIntersection: the crossing point from its last call that returned true, so a
    /// caller must read it before calling again.
    /// </summary>
    private Vector2 Intersection;
    private int IntersectionsCount;

    /// <summary>
    /// One list per entry/exit pair: the slice vertices lying inside the shape after that entry, so
    /// list k belongs to crossings 2k and 2k+1 and to piece k+1.
    /// </summary>
    private List<List<Vector2>> InternalIntersectionsVertices = new List<List<Vector2>>();
    private List<List<Vector2>> InternalIntersectionsUvs = new List<List<Vector2>>();
    /// <summary>
    /// Outline edge index of each crossing, kept parallel to Intersections.
    /// </summary>
    private List<int> IntersectionsIndexOnShape = new List<int>();

    /// <summary>
    /// Per piece, the crossing points on its outline; a piece with exactly two of them yields the
    /// cut direction passed to ShapeSlice.
    /// </summary>
    private List<List<Vector2>> MiddleSlicePoints = new List<List<Vector2>>();
    /// <summary>
    /// Vertices2D starts null and is created by DrawShape; SliceLinesVertices2D holds the
    /// right-button polyline.
    /// </summary>
    private List<Vector2> Vertices2D, SliceLinesVertices2D = new List<Vector2>();
    /// <summary>
    /// Per-piece outlines built by SliceMeshes and cleared after each sliced shape, so piece
    /// indices restart at 0.
    /// </summary>
    private List<List<Vector2>> TempShapeVertices = new List<List<Vector2>>(), TempShapeUvs = new List<List<Vector2>>();
    /// <summary>
    /// Stack of piece ids while walking the original outline: the top receives outline vertices,
    /// and the bottom stays piece 0.
    /// </summary>
    private List<int> InsideShapes;

    private RaycastHit2D ShapeHit;

    /// <summary>
    /// The pieces created from the most recently sliced shape.
    /// </summary>
    private List<Shape> NewShape = new List<Shape>();

    private LineRenderer Path;
    public Material PathMaterial;
    /// <summary>
    /// Minimum world distance the cursor must move before CreateSliceLine accepts a new vertex.
    /// </summary>
    public float LineResolution;

    private List<Vector2> CompShapes = new List<Vector2>();

    public Sprite[] MDLIcons;

    private GameObject TempHingeGo;

    /// <summary>
    /// Most recent drawn or merged shape; the next drawn shape is passed to AddMeshes together with
    /// it.
    /// </summary>
    private Shape LastDrawnShape;

    /// <summary>
    /// Minimum world distance between accepted vertices in DrawShape.
    /// </summary>
    public float MeshResolution = 1;

    #region Mesh slice methods
    void Start()
    {
        // Both drawing coroutines write to this LineRenderer, so it must be on the same GameObject
        // before any button press.
        Path = gameObject.GetComponent<LineRenderer>();

    }

    void Update()
    {
        // Each press starts a coroutine that keeps sampling until that same button is released.
        if (Input.GetMouseButtonDown(0))
        {
            StartCoroutine(DrawShape());
        }
        if (Input.GetMouseButtonDown(1))
        {
            StartCoroutine(CreateSliceLine());
        }
    }


    /// <summary>
    /// Deletes every registered shape, then empties the registry afterwards so the list is not
    /// changed during the foreach.
    /// </summary>
    public void DestroyAllShapes()
    {
        foreach (var ShapeToKill in MeshGenerator.MG.Shapes)
        {
            ShapeToKill.Delete();
        }
        MeshGenerator.MG.Shapes.Clear();
    }

    /// <summary>
    /// Matches by reference, then moves the shape to layer 1, unregisters it and deletes it; an
    /// unregistered shape is left alone.
    /// </summary>
    public void DestroyOneShape(Shape ShapeToKill)
    {
        for (int i = 0; i < MeshGenerator.MG.Shapes.Count; i++)
        {
            if (ShapeToKill == MeshGenerator.MG.Shapes[i])
            {
                ShapeToKill.gameObject.layer = 1;
                MeshGenerator.MG.Shapes.RemoveAt(i);
                ShapeToKill.Delete();
                break;
            }
        }
    }

    public void DestroyOneShape(Vector2 Position)
    {
        // A zero-direction raycast masked by ShapeLayers acts as a point query; the hit is matched
        // to a registered shape by its rigidbody.
        ShapeHit = Physics2D.Raycast(Position, Vector2.zero, 20, MeshGenerator.MG.ShapeLayers);
        if (ShapeHit.collider != null)
        {
            for (int i = 0; i < MeshGenerator.MG.Shapes.Count; i++)
            {
                if (ShapeHit.rigidbody == MeshGenerator.MG.Shapes[i].RB)
                {
                    Shape Temp = MeshGenerator.MG.Shapes[i];
                    MeshGenerator.MG.Shapes.RemoveAt(i);
                    Temp.gameObject.layer = 1;
                    Temp.Delete();
                    break;
                }
            }
        }
    }

    IEnumerator DrawShape()
    {
        // Set when the proposed segment crosses an earlier one. It survives the button release, so
        // if the last attempted segment crossed, the whole drawing is discarded.
        bool Cross = false;
        var LastPoint = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vertices2D = new List<Vector2>();
        Vertices2D.Add(LastPoint);
        // The path has one position more than the vertices: the trailing end that follows the
        // cursor, set each frame.
        Path.positionCount = 2;
        Path.SetPosition(0, LastPoint);
        while (Input.GetMouseButton(0))
        {
            // A vertex is added only after the cursor has moved more than MeshResolution from the
            // last accepted point.
            if (Vector2.Distance((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition), LastPoint) > MeshResolution)
            {
                Cross = false;
                if (Vertices2D.Count >= 3)
                {
                    // Only segments up to index Count-3 are tested. The last segment ends at
                    // LastPoint, and LineIntersection counts a shared endpoint as a crossing.
                    for (int i = 0; i < Vertices2D.Count - 2; i++)
                    {
                        if (LineIntersection(Vertices2D[i], Vertices2D[i + 1], LastPoint, Camera.main.ScreenToWorldPoint(Input.mousePosition)))
                        {
                            Cross = true;
                            break;
                        }
                    }
                }

                if (!Cross)
                {
                    LastPoint = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    Vertices2D.Add(LastPoint);
                    Path.positionCount = Vertices2D.Count + 1;
                    Path.SetPosition(Vertices2D.Count - 1, LastPoint);
                }
                else
                {
                    // Red marks a rejected segment; green marks a cursor still within
                    // MeshResolution of the last point.
                    PathMaterial.color = Color.red;
                }
            }
            else
            {
                PathMaterial.color = Color.green;
            }

            Path.SetPosition(Vertices2D.Count, (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
            yield return null;
        }

        LastPoint = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // The release point is added without the self-crossing test; the closing check below
        // covers the edge back to the start.
        Vertices2D.Add(LastPoint);

        if (Vertices2D.Count >= 3)
        {
            // Tests the closing edge from LastPoint to the first vertex. It skips segment 0 and
            // the final segment because each shares an endpoint with that edge.
            for (int i = 1; i < Vertices2D.Count - 2; i++)
            {
                if (LineIntersection(Vertices2D[i], Vertices2D[i + 1], LastPoint, Vertices2D[0]))
                {
                    Cross = true;
                    break;
                }
            }
        }

        if (Cross)
        {
            Path.positionCount = 0;
            yield break;
        }

        // The outline doubles as its UVs; no material or slice info is given, density is 0.5, and
        // the shape is not fixed.
        Shape newShape = MeshGenerator.MG.CreateNewShape(Vertices2D.ToArray(), Vertices2D.ToArray(), null,null, 0.5f,false);
        newShape.Hit = newShape.HitMineral;

        // With an earlier drawing present, AddMeshes either merges the two or keeps newShape as
        // the next merge target.
        if (LastDrawnShape != null)
        {
            AddMeshes(LastDrawnShape, newShape);
        }
        else
        {
            LastDrawnShape = newShape;
        }

        Vertices2D.Clear();
        Path.positionCount = 0;
    }


    /// <summary>
    /// Slices the given shapes, or those overlapping the circle, along a circle of ShapeResolution
    /// points. It then shakes the camera and optionally adds random cuts.
    /// </summary>
    public void Explosion(float StartAngle, Vector3 Position, float Radius, int ShapeResolution, Shape[] Shapes, bool Cuts, float Emissive)
    {
        // The last point repeats the first, so the slice closes the circle.
        Vector2[] Explosion = new Vector2[ShapeResolution + 1];
        // Angle step in radians, e.g. ShapeResolution 8 gives 45 degrees; StartAngle is added to
        // it directly, so it is in radians too.
        float AnglePortion = 360f / ShapeResolution * Mathf.Deg2Rad;

        if (Shapes == null || Shapes.Length <= 0)
        {
            // With no shapes given, every collider in ShapeLayers overlapping the circle supplies
            // its Shape component.
            Collider2D[] ShapesCo = Physics2D.OverlapCircleAll(Position, Radius,MeshGenerator.MG.ShapeLayers);

            Shapes = new Shape[ShapesCo.Length];
            for (int i = 0; i < ShapesCo.Length; i++)
            {
                Shapes[i] = ShapesCo[i].gameObject.GetComponent<Shape>();
            }
        }

        for (int i = 0; i < ShapeResolution; i++)
        {
            // Sin for x and Cos for y put point 0 at Position + (0, Radius) when StartAngle is 0,
            // and the points then step clockwise.
            Explosion[i] = Position + new Vector3(Mathf.Sin(i * AnglePortion + StartAngle), Mathf.Cos(i * AnglePortion + StartAngle)) * Radius;
        }
        Explosion[ShapeResolution] = Explosion[0];

        // Shake strength is Radius * 0.1 clamped to 0..1 (radius 4 gives 0.4, radius 12 gives 1),
        // for 0.3.
        GameControl.Control.CM.StartCoroutine(GameControl.Control.CM.Shack(Mathf.Clamp01(Radius * 0.1f), 0.3f));

        // Density-sensitive, so each shape is cut by the circle shrunk about its centre by that
        // shape's Density.
        SliceMeshes(Explosion, Shapes,true);

        if (Cuts)
        {
            Cut(Position, Radius, ShapeResolution);
        }
    }

    public void Cut(Vector3 Position, float Radius, int ShapeResolution)
    {
        StartCoroutine(Cutting(Position, Radius, ShapeResolution));
    }

    /// <summary>
    /// Makes one cut per frame, ShapeResolution / 4 times with integer division (10 gives 2 cuts).
    /// Shapes are queried again each frame because the previous cut replaced them with pieces.
    /// </summary>
    IEnumerator Cutting(Vector3 Position, float Radius, int ShapeResolution)
    {
        Vector2[] Cut = new Vector2[3];
        float AnglePortion = 360f / ShapeResolution * Mathf.Deg2Rad;

        for (int i = 0; i < ShapeResolution / 4; i++)
        {
            Collider2D[] ShapesCo = Physics2D.OverlapCircleAll(Position, Radius, MeshGenerator.MG.ShapeLayers);

            Shape[] Shapes = new Shape[ShapesCo.Length];
            for (int j = 0; j < ShapesCo.Length; j++)
            {
                Shapes[j] = ShapesCo[j].gameObject.GetComponent<Shape>();
            }

            // The ends lie at 1.1 times Radius, at indices i and ShapeResolution/2 + i, nearly
            // opposite. With 16, i = 0 gives the top and bottom points. The middle point is random
            // within ±Radius/1.5 in x and ±Radius/2 in y, and StartAngle is not applied.
            Cut[0] = Position + new Vector3(Mathf.Sin(i * AnglePortion), Mathf.Cos(i * AnglePortion)) * Radius * 1.1f;
            Cut[1] = Position + new Vector3(UnityEngine.Random.Range(-Radius / 1.5f, Radius / 1.5f), UnityEngine.Random.Range(-Radius / 2, Radius / 2));
            Cut[2] = Position + new Vector3(Mathf.Sin((ShapeResolution / 2 + i) * AnglePortion), Mathf.Cos((ShapeResolution / 2 + i) * AnglePortion)) * Radius * 1.1f;

            SliceMeshes(Cut, Shapes, true);
            yield return null;
        }

    }

    /// <summary>
    /// Works like DrawShape, but with the right button, LineResolution spacing, white feedback and
    /// an open polyline that slices instead of forming a shape.
    /// </summary>
    IEnumerator CreateSliceLine()
    {
        bool Cross = false;
        var LastPoint = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
        SliceLinesVertices2D = new List<Vector2>();
        SliceLinesVertices2D.Add(LastPoint);
        Path.positionCount = 2;
        Path.SetPosition(0, LastPoint);
        while (Input.GetMouseButton(1))
        {
            if (Vector2.Distance((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition), LastPoint) > LineResolution)
            {
                Cross = false;
                if (SliceLinesVertices2D.Count >= 3)
                {
                    for (int i = 0; i < SliceLinesVertices2D.Count - 2; i++)
                    {
                        if (LineIntersection(SliceLinesVertices2D[i], SliceLinesVertices2D[i + 1], LastPoint, Camera.main.ScreenToWorldPoint(Input.mousePosition)))
                        {
                            Cross = true;
                            break;
                        }
                    }
                }

                if (!Cross)
                {
                    LastPoint = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    SliceLinesVertices2D.Add(LastPoint);
                    Path.positionCount = SliceLinesVertices2D.Count + 1;
                    Path.SetPosition(SliceLinesVertices2D.Count - 1, LastPoint);
                }
                else
                {
                    PathMaterial.color = Color.red;
                }
            }
            else
            {
                PathMaterial.color = Color.white;
            }

            Path.SetPosition(SliceLinesVertices2D.Count, (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
            yield return null;
        }

        // The release point is appended without the crossing test.
        SliceLinesVertices2D.Add((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));

        // Cross is left over from the last attempted segment during the drag.
        if (Cross)
        {
            Path.positionCount = 0;
            yield break;
        }

        // Slices every registered shape with the line unscaled.
        SliceMeshes(SliceLinesVertices2D.ToArray(), MeshGenerator.MG.Shapes.ToArray(), false);

        SliceLinesVertices2D.Clear();
        Path.positionCount = 0;
    }

    /// <summary>
    /// Scales the points about their mean by 1/Density. With Density 2, (0,0) and (4,0) around the
    /// centre (2,0) become (1,0) and (3,0). A Density of zero gives non-finite coordinates.
    /// </summary>
    private Vector2[] ScaleSlice(Vector2[] SlicePoints,float Density)
    {
        Vector2 CentreOfMass = Vector2.zero;
        Vector2[] ScaledSlice = new Vector2[SlicePoints.Length];
        foreach (Vector2 x in SlicePoints)
        {
            CentreOfMass += x;
        }
        CentreOfMass /= SlicePoints.Length;
        for (int i = 0; i < SlicePoints.Length; i++)
        {
            ScaledSlice[i] = (SlicePoints[i] - CentreOfMass) * 1f/Density + CentreOfMass;
        }
        return ScaledSlice;
    }

    /// <summary>
    /// For each shape, finds where the slice polyline enters and leaves its outline and splits the
    /// outline into pieces along the slice. It builds each piece with
    /// MeshGenerator.MG.CreateNewShape and removes the original. A shape is changed only if at
    /// least two crossings are found.
    /// </summary>
    public void SliceMeshes(Vector2[] SlicePoints, Shape[] Shapes, bool DensitySensitive)
    {
        if (Shapes.Length == 0)
        {
            // With no shapes there is nothing to slice.
            return;
        }

        ShapeSlice SliceInfo;

        Vector2[] ScaledSlice;
        Vector2 PointTemp, NextPointTemp, PointShape, NextPointShape;
        Material[] ShapesMaterial = new Material[Shapes.Length];
        MeshFilter[] ShapesMeshFilter = new MeshFilter[Shapes.Length];
        Collider2D[] ShapesCollider2D = new Collider2D[Shapes.Length];
        // Components are cached up front because each sliced shape is removed from the registry
        // during the loop.
        for (int i = 0; i < Shapes.Length; i++)
        {
            ShapesMaterial[i] = Shapes[i].MR.material;
            ShapesMeshFilter[i] = Shapes[i].MF;
            ShapesCollider2D[i] = Shapes[i].CLD;
        }

        Vector2 MS = Vector2.zero;
        for (int d = 0; d < Shapes.Length; d++)
        {
            // All per-shape scratch state is reset, because the fields carry data from the
            // previous shape.
            MS = Vector2.zero;
            Intersections.Clear();
            IntersectionsIndexOnShape.Clear();
            CompShapes.Clear();
            InternalIntersectionsVertices.Clear();
            MiddleSlicePoints.Clear();

            if (DensitySensitive)
            {
                ScaledSlice = ScaleSlice(SlicePoints, Shapes[d].Density);
            }
            else
            {
                ScaledSlice = SlicePoints;
            }
            

            // Segment i runs from point i to i+1, so n points give n-1 segments; this is why
            // Explosion repeats its first point.
            for (int i = 0; i < ScaledSlice.Length - 1; i++)
            {
                PointTemp = ScaledSlice[i];
                NextPointTemp = ScaledSlice[i + 1];

                // A segment start inside the shape is an interior slice point. It joins the newest
                // internal list, and none exists before the first entry.
                if (ShapesCollider2D[d].OverlapPoint(PointTemp))
                {
                    if (InternalIntersectionsVertices.Count >= 1)
                    {
                        InternalIntersectionsVertices[InternalIntersectionsVertices.Count - 1].Add(PointTemp);
                    }
                }


                // Outline edge j runs from vertex j to j+1, wrapping to 0, in world space; mesh
                // vertices must be ordered around the outline.
                for (int j = 0; j < ShapesMeshFilter[d].mesh.vertexCount; j++)
                {
                    PointShape = ShapesMeshFilter[d].transform.TransformPoint(ShapesMeshFilter[d].mesh.vertices[j]);
                    NextPointShape = ShapesMeshFilter[d].transform.TransformPoint(ShapesMeshFilter[d].mesh.vertices[j + 1 == ShapesMeshFilter[d].mesh.vertices.Length ? 0 : j + 1]);
                    if (LineIntersection(PointTemp, NextPointTemp, PointShape, NextPointShape))
                    {
                        // The first crossing counts only if its segment starts outside the shape,
                        // so crossing 0 is an entry and parity marks entries and exits.
                        if (Intersections.Count == 0)
                        {
                            if (!ShapesCollider2D[d].OverlapPoint(PointTemp))
                            {
                                Intersections.Add(Intersection);
                                IntersectionsIndexOnShape.Add(j);
                            }
                        }
                        else
                        {
                            Intersections.Add(Intersection);
                            IntersectionsIndexOnShape.Add(j);
                        }

                        // An odd count means the slice has just entered, so a new interior list is
                        // opened for this pair.
                        if (Intersections.Count % 2 == 1)
                        {
                            InternalIntersectionsVertices.Add(new List<Vector2>());
                        }
                    }
                }
            }


            if (Intersections.Count >= 2)
            {
                Shapes[d].gameObject.tag = "Untagged";
                // Pairs plus one: 2 crossings give 2 pieces, 3 give 2 with the unpaired last
                // crossing ignored, 4 give 3.
                int ShapesAmount = (Intersections.Count - Intersections.Count % 2) / 2 + 1;
                int CurId = 0;
                InsideShapes = new List<int>();
                InsideShapes.Add(0);
                bool InsideOut;
                for (int i = 0; i < ShapesAmount; i++)
                {
                    TempShapeVertices.Add(new List<Vector2>());
                    TempShapeUvs.Add(new List<Vector2>());
                    MiddleSlicePoints.Add(new List<Vector2>());
                }

                //Creating new shapes
                for (int i = 0; i < ShapesMeshFilter[d].mesh.vertexCount; i++)
                {
                    // Walks the original outline and adds each vertex to the piece on top of
                    // InsideShapes (CurId).
                    PointShape = ShapesMeshFilter[d].transform.TransformPoint(ShapesMeshFilter[d].mesh.vertices[i]);
                    NextPointShape = ShapesMeshFilter[d].transform.TransformPoint(ShapesMeshFilter[d].mesh.vertices[i+1== ShapesMeshFilter[d].mesh.vertices.Length ? 0:i+1]);
                    TempShapeVertices[CurId].Add(PointShape);
                    // Only paired crossings take part, so an odd trailing crossing is skipped.
                    for (int j = 0; j < Intersections.Count - Intersections.Count % 2; j++)
                    {
                        if (IntersectionsIndexOnShape[j] == i)
                        {
                            // Odd j is an exit; CurId = j/2 + 1, so crossings 0 and 1 map to piece
                            // 1, and 2 and 3 to piece 2.
                            InsideOut = j % 2 == 0 ? false : true;
                            CurId = (j - j % 2) / 2 + 1;
                            TempShapeVertices[CurId].Add(Intersections[j]);
                            MiddleSlicePoints[CurId].Add(Intersections[j]);

                            // Finding that piece already on top means this is the second crossing
                            // of its pair along the outline, so the piece closes back along the
                            // slice.
                            if (InsideShapes[InsideShapes.Count - 1] == CurId)
                            {

                                // The piece must run inside from this crossing back to the other
                                // one. The list is stored entry to exit, so it is reversed when
                                // this crossing is the exit.
                                if(InsideOut && TempShapeVertices[CurId].Count > 1)
                                {
                                    InternalIntersectionsVertices[CurId - 1].Reverse();
                                }

                                TempShapeVertices[CurId].AddRange(InternalIntersectionsVertices[CurId - 1]);
                                // Reversing again gives the parent piece the same cut edge in the
                                // opposite direction. When no first reversal was made, the list
                                // stays reversed when it reaches ShapeSlice.
                                InternalIntersectionsVertices[CurId - 1].Reverse();

                                TempShapeVertices[InsideShapes[InsideShapes.Count - 2]].AddRange(InternalIntersectionsVertices[CurId - 1]);

                                // The closed piece is popped, and the parent resumes at this
                                // crossing.
                                InsideShapes.RemoveAt(InsideShapes.Count - 1);
                                CurId = InsideShapes[InsideShapes.Count - 1];
                                TempShapeVertices[CurId].Add(Intersections[j]);
                                MiddleSlicePoints[CurId].Add(Intersections[j]);


                            }
                            else
                            {
                                // First crossing of a pair: the pair's piece is pushed, and the
                                // crossing also ends the parent's run so the parent steps across
                                // the cut.
                                InsideShapes.Add(CurId);
                                TempShapeVertices[InsideShapes[InsideShapes.Count - 2]].Add(Intersections[j]);
                                MiddleSlicePoints[InsideShapes[InsideShapes.Count - 2]].Add(Intersections[j]);
                            }
                        }
                    }
                }

                NewShape.Clear();
                for (int i = 0; i < ShapesAmount; i++)
                {
                    // The direction between a piece's only two crossings, e.g. (3,0) and (1,0)
                    // give (1,0); other counts give zero.
                    if (MiddleSlicePoints[i].Count == 2)
                        MS = (MiddleSlicePoints[i][0] - MiddleSlicePoints[i][1]).normalized;
                    else
                        MS = Vector2.zero;

                    // Perpendicular (-MS.y, MS.x) is flipped on odd pieces: MS (1,0) gives (0,1)
                    // for even i and (0,-1) for odd i. Every piece gets the same interior lists
                    // and crossings.
                    SliceInfo = new ShapeSlice(Shapes[d], new Vector2(-MS.y,MS.x) * (i % 2 == 0 ? 1:-1), InternalIntersectionsVertices, Intersections.ToArray());

                    // Pieces keep the original's material, Density and IsFixed.
                    NewShape.Add(MeshGenerator.MG.CreateNewShape(TempShapeVertices[i].ToArray(), TempShapeUvs[i].ToArray(),ShapesMaterial[d],SliceInfo,Shapes[d].Density,Shapes[d].IsFixed));
                }

                Shapes[d].gameObject.layer = 0;

                // Piece lists are cleared so the next shape's pieces start at index 0.
                TempShapeVertices.Clear();
                TempShapeUvs.Clear();
                InsideShapes.Clear();
                DestroyOneShape(Shapes[d]);
            }
        }
    }

    /// <summary>
    /// Merges shp2 into shp1 when their outlines cross exactly twice. shp1's outline is kept
    /// outside shp2, and shp2's vertices outside shp1 are inserted between the two crossings.
    /// Otherwise shp2 becomes the next merge target.
    /// </summary>
    public void AddMeshes(Shape shp1, Shape shp2)
    {

        int RemovedFrom = 0;
        int RemovedTo = 0;
        Intersections.Clear();

        Vector2 PointTemp, NextPointTemp, PointShape, NextPointShape;
        List<Vector2> SizeCheck = new List<Vector2>();

        int HitIndex = 0;
        int OverlappingVertices = 0;

        // Tracks whether the walk along shp1 is inside shp2; it starts from shp1's vertex 0 and
        // flips at every crossing.
        bool Overlapping = shp2.CLD.OverlapPoint(shp1.transform.TransformPoint(shp1.MSH.vertices[0]));
        for (int i = 0; i < shp1.MSH.vertexCount; i++)
        {
            PointTemp = shp1.transform.TransformPoint(shp1.MSH.vertices[i]);
            NextPointTemp = shp1.transform.TransformPoint(shp1.MSH.vertices[i + 1 == shp1.MSH.vertexCount ? 0 : i + 1]);

            // SizeCheck gathers shp1 vertices outside shp2 plus crossings in outline order;
            // vertices inside are only counted.
            if (!Overlapping)
            {
                SizeCheck.Add(PointTemp);
            }
            else
            {
                OverlappingVertices++;
            }

            for (int j = 0; j < shp2.MSH.vertexCount; j++)
            {
                PointShape = shp2.transform.TransformPoint(shp2.MSH.vertices[j]);
                NextPointShape = shp2.transform.TransformPoint(shp2.MSH.vertices[j + 1 == shp2.MSH.vertexCount ? 0 : j + 1]);

                if (LineIntersection(PointTemp, NextPointTemp, PointShape, NextPointShape))
                {
                    SizeCheck.Add(Intersection);


                    // An exit records HitIndex, the shp2 vertex after the exit edge. An entry
                    // records the shp2 edge and the insert position right after the entry
                    // crossing.
                    if (Overlapping)
                    {
                        HitIndex = j + 1 == shp2.MSH.vertexCount ? 0 : j + 1;
                    }
                    else
                    {
                        RemovedFrom = j;
                        RemovedTo = SizeCheck.Count;
                    }

                    Overlapping = !Overlapping;
                }
            }
        }

        // Outside plus inside vertices equal vertexCount, so this holds only with exactly two
        // crossings. For example, 10 vertices with 3 inside give 7 + 2 = 9 entries, and 9 - 2 + 3
        // = 10.
        if (shp1.MSH.vertexCount == SizeCheck.Count - 2 + OverlappingVertices)
        {
            // If the shp2 vertex after the entry edge lies outside shp1, shp2 is walked forward;
            // otherwise it is walked backward.
            bool ClockwiseSist = !shp1.CLD.OverlapPoint(shp2.transform.TransformPoint(shp2.MSH.vertices[RemovedFrom + 1 == shp2.MSH.vertexCount ? 0 : RemovedFrom+1]));
            if (ClockwiseSist)
            {
                for (int k = RemovedFrom + 1 == shp2.MSH.vertexCount ? 0 : RemovedFrom + 1; k != HitIndex; k = k + 1 == shp2.MSH.vertexCount ? 0 : k + 1)
                {
                    // Inserting at RemovedTo and then incrementing it keeps the walk's order in
                    // SizeCheck.
                    SizeCheck.Insert(RemovedTo, shp2.transform.TransformPoint(shp2.MSH.vertices[k]));
                    RemovedTo++;
                }
            }
            else
            {
                // Walks backward from RemovedFrom, wrapping at 0, until the vertex before
                // HitIndex, which is not inserted.
                for (int k = RemovedFrom; k != (HitIndex == 0 ? shp2.MSH.vertexCount - 1 : HitIndex - 1); k = k == 0 ? shp2.MSH.vertexCount - 1 : k - 1)
                {
                    SizeCheck.Insert(RemovedTo, shp2.transform.TransformPoint(shp2.MSH.vertices[k]));
                    RemovedTo++;
                }
            }

            bool Fixed = shp1.IsFixed || shp2.IsFixed;

            // Both originals are removed; the merged shape keeps shp1's SliceInfos, density 0.5
            // and is not fixed.
            DestroyOneShape(shp1);
            DestroyOneShape(shp2);
            Shape ss = MeshGenerator.MG.CreateNewShape(SizeCheck.ToArray(), SizeCheck.ToArray(), null, shp1.SliceInfos, 0.5f, false);
            ss.Hit = ss.HitMineral;
            LastDrawnShape = ss;
        }
        else
        {
            // No merge, so the shape just drawn becomes the next merge target.
            LastDrawnShape = shp2;
        }
    }

    /// <summary>
    /// Maps each point of SysB1 from triangle SysA1 to triangle SysA2 with the same barycentric
    /// weights; only the first three points of each triangle are used.
    /// </summary>
    public Vector2[] BarycentricCoordinates(Vector2[] SysA1, Vector2[] SysA2, Vector2[] SysB1)
    {

        Vector2 P1 = SysA1[0];
        Vector2 P2 = SysA1[1];
        Vector2 P3 = SysA1[2];

        Vector2 P4 = SysA2[0];
        Vector2 P5 = SysA2[1];
        Vector2 P6 = SysA2[2];


        // Vector2 operands convert to Vector3 with z = 0, so N lies along z and its magnitude is
        // twice the triangle's area. A collinear triangle gives 0 and non-finite results.
        Vector3 N = Vector3.Cross(P1 - P2, P1 - P3);
        float denom = N.magnitude;

        Vector2[] NewCoordinates = new Vector2[SysB1.Length];

        for (int i = 0; i < SysB1.Length; i++)
        {
            Vector2 P0 = SysB1[i];
            Vector2 Pt1 = P1 - P0;
            Vector2 Pt2 = P2 - P0;
            Vector2 Pt3 = P3 - P0;

            // Each weight is the area of the sub-triangle opposite one vertex over the whole area,
            // negative when its orientation differs from N. P0 = P1 gives (1,0,0), and the
            // centroid gives a third each.
            Vector3 Temp = Vector3.Cross(Pt2, Pt3);

            //Reversing old system to cartesian
            float mu1 = Temp.magnitude / denom * Mathf.Sign(Vector3.Dot(N, Temp));
            Temp = Vector3.Cross(Pt3, Pt1);
            float mu2 = Temp.magnitude / denom * Mathf.Sign(Vector3.Dot(N, Temp));
            Temp = Vector3.Cross(Pt1, Pt2);
            float mu3 = Temp.magnitude / denom * Mathf.Sign(Vector3.Dot(N, Temp));
            
                // Applying the weights in the second triangle makes an affine map, e.g. P1 maps to
                // P4.
                NewCoordinates[i] = (P4 * mu1 + P5 * mu2 + P6 * mu3);
           
        }
            return NewCoordinates;
    }

    /// <summary>
    /// Inclusive test, so touching endpoints count as a crossing; on true it writes the crossing
    /// point to Intersection.
    /// </summary>
    private bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
    //Returns true if given line segments intersect, false otherwise
    {
        float Temp1X = p2.x - p1.x;      // aix = bx - ax
        float Temp2X = p3.x - p4.x;      // bix = cx - dx
        float MinX, MaxX;

        // First, a quick rejection when the segments' x ranges, then their y ranges, do not
        // overlap.
        if (Temp1X < 0)
        {
            MaxX = p1.x;
            MinX = p2.x;
        }
        else
        {
            MinX = p1.x;
            MaxX = p2.x;
        }


        if (Temp2X > 0)
        {
            if (MaxX < p4.x || p3.x < MinX)
                return false;
        }
        else
        {
            if (MaxX < p3.x || p4.x < MinX)
                return false;
        }


        float Temp1Y = p2.y - p1.y;     // aiy = by - ay
        float Temp2Y = p3.y - p4.y;      // biy = cy - dy
        float MinY, MaxY;

        if (Temp1Y < 0)
        {
            MaxY = p1.y;
            MinY = p2.y;
        }
        else
        {
            MinY = p1.y;
            MaxY = p2.y;
        }

        if (Temp2Y > 0)
        {
            if (MaxY < p4.y || p3.y < MinY)
                return false;
        }
        else
        {
            if (MaxY < p3.y || p4.y < MinY)
                return false;
        }


        float TempX, TempY;
        TempX = p1.x - p3.x;     // cix = ax - cx
        TempY = p1.y - p3.y;      // ciy = ay - cy


        // MutualCoefficient1 is the numerator of the position along p1→p2, and MutualCoefficient2
        // is the shared denominator, both from 2D cross products.
        float MutualCoefficient1 = Temp2Y * TempX - Temp2X * TempY;
        float MutualCoefficient2 = Temp1Y * Temp2X - Temp1X * Temp2Y;


        // Checks that the position MutualCoefficient1/MutualCoefficient2 lies in 0..1 without
        // dividing, with the comparisons flipped when the denominator is negative.
        if (MutualCoefficient2 > 0)
        {
            if (MutualCoefficient1 < 0 || MutualCoefficient1 > MutualCoefficient2)
                return false;
        }
        else
        {
            if (MutualCoefficient1 > 0 || MutualCoefficient1 < MutualCoefficient2)
                return false;
        }


        float Angle1;
        // Numerator of the position along the second segment, checked against the same range.
        Angle1 = Temp1X * TempY - Temp1Y * TempX;    // k = aix * ciy - aiy * cix


        if (MutualCoefficient2 > 0)
        {
            if (Angle1 < 0 || Angle1 > MutualCoefficient2)
                return false;
        }
        else
        {
            if (Angle1 > 0 || Angle1 < MutualCoefficient2)
                return false;
        }

        // A zero denominator means parallel or collinear, and this returns false even for
        // overlapping collinear segments.
        if (MutualCoefficient2 == 0)    // Parallel or collinear
            return false;
        else
        {
            TempX = MutualCoefficient1 * Temp1X;
            TempY = MutualCoefficient1 * Temp1Y;

            // Example: p1 (0,0), p2 (2,0), p3 (1,-1), p4 (1,1) give coefficients 2 and 4, so
            // Intersection = (0,0) + (2,0) * 2/4 = (1,0).
            Intersection.x = p1.x + TempX / MutualCoefficient2;
            Intersection.y = p1.y + TempY / MutualCoefficient2;

            return true;
        }
    }
    #endregion
}
