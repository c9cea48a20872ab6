// Stand-in for the HelixToolkit.Wpf package, which NuGet does not serve here. Only the members
// that the program calls, written from its callers, on WPF's own Media3D. There is no camera
// orbit or zoom: the program sets the camera itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    /// <summary>A control that hosts one Viewport3D filling its whole area.</summary>
    public class HelixViewport3D : Control
    {
        public HelixViewport3D()
        {
            Viewport = new Viewport3D
            {
                Camera = new PerspectiveCamera(
                    new Point3D(0, 0, 10), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 45)
            };
            AddVisualChild(Viewport);
        }

        public Viewport3D Viewport { get; }

        public Visual3DCollection Children => Viewport.Children;

        public ProjectionCamera Camera
        {
            get => Viewport.Camera as ProjectionCamera;
            set => Viewport.Camera = value;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException(nameof(index));
            return Viewport;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Viewport.Measure(constraint);
            return Viewport.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Viewport.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        // Fills the area so that mouse events also arrive where no 3D model is drawn.
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }
    }

    /// <summary>An ambient light and one directional light.</summary>
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            var lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(200, 200, 200), new Vector3D(-1, -1, -2)));
            Content = lights;
        }
    }

    /// <summary>
    /// A visual whose Content is one GeometryModel3D, rebuilt whenever a property changes.
    /// When Visible is false there is no Content, so nothing is drawn or hit.
    /// </summary>
    public abstract class MeshElement3D : ModelVisual3D
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(MeshElement3D), new PropertyMetadata(null, GeometryChanged));

        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
            nameof(Visible), typeof(bool), typeof(MeshElement3D), new PropertyMetadata(true, GeometryChanged));

        protected MeshElement3D()
        {
            UpdateModel();
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }

        protected static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeshElement3D)d).UpdateModel();
        }

        protected abstract MeshGeometry3D Tessellate();

        private void UpdateModel()
        {
            if (!Visible)
            {
                Content = null;
                return;
            }
            Content = new GeometryModel3D(Tessellate(), new DiffuseMaterial(Fill));
        }
    }

    /// <summary>A box: Length along X, Width along Y, Height along Z, around Center.</summary>
    public class BoxVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(
            nameof(Center), typeof(Point3D), typeof(BoxVisual3D), new PropertyMetadata(new Point3D(), GeometryChanged));

        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register(
            nameof(Length), typeof(double), typeof(BoxVisual3D), new PropertyMetadata(1.0, GeometryChanged));

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
            nameof(Width), typeof(double), typeof(BoxVisual3D), new PropertyMetadata(1.0, GeometryChanged));

        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(
            nameof(Height), typeof(double), typeof(BoxVisual3D), new PropertyMetadata(1.0, GeometryChanged));

        public Point3D Center
        {
            get => (Point3D)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        public double Length
        {
            get => (double)GetValue(LengthProperty);
            set => SetValue(LengthProperty, value);
        }

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public double Height
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        protected override MeshGeometry3D Tessellate()
        {
            var mesh = new MeshGeometry3D();
            var x = new Vector3D(Length / 2, 0, 0);
            var y = new Vector3D(0, Width / 2, 0);
            var z = new Vector3D(0, 0, Height / 2);
            // Each face: its centre, its outward normal, and two half-edges a, b with a x b
            // along the normal, so the triangles wind counter-clockwise seen from outside.
            AddFace(mesh, Center + x, new Vector3D(1, 0, 0), y, z);
            AddFace(mesh, Center - x, new Vector3D(-1, 0, 0), z, y);
            AddFace(mesh, Center + y, new Vector3D(0, 1, 0), z, x);
            AddFace(mesh, Center - y, new Vector3D(0, -1, 0), x, z);
            AddFace(mesh, Center + z, new Vector3D(0, 0, 1), x, y);
            AddFace(mesh, Center - z, new Vector3D(0, 0, -1), y, x);
            mesh.Freeze();
            return mesh;
        }

        private static void AddFace(MeshGeometry3D mesh, Point3D center, Vector3D normal, Vector3D a, Vector3D b)
        {
            int first = mesh.Positions.Count;
            mesh.Positions.Add(center - a - b);
            mesh.Positions.Add(center + a - b);
            mesh.Positions.Add(center + a + b);
            mesh.Positions.Add(center - a + b);
            for (int i = 0; i < 4; i++)
                mesh.Normals.Add(normal);
            foreach (int i in new[] { 0, 1, 2, 0, 2, 3 })
                mesh.TriangleIndices.Add(first + i);
        }
    }

    /// <summary>A UV sphere of the given Radius around Center, with its poles on the Z axis.</summary>
    public class SphereVisual3D : MeshElement3D
    {
        private const int ThetaDiv = 24;
        private const int PhiDiv = 12;

        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(
            nameof(Center), typeof(Point3D), typeof(SphereVisual3D), new PropertyMetadata(new Point3D(), GeometryChanged));

        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            nameof(Radius), typeof(double), typeof(SphereVisual3D), new PropertyMetadata(1.0, GeometryChanged));

        public Point3D Center
        {
            get => (Point3D)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        protected override MeshGeometry3D Tessellate()
        {
            var mesh = new MeshGeometry3D();
            for (int i = 0; i <= PhiDiv; i++)
            {
                double phi = Math.PI * i / PhiDiv;
                for (int j = 0; j <= ThetaDiv; j++)
                {
                    double theta = 2 * Math.PI * j / ThetaDiv;
                    var normal = new Vector3D(Math.Sin(phi) * Math.Cos(theta), Math.Sin(phi) * Math.Sin(theta), Math.Cos(phi));
                    mesh.Positions.Add(Center + Radius * normal);
                    mesh.Normals.Add(normal);
                }
            }
            // Row i runs from the top (+Z) down; j runs counter-clockwise around Z. The triangles
            // that would collapse to a line at the poles are left out.
            for (int i = 0; i < PhiDiv; i++)
            {
                for (int j = 0; j < ThetaDiv; j++)
                {
                    int topLeft = i * (ThetaDiv + 1) + j;
                    int bottomLeft = topLeft + ThetaDiv + 1;
                    if (i != PhiDiv - 1)
                        AddTriangle(mesh, topLeft, bottomLeft, bottomLeft + 1);
                    if (i != 0)
                        AddTriangle(mesh, topLeft, bottomLeft + 1, topLeft + 1);
                }
            }
            mesh.Freeze();
            return mesh;
        }

        private static void AddTriangle(MeshGeometry3D mesh, int a, int b, int c)
        {
            mesh.TriangleIndices.Add(a);
            mesh.TriangleIndices.Add(b);
            mesh.TriangleIndices.Add(c);
        }
    }

    public static class Viewport3DHelper
    {
        /// <summary>One mesh hit: the visual that was hit and its distance from the camera.</summary>
        public class HitResult
        {
            public Visual3D Visual { get; set; }
            public double Distance { get; set; }
        }

        /// <summary>All mesh hits under a point of the viewport, nearest first.</summary>
        public static IList<HitResult> FindHits(this Viewport3D viewport, Point position, HitTestFilterCallback filter = null)
        {
            var hits = new List<HitResult>();
            VisualTreeHelper.HitTest(
                viewport,
                filter,
                result =>
                {
                    if (result is RayMeshGeometry3DHitTestResult meshHit)
                        hits.Add(new HitResult { Visual = meshHit.VisualHit, Distance = meshHit.DistanceToRayOrigin });
                    return HitTestResultBehavior.Continue;
                },
                new PointHitTestParameters(position));
            return hits.OrderBy(h => h.Distance).ToList();
        }
    }
}
