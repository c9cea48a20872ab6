// Stand-in for Xceed AvalonDock, which NuGet does not serve here. Only the members that the program
// calls, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Shows its Layout as a Grid: one column per pane group, DockWidth wide, and in it one row per
    /// pane, DockHeight high; each pane is a TabControl of its visible anchorables, headed by their
    /// Title. Panes and groups with nothing visible take no room. There is no dragging, docking or
    /// resizing.
    /// </summary>
    /// <remarks>
    /// Setting Layout shows it at once. Later changes to the layout (children, sizes, titles, contents,
    /// visibility) are shown together on the next turn of the dispatcher.
    /// </remarks>
    public class DockingManager : Control
    {
        private readonly Grid host = new Grid();
        private readonly List<Action> unwatch = new List<Action>();
        private LayoutRoot layout;
        private Theme theme;
        private ResourceDictionary themeResources;
        private bool showPending;

        public DockingManager()
        {
            AddVisualChild(host);
            AddLogicalChild(host);
        }

        public LayoutRoot Layout
        {
            get => layout;
            set
            {
                layout = value;
                Show();
            }
        }

        /// <summary>
        /// Merges the theme's resource dictionary into the manager's resources. A theme whose
        /// dictionary is missing or cannot be loaded leaves the manager unstyled.
        /// </summary>
        public Theme Theme
        {
            get => theme;
            set
            {
                theme = value;
                if (themeResources != null)
                    Resources.MergedDictionaries.Remove(themeResources);
                themeResources = null;
                if (theme == null)
                    return;
                try
                {
                    themeResources = new ResourceDictionary { Source = theme.GetResourceUri() };
                    Resources.MergedDictionaries.Add(themeResources);
                }
                catch (Exception)
                {
                    themeResources = null;
                }
            }
        }

        protected override int VisualChildrenCount => 1;

        protected override IEnumerator LogicalChildren => new object[] { host }.GetEnumerator();

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException(nameof(index));
            return host;
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
            if (showPending)
                return;
            showPending = true;
            Dispatcher.BeginInvoke(new Action(Show));
        }

        /// <summary>
        /// Builds the grid afresh from the layout and watches every layout element now in it.
        /// </summary>
        private void Show()
        {
            showPending = false;
            foreach (Action undo in unwatch)
                undo();
            unwatch.Clear();

            // An element has one parent only, so the old tabs must let go of the contents first.
            foreach (TabItem tab in host.Children.OfType<Grid>()
                         .SelectMany(column => column.Children.OfType<TabControl>())
                         .SelectMany(tabs => tabs.Items.OfType<TabItem>()))
                tab.Content = null;
            host.Children.Clear();
            host.ColumnDefinitions.Clear();

            LayoutRoot root = layout;
            if (root == null)
                return;
            root.Changed += OnLayoutChanged;
            unwatch.Add(() => root.Changed -= OnLayoutChanged);

            LayoutPanel panel = root.RootPanel;
            if (panel == null)
                return;
            panel.Changed += OnLayoutChanged;
            unwatch.Add(() => panel.Changed -= OnLayoutChanged);

            foreach (LayoutAnchorablePaneGroup group in panel.Children)
            {
                group.Changed += OnLayoutChanged;
                unwatch.Add(() => group.Changed -= OnLayoutChanged);

                var column = new Grid();
                foreach (LayoutAnchorablePane pane in group.Children)
                {
                    pane.Changed += OnLayoutChanged;
                    unwatch.Add(() => pane.Changed -= OnLayoutChanged);
                    foreach (LayoutAnchorable anchorable in pane.Children)
                    {
                        anchorable.Changed += OnLayoutChanged;
                        unwatch.Add(() => anchorable.Changed -= OnLayoutChanged);
                    }

                    TabControl tabs = ShowPane(pane);
                    if (tabs == null)
                        continue;
                    if (group.Orientation == Orientation.Vertical)
                    {
                        column.RowDefinitions.Add(new RowDefinition { Height = pane.DockHeight });
                        Grid.SetRow(tabs, column.RowDefinitions.Count - 1);
                    }
                    else
                    {
                        column.ColumnDefinitions.Add(new ColumnDefinition());
                        Grid.SetColumn(tabs, column.ColumnDefinitions.Count - 1);
                    }
                    column.Children.Add(tabs);
                }

                if (column.Children.Count == 0)
                    continue;
                host.ColumnDefinitions.Add(new ColumnDefinition { Width = group.DockWidth });
                Grid.SetColumn(column, host.ColumnDefinitions.Count - 1);
                host.Children.Add(column);
            }
        }

        /// <summary>
        /// Makes the tabs of a pane, selecting its SelectedContent if that is still visible and the
        /// first tab otherwise; returns null if the pane has nothing visible.
        /// </summary>
        private static TabControl ShowPane(LayoutAnchorablePane pane)
        {
            List<LayoutAnchorable> visible = pane.Children.Where(anchorable => anchorable.IsVisible).ToList();
            if (visible.Count == 0)
            {
                pane.Select(null);
                return null;
            }

            int selected = Math.Max(0, visible.IndexOf(pane.SelectedContent as LayoutAnchorable));
            pane.Select(visible[selected]);

            var tabs = new TabControl();
            foreach (LayoutAnchorable anchorable in visible)
                tabs.Items.Add(new TabItem { Header = anchorable.Title, Content = anchorable.Content });
            tabs.SelectedIndex = selected;
            tabs.SelectionChanged += (sender, e) =>
            {
                if (tabs.SelectedIndex >= 0)
                    pane.Select(visible[tabs.SelectedIndex]);
            };
            return tabs;
        }
    }
}
