/*
 * Checks slicing and outline building through the mouse and MeshSlicer, the Triangulator's output,
 * and PoolControl's reuse of pooled objects. Mouse turns a world point into a screen position
 * relative to the camera, and Draw holds a button while moving through the points one frame apart,
 * then releases and runs one more frame. Shapes placed around x = -300 are counted with
 * ShapesLeftOf(-250), which leaves out the level's own pieces.
 */
using System.Linq;
using EngineHost;
using UnityEngine;
using Xunit;

public class SliceTests : GameTest
{
    static Vector2 V(float x, float y) => new Vector2(x, y);

    static void Mouse(Vector2 world)
    {
        Vector3 c = Camera.main.transform.position;
        // Screen position is (960, 540) plus 18 pixels per world unit of offset from the camera,
        // so a point 1 unit right of the camera maps to x = 978.
        Host.SetMousePosition(new Vector3(960 + (world.x - c.x) * 18, 540 + (world.y - c.y) * 18));
    }

    static void Draw(int button, params Vector2[] points)
    {
        Mouse(points[0]);
        Host.SetMouseButton(button, true);
        foreach (var p in points.Skip(1)) { Host.Frame(); Mouse(p); }
        Host.SetMouseButton(button, false);
        Host.Frame();
    }

    static Shape[] ShapesLeftOf(float x) => MeshGenerator.MG.Shapes.Where(s => s.transform.position.x < x).ToArray();

    static void Slice(bool densitySensitive, params Vector2[] line) =>
        MeshGenerator.MG.MeshSlicer.SliceMeshes(line, MeshGenerator.MG.Shapes.ToArray(), densitySensitive);

    [Fact]
    public void AMouseLineSlicesTheGroundAndMouseOutlinesBecomeShapesThatMerge()
    {
        Launch();
        var ground = Physics2D.OverlapPoint(V(-50, 48), MeshGenerator.MG.ShapeLayers).GetComponent<Shape>();
        float mass = ground.Mass;
        // A right-button line straight down x = -45 cuts the ground. The right piece holds a
        // quarter of the old mass, and the two pieces sum to it.
        Draw(1, V(-45, 53), V(-45, 47), V(-45, 41), V(-45, 40));
        Assert.False(ground.gameObject.activeSelf);
        var left = Physics2D.OverlapPoint(V(-50, 48), MeshGenerator.MG.ShapeLayers).GetComponent<Shape>();
        var right = Physics2D.OverlapPoint(V(-42, 48), MeshGenerator.MG.ShapeLayers).GetComponent<Shape>();
        Assert.Equal(mass / 4, right.Mass, 2);
        Assert.Equal(mass, left.Mass + right.Mass, 2);

        // A left-button 10 × 10 outline becomes one shape of mass 100. A second outline
        // overlapping it by 5 × 5 merges into one shape of 100 + 100 - 25 = 175.
        Draw(0, V(-90, 60), V(-90, 70), V(-80, 70), V(-80, 60));
        var drawn = ShapesLeftOf(-70);
        Assert.Equal(100, Assert.Single(drawn).Mass, 2);

        Draw(0, V(-85, 65), V(-85, 75), V(-75, 75), V(-75, 65));
        drawn = ShapesLeftOf(-70);
        Assert.Equal(175, Assert.Single(drawn).Mass, 2);

        // Outlines crossing four times are not merged, even where the count matches mid-walk.
        Shape square = Square(-300, 0, 10), wedge = MakeShape(V(-303, 5), V(-295, 13), V(-295, 5));
        MeshGenerator.MG.MeshSlicer.AddMeshes(square, wedge);
        // The square (100) and the wedge with legs of 8 (8 × 8 / 2 = 32) stay two separate shapes.
        Assert.Equal(new[] { 32, 100 }, ShapesLeftOf(-250).Select(s => Mathf.RoundToInt(s.Mass)).OrderBy(m => m));
    }

    [Fact]
    public void SlicingSplitsOnlyWhatALineCrossesTwiceShrinksForDenseShapesAndDropsSlivers()
    {
        Launch();
        Square(-300, 0, 10);
        // Square places a corner at the given point. The first line passes above the square and
        // the second ends inside it, so neither crosses twice and the square stays whole.
        Slice(false, V(-302, 20), V(-288, 20));
        Slice(false, V(-302, 5), V(-295, 5));
        Assert.Equal(100, Assert.Single(ShapesLeftOf(-250)).Mass, 2);

        // A line crossing both sides splits the square into two pieces that still total 100.
        Slice(false, V(-302, 5), V(-288, 5));
        var pieces = ShapesLeftOf(-250);
        Assert.Equal(2, pieces.Length);
        Assert.Equal(100, pieces.Sum(s => s.Mass), 2);

        foreach (var s in pieces) MeshGenerator.MG.MeshSlicer.DestroyOneShape(s);
        Square(-321, 0, 5);
        Square(-284, 0, 5).Density = 2;
        // With density taken into account, the density-1 square splits at y = 2 into 2 × 5 = 10
        // and 3 × 5 = 15. The density-2 square stays whole at 25.
        Slice(true, V(-322, 2), V(-278, 2));
        Assert.Equal(new[] { 10, 15, 25 }, ShapesLeftOf(-250).Select(s => Mathf.RoundToInt(s.Mass)).OrderBy(m => m));

        foreach (var s in ShapesLeftOf(-250)) MeshGenerator.MG.MeshSlicer.DestroyOneShape(s);
        Square(-300, 0, 10);
        // The cut leaves a 0.005 × 10 = 0.05 sliver, which is dropped; one shape of 99.95 remains.
        Slice(false, V(-302, 0.005f), V(-288, 0.005f));
        Assert.Equal(99.95f, Assert.Single(ShapesLeftOf(-250)).Mass, 2);

        // An explosion's circle is closed: a shape only its last segment crosses is cut too.
        foreach (var s in ShapesLeftOf(-250)) MeshGenerator.MG.MeshSlicer.DestroyOneShape(s);
        Shape post = MakeShape(V(-304, 6), V(-304, 12), V(-302, 12), V(-302, 6));
        MeshGenerator.MG.MeshSlicer.Explosion(0, new Vector3(-300, 0), 10, 9, new[] { post }, false, 1);
        Assert.Equal(2, ShapesLeftOf(-250).Length);
    }

    [Fact]
    public void TriangulatorCoversConvexOutlinesOfEitherWindingAndConcaveOnes()
    {
        var square = new[] { V(0, 0), V(2, 0), V(2, 2), V(0, 2) };
        var ell = new[] { V(0, 0), V(2, 0), V(2, 1), V(1, 1), V(1, 2), V(0, 2) };
        Assert.Equal(4, TriangleArea(square));
        Assert.Equal(4, TriangleArea(square.Reverse().ToArray()));
        Assert.Equal(3, TriangleArea(ell));
        Assert.Empty(new Triangulator(new[] { V(0, 0), V(1, 1) }).Triangulate());
    }

    static float TriangleArea(Vector2[] p)
    {
        int[] t = new Triangulator(p).Triangulate();
        // An outline of n points must give n - 2 triangles, that is 3(n - 2) indices. Area adds up
        // half the absolute cross product of each triangle's two edges, so winding does not
        // matter: 4 for the square and 3 for the L shape.
        Assert.Equal(3 * (p.Length - 2), t.Length);
        float area = 0;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector2 a = p[t[i + 1]] - p[t[i]], b = p[t[i + 2]] - p[t[i]];
            area += Mathf.Abs(a.x * b.y - a.y * b.x) / 2;
        }
        return area;
    }

    [Fact]
    public void PoolsHandOutTheirObjectsRoundRobinAndNothingForAnUnknownPrefab()
    {
        Launch();
        var prefab = Host.Prefab("Probe", go => { });
        PoolControl.Control.CreatePool(prefab, 3);
        // Four requests are made to a pool of three. The fourth hands back the first object again,
        // active and moved to the last request's position, x = 3.
        var got = Enumerable.Range(0, 4).Select(i => PoolControl.Control.ReuseObject(prefab, V(i, 0), Quaternion.identity)).ToArray();
        Assert.Equal(3, got.Distinct().Count());
        Assert.Same(got[0], got[3]);
        Assert.True(got[0].activeSelf);
        Assert.Equal(3, got[0].transform.position.x);
        // A prefab with no pool gives null.
        Assert.Null(PoolControl.Control.ReuseObject(Host.Prefab("Other", go => { }), Vector3.zero, Quaternion.identity));
    }
}
