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
        /// The job: each finger's panel binds its clone of a CustomFingerData field, which decodes
        /// the finger's bytes (here a 12-bit X: byte 0 the high 8 bits, byte 2 the low nibble); the
        /// value must not reach the bindings of the property it was cloned from.
        /// </summary>
        [Fact]
        public void AClonedFieldDecodesItsFingerAndNotifiesOnlyItsOwnBindings()
        {
            CustomFingerDataProperty original = Field("0,2", "0-7,0-3", "4-11,0-3");
            var changed = new List<string>();
            original.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            var copy = (CustomFingerDataProperty)original.Clone();
            copy.CalculateFinalDisplayedValue(new List<byte> { 0x12, 0x34, 0xA5 });

            Assert.Equal("293", copy.FinalDisplayedValue);
            Assert.Empty(changed);
        }
    }
}
