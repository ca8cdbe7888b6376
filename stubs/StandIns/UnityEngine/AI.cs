// Stand-in for Unity's navigation (UnityEngine.AI). The stand-in world is flat open ground at
// height 0, so every point within reach of the ground is walkable.
using System;

namespace UnityEngine.AI;

public struct NavMeshHit
{
    public Vector3 position { get; set; }
}

public static class NavMesh
{
    public const int AllAreas = -1;

    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
        return Math.Abs(sourcePosition.y) <= maxDistance;
    }
}
