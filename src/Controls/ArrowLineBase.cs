using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SignalStudio.Controls
{
    /// <summary>
    /// A line shape with arrow heads. A derived shape fills pathgeo with pathfigLine, whose one
    /// segment polysegLine holds the points after the start point, and then returns
    /// base.DefiningGeometry, which adds a head at each end that ArrowEnds names while ArrowType
    /// is Arrow. A head is two strokes of 12 units at 22.5 degrees either side of the line's last
    /// stretch, pointing outwards.
    /// </summary>
    public abstract class ArrowLineBase : Shape
    {
        private const double HeadLength = 12;
        private const double HeadHalfAngle = 22.5;

        public static readonly DependencyProperty ArrowEndsProperty = DependencyProperty.Register(
            "ArrowEnds", typeof(ArrowEnds), typeof(ArrowLineBase),
            new FrameworkPropertyMetadata(ArrowEnds.End, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ArrowTypeProperty = DependencyProperty.Register(
            "ArrowType", typeof(ArrowType), typeof(ArrowLineBase),
            new FrameworkPropertyMetadata(ArrowType.Arrow, FrameworkPropertyMetadataOptions.AffectsMeasure));

        protected PathGeometry pathgeo;
        protected PathFigure pathfigLine;
        protected PolyLineSegment polysegLine;

        private readonly PathFigure pathfigHeadStart = NewHead();
        private readonly PathFigure pathfigHeadEnd = NewHead();

        protected ArrowLineBase()
        {
            pathgeo = new PathGeometry();
            pathfigLine = new PathFigure();
            polysegLine = new PolyLineSegment();
            pathfigLine.Segments.Add(polysegLine);
        }

        public ArrowEnds ArrowEnds
        {
            get { return (ArrowEnds)GetValue(ArrowEndsProperty); }
            set { SetValue(ArrowEndsProperty, value); }
        }

        public ArrowType ArrowType
        {
            get { return (ArrowType)GetValue(ArrowTypeProperty); }
            set { SetValue(ArrowTypeProperty, value); }
        }

        /// <summary>
        /// pathgeo with the heads added; no head is drawn while pathgeo holds no pathfigLine.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                var points = polysegLine.Points;
                if (ArrowType == ArrowType.Arrow && points.Count > 0 && pathgeo.Figures.Contains(pathfigLine))
                {
                    if (ArrowEnds.HasFlag(ArrowEnds.Start))
                    {
                        AddHead(pathfigHeadStart, points[0], pathfigLine.StartPoint);
                    }
                    if (ArrowEnds.HasFlag(ArrowEnds.End))
                    {
                        AddHead(pathfigHeadEnd, points.Count > 1 ? points[points.Count - 2] : pathfigLine.StartPoint, points[points.Count - 1]);
                    }
                }
                return pathgeo;
            }
        }

        private static PathFigure NewHead()
        {
            var head = new PathFigure();
            head.Segments.Add(new PolyLineSegment());
            return head;
        }

        /// <summary>
        /// Adds the head at <paramref name="tip"/> of the stretch that comes from <paramref name="from"/>;
        /// a stretch of no length has no direction and gets no head.
        /// </summary>
        private void AddHead(PathFigure head, Point from, Point tip)
        {
            var back = from - tip;
            if (back.Length == 0)
            {
                return;
            }
            back *= HeadLength / back.Length;

            var rotation = new Matrix();
            rotation.Rotate(HeadHalfAngle);
            head.StartPoint = tip + back * rotation;

            var segment = (PolyLineSegment)head.Segments[0];
            segment.Points.Clear();
            segment.Points.Add(tip);
            rotation.Rotate(-2 * HeadHalfAngle);
            segment.Points.Add(tip + back * rotation);

            pathgeo.Figures.Add(head);
        }
    }
}
