using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;
using CommonModule;
using SliderModule;
using Xunit;

namespace GenericGUI.Tests
{
    // ICModel.CurrentIC is one shared document: tests that set it must not run side by side.
    [Collection("ICModel.CurrentIC")]
    public class SliderModuleTests
    {
        /// <summary>
        /// The shared sliderModel reads /IC/Modules/Slider when it is first touched, so the chip
        /// XML goes in first, outside the method that touches it.
        /// </summary>
        private static SliderModel SharedModel()
        {
            var document = new XmlDocument();
            document.LoadXml(
                "<IC><Streaming><Slider AmountOfBytes='3' /></Streaming><Modules><Slider Title='Wheel'>" +
                "<Slider0 Index='0-1' Endian='big' /><Slider1 Index='2' SignedValue='true' />" +
                "</Slider></Modules></IC>");
            ICModel.CurrentIC.ICDocument = document;
            return Touch();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SliderModel Touch() => SliderModel.sliderModel;

        /// <summary>
        /// SingleSliderModel's constructor reports through XMLValidator, whose log window Mono
        /// cannot load; these hold what it reads from the two Slider children above.
        /// </summary>
        private static SingleSliderModel Decoding(string index, string signed, string endian)
        {
            var model = (SingleSliderModel)FormatterServices.GetUninitializedObject(typeof(SingleSliderModel));
            model.Index = index;
            model.SignedValue = signed;
            model.Endianness = endian;
            return model;
        }

        /// <summary>
        /// The job: CTManager queues the streamed Slider bytes and calls StartSlider; every
        /// SliderRefreshRate ms each slider shows its own value from the newest frame.
        /// </summary>
        [Fact]
        public void EachSliderShowsItsValueFromTheNewestFrame()
        {
            SliderModel model = SharedModel();
            model.sliderModels.Clear();
            model.sliderModels.Add(Decoding("0-1", "false", "big"));
            model.sliderModels.Add(Decoding("2", "true", "little"));

            model.StartSlider();
            Assert.Equal(new[] { 0, 0 }, model.SliderDisplayValues);
            model.SliderValues.Enqueue(new List<byte> { 0x00, 0x01, 0x01 });
            model.SliderValues.Enqueue(new List<byte> { 0x01, 0x02, 0xFF });
            DisplayModuleTicks.RunUntil(() => model.SliderValues.IsEmpty && model.SliderDisplayValues[0] != 0);

            Assert.Equal(new[] { 0x0102, -1 }, model.SliderDisplayValues);

            model.StopSlider();
            // Mono's DispatcherTimer still runs a tick it had posted before Stop (WPF drops it).
            DisplayModuleTicks.RunUntil(() => false, 0.1);
            model.SliderValues.Enqueue(new List<byte> { 0x00, 0x05, 0x05 });
            DisplayModuleTicks.RunUntil(() => false, 0.2);
            Assert.Equal(new[] { 0x0102, -1 }, model.SliderDisplayValues);
        }

        /// <summary>An XML comment among the Slider children is no slider: it gets no model.</summary>
        [Fact]
        public void ACommentAmongTheSlidersGetsNoModel()
        {
            SliderModel shared = SharedModel();
            shared.sliderModels.Clear();
            var document = new XmlDocument();
            document.LoadXml("<IC><Modules><Slider Title='Wheel'><!-- sliders follow --></Slider></Modules></IC>");
            ICModel.CurrentIC.ICDocument = document;

            new SliderModel().SetupSliderModels();

            Assert.Empty(shared.sliderModels);
        }
    }
}
