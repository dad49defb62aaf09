/*
 * Keeps a rope simulation stable. Each rope point stores its current and previous position, and
 * its velocity is the difference between the two. Point 0 is pinned to the anchor. Over-long
 * segments are pulled back, and both the pendant's distance from the anchor and each point's
 * per-step motion are capped. If the pendant position is NaN or infinite, the engine is
 * reinitialized. When the anchor is nearly still and the pendant hangs within 2 degrees of
 * vertical, a timer adds up dt. After 0.3 s, horizontal velocity is damped. A larger anchor move
 * or a tilt resets the timer.
 */
namespace SimpleMousePendantLoader
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        private void ApplyPhysicsEngine3StretchGuard()
        {
            float maxSegmentLength = segmentLength * Engine3StretchGuardRatio;
            // Runs at most two passes, because correcting one segment can over-stretch its
            // neighbour. A pass that finds no over-long segment returns early.
            for (int pass = 0; pass < 2; pass++)
            {
                bool changed = false;
                // Re-pins point 0 each pass so that segment 0 is measured from the anchor.
                ropeX[0] = anchorX;
                ropeY[0] = anchorY;
                for (int segmentStart = 0; segmentStart < ropeX.Length - 1; segmentStart++)
                {
                    if (!IsPhysicsEngine3SegmentOverLength(segmentStart, segmentStart + 1, maxSegmentLength))
                    {
                        continue;
                    }

                    ApplyPhysicsEngine3DistanceConstraint(segmentStart, segmentStart + 1, maxSegmentLength, 1f);
                    changed = true;
                }

                if (!changed)
                {
                    return;
                }
            }
        }

        private bool IsPhysicsEngine3SegmentOverLength(int a, int b, float maxLength)
        {
            float dx = ropeX[b] - ropeX[a];
            float dy = ropeY[b] - ropeY[a];
            // Compares squared lengths to avoid a square root. For example, dx=3 and dy=4 give 25,
            // which exceeds 16 when maxLength is 4.
            return dx * dx + dy * dy > maxLength * maxLength;
        }

        private void PinPhysicsEngine3Anchor()
        {
            ropeX[0] = anchorX;
            ropeY[0] = anchorY;
            // Setting the previous position as well leaves the anchor point with zero implied
            // velocity.
            ropeOldX[0] = anchorX;
            ropeOldY[0] = anchorY;
        }

        private void ClampPhysicsEngine3PendantExtent(int pendantIndex)
        {
            float dx = ropeX[pendantIndex] - anchorX;
            float dy = ropeY[pendantIndex] - anchorY;
            if (float.IsNaN(dx) || float.IsInfinity(dx) || float.IsNaN(dy) || float.IsInfinity(dy))
            {
                InitializePhysicsEngine3();
                return;
            }

            float dist = (float)System.Math.Sqrt(dx * dx + dy * dy);
            // The limit never falls below one segmentLength, even when REST_LEN times the ratio is
            // smaller.
            float absoluteMaxDistance = System.Math.Max(segmentLength, REST_LEN * Engine3AbsoluteStretchRatio);
            // The 0.0001 floor keeps the direction division below away from near-zero distances.
            if (dist <= absoluteMaxDistance || dist <= 0.0001f)
            {
                return;
            }

            float clampedX = anchorX + dx / dist * absoluteMaxDistance;
            float clampedY = anchorY + dy / dist * absoluteMaxDistance;
            float moveX = clampedX - ropeX[pendantIndex];
            float moveY = clampedY - ropeY[pendantIndex];
            ropeX[pendantIndex] = clampedX;
            ropeY[pendantIndex] = clampedY;
            // The previous position shifts by the same amount as the current one, so velocity is
            // preserved. For example, a position moving 10→8 with its previous position moving 9→7
            // keeps a velocity of 1.
            ropeOldX[pendantIndex] += moveX;
            ropeOldY[pendantIndex] += moveY;
        }

        private void ClampPhysicsEngine3PointVelocity(int index, int pendantIndex)
        {
            float vx = ropeX[index] - ropeOldX[index];
            float vy = ropeY[index] - ropeOldY[index];
            // Points at or past pendantIndex get the pendant limit, and earlier points get the
            // point limit.
            float maxDelta = index >= pendantIndex
                ? Engine3MaxPendantDelta
                : Engine3MaxPointDelta;
            float speed = (float)System.Math.Sqrt(vx * vx + vy * vy);
            if (speed <= maxDelta || speed <= 0.0001f)
            {
                return;
            }

            // Only the previous position is rewritten, so the point stays put and its velocity is
            // rescaled. For example, (6,8) has speed 10, and with maxDelta 5 it becomes (3,4).
            float scale = maxDelta / speed;
            ropeOldX[index] = ropeX[index] - vx * scale;
            ropeOldY[index] = ropeY[index] - vy * scale;
        }

        private void ApplyPhysicsEngine3RestHorizontalStabilization(float anchorMoveX, float anchorMoveY, float dt)
        {
            if (!IsPhysicsEngine3RestCandidate(anchorMoveX, anchorMoveY))
            {
                return;
            }

            // A negative dt adds nothing to the stillness timer.
            physicsEngine3RestStillSeconds += System.Math.Max(0f, dt);
            if (physicsEngine3RestStillSeconds < 0.3f)
            {
                return;
            }

            SuppressPhysicsEngine3RestHorizontalVelocity();
        }

        private bool IsPhysicsEngine3RestCandidate(float anchorMoveX, float anchorMoveY)
        {
            if (System.Math.Abs(anchorMoveX) > 0.05f || System.Math.Abs(anchorMoveY) > 0.05f)
            {
                ResetPhysicsEngine3RestStabilization();
                return false;
            }

            if (!IsPhysicsEngine3NearVerticalRestAngle())
            {
                ResetPhysicsEngine3RestStabilization();
                return false;
            }

            return true;
        }

        private bool IsPhysicsEngine3NearVerticalRestAngle()
        {
            if (ropeX == null || ropeY == null)
            {
                return false;
            }

            int pendantIndex = GetPendantPointIndex();
            if (pendantIndex <= 0 || pendantIndex >= ropeX.Length)
            {
                return false;
            }

            float dx = ropeX[pendantIndex] - anchorX;
            float dy = ropeY[pendantIndex] - anchorY;
            float dist = (float)System.Math.Sqrt(dx * dx + dy * dy);
            // Requires a positive dy, so a pendant level with or on the other side of the anchor
            // never counts as resting.
            if (dist <= 0.0001f || dy <= 0f)
            {
                return false;
            }

            // This is the cosine of the angle between the anchor-to-pendant line and the +y axis.
            // It must reach cos(2°), about 0.9994.
            float verticalCos = dy / dist;
            float minVerticalCos = (float)System.Math.Cos(2.0 * System.Math.PI / 180.0);
            return verticalCos >= minVerticalCos;
        }

        private void SuppressPhysicsEngine3RestHorizontalVelocity()
        {
            if (ropeX == null || ropeOldX == null)
            {
                return;
            }

            // Starts at 1 because point 0 is pinned to the anchor. Only x velocity is touched.
            for (int i = 1; i < ropeX.Length; i++)
            {
                float vx = ropeX[i] - ropeOldX[i];
                if (System.Math.Abs(vx) <= Engine3RestHorizontalVelocityDeadZone)
                {
                    ropeOldX[i] = ropeX[i];
                }
                else
                {
                    // Keeps 5% of horizontal velocity outside the dead zone, so vx=2 becomes 0.1.
                    ropeOldX[i] = ropeX[i] - vx * 0.05f;
                }
            }
        }

        private void ResetPhysicsEngine3RestStabilization()
        {
            physicsEngine3RestStillSeconds = 0f;
        }
    }
}
