/*
 * Value struct pairing integer x, y, z coordinates and a frame index with a vector and a color.
 */
using UnityEngine;

public struct DestructFrame
{
    public int x, y, z;
    public int frameIndex;
    public Vector3 Check;
    public Color color;
}
