/*
 * Holds one slice of a shape: the source shape, the slice normal and its internal cut lines, each
 * extended at both ends by its pair of intersection points.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShapeSlice {
    public Shape InitShape;
    public Vector2 SliceNormal;

    public List<List<Vector2>> InternalCuts;

    public ShapeSlice(Shape initShape, Vector2 sliceNormal, List<List<Vector2>> internalCuts, Vector2[] intersections) {
        InitShape = initShape;
        SliceNormal = sliceNormal;
        InternalCuts = internalCuts;

        // Cut i gains intersections[2i] at its start and [2i+1] at its end, so two cuts need at
        // least four points; with fewer, every cut is left unchanged.
        if (intersections.Length >= InternalCuts.Count * 2) {
            for(int i = 0; i < InternalCuts.Count; i++) {
                InternalCuts[i].Add(intersections[i * 2 + 1]);
                InternalCuts[i].Insert(0, intersections[i * 2]);
            }
        }
    }
}
