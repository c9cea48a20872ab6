using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Threading;
using CommonModule;
using OxyPlot;
using TemperatureModule;
using Xunit;

namespace GenericGUI.Tests
{
    // ICModel.CurrentIC is one shared document: tests that set it must not run side by side.
    [Collection("ICModel.CurrentIC")]
    public class TemperatureModuleTests
    {
        private static TemperatureModel ModelFor(string temperatureNode)
        {
            var document = new XmlDocument();
            document.LoadXml("<IC><Modules>" + temperatureNode + "</Modules></IC>");
            ICModel.CurrentIC.ICDocument = document;
            return new TemperatureModel();
        }

        private const string Node =
            "<Temperature Maximum='300' ColorRGB='0,128,0' TriggerRGB='255,0,0' StreamingIndex='0-1' Endian='Big' TriggerStreamingIndex='2-1' />";

        /// <summary>
        /// The job: CTManager queues the streamed Temperature bytes and starts the model; each
        /// tick the bar shows the newest frame, in the trip colour while the trigger bit is set.
        /// </summary>
        [Fact]
        public void TheBarShowsTheNewestFrameInTheColourOfItsTriggerBit()
        {
            TemperatureModel model = ModelFor(Node);
            model.StartTemperature();
            model.TemperatureCollection.Enqueue(new List<byte> { 0x00, 0x10, 0x00 });
            model.TemperatureCollection.Enqueue(new List<byte> { 0x01, 0x2C, 0x02 });

            DisplayModuleTicks.RunUntil(() => model.TemperatureCollection.IsEmpty && model.TemperatureItem.Value != 0);

            var series = (OxyPlot.Series.BarSeries)Assert.Single(model.TemperaturePlotModel.Series);
            Assert.Same(model.TemperatureItem, Assert.Single(series.Items));
            Assert.Equal(300, model.TemperatureItem.Value);
            Assert.Equal(OxyColor.FromRgb(255, 0, 0), model.TemperatureItem.Color);

            model.TemperatureCollection.Enqueue(new List<byte> { 0x00, 0x64, 0x04 });
            DisplayModuleTicks.RunUntil(() => model.TemperatureCollection.IsEmpty && model.TemperatureItem.Value == 100);
            Assert.Equal(OxyColor.FromRgb(0, 128, 0), model.TemperatureItem.Color);
        }

        /// <summary>Stop clears the bar and stops its timer (StopEntireGUI); the next Start draws again.</summary>
        [Fact]
        public void AClearedBarDrawsNoFrameUntilItIsStartedAgain()
        {
            TemperatureModel model = ModelFor(Node);
            model.StartTemperature();
            model.ClearBar();
            model.TemperatureCollection.Enqueue(new List<byte> { 0x00, 0x32, 0x00 });
            DisplayModuleTicks.RunUntil(() => false, 0.2);
            Assert.Equal(0, model.TemperatureItem.Value);

            model.StartTemperature();
            DisplayModuleTicks.RunUntil(() => model.TemperatureItem.Value == 50);
            Assert.Equal(50, model.TemperatureItem.Value);
        }

        [Theory]
        [InlineData("0-1", "false", "little", 0xFE80)]
        [InlineData("0-1", "false", "big", 0x80FE)]
        [InlineData("0-1", "true", "little", -384)]
        [InlineData("0", "TRUE", "little", -128)]
        [InlineData("1-0", "false", "little", 0)]
        [InlineData("0-1", "false", "middle", 0)]
        public void CalculateValueCombinesTheIndexRangeByEndianAndSignsOnlyBytesAndWords(string index, string signed, string endian, int expected)
        {
            TemperatureModel model = ModelFor(Node);
            Assert.Equal(expected, model.CalculateValue(new List<byte> { 0x80, 0xFE, 0x7F }, index, signed, endian));
        }
    }

    /// <summary>
    /// Runs the test thread's dispatcher, as the UI thread would, so that the models'
    /// DispatcherTimers tick, until the condition holds or the time is up.
    /// </summary>
    internal static class DisplayModuleTicks
    {
        public static void RunUntil(Func<bool> done, double seconds = 5)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            var frame = new DispatcherFrame();
            var check = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(5) };
            check.Tick += (sender, e) =>
            {
                if (done() || DateTime.UtcNow > deadline)
                {
                    check.Stop();
                    frame.Continue = false;
                }
            };
            check.Start();
            Dispatcher.PushFrame(frame);
        }
    }
}
