/*
 * Draws an OxyPlot line series with a settable line join and aliasing flag, defaulting to round
 * joins and aliased drawing. Each render hands the points to DrawClippedLine together with one
 * point buffer that is created on the first render and reused afterwards.
 */
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;


namespace ScopeModule
{
    public class MyLineSeries : LineSeries
    {
        public bool Aliased { get; set; } = true;
        public LineJoin LineJoin { get; set; } = LineJoin.Round;

        /// <summary>
        /// Renders the specified points as a line.
        /// </summary>
        /// <param name="rc">The render context.</param>
        /// <param name="clippingRect">The clipping rectangle.</param>
        /// <param name="pointsToRender">The points to render.</param>
        protected override void RenderLine(IRenderContext rc, OxyRect clippingRect, IList<ScreenPoint> pointsToRender)
        {
            double[] actualDashArray = base.ActualDashArray;
            if (this.outputBuffer == null)
            {
                // The initial capacity comes from the first render's point count.
                this.outputBuffer = new List<ScreenPoint>(pointsToRender.Count);
            }
            rc.DrawClippedLine(
                clippingRect,
                pointsToRender,
                base.MinimumSegmentLength * base.MinimumSegmentLength,
                base.GetSelectableColor(base.ActualColor),
                base.StrokeThickness,
                actualDashArray,
                LineJoin,
                Aliased,
                this.outputBuffer);
        }

        private List<ScreenPoint> outputBuffer;
    }
};
