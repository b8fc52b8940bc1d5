/*
 * Builds a dividing plane near a leader and tests follower positions against it. The first
 * constructor places the plane a quarter unit ahead of the leader, with its normal pointing back
 * against the move, or takes a nearby door's facing plane instead. The second constructor
 * re-anchors an existing normal at a follower, and the query methods accept only points on the
 * plane's positive side.
 */
namespace Follow
{
    using AI;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class DoNotPassLine
    {
        Vector3 pos;
        Plane plane;
        public DoNotPassLine(Vector3 lastTargetMoveVector, Vector3 targetPos, Door nearbyDoor)
        {
            // Example: a leader at (0,0,0) moving (1,0,0) gives pos (0.25,0,0) and normal
            // (-1,0,0), so (-2,0,0) has distance 2.25 and is valid, while (1,0,0) has -0.75 and is
            // not.
            pos = targetPos + lastTargetMoveVector * 0.25f;
            plane = new Plane(lastTargetMoveVector, pos).flipped;
            if (nearbyDoor != null)
            {
                // When a door is given, its facing plane replaces the movement plane, though pos
                // stays ahead of the leader and only feeds the gizmo.
                plane = nearbyDoor.GetFacingPlane(targetPos);
            }
        }

        public DoNotPassLine(DoNotPassLine orig, Character follower)
        {
            // The follower ends up a quarter unit on the positive side of the new plane.
            pos = follower.Position - orig.plane.normal * 0.25f;
            plane = new Plane(orig.plane.normal, pos);
        }

        public bool IsValid(IEnumerable<WalkOption> options, Vector3 point)
        {
            // A null options sequence disables the check, so every point passes.
            return options == null || plane.GetSide(point);
        }

        public bool HasAnyOptionsOnCorrectSideOfLine(IEnumerable<WalkOption> options)
        {
            return options == null || options.Any(o => plane.GetSide(o.TilePos));
        }

        public float GetDistanceToPoint(IEnumerable<WalkOption> options, Vector3 point)
        {
            if (IsValid(options, point))
            {
                // Only reached for points on the positive side, so the result is positive; points
                // on the wrong side report 0.
                return plane.GetDistanceToPoint(point);
            }
            return 0;
        }

        public void DrawGizmo(Color color)
        {
            // Crossing the normal with the z axis gives a direction along the plane within the XY
            // plane; the line spans 10 units each way from pos projected onto the plane.
            Vector3 forward = Vector3.Cross(plane.normal, Vector3.forward);
            Vector3 closestPoint = plane.ClosestPointOnPlane(pos);
            Gizmos.color = color;
            Gizmos.DrawLine(closestPoint + forward * -10f, closestPoint + forward * 10f);
        }
    }
}
