using System.Collections.Generic;
using System.Xml;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CommonModule;

namespace TextModule
{
    /// <summary>
    /// One TextView, with its own TextModel, per Text module of the chip XML. The static lists are
    /// shared with CTManager, which streams to the models by their position.
    /// </summary>
    public class TextModule1 : IModule
    {
        public static readonly IRegionManager regionManager = new RegionManager();
        /// <summary>
        /// Each entry's position equals its text_id: TextView appends in ModelCounter order, and
        /// CTManager fills TextModels[n] from the nth Text child of /IC/Streaming.
        /// </summary>
        public static List<TextModel> TextModels = new List<TextModel>();
        // simple counter for keeping track of which model views are being created
        public static int ModelCounter = 0;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// A node named exactly "Text" gets the plain region; any other name containing "Text"
        /// gets "TextRegion_" plus a number counting from 0, in document order.
        /// </summary>
        public static void AddTextRegions()
        {
            int count = 0;
            foreach (XmlNode Node in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules"))
            {
                if (Node.Name == "Text")
                {
                    regionManager.RegisterViewWithRegion("TextRegion", typeof(TextView));
                }
                else if (Node.Name.Contains("Text"))
                {
                    regionManager.RegisterViewWithRegion("TextRegion_" + count.ToString(), typeof(TextView));
                    count++;
                }
            }
        }

        public TextModule1(IRegionManager regionManager)
        {
        }
    }
}
