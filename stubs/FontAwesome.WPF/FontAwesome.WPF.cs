// Stand-in for FontAwesome.WPF, which NuGet does not serve here. Only the members that the program
// uses, written from its callers: the icon it names, drawn as a plain shape.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>
    /// This stub defines only Spinner, unlike FontAwesome.WPF, whose enum lists every icon.
    /// </summary>
    public enum FontAwesomeIcon
    {
        Spinner
    }

    /// <summary>
    /// Draws its icon as an open ring (Spinner) and turns it round once a second while Spin is true.
    /// </summary>
    public class ImageAwesome : Control
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(FontAwesomeIcon), typeof(ImageAwesome),
            new FrameworkPropertyMetadata(FontAwesomeIcon.Spinner, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SpinProperty = DependencyProperty.Register(
            "Spin", typeof(bool), typeof(ImageAwesome), new PropertyMetadata(false, (d, e) => ((ImageAwesome)d).UpdateSpin()));

        private readonly RotateTransform rotation = new RotateTransform();

        public ImageAwesome()
        {
            RenderTransform = rotation;
            RenderTransformOrigin = new Point(0.5, 0.5);
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        private void UpdateSpin()
        {
            var turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever };
            rotation.BeginAnimation(RotateTransform.AngleProperty, Spin ? turn : null);
        }

        /// <summary>
        /// Icon is ignored here, so this always draws an open ring, unlike FontAwesome.WPF, which
        /// draws the glyph of the chosen icon.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double size = Math.Min(ActualWidth, ActualHeight);
            if (size <= 0)
                return;
            double radius = size * 0.4;
            double gap = 45;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            Point At(double degrees) => new Point(center.X + radius * Math.Cos(degrees * Math.PI / 180), center.Y + radius * Math.Sin(degrees * Math.PI / 180));
            var figure = new PathFigure { StartPoint = At(gap) };
            figure.Segments.Add(new ArcSegment(At(360), new Size(radius, radius), 0, 360 - gap > 180, SweepDirection.Clockwise, true));
            var pen = new Pen(Foreground ?? Brushes.Black, size * 0.12);
            drawingContext.DrawGeometry(null, pen, new PathGeometry(new[] { figure }));
        }
    }
}
