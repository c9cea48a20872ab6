// Stand-in for Xceed AvalonDock, which NuGet does not serve here. Only the members that the program
// calls, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>
    /// Writes the layout of a DockingManager as XML, and reads such XML back onto the manager's
    /// current layout:
    /// <code>
    /// &lt;LayoutRoot&gt;
    ///   &lt;RootPanel&gt;
    ///     &lt;LayoutAnchorablePaneGroup DockWidth="2*"&gt;
    ///       &lt;LayoutAnchorablePane DockHeight="*"&gt;
    ///         &lt;LayoutAnchorable ContentId="Bar_1" Title="BARS" IsVisible="true" /&gt;
    /// </code>
    /// </summary>
    public class XmlLayoutSerializer
    {
        private static readonly GridLengthConverter LengthConverter = new GridLengthConverter();
        private readonly DockingManager manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            this.manager = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        public void Serialize(TextWriter writer)
        {
            LayoutPanel panel = manager.Layout?.RootPanel;
            var rootPanel = new XElement("RootPanel", panel?.Children.Select(SaveGroup));
            new XDocument(new XElement("LayoutRoot", rootPanel)).Save(writer);
        }

        /// <summary>
        /// Restores the saved sizes of the pane groups and panes, matched by position, and the saved
        /// visibility of the anchorables, matched by ContentId; an anchorable saved without a ContentId
        /// is matched by position, if the current one there has none either. Titles are not restored,
        /// and anything saved that matches nothing is skipped.
        /// </summary>
        public void Deserialize(TextReader reader)
        {
            XElement saved = XElement.Load(reader);
            LayoutPanel panel = manager.Layout?.RootPanel;
            if (panel == null)
                return;
            List<LayoutAnchorable> all = panel.Children
                .SelectMany(group => group.Children)
                .SelectMany(pane => pane.Children)
                .ToList();

            List<XElement> savedGroups =
                saved.Elements("RootPanel").Elements("LayoutAnchorablePaneGroup").ToList();
            for (int g = 0; g < savedGroups.Count; g++)
            {
                LayoutAnchorablePaneGroup group = At(panel.Children, g);
                if (group != null)
                    group.DockWidth = ReadLength(savedGroups[g], "DockWidth", group.DockWidth);

                List<XElement> savedPanes = savedGroups[g].Elements("LayoutAnchorablePane").ToList();
                for (int p = 0; p < savedPanes.Count; p++)
                {
                    LayoutAnchorablePane pane = At(group?.Children, p);
                    if (pane != null)
                        pane.DockHeight = ReadLength(savedPanes[p], "DockHeight", pane.DockHeight);

                    List<XElement> savedAnchorables = savedPanes[p].Elements("LayoutAnchorable").ToList();
                    for (int a = 0; a < savedAnchorables.Count; a++)
                    {
                        LayoutAnchorable anchorable = Match(savedAnchorables[a], At(pane?.Children, a), all);
                        if (anchorable != null)
                            anchorable.IsVisible = (bool?)savedAnchorables[a].Attribute("IsVisible") ?? true;
                    }
                }
            }
        }

        private static XElement SaveGroup(LayoutAnchorablePaneGroup group) =>
            new XElement("LayoutAnchorablePaneGroup",
                new XAttribute("DockWidth", LengthConverter.ConvertToInvariantString(group.DockWidth)),
                group.Children.Select(SavePane));

        private static XElement SavePane(LayoutAnchorablePane pane) =>
            new XElement("LayoutAnchorablePane",
                new XAttribute("DockHeight", LengthConverter.ConvertToInvariantString(pane.DockHeight)),
                pane.Children.Select(SaveAnchorable));

        private static XElement SaveAnchorable(LayoutAnchorable anchorable) =>
            new XElement("LayoutAnchorable",
                anchorable.ContentId == null ? null : new XAttribute("ContentId", anchorable.ContentId),
                anchorable.Title == null ? null : new XAttribute("Title", anchorable.Title),
                new XAttribute("IsVisible", anchorable.IsVisible));

        /// <summary>
        /// The anchorable with the saved ContentId; for one saved without a ContentId, the anchorable in
        /// the same place if it has none either.
        /// </summary>
        private static LayoutAnchorable Match(
            XElement saved, LayoutAnchorable samePlace, List<LayoutAnchorable> all)
        {
            string contentId = (string)saved.Attribute("ContentId");
            if (!string.IsNullOrEmpty(contentId))
                return all.FirstOrDefault(candidate => candidate.ContentId == contentId);
            return string.IsNullOrEmpty(samePlace?.ContentId) ? samePlace : null;
        }

        private static T At<T>(IList<T> list, int index) where T : class =>
            list != null && index < list.Count ? list[index] : null;

        private static GridLength ReadLength(XElement element, string name, GridLength fallback)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null
                ? fallback
                : (GridLength)LengthConverter.ConvertFromInvariantString(attribute.Value);
        }
    }
}
