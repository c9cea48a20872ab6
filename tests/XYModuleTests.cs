using System.Collections.Generic;
using System.Xml;
using CommonModule;
using OxyPlot.Series;
using XYModule;
using Xunit;

namespace GenericGUI.Tests
{
    public class XYModuleTests
    {
        private static XYModel ModelFor(string modules, int id)
        {
            var document = new XmlDocument();
            document.LoadXml("<IC><Modules>" + modules + "</Modules></IC>");
            ICModel.CurrentIC.ICDocument = document;
            var model = new XYModel() { xy_id = id };
            model.SetupXYModel();
            return model;
        }

        /// <summary>
        /// The job: the second XY view's model reads the second XY node; CTManager queues its bytes
        /// and starts it, and each tick plots X and Y of the newest frame as the one point.
        /// </summary>
        [Fact]
        public void TheNewestFrameIsPlottedAsThePointOfTheNthXYNode()
        {
            XYModel model = ModelFor(
                "<XY /><Scope /><XY_1 XStreamingIndex='0-1' YStreamingIndex='2' SignedValue='true' Endian='big' />", 1);
            ICModel.CurrentIC.XYRefreshRate = 10;
            model.StartXY();
            Assert.Equal(10, model.dt.Interval.TotalMilliseconds);

            model.XYValues.Enqueue(new List<byte> { 0x00, 0x05, 0x06 });
            model.XYValues.Enqueue(new List<byte> { 0x01, 0x02, 0xFE });
            DisplayModuleTicks.RunUntil(() => model.XYValues.IsEmpty && model.XValue != 0);
            model.dt.Stop();

            Assert.Equal(0x0102, model.XValue);
            Assert.Equal(-2, model.YValue);
            ScatterPoint point = Assert.Single(model.XYSeries.Points);
            Assert.Equal(0x0102, point.X);
            Assert.Equal(-2, point.Y);
        }

        /// <summary>
        /// An XY module with no /IC/Streaming node gets empty frames from CTManager: the point stays.
        /// </summary>
        [Fact]
        public void AnEmptyNewestFrameLeavesThePointWhereItIs()
        {
            XYModel model = ModelFor("<XY />", 0);
            model.StartXY();
            model.XYValues.Enqueue(new List<byte> { 0x03, 0x04 });
            DisplayModuleTicks.RunUntil(() => model.XYValues.IsEmpty && model.XValue != 0);

            model.XYValues.Enqueue(new List<byte>());
            DisplayModuleTicks.RunUntil(() => model.XYValues.IsEmpty);
            model.dt.Stop();

            Assert.Equal(3, model.XValue);
            Assert.Equal(4, model.YValue);
            Assert.Single(model.XYSeries.Points);
        }
    }
}
