/*
 * Holds the shared state for the 3D gesture demo: two sphere visuals, the active animation with
 * its remaining and total frame counts, and a finished one-finger swipe that may still become a
 * hold. StartGestureAnimation and BeginSwipeHold load this state. The per-frame animate methods
 * use it up. EndGestureAnimation and ResetGestureSpheres return the demo to one grey sphere at the
 * grid centre.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using CommonModule;

namespace TrackpadModule
{
    public partial class TrackpadModel
    {
        /// <summary>
        /// Both spheres are dereferenced without null checks, so they must be assigned before any
        /// gesture method runs.
        /// </summary>
        public SphereVisual3D _gestureSphere1;
        public SphereVisual3D _gestureSphere2;
        public double _gestureSphereSize;

        private enum GestureAnimation { None, SingleTap, DoubleTap, TripleTap, PressAndHold, Palm, SwipeXPlus, SwipeXMinus, SwipeYPlus, SwipeYMinus, SwipeHoldXPlus, SwipeHoldXMinus, SwipeHoldYPlus, SwipeHoldYMinus, TwoFingerSingleTap, TwoFingerDoubleTap, TwoFingerTripleTap, TwoFingerPressAndHold, VerticalScroll, HorizontalScroll, ZoomIn, ZoomOut }
        private int _singleTapAnimationFrames = 0;
        private GestureAnimation _gestureAnimation = GestureAnimation.None;
        private int _gestureAnimationFrames = 0;
        private int _gestureAnimationTotalFrames = 0;
        /// <summary>
        /// Records which one-finger swipe just finished, so that a swipe-hold event for the same
        /// direction can continue from _pendingSwipePosition.
        /// </summary>
        private GestureAnimation _pendingSwipe = GestureAnimation.None;
        private int _pendingSwipeFrames = 0;
        private Point3D _pendingSwipePosition;
        private const int TapPulseFrames = 4;
        private const int SwipeFrames = 8;
        private const int SwipeHoldFrames = 18;
        private const int SwipeHoldWaitFrames = 12;

        #region Helper Methods

        /// <summary>
        /// Starting any gesture cancels a pending swipe, so a hold event that arrives later no
        /// longer matches. The total is kept so that progress can be computed as 1 -
        /// remaining/total.
        /// </summary>
        private void StartGestureAnimation(GestureAnimation animation, int frames)
        {
            _pendingSwipe = GestureAnimation.None;
            _pendingSwipeFrames = 0;

            // Start animation
            _gestureAnimation = animation;
            _gestureAnimationFrames = frames;
            _gestureAnimationTotalFrames = frames; // Store total for normalization
        }

        /// <summary>
        /// Leaves _pendingSwipe set, because AnimateSwipeHold keeps drawing at
        /// _pendingSwipePosition and clears the pending swipe itself when the hold ends.
        /// </summary>
        private void BeginSwipeHold(GestureAnimation holdAnimation, string gestureText)
        {
            ActiveGestureText = gestureText;
            _gestureAnimation = holdAnimation;
            _gestureAnimationFrames = SwipeHoldFrames;
            _gestureAnimationTotalFrames = SwipeHoldFrames;
            _pendingSwipeFrames = 0;
        }

        private void EndGestureAnimation()
        {
            _gestureAnimation = GestureAnimation.None;
            _gestureAnimationFrames = 0;
            _gestureAnimationTotalFrames = 0;
            ActiveGestureText = "NONE";
        }

        /// <summary>
        /// Scales about the sphere's own centre, placed at Z = r*scale + r. For a sphere of radius
        /// r, the bottom stays at r: size 1 and scale 1.3 give centre 1.15 and bottom 1.15 - 0.65 =
        /// 0.5.
        /// </summary>
        private void ApplyUIFlashTransform(SphereVisual3D sphere, Point3D baseXYPosition, double uniformScale, System.Windows.Media.Brush color)
        {
            double restingRadius = _gestureSphereSize / 2.0;

            double insideFacingRadius = restingRadius;

            // Keep the bottom of the sphere pinned while the sphere flashes.
            double scaledSphereCentreZ = (restingRadius * uniformScale) + insideFacingRadius;
            Point3D scaledCenter = new Point3D(baseXYPosition.X, baseXYPosition.Y, scaledSphereCentreZ);
            sphere.Center = scaledCenter;
            sphere.Transform = new ScaleTransform3D(uniformScale, uniformScale, uniformScale, scaledCenter.X, scaledCenter.Y, scaledCenter.Z);
            sphere.Fill = color;
            sphere.Visible = true;
        }

        /// <summary>
        /// X uses the row count and Y the column count, which matches how the bars are placed.
        /// Clearing the transforms first drops the palm's non-uniform scale.
        /// </summary>
        private void ResetGestureSpheres(TrackpadModel model, double cellSize, int fingerCount = 1)
        {
            double globalCenterX = (model._histogramRows - 1) * cellSize / 2;
            double globalCenterY = (model._histogramColumns - 1) * cellSize / 2;

            // Reset any existing pending transforms
            _gestureSphere1.Transform = Transform3D.Identity;
            _gestureSphere2.Transform = Transform3D.Identity;

            ApplyUIFlashTransform(
                _gestureSphere1,
                new Point3D(globalCenterX, globalCenterY, 0),
                1.0,
                Brushes.DarkGray
            );
            _gestureSphere1.Visible = true;
            _gestureSphere2.Visible = false;
        }

        #endregion
    }
}
