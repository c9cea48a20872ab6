/*
 * Reads one slider's byte Index, signedness and byte order from its XML element. A missing Index
 * is reported as an error; a present one is checked against the streaming slider byte count. A
 * missing SignedValue falls back to "false" and a missing Endian to "little".
 */
using CommonModule;
using CommonModule.XMLErrorMessages;
using System.Xml;

namespace SliderModule
{
    public class SingleSliderModel
    {
        public SingleSliderModel(XmlNode sliderNode)
        {
            // Index stays null when the attribute is absent, and the error message below records
            // that case.
            this.Index = sliderNode.Attributes["Index"]?.Value;


            if (sliderNode.Attributes["Index"] == null)
            {
                XMLValidator.AddMessage("ERROR", "Slider", "", sliderNode.Name, "'Index' attribute undefined.");
            }
            else
            {
                // If the streaming Slider element has no AmountOfBytes, "0" is passed as the byte
                // count. The /IC/Streaming/Slider node must exist, because SelectSingleNode
                // returns null otherwise and reading Attributes on it throws.
                XMLValidator.IsStreamingIndexValid(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Slider").Attributes["AmountOfBytes"]?.Value??"0", sliderNode.Attributes["Index"].Value, sliderNode.Name, "Slider", "Index");
            }

            this.SignedValue = sliderNode.Attributes["SignedValue"]?.Value??"false";
            this.Endianness = sliderNode.Attributes["Endian"]?.Value??"little";
        }

        public string Index { get; set; }
        public string SignedValue { get; set; } = "false";
        public string Endianness { get; set; } = "little";
    }
}
