/*
 * Draws a ring of small ellipses on MainCanvas and fades each one's opacity mask through a shared
 * list of alpha values, all in one storyboard that repeats forever, so a bright-to-dim band
 * appears to travel around the ring. Changes to SegmentCount, AnimationLength or
 * AnimationDirection rebuild everything through SetupSegments. Changes to Radius or SegmentRadius
 * only move or resize the existing ellipses. SetupSegments must build the alpha keys before the
 * segments, because both the segments and their animations index into that list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Cyletec.Mugen.ui
{
    /// <summary>
    /// CircularProgressBar.xaml の相互作用ロジック
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Selects the order in which the segment list is walked around the circle, which reverses
        /// the direction the band appears to travel.
        /// </summary>
        public enum Direction
        {
            Forward,
            Backward,
        };

        public CircularProgressBar()
        {

            // These are created before SetupSegments runs, because it clears and fills them.
            segments = new System.Collections.Generic.List<Ellipse>();
            opacityKeyframes = new System.Collections.Generic.List<byte>();
            storyboard = new Storyboard();
            storyboard.RepeatBehavior = RepeatBehavior.Forever;

            InitializeComponent();
            SetupSegments();
        }

        #region properties
        /// <summary>
        /// Distance from the canvas centre to each segment centre.
        /// </summary>
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public double SegmentRadius
        {
            get { return (double)GetValue(SegmentRadiusProperty); }
            set { SetValue(SegmentRadiusProperty, value); }
        }

        public uint SegmentCount
        {
            get { return (uint)GetValue(SegmentCountProperty); }
            set { SetValue(SegmentCountProperty, value); }
        }

        /// <summary>
        /// Seconds for the band to pass every alpha step once.
        /// </summary>
        public double AnimationLength
        {
            get { return (double)GetValue(AnimationLengthProperty); }
            set { SetValue(AnimationLengthProperty, value); }
        }

        public Direction AnimationDirection
        {
            get { return (Direction)GetValue(AnimationDirectionProperty); }
            set { SetValue(AnimationDirectionProperty, value); }
        }

        #region additional properties
        public static readonly DependencyProperty RadiusProperty =
           DependencyProperty.Register("Radius", typeof(double), typeof(CircularProgressBar),
               new UIPropertyMetadata(InitialRadius, (sender, e) =>
                   (sender as CircularProgressBar).SetSegmentPositions((double)e.NewValue)));

        public static readonly DependencyProperty SegmentRadiusProperty =
           DependencyProperty.Register("SegmentRadius", typeof(double), typeof(CircularProgressBar),
               new UIPropertyMetadata(InitialSegmentRadius, (sender, e) =>
                   (sender as CircularProgressBar).SetSegmentsRadius((double)e.NewValue)));

        public static readonly DependencyProperty SegmentCountProperty =
          DependencyProperty.Register("SegmentCount", typeof(uint), typeof(CircularProgressBar),
              new UIPropertyMetadata(InitialSegmentCount, (sender, e) =>
                  (sender as CircularProgressBar).SetupSegments()));

        public static readonly DependencyProperty AnimationLengthProperty =
          DependencyProperty.Register("AnimationLength", typeof(double), typeof(CircularProgressBar),
              new UIPropertyMetadata(InitialAnimLength, (sender, e) =>
                  (sender as CircularProgressBar).SetupSegments()));

        public static readonly DependencyProperty AnimationDirectionProperty =
          DependencyProperty.Register("AnimationDirection", typeof(Direction), typeof(CircularProgressBar),
              new UIPropertyMetadata(InitialAnimDirection, (sender, e) =>
                  (sender as CircularProgressBar).SetupSegments()));
        #endregion
        #endregion

        #region private methods
        private void SetSegmentsRadius(double radius)
        {
            foreach (Ellipse e in segments)
            {
                // Shifting the ellipse by minus its radius makes its Canvas Left and Top mark its
                // centre rather than its corner.
                e.RenderTransform = new TranslateTransform(-radius, -radius);
                e.Height = radius * 2;
                e.Width = radius * 2;
            }
        }

        private void SetSegmentPositions(double radius)
        {
            // Angle between neighbouring segments, for example 2π / 22 ≈ 0.286 rad with the
            // default 22 segments.
            double angle = Math.PI * 2.0 / SegmentCount;
            // Uses the canvas's explicit Width and Height, so the XAML must set them for the ring
            // to be centred.
            double originX = MainCanvas.Width * 0.5;
            double originY = MainCanvas.Height * 0.5;

            int it;
            int increment;
            int end;
            // Forward assigns the last segment to angle 0 and walks backwards, so each position
            // holds a later animation phase than the one before it.
            if (AnimationDirection == Direction.Forward)
            {
                increment = -1;
                it = segments.Count - 1;
                end = -1;
            }
            else
            {
                increment = 1;
                it = 0;
                end = segments.Count;
            }

            int i = 0;

            while (it != end)
            {
                Ellipse segment = segments[it];
                double currentAngle = angle * i;

                // Angle 0 lies on the positive x axis. Because screen y grows downward, rising
                // angles run clockwise.
                double x = originX + Math.Cos(currentAngle) * Radius;
                double y = originY + Math.Sin(currentAngle) * Radius;

                Canvas.SetLeft(segment, x);
                Canvas.SetTop(segment, y);

                it = it + increment;
                i++;
            }
        }

        private void CreateSegments()
        {
            this.segments.Clear();
            MainCanvas.Children.Clear();
            storyboard.Children.Clear();

            // Only the alpha of this colour matters to an opacity mask, and the animation keys use
            // black as well.
            Color transparentCol = System.Windows.Media.Colors.Black;

            for (int i = 0; i < SegmentCount; ++i)
            {
                Ellipse e = new Ellipse();

                segments.Add(e);
                e.SetResourceReference(FrameworkElement.StyleProperty, "CircularProgressBarSegmentStyle");

                // The starting alpha matches the first key of this segment's animation. The modulo
                // wraps when SegmentCount is odd, because the key list then holds one entry fewer;
                // for example 23 segments give 22 keys, so segment 22 reuses key 0.
                transparentCol.A = (byte)opacityKeyframes[i % opacityKeyframes.Count];
                e.OpacityMask = new SolidColorBrush(transparentCol);

                Canvas.SetLeft(e, 0);
                Canvas.SetTop(e, 0);

                e.Margin = new Thickness(0, 0, 0, 0);

                this.MainCanvas.Children.Add(e);

                ColorAnimationUsingKeyFrames anim = CreateOpacityMaskAnimation(i);
                Storyboard.SetTarget(anim, e);
                // Animates the Color of the SolidColorBrush that was set as this ellipse's
                // OpacityMask.
                Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.OpacityMask).(SolidColorBrush.Color)"));

                // Every animation starts at time zero. The segments differ only by the key index
                // they start from.
                anim.BeginTime = TimeSpan.FromSeconds(0);
                storyboard.Children.Add(anim);
            }
        }

        private void CreateAlphaKeys()
        {
            opacityKeyframes.Clear();

            // Integer division, for example 22 gives 11, so each step is 255 / 11 ≈ 23.18.
            UInt32 halfSegments = SegmentCount / 2;
            double a = 255.0 / halfSegments;

            // The first half descends, for example 255, 231, … 23. The second half rises 0, 23, …
            // 231, making one triangle-shaped cycle.
            for (int i = 0; i < halfSegments; ++i)
            {
                UInt32 val = (UInt32)(a * (halfSegments - i));
                // The Min guards against rounding pushing a value past the byte range.
                opacityKeyframes.Add((Byte)Math.Min(255u, val));
            }

            for (int i = 0; i < halfSegments; ++i)
            {
                UInt32 val = (UInt32)(a * (i));
                opacityKeyframes.Add((Byte)Math.Min(255u, val));
            }
        }

        private ColorAnimationUsingKeyFrames CreateOpacityMaskAnimation(int index)
        {
            int alphaKeyCount = opacityKeyframes.Count;

            // Time per key, for example 2.0 / 22 ≈ 0.091 s.
            double t = AnimationLength / alphaKeyCount;
            int cnt = 0;

            ColorAnimationUsingKeyFrames anim = new ColorAnimationUsingKeyFrames();

            index = index % alphaKeyCount;
            // The post-increment runs the body count + 1 times with cnt from 1 to count + 1. The
            // last key therefore lands back on the starting alpha and the repeat joins seamlessly.
            // Before the first key at time t, the animation interpolates from the mask's starting
            // alpha, which CreateSegments set to the same value.
            while (cnt++ <= alphaKeyCount)
            {
                ColorKeyFrame key = new LinearColorKeyFrame();

                key.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(t * cnt));
                key.Value = System.Windows.Media.Color.FromArgb(opacityKeyframes[index], 0, 0, 0);

                anim.KeyFrames.Add(key);

                // Each later key advances one step around the alpha cycle, wrapping to the start.
                index = (index + 1) % alphaKeyCount;
            }

            return anim;
        }
        #endregion

        #region discrded
        void SetupSegments()
        {
            // The storyboard is stopped before its children and the segments are cleared and
            // rebuilt.
            storyboard.Stop();

            CreateAlphaKeys();
            CreateSegments();

            SetSegmentsRadius(SegmentRadius);
            SetSegmentPositions(Radius);

            // Begin restarts every segment animation in phase with the newly built ring.
            storyboard.Begin();
        }
        #endregion

        #region member
        private const double InitialAnimLength = 2.0;
        private const double InitialRadius = 50.0;
        private const double InitialSegmentRadius = 3.5;
        private const Direction InitialAnimDirection = Direction.Forward;
        private const uint InitialSegmentCount = 22;

        /// <summary>
        /// Alpha values for one full fade cycle, filled by CreateAlphaKeys and read by
        /// CreateSegments and CreateOpacityMaskAnimation.
        /// </summary>
        System.Collections.Generic.List<byte> opacityKeyframes;
        /// <summary>
        /// Kept in step with MainCanvas.Children; both are cleared and refilled together.
        /// </summary>
        System.Collections.Generic.List<Ellipse> segments;
        Storyboard storyboard;
        #endregion
    }
}
