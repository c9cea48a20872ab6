using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TrackpadModule;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// TrackpadModel holds Visibility fields and GridModel, GridCellModel and StreamingOptionModel
    /// hold brushes, which Mono cannot load: the cell decode of both modules, the streaming-option
    /// choice and the views are followed by reading. Mono reaches the custom finger data, which
    /// TrackpadModel.Dt_Tick decodes for every finger of every frame.
    /// </summary>
    public class TrackpadModuleTests
    {
        private static CustomFingerDataProperty Field(string byteIndex, string bitIndex, string totalValueIndex = null) =>
            new CustomFingerDataProperty { Name = "F", ByteIndex = byteIndex, BitIndex = bitIndex, TotalValueIndex = totalValueIndex };

        /// <summary>
        /// The job: SetupTrackpadModel reads each CustomFingerData child, DrawGrid clones the list
        /// once per finger, and Dt_Tick gives each finger's clones its AmountOfBytesPerFinger bytes
        /// of the frame, then reads X and Y as integers and a status bit as "true"/"false".
        /// </summary>
        [Fact]
        public void EachFingerShowsItsOwnDecodedFields()
        {
            // 12-bit X and Y: bytes 0 and 1 hold the high 8 bits, byte 2 the low nibbles.
            var fields = new List<CustomFingerDataProperty>
            {
                Field("0,2", "0-7,0-3", "4-11,0-3"),
                Field("1,2", "0-7,4-7", "4-11,0-3"),
                Field("3", "6"),
            };
            fields[0].IsFingerX = true;
            fields[1].IsFingerY = true;
            List<List<CustomFingerDataProperty>> allFingers = Enumerable.Range(0, 2)
                .Select(_ => fields.Select(f => (CustomFingerDataProperty)f.Clone()).ToList()).ToList();

            var frame = new List<byte> { 0x12, 0x34, 0xA5, 0x40, 0x01, 0x02, 0x03, 0x00 };
            for (int finger = 0; finger < 2; finger++)
            {
                foreach (CustomFingerDataProperty field in allFingers[finger])
                {
                    field.CalculateFinalDisplayedValue(frame.GetRange(finger * 4, 4));
                }
            }

            Assert.Equal(new[] { "293", "842", "true" }, allFingers[0].Select(f => f.FinalDisplayedValue));
            Assert.Equal(new[] { "19", "32", "false" }, allFingers[1].Select(f => f.FinalDisplayedValue));
            Assert.All(fields, f => Assert.Null(f.FinalDisplayedValue));
        }

        /// <summary>
        /// Dt_Tick takes an X of 65535 as an empty finger slot: a 16-bit X over two bytes must
        /// come out whole, and a range without TotalValueIndex starts at bit 0.
        /// </summary>
        [Fact]
        public void AnEmptySlotReadsAs65535()
        {
            CustomFingerDataProperty x = Field("0-1", "0-15");
            x.CalculateFinalDisplayedValue(new List<byte> { 0xFF, 0xFF, 0x00 });
            Assert.Equal("65535", x.FinalDisplayedValue);

            x.CalculateFinalDisplayedValue(new List<byte> { 0x34, 0x12, 0xFF });
            Assert.Equal("4660", x.FinalDisplayedValue);
        }

        /// <summary>
        /// The finger panels bind the clones; a value decoded for one finger must not reach the
        /// bindings of the property it was cloned from.
        /// </summary>
        [Fact]
        public void AClonedFieldNotifiesOnlyItsOwnBindings()
        {
            CustomFingerDataProperty original = Field("0", "0");
            var changed = new List<string>();
            original.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            var copy = (CustomFingerDataProperty)original.Clone();
            copy.CalculateFinalDisplayedValue(new List<byte> { 0x01 });

            Assert.Equal("true", copy.FinalDisplayedValue);
            Assert.Empty(changed);
        }
    }
}
