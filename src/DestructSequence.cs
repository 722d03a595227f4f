/*
 * Groups DestructFrame values in a list with one color; a default instance's list is null.
 */
using System.Collections.Generic;
using UnityEngine;

public struct DestructSequence
{
    public List<DestructFrame> FrameList;
    public Color color;
}
