// Stand-in for Wpf.Ui.Controls.ProgressRing (package WPF-UI, not served here): a ring whose arc shows
// Progress (0..100); while IsIndeterminate the arc is a fixed quarter.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Wpf.Ui.Controls
{
    public class ProgressRing : Control
    {
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(
            nameof(Progress), typeof(double), typeof(ProgressRing),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(
            nameof(IsIndeterminate), typeof(bool), typeof(ProgressRing),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public ProgressRing()
        {
            Width = 48;
            Height = 48;
            Foreground = Brushes.White;
        }

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public bool IsIndeterminate
        {
            get => (bool)GetValue(IsIndeterminateProperty);
            set => SetValue(IsIndeterminateProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = Math.Min(ActualWidth, ActualHeight);
            if (size <= 4)
                return;

            var pen = new Pen(Foreground, 4);
            var radius = size / 2 - 2;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            // An indeterminate ring is a still quarter arc in this stub, while WPF-UI's
            // ProgressRing animates it.
            var fraction = IsIndeterminate ? 0.25 : Math.Max(0.0, Math.Min(100.0, Progress)) / 100.0;
            if (fraction >= 1.0)
            {
                drawingContext.DrawEllipse(null, pen, center, radius, radius);
                return;
            }
            if (fraction <= 0.0)
                return;

            var angle = fraction * 2 * Math.PI;
            var start = new Point(center.X, center.Y - radius);
            var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
            var figure = new PathFigure { StartPoint = start };
            figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
