/*
 * Draws an arrow line through a list of points. Each read of DefiningGeometry rebuilds the figures
 * of the path geometry held by ArrowLineBase from Points, then returns the base class's geometry
 * built on those figures.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace SignalStudio.Controls
{
    public class ArrowPolyline : ArrowLineBase
    {
        /// <summary>
        /// Changing Points triggers a new measure pass, since the drawn geometry depends on it.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            "Points", typeof(PointCollection), typeof(ArrowPolyline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        public ArrowPolyline()
        {
            Points = new PointCollection();
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Clearing first keeps figures from an earlier point list from piling up; with no
                // points, no figures are added here.
                pathgeo.Figures.Clear();

                if (Points.Count > 0)
                {
                    pathfigLine.StartPoint = Points[0];
                    polysegLine.Points.Clear();

                    for (int index = 1; index < Points.Count; index++)
                        polysegLine.Points.Add(Points[index]);

                    pathgeo.Figures.Add(pathfigLine);
                    AddReverseLine();
                }
                return base.DefiningGeometry;
            }
        }

        /// <summary>
        /// Adds a second figure that traces the same points from last to first. It is only called
        /// when Points holds at least one item, so the last index is valid.
        /// </summary>
        void AddReverseLine()
        {
            PathFigure pathFigure = new PathFigure();
            PolyLineSegment polyLineSegment = new PolyLineSegment();

            for (int index = Points.Count - 1; index >= 0; index--)
                polyLineSegment.Points.Add(Points[index]);

            pathFigure.Segments.Add(polyLineSegment);
            pathFigure.StartPoint = Points[Points.Count - 1];

            pathgeo.Figures.Add(pathFigure);
        }
    }
}
