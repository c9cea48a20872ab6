/*
 * Checks that a text view's model picks its Text node by text_id and shows each value decoded from
 * the newest queued frame. ModelFor replaces the shared ICModel.CurrentIC.ICDocument before
 * SetupTextModel reads the modules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CommonModule;
using TextModule;
using Xunit;

namespace GenericGUI.Tests
{
    public class TextModuleTests
    {
        private static TextModel ModelFor(string modules, int id)
        {
            var document = new XmlDocument();
            document.LoadXml("<IC><Modules>" + modules + "</Modules></IC>");
            ICModel.CurrentIC.ICDocument = document;
            var model = new TextModel() { text_id = id };
            model.SetupTextModel();
            return model;
        }

        /// <summary>
        /// The job: the second text view's model reads the second Text node; CTManager queues its
        /// bytes and starts it, and each tick shows every value from the newest frame.
        /// </summary>
        [Fact]
        public void EachValueShowsFromTheNewestFrame()
        {
            TextModel model = ModelFor(
                "<Text><Other StreamingIndex='0' /></Text>" +
                "<Text_1><Count Label='Count' StreamingIndex='0-1' /><Offset Label='Offset' StreamingIndex='2' SignedValue='true' />" +
                "<Word StreamingIndex='0-1' Endian='big' /><Level Label='Level' StreamingIndex='3' BitIndex='4-7' /></Text_1>", 1);
            // With text_id 1 the values come from Text_1, not Text. Word has no Label attribute,
            // and the expected list shows its node name used in its place.
            Assert.Equal(new[] { "Count", "Offset", "Word", "Level" }, model.TextValues.Select(v => v.Label));

            ICModel.CurrentIC.TextModuleRefreshRate = 10;
            model.StartText();
            model.TextCollection.Enqueue(new List<byte> { 0x09, 0x00, 0x01, 0x10 });
            model.TextCollection.Enqueue(new List<byte> { 0x34, 0x12, 0xFE, 0xA5 });
            // The first frame alone would already make Count 9, so it is the empty-queue check
            // that ties the result to the second frame.
            DisplayModuleTicks.RunUntil(() => model.TextCollection.IsEmpty && model.TextValues[0].Value != "0");
            model.dt.Stop();

            // From the second frame: Count is 0x1234 = 4660, low byte first with no Endian
            // attribute; Offset is 0xFE signed = -2; Word is big-endian 0x3412 = 13330; Level is
            // the high nibble of 0xA5 = 10.
            Assert.Equal(new[] { "4660", "-2", "13330", "10" }, model.TextValues.Select(v => v.Value));
        }
    }
}
