/*
 * Per-frame animation steps for the gesture demo, each called once per 3D refresh through
 * RouteActiveAnimation or, for a finished one-finger swipe, through UpdatePendingSwipe. Each
 * animate method ends the animation when the shared countdown is already zero; otherwise it
 * decrements the countdown and draws one frame from the progress so far. A one-finger swipe ends
 * differently: it parks the sphere at its end point and starts a wait, during which a matching
 * swipe-hold event can carry it on through AnimateSwipeHold. All sphere positions are measured
 * from the grid centre, ((rows-1)*cellSize/2, (columns-1)*cellSize/2).
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TrackpadModule
{
    public partial class TrackpadModel
    {
        /// <summary>
        /// Counts down the wait after a one-finger swipe, holding the sphere enlarged and cyan at
        /// the swipe's end point. Update3DGesture calls this only while no animation runs, so a
        /// hold started by BeginSwipeHold stops the count.
        /// </summary>
        private void UpdatePendingSwipe(TrackpadModel model, double cellSize)
        {
            if (_pendingSwipe == GestureAnimation.None)
                return;

            _pendingSwipeFrames--;

            // Keeps sphere at the end of the swipe while waiting for a hold
            ApplyUIFlashTransform(
                _gestureSphere1, 
                _pendingSwipePosition,
                1.1,
                Brushes.Cyan
            );

            // After SwipeHoldWaitFrames (12) passes with no matching hold event, the sphere goes
            // back to idle and the gesture text is cleared.
            if (_pendingSwipeFrames <= 0)
            {
                _pendingSwipe = GestureAnimation.None;
                _pendingSwipeFrames = 0;

                ResetGestureSpheres(model, cellSize);
                ActiveGestureText = "NONE";
            }
        }

        /// <summary>
        /// Plays tapCount pulses of 8 frames each. Example for a double tap with 16 frames: the
        /// first call leaves 15, so elapsed is 1 and the scale is 1 + 0.3*sin(π/8) ≈ 1.115. At
        /// elapsed 8 the second pulse starts at scale 1.0. At elapsed 16, 16/8 reaches 2 and the
        /// animation ends in that same call.
        /// </summary>
        private void AnimateTap(TrackpadModel model, double cellSize, int tapCount, int fingerCount)
        {
            if (_gestureAnimationFrames <= 0)
            {
                ResetGestureSpheres(model, cellSize, fingerCount);
                EndGestureAnimation();
                return;
            }

            _gestureAnimationFrames--;
            int elapsedFrames = _gestureAnimationTotalFrames - _gestureAnimationFrames;

            // Each pulse lasts eight frames
            int pulseFrames = 8;
            if (elapsedFrames / pulseFrames >= tapCount)
            {
                ResetGestureSpheres(model, cellSize, fingerCount);
                EndGestureAnimation();
                return;
            }

            // Within a pulse the position runs from 0 to 7/8, so the scale peaks at 1.3 at elapsed
            // 4 and returns to exactly 1.0 at each pulse boundary.
            double positionInPulse = (double)(elapsedFrames % pulseFrames) / (double)pulseFrames;
            double heightExpansion = 0.3 * Math.Sin(positionInPulse * Math.PI);
            double targetScale = 1.0 + heightExpansion;

            double globalCenterX = (model._histogramRows - 1) * cellSize / 2;
            double globalCenterY = (model._histogramColumns - 1) * cellSize / 2;

            if (fingerCount == 1)
            {
                _gestureSphere2.Visible = false;
                ApplyUIFlashTransform(_gestureSphere1, new Point3D(globalCenterX, globalCenterY, 0), targetScale, Brushes.LimeGreen);
            }
            else if (fingerCount == 2)
            {
                _gestureSphere2.Visible = true;
                // The two fingers sit 1.2 sphere sizes either side of the centre along Y, and both
                // pulse together.
                double offsetDist = _gestureSphereSize * 1.2;

                ApplyUIFlashTransform(_gestureSphere1, new Point3D(globalCenterX, globalCenterY - offsetDist, 0), targetScale, Brushes.LimeGreen);
                ApplyUIFlashTransform(_gestureSphere2, new Point3D(globalCenterX, globalCenterY + offsetDist, 0), targetScale, Brushes.LimeGreen);
            }
        }

        /// <summary>
        /// Holds the sphere or spheres steady at 1.15x in orange for the whole countdown (18 frames
        /// for either press and hold), then resets on the next call.
        /// </summary>
        private void AnimatePressAndHold(TrackpadModel model, double cellSize, int fingerCount)
        {
            if (_gestureAnimationFrames <= 0)
            {
                ResetGestureSpheres(model, cellSize, fingerCount);
                EndGestureAnimation();
                return;
            }

            _gestureAnimationFrames--;
            double holdScale = 1.15;

            double globalCenterX = (model._histogramRows - 1) * cellSize / 2;
            double globalCenterY = (model._histogramColumns - 1) * cellSize / 2;

            if (fingerCount == 1)
            {
                _gestureSphere2.Visible = false;
                ApplyUIFlashTransform(
                    _gestureSphere1,
                    new Point3D(globalCenterX, globalCenterY, 0),
                    holdScale,
                    Brushes.Orange
                );
            }
            else if (fingerCount == 2)
            {
                double offsetDist = _gestureSphereSize * 1.2;

                _gestureSphere2.Visible = true;
                ApplyUIFlashTransform(
                    _gestureSphere1,
                    new Point3D(globalCenterX, globalCenterY - offsetDist, 0),
                    holdScale,
                    Brushes.Orange
                );
                ApplyUIFlashTransform(
                    _gestureSphere2,
                    new Point3D(globalCenterX, globalCenterY + offsetDist, 0),
                    holdScale,
                    Brushes.Orange
                );
            }
        }

        /// <summary>
        /// Draws a flattened purple disc that breathes in XY. It sets Center and a non-uniform
        /// ScaleTransform3D itself, because ApplyUIFlashTransform only scales uniformly.
        /// </summary>
        private void AnimatePalm(TrackpadModel model, double cellSize)
        {
            if (_gestureAnimationFrames <= 0)
            {
                ResetGestureSpheres(model, cellSize, 5);
                EndGestureAnimation();
                return;
            }

            _gestureAnimationFrames--;

            // Gentle pulsing: sine wave between 0 and 1, mapped to scale range 2.5–2.65
            double pulse = 0.5 + 0.5 * Math.Sin(_gestureAnimationFrames * 0.2);

            // Example: after the first decrement of an 18-frame palm, 17 frames remain, so pulse =
            // 0.5 + 0.5*sin(3.4) ≈ 0.372 and xyScale ≈ 2.556.
            double xyScale = 2.5 + 0.15 * pulse; // 2.5–2.65

            // Z stays fixed, flat sphere
            double zScale = 0.35;
            // With size 1 the centre sits at 0.175 + 0.05 = 0.225. A sphere of radius 0.5 squashed
            // by 0.35 then has its bottom at 0.05.
            double restingHeight = _gestureSphereSize * zScale / 2;

            double globalCenterX = (model._histogramRows - 1) * cellSize / 2;
            double globalCenterY = (model._histogramColumns - 1) * cellSize / 2;

            _gestureSphere2.Visible = false;

            _gestureSphere1.Center = new Point3D(
                globalCenterX,
                globalCenterY,
                restingHeight + 0.05  // 0.05 above the floor
            );

            _gestureSphere1.Transform = new ScaleTransform3D(
                xyScale, xyScale, zScale,              // scale factors (x, y, z)
                _gestureSphere1.Center.X,            // pivot stays at centre
                _gestureSphere1.Center.Y,
                _gestureSphere1.Center.Z
            );

            _gestureSphere1.Fill = Brushes.MediumPurple;
            _gestureSphere1.Visible = true;
        }

        /// <summary>
        /// Slides the sphere or spheres from the grid centre along (dirX, dirY), out to a quarter
        /// of the smaller grid side. Example: 10 rows, 20 columns and cell 1 give maxOffset 2.5.
        /// With 8 frames, the first call leaves 7, giving progress 0.125 and offset 0.3125; the
        /// eighth call reaches 2.5.
        /// </summary>
        private void AnimateMovement(TrackpadModel model, double cellSize, double dirX, double dirY, int fingerCount, bool isHold)
        {
            double globalCenterX = (model._histogramRows - 1) * cellSize / 2;
            double globalCenterY = (model._histogramColumns - 1) * cellSize / 2;
            double maxOffset = Math.Min(model._histogramRows, model._histogramColumns) * cellSize * 0.25;

            if (_gestureAnimationFrames <= 0)
            {
                // Once finished , start the pending value for the one finger swipe
                if (fingerCount == 1 && !isHold)
                {
                    Point3D endPosition = new Point3D(globalCenterX + dirX * maxOffset, globalCenterY + dirY * maxOffset, 0);

                    _pendingSwipePosition = endPosition;
                    // _pendingSwipe takes the swipe's own enum value, so ProcessSwipeHold can
                    // match the hold to the same direction.
                    _pendingSwipe = _gestureAnimation;
                    _pendingSwipeFrames = SwipeHoldWaitFrames;

                    ApplyUIFlashTransform(_gestureSphere1, endPosition, 1.1, Brushes.Cyan);
                    _gestureSphere2.Visible = false;
                    // Clears the animation without calling EndGestureAnimation, so
                    // ActiveGestureText keeps the swipe name during the hold wait.
                    _gestureAnimation = GestureAnimation.None;
                    _gestureAnimationFrames = 0;
                    _gestureAnimationTotalFrames = 0;

                    return;
                }

                // Two-finger movements go straight back to idle; they never wait for a hold.
                ResetGestureSpheres(model, cellSize, fingerCount);
                EndGestureAnimation();
                return;
            }

            _gestureAnimationFrames--;

            // Calculate normalized progress (0 to 1) based on remaining frames
            double normalizedProgress = 1.0 - ((double)_gestureAnimationFrames / (double)_gestureAnimationTotalFrames);
            normalizedProgress = Math.Max(0, Math.Min(1, normalizedProgress));

            // Offset grows linearly with progress, so the sphere moves an equal step on each
            // frame.
            double currentOffset = normalizedProgress * maxOffset;
            double centerX = globalCenterX + dirX * currentOffset;
            double centerY = globalCenterY + dirY * currentOffset;

            // One finger uses DeepSkyBlue only for hold movement; two-finger movement below is
            // always DeepSkyBlue.
            Brush gestureColour = isHold ? Brushes.DeepSkyBlue : Brushes.Cyan;

            if (fingerCount == 1)
            {
                ApplyUIFlashTransform(_gestureSphere1, new Point3D(centerX, centerY, 0), 1.1, gestureColour);
                _gestureSphere2.Visible = false;
            }
            else if (fingerCount == 2)
            {
                double objectDist = _gestureSphereSize * 1.2;
                // (-dirY, dirX) is the direction turned 90 degrees, so the two spheres travel side
                // by side, 1.2 sizes from the path. For a vertical scroll with direction (1, 0)
                // they spread along Y.
                double offsetX = -dirY;
                double offsetY = dirX;

                Point3D pos1 = new Point3D(centerX + (offsetX * objectDist), centerY + (offsetY * objectDist), 0);
                Point3D pos2 = new Point3D(centerX - (offsetX * objectDist), centerY - (offsetY * objectDist), 0);

                _gestureSphere2.Visible = true;
                ApplyUIFlashTransform(_gestureSphere1, pos1, 1.1, Brushes.DeepSkyBlue);
                ApplyUIFlashTransform(_gestureSphere2, pos2, 1.1, Brushes.DeepSkyBlue);
            }
        }

        /// <summary>
        /// Keeps the sphere enlarged and orange at the parked swipe end for SwipeHoldFrames (18)
        /// calls, then clears the pending swipe and goes back to idle.
        /// </summary>
        private void AnimateSwipeHold(TrackpadModel model, double cellSize, GestureAnimation gesture)
        {
            if (_gestureAnimationFrames <= 0)
            {
                ResetGestureSpheres(model, cellSize);
                _pendingSwipe = GestureAnimation.None;
                _pendingSwipeFrames = 0;
                EndGestureAnimation();
                return;
            }

            _gestureAnimationFrames--;
            double holdScale = 1.15;

            ApplyUIFlashTransform(
                _gestureSphere1,
                _pendingSwipePosition,
                holdScale,
                Brushes.Orange
            );
            _gestureSphere2.Visible = false;
        }

        /// <summary>
        /// Pulses one purple sphere up to 2x for zoom in, or down to 0.5x for zoom out, and back
        /// again over the countdown.
        /// </summary>
        private void AnimateZoom(TrackpadModel model, double cellSize, bool zoomIn)
        {
            if (_gestureAnimationFrames <= 0)
            {
                ResetGestureSpheres(model, cellSize);
                EndGestureAnimation();
                return;
            }

            _gestureAnimationFrames--;

            double normalizedProgress = 1.0 - ((double)_gestureAnimationFrames / (double)_gestureAnimationTotalFrames);
            // Rise to 1 at the midpoint and fall back to 0, then smooth the curve
            double screenPinchValue = normalizedProgress < 0.5 ? normalizedProgress * 2.0 : (1.0 - normalizedProgress) * 2.0;
            // Smoothstep s*s*(3 - 2s) eases both ends. Example with 8 frames: the first call has
            // progress 0.125, so s = 0.25, eased to 0.15625, giving a zoom-in scale of about
            // 1.156. The midpoint reaches 2.0 or 0.5, and the last call returns to 1.0.
            screenPinchValue = screenPinchValue * screenPinchValue * (3.0 - 2.0 * screenPinchValue);

            double globalCenterX = (model._histogramRows - 1) * cellSize / 2;
            double globalCenterY = (model._histogramColumns - 1) * cellSize / 2;

            Point3D pos1 = new Point3D(globalCenterX, globalCenterY, 0);

            double targetScale;

            if (zoomIn)
            {
                targetScale = 1.0 + (1.0 * screenPinchValue); // Expands up to 2.0x
            }
            else
            {
                targetScale = 1.0 - (0.5 * screenPinchValue); // Shrinks down to 0.5x
            }

            ApplyUIFlashTransform(_gestureSphere1, pos1, targetScale, Brushes.MediumPurple);
            _gestureSphere2.Visible = false; // Keep the second sphere invisible
        }
    }
}
