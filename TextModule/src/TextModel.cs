using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using CommonModule;
using CommonModule.XMLErrorMessages;

namespace TextModule
{
    /// <summary>
    /// The values of one Text module of the chip XML, shown as text: each child of the module
    /// node is one labelled value read from the bytes CTManager streams to this model.
    /// </summary>
    public class TextModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Position in TextModule1.TextModels; the model reads the Text node at the same position
        /// under /IC/Modules.
        /// </summary>
        public int text_id;

        public XmlNode TextNode { get; set; }

        public ObservableCollection<SingleTextModel> TextValues { get; } = new ObservableCollection<SingleTextModel>();

        /// <summary>
        /// One frame per streamed packet, holding only this module's bytes.
        /// </summary>
        public ConcurrentQueue<List<byte>> TextCollection = new ConcurrentQueue<List<byte>>();

        public DispatcherTimer dt = new DispatcherTimer();

        private bool _istextactive = true;
        /// <summary>
        /// CTManager queues frames only while this is set; the view clears it while hidden.
        /// </summary>
        public bool IsTextActive
        {
            get { return _istextactive; }
            set { _istextactive = value; OnPropertyChanged("IsTextActive"); }
        }

        public TextModel()
        {
            dt.Tick += Dt_Tick;
        }

        /// <summary>
        /// Reads the text_id-th Text node: Label (or the node name), StreamingIndex ("2" or
        /// "0-1"), SignedValue, Endian, and an optional BitIndex to read bits of the bytes.
        /// </summary>
        public void SetupTextModel()
        {
            XmlNode modules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");
            TextNode = modules.ChildNodes.Cast<XmlNode>().Where(n => n.Name.Contains("Text")).ElementAt(text_id);

            TextValues.Clear();
            foreach (XmlNode valueNode in TextNode.ChildNodes)
            {
                if (valueNode.Attributes["StreamingIndex"] == null)
                {
                    ReportUndefinedStreamingIndex(TextNode.Name, valueNode.Name);
                    continue;
                }
                TextValues.Add(new SingleTextModel()
                {
                    Label = valueNode.Attributes["Label"]?.Value ?? valueNode.Name,
                    StreamingIndex = valueNode.Attributes["StreamingIndex"].Value,
                    SignedValue = valueNode.Attributes["SignedValue"]?.Value ?? "false",
                    Endian = valueNode.Attributes["Endian"]?.Value ?? "little",
                    BitIndex = valueNode.Attributes["BitIndex"]?.Value,
                    Value = "0"
                });
            }
        }

        /// <summary>
        /// Reports to the validation log as the Bar module does. Kept out of SetupTextModel: the
        /// log's window is WPF, which a method naming XMLValidator needs even to be compiled.
        /// </summary>
        private static void ReportUndefinedStreamingIndex(string module, string node)
        {
            XMLValidator.AddMessage("ERROR", module, "", node, "'StreamingIndex' attribute undefined.");
        }

        /// <summary>
        /// Call when streaming starts; the timer runs every TextModuleRefreshRate ms.
        /// </summary>
        public void StartText()
        {
            dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.TextModuleRefreshRate);
            dt.Start();
        }

        /// <summary>
        /// Drains the frames queued when the tick starts and shows only the newest one.
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
            int count = TextCollection.Count;
            for (int i = 0; i < count; i++)
            {
                if (TextCollection.TryDequeue(out List<byte> frame) && i == count - 1)
                {
                    foreach (SingleTextModel textValue in TextValues)
                    {
                        textValue.Value = textValue.CalculateValue(frame).ToString();
                    }
                }
            }
        }
    }
}
