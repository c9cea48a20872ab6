using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using BarModule;
using CommonModule;
using EventsModule;
using OxyPlot;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// The bar chart's model: each streamed frame that CTManager queues for a bar model becomes
    /// one value per bar (streamed bytes, delta, chip math), drawn as the chart's columns, and the
    /// BarEvents bits colour the bars. SetupBarModel (node lookup plus the validation log) and
    /// the timers and the view are checked by reading: the log window is WPF.
    /// </summary>
    public class BarModuleTests
    {
        private static BarModel ReadBar(string modules)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<IC><Modules>" + modules + "</Modules></IC>");
            XmlNode modulesNode = doc.SelectSingleNode("/IC/Modules");
            XmlNode barNode = modulesNode.SelectSingleNode("Bar") ?? modulesNode.SelectSingleNode("Bar_1");
            var model = new BarModel();
            model.ReadBarNode(barNode, modulesNode.SelectSingleNode("BarEvents" + barNode.Name.Substring(3)));
            return model;
        }

        private static List<double> Draw(BarModel model, params byte[][] frames)
        {
            foreach (byte[] frame in frames)
                model.BarCollection.Enqueue(frame.ToList());
            model.UpdateBarValues();
            return model.BarSeries.SelectMany(series => series.Items.Select(item => item.Value)).ToList();
        }

        [Fact]
        public void ABarShowsItsStreamedValueThroughTheChipsMathExpression()
        {
            ICModel.CurrentIC.SettingPathsForMath_Logging.Remove("BarTest/Gain");
            BarModel model = ReadBar(
                "<Bar><Series0>" +
                "<Bar0 StreamingIndex='0-1' Label='CH0'><Math Expression='(value + offset) * gain / 3' Arguments='offset=i:2, gain=BarTest/Gain' SignedArguments='offset' DecimalPlaces='2'/></Bar0>" +
                "<Bar1 StreamingIndex='0-1' Endian='big'/>" +
                "</Series0></Bar>");
            // The tree keeps the setting paths the math names up to date.
            ICModel.CurrentIC.SettingPathsForMath_Logging["BarTest/Gain"] = 2;

            // value 0x0110 = 272, offset 0xFE signed = -2: (272 - 2) * 2 / 3 = 180; big-endian 0x1001.
            Assert.Equal(new double[] { 180, 0x1001 }, Draw(model, new byte[] { 0x10, 0x01, 0xFE }));
            Assert.Equal(new[] { "CH0", "Bar1" }, model.xaxis.Labels);

            // Rounded to DecimalPlaces: (1 - 2) * 2 / 3.
            Assert.Equal(-0.67, Draw(model, new byte[] { 0x01, 0x00, 0xFE })[0]);
        }

        [Fact]
        public void AMathConstantReadsTheSameOnACommaDecimalSystem()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                BarModel model = ReadBar("<Bar><Series0><Bar0 StreamingIndex='0'><Math Expression='value * half' Arguments='half=0.5'/></Bar0></Series0></Bar>");
                Assert.Equal(5, Draw(model, new byte[] { 10 })[0]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ADeltaSeriesShowsTheFirstStreamedValueMinusTheSecond()
        {
            BarModel model = ReadBar(
                "<Bar><Series0 HandleAsDelta='true'><Bar0 DifferenceBetween='2-3, 0-1'/></Series0></Bar>");
            // LTA 0x0100 = 256 at bytes 2-3, counts 0x0110 = 272 at bytes 0-1.
            Assert.Equal(-16, Draw(model, new byte[] { 0x10, 0x01, 0x00, 0x01 })[0]);
        }

        [Fact]
        public void EveryQueuedSampleGoesThroughTheMathSoPreviousValuesFollowEachSample()
        {
            BarModel model = ReadBar(
                "<Bar><Series0>" +
                "<Bar0 StreamingIndex='0'><Math Expression='value - prevvalue'/></Bar0>" +
                "<Bar1 StreamingIndex='0'><Math Expression='prevcalcvalue + value'/></Bar1>" +
                "</Series0></Bar>");

            // Only the last of the three frames is drawn, but the sum holds all three samples.
            Assert.Equal(new double[] { 3, 15 }, Draw(model, new byte[] { 2 }, new byte[] { 5 }, new byte[] { 8 }));
            Assert.Equal(new double[] { -7, 16 }, Draw(model, new byte[] { 1 }));
        }

        [Fact]
        public void BarsAreCountedSeriesBySeriesAndAnInactiveBarIsDrawnAsZero()
        {
            BarModel model = ReadBar(
                "<Bar_1>" +
                "<Series0><Bar0 StreamingIndex='0'/><Bar1 StreamingIndex='1'/><Bar2 StreamingIndex='2'/></Series0>" +
                "<Series1><Bar0 StreamingIndex='3'/><Bar1 StreamingIndex='4'/></Series1>" +
                "</Bar_1>");
            Assert.Equal(2, model.AmountOfSeries);
            Assert.Equal(5, model.BarItemsActive.Count);

            // TreeSettings' flat index 3 is Series1's Bar0.
            model.BarItemsActive[3] = false;
            Assert.Equal(new double[] { 1, 2, 3, 0, 5 }, Draw(model, new byte[] { 1, 2, 3, 4, 5 }));
        }

        [Fact]
        public void ALitEventColoursItsBarAndTheLastDefinedLitEventWins()
        {
            BarModel model = ReadBar(
                "<Events/>" +
                "<Bar_1>" +
                "<Series0><Bar0 StreamingIndex='0'/><Bar1 StreamingIndex='0'/></Series0>" +
                "<Series1><Bar0 StreamingIndex='0'/></Series1>" +
                "</Bar_1>" +
                "<Events_1/>" +
                "<BarEvents_1><Event0>" +
                "<Prox Name='Prox' EventIndex='0-0,0-1' BarIndex='0-0,0-1' ColorRGB='255,165,0'/>" +
                "<Touch Name='Touch' EventIndex='1-0' BarIndex='0-0' ColorRGB='255,0,0'/>" +
                "<Halt Name='Halt' EventIndex='1-6' BarIndex='1-0'/>" +
                "</Event0></BarEvents_1>");
            // BarEvents_1 reads Events_1, the second Events module.
            Assert.Equal(1, model.EventsModelIndex);
            Assert.False(model.BarSeriesModels[0].IsSingleEventOnBar);
            Assert.True(model.BarSeriesModels[1].IsSingleEventOnBar);

            var events = new EventsModel();
            var group = new EventGroupModel();
            events.EventGroups.Add(group);
            SingleEventModel Event(string streamingIndex, string bitIndex, int value) =>
                new SingleEventModel { StreamingIndex = streamingIndex, BitIndex = bitIndex, Value = value, IsActive = true };
            // Prox CH0, Touch CH0, and a bit field of bits 5-7 of byte 1 that holds bit 6 set.
            group.Events.AddRange(new[] { Event("0", "0", 1), Event("1", "0", 1), Event("1", "5-7", 0b010) });

            model.ColourBarEvents(events, singleEventSeries: false);
            Assert.Equal(OxyColors.Red, model.BarSeries[0].Items[0].Color);
            Assert.Equal(OxyColors.Automatic, model.BarSeries[0].Items[1].Color);
            // The single-event series waits for its own timer; without ColorRGB it is blue.
            Assert.Equal(OxyColors.Automatic, model.BarSeries[1].Items[0].Color);
            model.ColourBarEvents(events, singleEventSeries: true);
            Assert.Equal(OxyColors.Blue, model.BarSeries[1].Items[0].Color);

            // Once the events go dark, the bars take their series colour again.
            group.Events[1].IsActive = false;
            group.Events[0].IsActive = false;
            group.Events.Add(Event("0", "1", 1));
            model.ColourBarEvents(events, singleEventSeries: false);
            Assert.Equal(OxyColors.Automatic, model.BarSeries[0].Items[0].Color);
            Assert.Equal(OxyColor.FromRgb(255, 165, 0), model.BarSeries[0].Items[1].Color);
        }

        [Fact]
        public void ABarEventEntryThatIsNotAPairOfNumbersIsSkipped()
        {
            BarModel model = ReadBar(
                "<Events/>" +
                "<Bar><Series0><Bar0 StreamingIndex='0'/><Bar1 StreamingIndex='0'/></Series0></Bar>" +
                "<BarEvents><Event0><Touch Name='Touch' EventIndex='0,x-1,0-2' BarIndex='0-0,0-1,0-1'/></Event0></BarEvents>");
            Assert.Equal((0, 2, 0, 1), model.BarEvents.Select(e => (e.EventByte, e.EventBit, e.Series, e.Bar)).Single());
        }
    }
}
