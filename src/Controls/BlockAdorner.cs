/*
 * Draws a semi-transparent orange outline over an adorned element. A Border gets a square or
 * rounded frame along its bounds, a Path gets its own geometry stroked, and other elements get
 * nothing. OnRender builds one pen from Foreground and Thickness. For rounded borders it calls the
 * DrawRoundedRectangle extension, which strokes four straight edges and four quarter arcs through
 * DrawArc.
 */
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SignalStudio.Controls
{
    public class BlockAdorner : Adorner
    {
        public double Thickness { get; set; }
        public Brush Foreground { get; set; }

        public BlockAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            Thickness = 5;
            // Brushes.Orange is frozen, so it must be cloned before Opacity can be set on it.
            Foreground = Brushes.Orange.Clone();
            Foreground.Opacity = 0.8;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(Foreground, Thickness);
            double w = this.Thickness / 2.0;
            bool includeThickness = true;

            if (AdornedElement is Border)
            {
                CornerRadius corner = (CornerRadius)AdornedElement.GetValue(Border.CornerRadiusProperty);
                // Only the TopRight corner radius is read, and it is used for all four corners.
                double r = corner.TopRight;
                if (r != 0)
                {
                    if (includeThickness)
                    {
                        // The stroke is centred on the adorner bounds, so half of the pen width
                        // lies inside the element.
                        drawingContext.DrawRoundedRectangle(pen, r, this.ActualWidth, this.ActualHeight);
                    }
                    else
                    {
                        // Grows the radius by w and the rectangle by w on each side, so the inner
                        // edge of the stroke lands on the element bounds.
                        r += w;
                        drawingContext.DrawRoundedRectangle(Brushes.Transparent, pen,
                            new Rect(new Point(-w, -w), new Point(this.ActualWidth + w, this.ActualHeight + w)),
                            r, r);
                    }
                }
                else
                {
                    if (includeThickness)
                    {    //Top
                        // Each edge starts w before its corner and stops w short of the next one.
                        // With the pen's default flat caps, every corner square is painted by
                        // exactly one line, so the 0.8 opacity shows no darker overlap. For
                        // example, with Thickness 5 the top edge runs from (-2.5, 0) to
                        // (ActualWidth - 2.5, 0).
                        drawingContext.DrawLine(pen, new Point(-w, 0), new Point(this.ActualWidth - w, 0));
                        //Right
                        drawingContext.DrawLine(pen, new Point(this.ActualWidth, -w),
                            new Point(this.ActualWidth, this.ActualHeight - w));
                        //Bottom
                        drawingContext.DrawLine(pen, new Point(this.ActualWidth + w, this.ActualHeight), new Point(w, this.ActualHeight));
                        //Left
                        drawingContext.DrawLine(pen, new Point(0, this.ActualHeight + w), new Point(0, w));
                    }
                    else
                    {   //Top
                        // Lines sit w outside the bounds and run a full Thickness past each
                        // corner, so the frame surrounds the element.
                        drawingContext.DrawLine(pen, new Point(-Thickness, -w),
                            new Point(this.ActualWidth + Thickness, -w));
                        //Right
                        drawingContext.DrawLine(pen, new Point(this.ActualWidth + w, -Thickness),
                            new Point(this.ActualWidth + w, this.ActualHeight + Thickness));
                        //Bottom
                        drawingContext.DrawLine(pen, new Point(this.ActualWidth + Thickness, this.ActualHeight + w),
                            new Point(-Thickness, this.ActualHeight + w));
                        //Left
                        drawingContext.DrawLine(pen, new Point(-w, this.ActualHeight + Thickness),
                            new Point(-w, -Thickness));
                    }
                }
            }
            else if (AdornedElement is Path)
            {
                // Strokes the Path's own Data geometry with a transparent fill, so only the
                // outline shows.
                drawingContext.DrawGeometry(Brushes.Transparent, pen, ((Path)AdornedElement).Data);
            }
        }
    }

    internal static class DrawingContextExtensions
    {
        public static void DrawArc(this DrawingContext drawingContext, Pen pen, Point startPoint, Point endPoint, Size arcSize)
        {
            // Builds a one-segment figure: a small, clockwise, stroked arc from startPoint to
            // endPoint with radii arcSize and no rotation.
            var figure = new PathFigure { StartPoint = startPoint };
            figure.Segments.Add(new ArcSegment(endPoint, arcSize, 0d, false, SweepDirection.Clockwise, true));
            var geo = new PathGeometry(new[] { figure });
            drawingContext.DrawGeometry(Brushes.Transparent, pen, geo);
        }

        public static void DrawRoundedRectangle(this DrawingContext drawingContext, Pen pen, double r, double width, double height)
        {
            //Points start from the top edge and go clockwise around it
            var a = new Point(r, 0d);
            var b = new Point(width - r, 0d);
            var c = new Point(width, r);
            var d = new Point(width, height - r);
            var e = new Point(width - r, height);
            var f = new Point(r, height);
            var g = new Point(0d, height - r);
            var h = new Point(0d, r);

            // Draws clockwise from the top-left arc, alternating arcs and straight edges. For
            // example, width 100, height 40 and r 8 give a top edge from (8, 0) to (92, 0) and a
            // right edge from (100, 8) to (100, 32).
            drawingContext.DrawArc(pen, h, a, new Size(r, r));
            drawingContext.DrawLine(pen, a, b);
            drawingContext.DrawArc(pen, b, c, new Size(r, r));
            drawingContext.DrawLine(pen, c, d);
            drawingContext.DrawArc(pen, d, e, new Size(r, r));
            drawingContext.DrawLine(pen, e, f);
            drawingContext.DrawArc(pen, f, g, new Size(r, r));
            drawingContext.DrawLine(pen, g, h);
        }
    }
}
