/*
 * Supports a pendant that hangs from an anchor on a rope. It provides GIF frame helpers, a
 * colour-key picker, anchor-offset and fit-size math, and steps the rope simulation once per
 * frame. UpdatePhysics sends each step to one of three engines. Engines 2 and 3 share the
 * ropeX/ropeY and ropeOldX/ropeOldY Verlet arrays, with index 0 pinned to the anchor, and both
 * copy the pendant particle into ballX/ballY and velX/velY at the end of a step. Each Engine 2
 * step runs a fixed order: pin the anchor, integrate, solve rods, guard stretch, re-pin,
 * stabilise, clamp, then add any tangential kick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        // ── Pendant image helpers ────────────────────────────────────────────

        #region PendantImageHelpers
        private int GetImageFrameCount(Image image)
        {
            try
            {
                // Only GIF images are asked for time frames. Null, non-GIF and unreadable images
                // all count as one frame.
                if (image != null && image.RawFormat.Equals(ImageFormat.Gif))
                {
                    return image.GetFrameCount(FrameDimension.Time);
                }
            }
            catch
            {
                // Keep the image usable when WinForms cannot read optional GIF frames.
            }
            return 1;
        }
        /// <summary>
        /// Changes which frame a GIF image draws next. It does nothing for null or non-GIF images.
        /// </summary>
        private void SelectImageFrame(Image image, int frameIndex)
        {
            try
            {
                if (image != null && image.RawFormat.Equals(ImageFormat.Gif))
                {
                    image.SelectActiveFrame(FrameDimension.Time, frameIndex);
                }
            }
            catch
            {
                // Keep the previously selected frame if a GIF frame cannot be selected.
            }
        }
        /// <summary>
        /// Returns the first colour that does not appear in usedColors, for use as a transparency
        /// key. It tries the preferred list first, then a fixed grid of 15 red × 14 green × 11 blue
        /// steps (2310 colours). If every candidate is taken, it still returns (1, 2, 3). A null
        /// set accepts the first preferred colour.
        /// </summary>
        private Color PickUnusedTransparentKey(HashSet<int> usedColors)
        {
            Color[] preferred = new Color[]
            {
            Color.FromArgb(1, 2, 3), Color.Magenta, Color.Lime, Color.Cyan,
            Color.Red, Color.Blue, Color.Yellow, Color.FromArgb(255, 128, 255),
            Color.FromArgb(128, 255, 0), Color.FromArgb(0, 255, 128), Color.FromArgb(13, 7, 251)
            };
            for (int i = 0; i < preferred.Length; i++)
            {
                // Rebuilding from R, G and B gives an opaque, unnamed colour. Its ToArgb value
                // then matches the packed ints stored in usedColors.
                Color candidate = Color.FromArgb(preferred[i].R, preferred[i].G, preferred[i].B);
                if (usedColors == null || !usedColors.Contains(candidate.ToArgb()))
                {
                    return candidate;
                }
            }

            // Odd steps of 17, 19 and 23 keep the grid away from common pure colours. Red takes 1,
            // 18, … 239; green takes 2, 21, … 249; blue takes 3, 26, … 233.
            for (int r = 1; r < 256; r += 17)
            {
                for (int g = 2; g < 256; g += 19)
                {
                    for (int b = 3; b < 256; b += 23)
                    {
                        Color candidate = Color.FromArgb(r, g, b);
                        if (usedColors == null || !usedColors.Contains(candidate.ToArgb()))
                        {
                            return candidate;
                        }
                    }
                }
            }

            return Color.FromArgb(1, 2, 3);
        }

        /// <summary>
        /// Gives the pendant's offset from its draw centre. Without ratio mode it uses the fixed
        /// offsets. With ratio mode, a ratio of 0.5 maps to zero. For example, a width of 100 with
        /// ratioX 0.25 gives 25 − 50 = −25.
        /// </summary>
        private PointF GetPendantAnchorOffset(SizeF drawSize)
        {
            if (!usePendantAnchorRatio)
            {
                return new PointF(pendantAnchorOffsetX, pendantAnchorOffsetY);
            }
            return new PointF(
            pendantAnchorRatioX * drawSize.Width - drawSize.Width * 0.5f,
            pendantAnchorRatioY * drawSize.Height - drawSize.Height * 0.5f
            );
        }

        /// <summary>
        /// Clamps a value into [0, 1]. NaN and infinity map to the midpoint 0.5, not to an edge.
        /// </summary>
        private float Clamp01(float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value)) { return 0.5f; }
            if (value < 0f) { return 0f; }
            if (value > 1f) { return 1f; }
            return value;
        }

        /// <summary>
        /// Scales the image so its longer side equals maxSide and keeps the aspect ratio. For
        /// example, a 200×100 image with maxSide 64 gives scale 0.32 and a 64×32 size. A null or
        /// zero-sized image yields a maxSide square.
        /// </summary>
        private SizeF GetAspectFitSize(Image image, float maxSide)
        {
            if (image == null || image.Width <= 0 || image.Height <= 0)
            {
                return new SizeF(maxSide, maxSide);
            }

            float scale = maxSide / Math.Max(image.Width, image.Height);
            return new SizeF(image.Width * scale, image.Height * scale);
        }

        /// <summary>
        /// Prefers the cached scaled bitmap for the config's current frame and fills the cache
        /// through EnsureScaledGifFrames. If no scaled bitmap exists for that frame, it falls back
        /// to the unscaled animation frame. A null source or config returns the source as-is.
        /// </summary>
        private Image GetScaledPendantFrame(GifConfig config, Image source, SizeF drawSize)
        {
            if (source == null || config == null) { return source; }
            EnsureScaledGifFrames(config, source, drawSize);
            Bitmap scaled;
            if (config.ScaledFrames != null && config.ScaledFrames.TryGetValue(config.CurrentFrame, out scaled) && scaled != null)
            {
                return scaled;
            }
            return GetAnimationFrameSource(config, source, config.CurrentFrame);
        }
        #endregion PendantImageHelpers

        #region EngineRouting
        /// <summary>
        /// Engine3 and Engine2 are matched explicitly. Any other engine value, including the
        /// default, runs engine 1.
        /// </summary>
        private void UpdatePhysics(float dt)
        {
            if (activePendantPhysicsEngine == PendantPhysicsEngineKind.Engine3)
            {
                UpdatePhysicsEngine3(dt);
                return;
            }

            if (activePendantPhysicsEngine == PendantPhysicsEngineKind.Engine2)
            {
                UpdatePhysicsEngine2(dt);
                return;
            }

            UpdatePhysicsEngine1(dt);
        }

        #endregion EngineRouting

        #region PhysicsEngine2
        /// <summary>
        /// Builds the Engine 2 rope from scratch, with one more particle than there are segments.
        /// Rod lengths and masses must exist before the particles are placed, because each
        /// particle's position comes from its rod's rest length. It resets every per-run value
        /// (fall boost, tangential force, rest lock) so that no motion carries over.
        /// </summary>
        private void InitializePhysicsEngine2()
        {
            ropeSegmentCount = Math.Max(0, ropeSegmentCount);
            ApplyRopeTextureLength();
            int pendulumSegments = GetPendulumSegmentCount();
            int particleCount = pendulumSegments + 1;

            ropeX = new float[particleCount];
            ropeY = new float[particleCount];
            ropeOldX = new float[particleCount];
            ropeOldY = new float[particleCount];
            ropeVX = new float[particleCount];
            ropeVY = new float[particleCount];
            physicsEngine2Rods = new PhysicsRod[pendulumSegments];
            physicsEngine2Masses = new float[particleCount];
            physicsEngine2InverseMasses = new float[particleCount];
            BuildPhysicsEngine2RodPlan(pendulumSegments);
            UpdatePhysicsEngine2MassCache();

            // Particles fan out from the anchor. Angles are measured from straight down (sin gives
            // x, cos gives y). The first particle sits at 0.55 rad, and each later one is 0.1 rad
            // further out, so the rope starts curved rather than straight.
            float angle = 0.45f;
            ropeX[0] = anchorX;
            ropeY[0] = anchorY;
            ropeOldX[0] = anchorX;
            ropeOldY[0] = anchorY;

            for (int i = 1; i < particleCount; i++)
            {
                float restLength = physicsEngine2Rods[i - 1].Length;
                angle += 0.1f;
                ropeX[i] = ropeX[i - 1] + (float)Math.Sin(angle) * restLength;
                ropeY[i] = ropeY[i - 1] + (float)Math.Cos(angle) * restLength;
                // Placing the old position i × 1.4 px to the left gives each particle an initial
                // rightward Verlet velocity that grows along the rope. The pendant therefore
                // starts swinging.
                ropeOldX[i] = ropeX[i] - i * 1.4f;
                ropeOldY[i] = ropeY[i];
                ropeVX[i] = 0f;
                ropeVY[i] = 0f;
            }

            int last = GetPendantPointIndex();
            ballX = ropeX[last];
            ballY = ropeY[last];
            velX = 0f;
            velY = 0f;
            prevAnchorX = anchorX;
            prevAnchorY = anchorY;
            physicsEngine2FallGravityBoost = 0f;
            physicsEngine2TangentialForceX = 0f;
            physicsEngine2TangentialForceY = 0f;
            ResetPhysicsEngine2RestStabilization();
        }

        /// <summary>
        /// Re-initialises when any array is missing or its length differs from the current segment
        /// count plus one. Otherwise it keeps positions and only rebuilds the rod plan and mass
        /// cache. This lets REST_LEN and mass settings change without resetting the motion.
        /// </summary>
        private void EnsurePhysicsEngine2State()
        {
            int particleCount = GetPendulumSegmentCount() + 1;
            if (ropeX == null || ropeY == null || ropeOldX == null || ropeOldY == null ||
            ropeVX == null || ropeVY == null ||
            ropeX.Length != particleCount || ropeY.Length != particleCount ||
            ropeOldX.Length != particleCount || ropeOldY.Length != particleCount ||
            ropeVX.Length != particleCount || ropeVY.Length != particleCount ||
            physicsEngine2Rods == null || physicsEngine2Rods.Length != particleCount - 1 ||
            physicsEngine2Masses == null || physicsEngine2Masses.Length != particleCount ||
            physicsEngine2InverseMasses == null || physicsEngine2InverseMasses.Length != particleCount)
            {
                InitializePhysicsEngine2();
                return;
            }

            BuildPhysicsEngine2RodPlan(particleCount - 1);
            UpdatePhysicsEngine2MassCache();
        }

        /// <summary>
        /// Splits REST_LEN into rods: a long first rod (34%), a ball rod set by
        /// Engine2BallRodRatio, and equal middle rods for the remainder. Every rod is at least 8 px
        /// long. With one segment, the single rod takes the whole length and the main-rod
        /// stiffness. With REST_LEN 200 and two segments, the rods are 136 and 64.
        /// </summary>
        private void BuildPhysicsEngine2RodPlan(int pendulumSegments)
        {
            if (pendulumSegments < 1) { pendulumSegments = 1; }
            if (physicsEngine2Rods == null || physicsEngine2Rods.Length != pendulumSegments)
            {
                physicsEngine2Rods = new PhysicsRod[pendulumSegments];
            }

            float mainRod = Math.Max(8f, REST_LEN * 0.34f);
            float ballRod = Math.Max(8f, REST_LEN * Engine2BallRodRatio);
            float middleTotal = Math.Max(8f, REST_LEN - mainRod - ballRod);
            // With fewer than three segments there are no middle rods, so this value is not used
            // for any rod.
            float middleRod = pendulumSegments > 2 ? Math.Max(8f, middleTotal / (pendulumSegments - 2)) : Math.Max(8f, middleTotal);
            if (pendulumSegments == 1) { mainRod = Math.Max(8f, REST_LEN); }
            else if (pendulumSegments == 2) { mainRod = Math.Max(8f, REST_LEN * 0.68f); ballRod = Math.Max(8f, REST_LEN - mainRod); }

            for (int r = 0; r < pendulumSegments; r++)
            {
                float length = middleRod;
                float stiffness = 0.90f;
                if (r == 0) { length = mainRod; stiffness = Engine2MainRodStiffness; }
                else if (r == pendulumSegments - 1) { length = ballRod; stiffness = 0.88f; }
                physicsEngine2Rods[r] = new PhysicsRod
                {
                    A = r, B = r + 1, Length = Math.Max(8f, length), Stiffness = stiffness
                };
            }
            // segmentLength is the uniform average spacing, not any rod's actual length. The count
            // here is at least 1, so the division is never by zero.
            segmentLength = REST_LEN / pendulumSegments;
        }

        /// <summary>
        /// Runs one Engine 2 step, and the order matters. The anchor move is measured before
        /// prevAnchor is overwritten. The stretch guard's result decides whether a fall boost
        /// becomes a sideways kick. The velocities derived last feed velX/velY. A non-positive dt
        /// leaves the whole state untouched.
        /// </summary>
        private void UpdatePhysicsEngine2(float dt)
        {
            if (dt <= 0f) { return; }
            EnsurePhysicsEngine2State();

            int last = GetPendantPointIndex();
            float anchorMoveX = anchorX - prevAnchorX;
            float anchorMoveY = anchorY - prevAnchorY;
            ApplyPhysicsEngine2AnchorMotion(anchorMoveX, anchorMoveY);
            IntegratePhysicsEngine2Points(last, dt);
            SolvePhysicsEngine2Constraints(anchorMoveX, anchorMoveY);
            bool stretchGuardApplied = ApplyPhysicsEngine2StretchGuard();
            PinPhysicsEngine2Anchor();
            ApplyPhysicsEngine2AxisStabilization(anchorMoveX, anchorMoveY, dt);
            SyncPhysicsEngine2PendantPoint(last);
            ConvertPhysicsEngine2FallGravityToTangentialForce(last, stretchGuardApplied);
            ApplyPhysicsEngine2TangentialForceDecay(last);
            SyncRopeDerivedVelocities(dt);
            velX = ropeVX[last];
            velY = ropeVY[last];
        }

        /// <summary>
        /// Snaps particle 0 to the anchor and records the anchor for next frame's move measurement.
        /// The 0.55 factor places the anchor's old position partway back along its move.
        /// </summary>
        private void ApplyPhysicsEngine2AnchorMotion(float anchorMoveX, float anchorMoveY)
        {
            ropeX[0] = anchorX;
            ropeY[0] = anchorY;
            ropeOldX[0] = anchorX - anchorMoveX * 0.55f;
            ropeOldY[0] = anchorY - anchorMoveY * 0.55f;
            prevAnchorX = anchorX;
            prevAnchorY = anchorY;
        }

        /// <summary>
        /// Runs a Verlet step for every particle except the anchor. Velocity is the position minus
        /// the old position, scaled by 0.950525 damping. Gravity is scaled by each particle's mass
        /// relative to VerletBallGravityMass, clamped to 0.7–2.4. It is then multiplied by a fall
        /// boost that weighs more toward the pendant.
        /// </summary>
        private void IntegratePhysicsEngine2Points(int pendantIndex, float dt)
        {
            float damping = Math.Min(0.997f, Math.Max(0.94f, 0.950525f));
            float fallBoost = UpdatePhysicsEngine2FallGravityBoost(pendantIndex, dt);

            for (int i = 1; i < ropeX.Length; i++)
            {
                float vx = (ropeX[i] - ropeOldX[i]) * damping;
                float vy = (ropeY[i] - ropeOldY[i]) * damping;
                float gravityMass = Math.Min(2.4f, Math.Max(0.7f, physicsEngine2Masses[i] / VerletBallGravityMass));
                float gravityWeight = 1f + fallBoost * GetPhysicsEngine2GravityWeight(i, pendantIndex);

                ropeOldX[i] = ropeX[i];
                ropeOldY[i] = ropeY[i];
                ropeX[i] += vx;
                ropeY[i] += vy + GRAVITY * 0.34f * gravityMass * gravityWeight * dt * dt;
                ClampPhysicsEngine2PointVelocity(i, pendantIndex);
            }
        }

        /// <summary>
        /// Relaxes every rod, in order from the anchor outward, for several passes. Particle 0 is
        /// re-pinned before each pass so that no rod can drag the anchor.
        /// </summary>
        private void SolvePhysicsEngine2Constraints(float anchorMoveX, float anchorMoveY)
        {
            int iterations = GetPhysicsEngine2ConstraintIterations(anchorMoveX, anchorMoveY);
            for (int p = 0; p < iterations; p++)
            {
                ropeX[0] = anchorX;
                ropeY[0] = anchorY;
                for (int r = 0; r < physicsEngine2Rods.Length; r++)
                {
                    ApplyPhysicsEngine2RodConstraint(physicsEngine2Rods[r]);
                }
            }
        }

        /// <summary>
        /// Re-pins the anchor after the constraint passes. Both old and current positions are set,
        /// so particle 0 carries no implied velocity.
        /// </summary>
        private void PinPhysicsEngine2Anchor()
        {
            ropeX[0] = anchorX;
            ropeY[0] = anchorY;
            ropeOldX[0] = anchorX;
            ropeOldY[0] = anchorY;
        }

        private void SyncPhysicsEngine2PendantPoint(int pendantIndex)
        {
            ballX = ropeX[pendantIndex];
            ballY = ropeY[pendantIndex];
            ClampPhysicsEngine2PendantExtent(pendantIndex);
        }


        /// <summary>
        /// Holds the pendant within REST_LEN × Engine2AbsoluteStretchLimitRatio of the anchor, with
        /// a floor of 8 px, by projecting it back along the anchor line. The old position is
        /// shifted by the same amount, so the step keeps its velocity. A NaN or infinite offset
        /// rebuilds the whole rope instead.
        /// </summary>
        private void ClampPhysicsEngine2PendantExtent(int last)
        {
            if (ropeX == null || ropeY == null || ropeOldX == null || ropeOldY == null) { return; }
            if (last <= 0 || last >= ropeX.Length) { return; }

            float dx = ballX - anchorX;
            float dy = ballY - anchorY;
            if (float.IsNaN(dx) || float.IsInfinity(dx) || float.IsNaN(dy) || float.IsInfinity(dy))
            {
                InitializePhysicsEngine2();
                return;
            }

            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            float maxDistance = Math.Max(8f, REST_LEN * Engine2AbsoluteStretchLimitRatio);
            if (distance <= maxDistance || distance <= 0.0001f) { return; }

            float fixedX = anchorX + dx / distance * maxDistance;
            float fixedY = anchorY + dy / distance * maxDistance;
            float moveX = fixedX - ballX;
            float moveY = fixedY - ballY;

            ropeX[last] = fixedX;
            ropeY[last] = fixedY;
            ropeOldX[last] += moveX;
            ropeOldY[last] += moveY;
            ballX = fixedX;
            ballY = fixedY;
        }

        /// <summary>
        /// Per-particle mass, floored at Engine2MinimumMass. The pendant and beyond use massBall,
        /// and particle 1 uses massNode × 1.9. Later particles taper by 0.045 per index, from 1.06
        /// × massNode at index 2 down to a floor of 0.72 from index 10.
        /// </summary>
        private float GetPhysicsEngine2PointMass(int index)
        {
            if (index >= GetPendantPointIndex()) { return Math.Max(Engine2MinimumMass, massBall); }
            if (index == 1) { return Math.Max(Engine2MinimumMass, massNode * 1.9f); }
            return Math.Max(Engine2MinimumMass,
            massNode * Math.Max(0.72f, 1.15f - index * 0.045f));
        }

        /// <summary>
        /// Grows the fall boost by 0.9 per second, up to 0.55, while the pendant moved down more
        /// than 0.08 px in its last step. Any smaller or upward motion resets it. At dt = 1/60 it
        /// rises by 0.015 per frame and reaches the cap after about 37 frames.
        /// </summary>
        private float UpdatePhysicsEngine2FallGravityBoost(int pendantIndex, float dt)
        {
            if (pendantIndex <= 0 || ropeX == null || ropeY == null || ropeOldY == null || pendantIndex >= ropeX.Length)
            {
                physicsEngine2FallGravityBoost = 0f;
                return 0f;
            }

            float verticalMove = ropeY[pendantIndex] - ropeOldY[pendantIndex];
            if (verticalMove <= 0.08f)
            {
                physicsEngine2FallGravityBoost = 0f;
                return 0f;
            }

            physicsEngine2FallGravityBoost = Math.Min(
                0.55f,
                physicsEngine2FallGravityBoost + 0.9f * Math.Max(0f, dt));
            return physicsEngine2FallGravityBoost;
        }

        /// <summary>
        /// Treats the rope as taut once the pendant is at least REST_LEN ×
        /// Engine2FallGravityTensionResetRatio from the anchor, and never less than 8 px.
        /// </summary>
        private bool IsPhysicsEngine2PendantTensioned(int pendantIndex)
        {
            float dx = ropeX[pendantIndex] - anchorX;
            float dy = ropeY[pendantIndex] - anchorY;
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            return distance >= Math.Max(8f, REST_LEN * Engine2FallGravityTensionResetRatio);
        }

        /// <summary>
        /// When a falling pendant is stopped by a taut rope or by the stretch guard, the built-up
        /// fall boost is turned into a push along the swing direction. It is not simply dropped.
        /// The tangent is perpendicular to the anchor–pendant line, and it is flipped to match the
        /// pendant's current motion.
        /// </summary>
        private void ConvertPhysicsEngine2FallGravityToTangentialForce(int pendantIndex, bool stretchGuardApplied)
        {
            if (physicsEngine2FallGravityBoost <= 0f || pendantIndex <= 0 ||
                ropeX == null || ropeY == null || ropeOldX == null || ropeOldY == null)
            {
                return;
            }

            if (!stretchGuardApplied && !IsPhysicsEngine2PendantTensioned(pendantIndex)) { return; }

            float dx = ropeX[pendantIndex] - anchorX;
            float dy = ropeY[pendantIndex] - anchorY;
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            if (distance <= 0.0001f) { physicsEngine2FallGravityBoost = 0f; return; }

            float tangentX = dy / distance;
            float tangentY = -dx / distance;
            float moveX = ropeX[pendantIndex] - ropeOldX[pendantIndex];
            float moveY = ropeY[pendantIndex] - ropeOldY[pendantIndex];
            if (moveX * tangentX + moveY * tangentY < 0f)
            {
                tangentX = -tangentX;
                tangentY = -tangentY;
            }

            // The push adds to any force still decaying from earlier frames, and the boost is
            // cleared so the same fall is converted only once.
            float force = physicsEngine2FallGravityBoost * Engine2FallGravityTangentialTransfer;
            physicsEngine2TangentialForceX += tangentX * force;
            physicsEngine2TangentialForceY += tangentY * force;
            physicsEngine2FallGravityBoost = 0f;
        }

        /// <summary>
        /// Feeds the stored tangential force into the pendant by moving its old position backwards,
        /// which adds that much velocity. The force then shrinks by 18% per frame. A force of 1
        /// stays above the 0.015 cutoff for about 22 frames and is then zeroed.
        /// </summary>
        private void ApplyPhysicsEngine2TangentialForceDecay(int pendantIndex)
        {
            if (pendantIndex <= 0 || ropeOldX == null || ropeOldY == null || pendantIndex >= ropeOldX.Length)
            {
                return;
            }

            float forceMagnitudeSq = physicsEngine2TangentialForceX * physicsEngine2TangentialForceX +
                physicsEngine2TangentialForceY * physicsEngine2TangentialForceY;
            if (forceMagnitudeSq <= 0.015f * 0.015f)
            {
                physicsEngine2TangentialForceX = 0f;
                physicsEngine2TangentialForceY = 0f;
                return;
            }

            ropeOldX[pendantIndex] -= physicsEngine2TangentialForceX;
            ropeOldY[pendantIndex] -= physicsEngine2TangentialForceY;
            physicsEngine2TangentialForceX *= 0.82f;
            physicsEngine2TangentialForceY *= 0.82f;
        }

        /// <summary>
        /// Spreads the fall boost along the rope by index. Index 2 of a pendant at 8 gets 0.25, and
        /// index 1 of 10 is raised to the 0.15 floor. The pendant and beyond get the full 1.
        /// </summary>
        private float GetPhysicsEngine2GravityWeight(int index, int pendantIndex)
        {
            if (pendantIndex <= 0) { return 1f; }
            float weight = (float)index / pendantIndex;
            return Math.Max(0.15f, Math.Min(1f, weight));
        }

        /// <summary>
        /// Caches masses and inverse masses once per step so the rod solver does not recompute
        /// them. Index 0 gets inverse mass 0, so the solver treats the anchor as immovable.
        /// </summary>
        private void UpdatePhysicsEngine2MassCache()
        {
            if (physicsEngine2Masses == null || physicsEngine2InverseMasses == null) { return; }
            int pendantIndex = GetPendantPointIndex();
            for (int i = 0; i < physicsEngine2Masses.Length; i++)
            {
                float mass = GetPhysicsEngine2PointMass(i, pendantIndex);
                physicsEngine2Masses[i] = mass;
                physicsEngine2InverseMasses[i] = i == 0 ? 0f : 1f / mass;
            }
        }

        /// <summary>
        /// Has the same mass rules as the single-argument overload, but uses a pendant index the
        /// caller has already looked up.
        /// </summary>
        private float GetPhysicsEngine2PointMass(int index, int pendantIndex)
        {
            if (index >= pendantIndex) { return Math.Max(Engine2MinimumMass, massBall); }
            if (index == 1) { return Math.Max(Engine2MinimumMass, massNode * 1.9f); }
            return Math.Max(Engine2MinimumMass,
            massNode * Math.Max(0.72f, 1.15f - index * 0.045f));
        }

        /// <summary>
        /// Allows at least 4 passes, and adds one more for each started 24 px of anchor move beyond
        /// 26 px, up to 12 more. For example, a 74 px move gives ceil(48 / 24) = 2 extra passes.
        /// </summary>
        private int GetPhysicsEngine2ConstraintIterations(float anchorMoveX, float anchorMoveY)
        {
            int baseIterations = Math.Max(4, constraintIterations);
            float anchorMove = (float)Math.Sqrt(anchorMoveX * anchorMoveX + anchorMoveY * anchorMoveY);
            if (anchorMove <= 26f) { return baseIterations; }
            int extra = (int)Math.Ceiling((anchorMove - 26f) / 24f);
            extra = Math.Max(0, Math.Min(12, extra));
            return baseIterations + extra;
        }

        /// <summary>
        /// Moves both ends of a rod toward its rest length, scaled by the rod's stiffness. The
        /// correction is split by inverse mass, so a point with weight 1 facing one with weight 0.5
        /// takes two thirds of it. Shifting old positions by Engine2ConstraintVelocityPreserve of
        /// each move controls how much of the correction becomes velocity.
        /// </summary>
        private void ApplyPhysicsEngine2RodConstraint(PhysicsRod rod)
        {
            float dx = ropeX[rod.B] - ropeX[rod.A];
            float dy = ropeY[rod.B] - ropeY[rod.A];
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            if (distance < 0.0001f) { return; }
            float diff = (distance - rod.Length) / distance;

            float wA = physicsEngine2InverseMasses[rod.A];
            float wB = physicsEngine2InverseMasses[rod.B];
            float sum = wA + wB;
            if (sum <= 0.0001f) { return; }

            float correctionX = dx * diff * rod.Stiffness;
            float correctionY = dy * diff * rod.Stiffness;
            // The anchor is skipped explicitly, as well as through its zero inverse mass, so its
            // position stays exactly on the anchor.
            if (rod.A != 0)
            {
                float moveAX = correctionX * (wA / sum);
                float moveAY = correctionY * (wA / sum);
                ropeX[rod.A] += moveAX;
                ropeY[rod.A] += moveAY;
                ropeOldX[rod.A] += moveAX * Engine2ConstraintVelocityPreserve;
                ropeOldY[rod.A] += moveAY * Engine2ConstraintVelocityPreserve;
            }

            float moveBX = -correctionX * (wB / sum);
            float moveBY = -correctionY * (wB / sum);
            ropeX[rod.B] += moveBX;
            ropeY[rod.B] += moveBY;
            ropeOldX[rod.B] += moveBX * Engine2ConstraintVelocityPreserve;
            ropeOldY[rod.B] += moveBY * Engine2ConstraintVelocityPreserve;
        }

        /// <summary>
        /// Runs only when some rod exceeds Length × Engine2StretchGuardSegmentRatio. It then makes
        /// three hard passes that cut each rod back to that limit. The return value tells the
        /// fall-boost conversion that the rope was caught.
        /// </summary>
        private bool ApplyPhysicsEngine2StretchGuard()
        {
            if (physicsEngine2Rods == null || ropeX == null || ropeY == null ||
            ropeOldX == null || ropeOldY == null) { return false; }
            if (!HasPhysicsEngine2OverstretchedRod()) { return false; }

            for (int pass = 0; pass < 3; pass++)
            {
                ropeX[0] = anchorX;
                ropeY[0] = anchorY;
                for (int r = 0; r < physicsEngine2Rods.Length; r++)
                {
                    LimitPhysicsEngine2RodStretch(physicsEngine2Rods[r]);
                }
            }
            return true;
        }

        /// <summary>
        /// Compares squared lengths so the common, unstretched case needs no square roots.
        /// </summary>
        private bool HasPhysicsEngine2OverstretchedRod()
        {
            for (int i = 0; i < physicsEngine2Rods.Length; i++)
            {
                PhysicsRod rod = physicsEngine2Rods[i];
                float dx = ropeX[rod.B] - ropeX[rod.A];
                float dy = ropeY[rod.B] - ropeY[rod.A];
                float distanceSq = dx * dx + dy * dy;
                float maxLength = rod.Length * Engine2StretchGuardSegmentRatio;
                if (distanceSq > maxLength * maxLength) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Unlike the stiffness-scaled solver, this removes all of the excess beyond the limit. It
        /// shifts old positions by the full move, so the clamp adds no velocity of its own.
        /// </summary>
        private void LimitPhysicsEngine2RodStretch(PhysicsRod rod)
        {
            float dx = ropeX[rod.B] - ropeX[rod.A];
            float dy = ropeY[rod.B] - ropeY[rod.A];
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            float maxLength = rod.Length * Engine2StretchGuardSegmentRatio;
            if (distance <= maxLength || distance <= 0.0001f) { return; }

            float diff = (distance - maxLength) / distance;
            float wA = physicsEngine2InverseMasses[rod.A];
            float wB = physicsEngine2InverseMasses[rod.B];
            float sum = wA + wB;
            if (sum <= 0.0001f) { return; }

            float correctionX = dx * diff;
            float correctionY = dy * diff;
            if (rod.A != 0)
            {
                float moveAX = correctionX * (wA / sum);
                float moveAY = correctionY * (wA / sum);
                ropeX[rod.A] += moveAX;
                ropeY[rod.A] += moveAY;
                ropeOldX[rod.A] += moveAX;
                ropeOldY[rod.A] += moveAY;
            }

            float moveBX = -correctionX * (wB / sum);
            float moveBY = -correctionY * (wB / sum);
            ropeX[rod.B] += moveBX;
            ropeY[rod.B] += moveBY;
            ropeOldX[rod.B] += moveBX;
            ropeOldY[rod.B] += moveBY;
        }

        /// <summary>
        /// Once the anchor has been still and the pendant nearly vertical for 0.3 s in a row, it
        /// locks the pendant's height and damps any bounce. Any frame that fails either test
        /// restarts the timer.
        /// </summary>
        private void ApplyPhysicsEngine2AxisStabilization(float anchorMoveX, float anchorMoveY, float dt)
        {
            if (!IsPhysicsEngine2RestCandidate(anchorMoveX, anchorMoveY)) { return; }
            physicsEngine2RestStillSeconds += Math.Max(0f, dt);
            if (physicsEngine2RestStillSeconds < 0.3f) { return; }
            ApplyPhysicsEngine2RestCenterLock();
            SuppressPhysicsEngine2RestVerticalVelocity();
        }

        /// <summary>
        /// A move above 0.05 px on either axis, or a tilt past the rest angle, clears the timer and
        /// the lock.
        /// </summary>
        private bool IsPhysicsEngine2RestCandidate(float anchorMoveX, float anchorMoveY)
        {
            if (Math.Abs(anchorMoveX) > 0.05f || Math.Abs(anchorMoveY) > 0.05f)
            {
                ResetPhysicsEngine2RestStabilization();
                return false;
            }
            if (!IsPhysicsEngine2NearVerticalRestAngle())
            {
                ResetPhysicsEngine2RestStabilization();
                return false;
            }
            return true;
        }

        /// <summary>
        /// On the first settled frame it only records the pendant centre height. Later frames shift
        /// every non-anchor particle, together with its old position, by
        /// Engine2RestCenterLockStrength of the drift. This pulls the centre back without adding
        /// velocity.
        /// </summary>
        private void ApplyPhysicsEngine2RestCenterLock()
        {
            float centerX;
            float centerY;
            if (!TryGetPhysicsEngine2PendantCenter(out centerX, out centerY))
            {
                ResetPhysicsEngine2RestStabilization();
                return;
            }

            if (!physicsEngine2RestCenterLocked)
            {
                physicsEngine2RestCenterLocked = true;
                physicsEngine2RestCenterY = centerY;
                return;
            }

            float targetDeltaY = (physicsEngine2RestCenterY - centerY) * Engine2RestCenterLockStrength;
            if (IsFinite(targetDeltaY) && Math.Abs(targetDeltaY) > 0.001f)
            {
                for (int i = 1; i < ropeY.Length; i++)
                {
                    ropeY[i] += targetDeltaY;
                    ropeOldY[i] += targetDeltaY;
                }
            }
        }

        /// <summary>
        /// Keeps 8% of each particle's vertical step and drops its horizontal step entirely,
        /// because the old X is set equal to the current X.
        /// </summary>
        private void SuppressPhysicsEngine2RestVerticalVelocity()
        {
            for (int i = 1; i < ropeX.Length; i++)
            {
                float vy = ropeY[i] - ropeOldY[i];
                ropeOldX[i] = ropeX[i];
                ropeOldY[i] = ropeY[i] - vy * 0.08f;
            }
        }

        /// <summary>
        /// Tests the anchor-to-centre direction against cos 2°, about 0.99939. Only a pendant
        /// within 2° of straight down, below the anchor, passes.
        /// </summary>
        private bool IsPhysicsEngine2NearVerticalRestAngle()
        {
            float centerX;
            float centerY;
            if (!TryGetPhysicsEngine2PendantCenter(out centerX, out centerY)) { return false; }

            float dx = centerX - anchorX;
            float dy = centerY - anchorY;
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            if (distance <= 0.0001f) { return false; }

            float verticalRatio = dy / distance;
            double maxAngle = 2.0 * Math.PI / 180.0;
            float minVerticalRatio = (float)Math.Cos(maxAngle);
            return verticalRatio >= minVerticalRatio;
        }

        private void ResetPhysicsEngine2RestStabilization()
        {
            physicsEngine2RestStillSeconds = 0f;
            physicsEngine2RestCenterLocked = false;
            physicsEngine2RestCenterY = 0f;
        }

        /// <summary>
        /// Finds where the pendant image's centre sits, starting from the rope's pendant point, or
        /// from ballX/ballY if that index is out of range. The active GIF config is preferred, then
        /// the cursor GIF. Without either image, the point itself is the centre. Only the Y value
        /// is corrected: the anchor offset is rotated by the rope angle and subtracted from the
        /// pendant point's height.
        /// </summary>
        private bool TryGetPhysicsEngine2PendantCenter(out float centerX, out float centerY)
        {
            centerX = ballX;
            centerY = ballY;
            float anchorPointX = ballX;
            float anchorPointY = ballY;

            if (ropeX != null && ropeY != null)
            {
                int pendantIndex = GetPendantPointIndex();
                if (pendantIndex >= 0 && pendantIndex < ropeX.Length && pendantIndex < ropeY.Length)
                {
                    anchorPointX = ropeX[pendantIndex];
                    anchorPointY = ropeY[pendantIndex];
                    centerX = anchorPointX;
                    centerY = anchorPointY;
                }
            }

            Image gif = null;
            GifConfig config;
            if (!string.IsNullOrEmpty(_activeGifKey) && _gifConfigs != null && _gifConfigs.ContainsKey(_activeGifKey))
            {
                config = _gifConfigs[_activeGifKey];
                if (config != null) { gif = config.GifImage; }
            }
            if (gif == null) { gif = GetCursorGif(); }
            if (gif == null) { return IsFinite(centerX) && IsFinite(centerY); }

            // The fit size here, at twice _imageSize, must match the size used for drawing, or the
            // offset will not line up with the visible image.
            SizeF fitSize = GetAspectFitSize(gif, _imageSize * 2f);
            PointF anchorOffset = GetPendantAnchorOffset(fitSize);
            float angle = GetRopeAngleForPendant();
            float cosA = (float)Math.Cos(angle);
            float sinA = (float)Math.Sin(angle);
            centerY = anchorPointY - anchorOffset.X * sinA - anchorOffset.Y * cosA;
            return IsFinite(centerX) && IsFinite(centerY);
        }

        /// <summary>
        /// Caps a particle's per-step movement at Engine2MaxBallDelta for the pendant and beyond,
        /// and at 26 px elsewhere. It does this by moving the old position closer while keeping the
        /// direction.
        /// </summary>
        private void ClampPhysicsEngine2PointVelocity(int index, int pendantIndex)
        {
            float moveX = ropeX[index] - ropeOldX[index];
            float moveY = ropeY[index] - ropeOldY[index];
            float maxVelocity = index >= pendantIndex ? Engine2MaxBallDelta : 26f;
            float move = (float)Math.Sqrt(moveX * moveX + moveY * moveY);
            if (move <= maxVelocity || move <= 0.0001f) { return; }
            float scale = maxVelocity / move;
            ropeOldX[index] = ropeX[index] - moveX * scale;
            ropeOldY[index] = ropeY[index] - moveY * scale;
        }
        #endregion PhysicsEngine2

        #region PhysicsEngine3
        /// <summary>
        /// Builds the Engine 3 rope as a straight vertical line hanging below the anchor, with
        /// particles spaced segmentLength apart and at rest. Unlike Engine 2, every segment has the
        /// same length and there is no mass table.
        /// </summary>
        private void InitializePhysicsEngine3()
        {
            ropeSegmentCount = Math.Max(0, ropeSegmentCount);
            ApplyRopeTextureLength();
            int pendulumSegments = GetPendulumSegmentCount();
            int particleCount = pendulumSegments + 1;
            segmentLength = REST_LEN / pendulumSegments;
            ropeX = new float[particleCount];
            ropeY = new float[particleCount];
            ropeOldX = new float[particleCount];
            ropeOldY = new float[particleCount];
            ropeVX = new float[particleCount];
            ropeVY = new float[particleCount];

            int i;
            for (i = 0; i < particleCount; i++)
            {
                ropeX[i] = anchorX;
                ropeY[i] = anchorY + segmentLength * i;
                ropeOldX[i] = ropeX[i];
                ropeOldY[i] = ropeY[i];
                ropeVX[i] = 0f;
                ropeVY[i] = 0f;
            }

            int last = GetPendantPointIndex();
            ballX = ropeX[last];
            ballY = ropeY[last];
            velX = 0f;
            velY = 0f;
            prevAnchorX = anchorX;
            prevAnchorY = anchorY;
            physicsEngine3RestStillSeconds = 0f;
        }

        /// <summary>
        /// Rebuilds the rope only when an array is missing or has the wrong length. Otherwise it
        /// just recomputes segmentLength, so a change to REST_LEN takes effect at once.
        /// </summary>
        private void EnsurePhysicsEngine3State()
        {
            int particleCount = GetPendulumSegmentCount() + 1;
            if (ropeX == null || ropeY == null || ropeOldX == null || ropeOldY == null ||
            ropeVX == null || ropeVY == null ||
            ropeX.Length != particleCount || ropeY.Length != particleCount ||
            ropeOldX.Length != particleCount || ropeOldY.Length != particleCount ||
            ropeVX.Length != particleCount || ropeVY.Length != particleCount)
            {
                InitializePhysicsEngine3();
            }
            else
            {
                segmentLength = REST_LEN / GetPendulumSegmentCount();
            }
        }

        /// <summary>
        /// Runs one Engine 3 step: record the anchor move, integrate, solve, guard, re-pin, clamp
        /// the pendant, stabilise at rest, then derive velocities. The anchor move is computed
        /// before prevAnchor is updated, because the iteration count and the rest test both need
        /// it. A non-positive dt skips the step.
        /// </summary>
        private void UpdatePhysicsEngine3(float dt)
        {
            if (dt <= 0f) { return; }
            EnsurePhysicsEngine3State();
            int last = GetPendantPointIndex();
            float anchorMoveX = anchorX - prevAnchorX;
            float anchorMoveY = anchorY - prevAnchorY;
            ropeX[0] = anchorX;
            ropeY[0] = anchorY;
            ropeOldX[0] = anchorX - anchorMoveX * Engine3AnchorVelocityTransfer;
            ropeOldY[0] = anchorY - anchorMoveY * Engine3AnchorVelocityTransfer;
            prevAnchorX = anchorX;
            prevAnchorY = anchorY;
            IntegratePhysicsEngine3Points(last, dt);
            SolvePhysicsEngine3Constraints(GetPhysicsEngine3ConstraintIterations(anchorMoveX, anchorMoveY));
            ApplyPhysicsEngine3StretchGuard();
            PinPhysicsEngine3Anchor();
            ClampPhysicsEngine3PendantExtent(last);
            ApplyPhysicsEngine3RestHorizontalStabilization(anchorMoveX, anchorMoveY, dt);
            SyncRopeDerivedVelocities(dt);
            ballX = ropeX[last];
            ballY = ropeY[last];
            velX = ropeVX[last];
            velY = ropeVY[last];
        }

        /// <summary>
        /// Runs the same Verlet step as Engine 2, but with a flat 0.9582449 damping and one gravity
        /// step shared by every particle.
        /// </summary>
        private void IntegratePhysicsEngine3Points(int pendantIndex, float dt)
        {
            float engineDamping = Math.Min(0.997f, Math.Max(0.94f, 0.9582449f));
            float gravityStep = GRAVITY * Engine3GravityScale * dt * dt;
            for (int i = 1; i < ropeX.Length; i++)
            {
                float vx = (ropeX[i] - ropeOldX[i]) * engineDamping;
                float vy = (ropeY[i] - ropeOldY[i]) * engineDamping;
                ropeOldX[i] = ropeX[i];
                ropeOldY[i] = ropeY[i];
                ropeX[i] += vx;
                ropeY[i] += vy + gravityStep;
                ClampPhysicsEngine3PointVelocity(i, pendantIndex);
            }
        }

        /// <summary>
        /// Allows at least 5 passes, and adds one for each started 26 px of anchor move beyond 24
        /// px, up to 8 more. For example, a 76 px move gives 2 extra passes.
        /// </summary>
        private int GetPhysicsEngine3ConstraintIterations(float anchorMoveX, float anchorMoveY)
        {
            int baseIterations = Math.Max(5, constraintIterations);
            float anchorMove = (float)Math.Sqrt(anchorMoveX * anchorMoveX + anchorMoveY * anchorMoveY);
            if (anchorMove > 24f)
            {
                baseIterations += Math.Min(8, (int)Math.Ceiling((anchorMove - 24f) / 26f));
            }
            return baseIterations;
        }

        /// <summary>
        /// Pins particle 0 before each pass and relaxes each segment from the anchor outward toward
        /// segmentLength. Old positions are shifted by 82% of each correction.
        /// </summary>
        private void SolvePhysicsEngine3Constraints(int iterations)
        {
            for (int p = 0; p < iterations; p++)
            {
                ropeX[0] = anchorX;
                ropeY[0] = anchorY;
                for (int i = 0; i < ropeX.Length - 1; i++)
                {
                    ApplyPhysicsEngine3DistanceConstraint(i, i + 1, segmentLength, 0.82f);
                }
            }
        }

        /// <summary>
        /// Splits the correction equally between two free particles. When a is the anchor, b takes
        /// all of it and the anchor does not move. Shifting old positions by velocityPreserve of
        /// the move decides how much of the correction turns into velocity.
        /// </summary>
        private void ApplyPhysicsEngine3DistanceConstraint(int a, int b, float targetLength, float velocityPreserve)
        {
            float dx = ropeX[b] - ropeX[a];
            float dy = ropeY[b] - ropeY[a];
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            if (distance <= 0.0001f) { return; }
            float diff = (distance - targetLength) / distance;
            float aShare = a == 0 ? 0f : 0.5f;
            float bShare = a == 0 ? 1f : 0.5f;
            float correctionX = dx * diff;
            float correctionY = dy * diff;
            if (a != 0)
            {
                float moveAX = correctionX * aShare;
                float moveAY = correctionY * aShare;
                ropeX[a] += moveAX;
                ropeY[a] += moveAY;
                ropeOldX[a] += moveAX * velocityPreserve;
                ropeOldY[a] += moveAY * velocityPreserve;
            }
            float moveBX = -correctionX * bShare;
            float moveBY = -correctionY * bShare;
            ropeX[b] += moveBX;
            ropeY[b] += moveBY;
            ropeOldX[b] += moveBX * velocityPreserve;
            ropeOldY[b] += moveBY * velocityPreserve;
        }
        #endregion PhysicsEngine3
    }
}
