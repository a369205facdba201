/*
 * Draws a horizontal row of step circles joined by lines, each styled by whether its step is done,
 * current or still ahead. Setting StepMax or StepCurrent rebuilds every shape through
 * SetupSegments, which creates the shapes, sizes them and then places them. Separation only moves
 * the existing shapes, and SegmentRadius only resizes them. The ellipse and connector lists hold
 * the same shapes that sit in MainCanvas, in step order, and the positioning code relies on there
 * being StepMax ellipses and one fewer connectors.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Cyletec.Mugen.ui
{
    /// <summary>
    /// Interaction logic for ProgressStepBar.xaml
    /// </summary>
    public partial class ProgressStepBar : UserControl
    {
        public static readonly DependencyProperty SeparationProperty = DependencyProperty.Register(
            "Separation", typeof(double), typeof(ProgressStepBar), new UIPropertyMetadata(ProgressStepBar.InitialSeparation,
                new System.Windows.PropertyChangedCallback((sender, e)=>
                    {
                        (sender as ProgressStepBar).SetSegmentPositions();
                    })));
        /// <summary>
        /// Only the circle sizes are updated here; margins and connector ends are recomputed the
        /// next time SetSegmentPositions runs.
        /// </summary>
        public static readonly DependencyProperty SegmentRadiusProperty = DependencyProperty.Register(
            "SegmentRadius", typeof(double), typeof(ProgressStepBar), new UIPropertyMetadata(ProgressStepBar.InitialSegmentRadius,
                new System.Windows.PropertyChangedCallback((sender, e) =>
                {
                    (sender as ProgressStepBar).SetSegmentsRadius((double)e.NewValue);
                })));
        /// <summary>
        /// A change to either step property discards and rebuilds all shapes, because the number of
        /// shapes and their styles depend on these values.
        /// </summary>
        public static readonly DependencyProperty StepMaxProperty = DependencyProperty.Register(
            "StepMax", typeof(uint), typeof(ProgressStepBar), new UIPropertyMetadata(ProgressStepBar.InitialStepMax,
                new System.Windows.PropertyChangedCallback((sender, e) =>
                {
                    (sender as ProgressStepBar).SetupSegments();
                })));
        public static readonly DependencyProperty StepCurrentProperty = DependencyProperty.Register(
            "StepCurrent", typeof(uint), typeof(ProgressStepBar), new UIPropertyMetadata(ProgressStepBar.InitialStepCurrent,
                new System.Windows.PropertyChangedCallback((sender, e) =>
                {
                    (sender as ProgressStepBar).SetupSegments();
                })));

        private const double InitialSeparation = 75.0;
        private const uint InitialStepMax = 5;
        private const uint InitialStepCurrent = 1;
        private const double InitialSegmentRadius = 20.0;
        
        /// <summary>
        /// Index i - 1 in each list belongs to step i; the connector at that index joins step i to
        /// step i + 1.
        /// </summary>
        private List<Ellipse> stepEllipses;
        private List<Line> stepConnectors;

        public ProgressStepBar()
        {
            // SetupSegments needs the lists and also MainCanvas, which exists only after
            // InitializeComponent, so this order must stay.
            stepEllipses = new List<Ellipse>();
            stepConnectors = new List<Line>();
            InitializeComponent();
            SetupSegments();
        }

        public double Separation
        {
            get { return (double)GetValue(SeparationProperty); }
            set { SetValue(SeparationProperty, value); }
        }

        public double SegmentRadius
        {
            get { return (double)GetValue(SegmentRadiusProperty); }
            set { SetValue(SegmentRadiusProperty, value); }
        }

        public uint StepMax
        {
            get { return (uint)GetValue(StepMaxProperty); }
            set { SetValue(StepMaxProperty, value); }
        }

        public uint StepCurrent
        {
            get { return (uint)GetValue(StepCurrentProperty); }
            set { SetValue(StepCurrentProperty, value); }
        }

        private void SetupSegments()
        {
            CreateSegments();
            SetSegmentsRadius(SegmentRadius);
            SetSegmentPositions();
        }

        private void SetSegmentsRadius(double radius)
        {
            // Adjust segments radii
            foreach (Ellipse segment in stepEllipses)
            {
                // Shifting by the radius puts the circle's centre, not its corner, at the
                // Canvas.Left and Canvas.Top set later, so positions and connector ends can be
                // worked out from centres.
                segment.RenderTransform = new TranslateTransform(-radius, -radius);
                segment.Height = radius * 2;
                segment.Width = radius * 2;
            }
        }

        private void SetSegmentPositions()
        {
            // Margins for first and last steps
            double margin = SegmentRadius * 3; // Segments get 2x added to width/height for selection, compensate with this
            // Example with the defaults (radius 20, separation 75, five steps): margin 60, width
            // 120 + 75 * 4 = 420, height 60 and vertical centre 30. Step centres fall at 60, 135,
            // 210, 285 and 360, which leaves 60 units after the last one.
            MainCanvas.Width = margin * 2 + Separation * (stepEllipses.Count - 1);
            MainCanvas.Height = SegmentRadius * 3;

            double verticalCenter = MainCanvas.Height * 0.5;
            // The loop indexes the lists by StepMax, so it relies on CreateSegments having run for
            // the current StepMax; a StepMax change always rebuilds the shapes before they are
            // repositioned.
            for (uint i = 1; i <= StepMax; ++i)
            {
                // Set left and top can only evaluate if the child is in the canvas
                Ellipse currentEllipse = stepEllipses[(int)i -1];
                double left = margin + Separation * ((double)i - 1);
                double top = verticalCenter;
                Canvas.SetLeft(currentEllipse, left);
                Canvas.SetTop(currentEllipse, top);

                // Move connectors too
                if (i < StepMax)
                {
                    Line currentConnector = stepConnectors[(int)i - 1];
                    currentConnector.Y1 = top;
                    currentConnector.Y2 = top;
                    // Each connector runs from the right edge of this circle to the left edge of
                    // the next; for step 1 with the defaults, that is from 80 to 115.
                    currentConnector.X1 = left + SegmentRadius;
                    currentConnector.X2 = left + Separation - SegmentRadius;
                }
            }
            MainCanvas.Width = (margin * 2) + (Separation * (stepEllipses.Count - 1));
        }

        private void CreateSegments()
        {
            // Remove existing objects
            stepEllipses.Clear();
            stepConnectors.Clear();
            // The old shapes were added both to the lists and to the canvas, so clearing the
            // canvas too removes them from view.
            MainCanvas.Children.Clear();

            for (uint i = 1; i <= StepMax; ++i)
            {
                // Create segments ..
                Ellipse newStepShape = new Ellipse();
                // With StepCurrent 3 of 5, steps 1 and 2 get the completed style, step 3 the
                // selected style and steps 4 and 5 the plain one. StepCurrent 0 leaves all steps
                // plain, and a value above StepMax marks all of them completed.
                stepEllipses.Add(newStepShape);

                // Decide color based on current state
                if (StepCurrent > i) // Only if this step's id is smaler than current
                {
                    // Styles are set by resource reference, so they are looked up by key at run
                    // time and follow later changes to those resources.
                    newStepShape.SetResourceReference(Ellipse.StyleProperty, "ProgressStepBarCompletedStyle");
                }
                else if (StepCurrent == i) // Only at the exact number
                {
                    newStepShape.SetResourceReference(Ellipse.StyleProperty, "ProgressStepBarSelectedStyle");
                }
                else // Only if this step's id is greater than current
                {
                    newStepShape.SetResourceReference(Ellipse.StyleProperty, "ProgressStepBarStyle");
                }

                // ... everything has to be in a canvas for positioning
                Canvas.SetLeft(newStepShape, 0);
                Canvas.SetTop(newStepShape, 0);
                newStepShape.Margin = new Thickness(0, 0, 0, 0);
                MainCanvas.Children.Add(newStepShape);

                // Create connection to next step (if any)
                if (i < StepMax)
                {
                    Line newStepConnection = new Line();
                    newStepConnection.SetResourceReference(Line.StyleProperty, "ProgressStepConnectorStyle");
                    // A negative z-index draws the line behind the circles, so its ends can touch
                    // them without covering them.
                    Panel.SetZIndex(newStepConnection, -1);

                    stepConnectors.Add(newStepConnection);
                    MainCanvas.Children.Add(newStepConnection);
                }
            }
        }
    }
}
