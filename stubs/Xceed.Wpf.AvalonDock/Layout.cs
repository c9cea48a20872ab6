// Stand-in for Xceed AvalonDock, which NuGet does not serve here. Only the members that the program
// calls, written from its callers.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// The top of a layout. A DockingManager shows its RootPanel.
    /// </summary>
    /// <remarks>
    /// Every layout class raises the internal Changed event when something the DockingManager shows
    /// has changed, so that the manager can show the layout again.
    /// </remarks>
    public class LayoutRoot
    {
        private LayoutPanel rootPanel;

        public LayoutPanel RootPanel
        {
            get => rootPanel;
            set
            {
                rootPanel = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        internal event EventHandler Changed;
    }

    /// <summary>
    /// Puts its pane groups side by side, left to right.
    /// </summary>
    public class LayoutPanel
    {
        public LayoutPanel()
        {
            Children.CollectionChanged += (sender, e) => Changed?.Invoke(this, EventArgs.Empty);
        }

        public ObservableCollection<LayoutAnchorablePaneGroup> Children { get; } =
            new ObservableCollection<LayoutAnchorablePaneGroup>();

        internal event EventHandler Changed;
    }

    /// <summary>
    /// A column of the panel, DockWidth wide. Vertical stacks its panes top to bottom, each pane
    /// DockHeight high; Horizontal (the default) puts them side by side in equal widths.
    /// </summary>
    public class LayoutAnchorablePaneGroup
    {
        private GridLength dockWidth = new GridLength(1, GridUnitType.Star);
        private Orientation orientation = Orientation.Horizontal;

        public LayoutAnchorablePaneGroup()
        {
            Children.CollectionChanged += (sender, e) => Changed?.Invoke(this, EventArgs.Empty);
        }

        public ObservableCollection<LayoutAnchorablePane> Children { get; } =
            new ObservableCollection<LayoutAnchorablePane>();

        public GridLength DockWidth
        {
            get => dockWidth;
            set
            {
                dockWidth = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public Orientation Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        internal event EventHandler Changed;
    }

    /// <summary>
    /// A set of tabs, one per visible anchorable, DockHeight high in a vertical group.
    /// </summary>
    public class LayoutAnchorablePane : INotifyPropertyChanged
    {
        private GridLength dockHeight = new GridLength(1, GridUnitType.Star);
        private LayoutContent selectedContent;

        public LayoutAnchorablePane()
        {
            Children.CollectionChanged += (sender, e) => Changed?.Invoke(this, EventArgs.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal event EventHandler Changed;

        public ObservableCollection<LayoutAnchorable> Children { get; } =
            new ObservableCollection<LayoutAnchorable>();

        public GridLength DockHeight
        {
            get => dockHeight;
            set
            {
                dockHeight = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DockHeight)));
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The anchorable whose tab is selected; null while the pane is not shown or shows no tab.
        /// The DockingManager keeps it in step with the tabs.
        /// </summary>
        public LayoutContent SelectedContent => selectedContent;

        internal void Select(LayoutContent content)
        {
            if (content == selectedContent)
                return;
            selectedContent = content;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedContent)));
        }
    }

    /// <summary>
    /// Something shown in a tab: Title is the tab's header and Content its body. ContentId names it in
    /// a saved layout.
    /// </summary>
    public abstract class LayoutContent
    {
        private string title;
        private object content;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnChanged();
            }
        }

        public object Content
        {
            get => content;
            set
            {
                content = value;
                OnChanged();
            }
        }

        public string ContentId { get; set; }

        /// <summary>
        /// Whether the user may close the tab. The stand-in offers no close button, so it only keeps
        /// the value.
        /// </summary>
        public bool CanClose { get; set; } = true;

        internal event EventHandler Changed;

        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A content that can be hidden: a hidden anchorable keeps its place in its pane but has no tab
    /// until it is visible again.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
        private bool isVisible = true;

        /// <summary>
        /// Whether the user may hide the tab. The stand-in offers no hide button, so it only keeps the
        /// value; Hide and IsVisible work either way.
        /// </summary>
        public bool CanHide { get; set; } = true;

        /// <summary>
        /// Whether the user may pin the tab to a side. The stand-in has no sides, so it only keeps the
        /// value.
        /// </summary>
        public bool CanAutoHide { get; set; } = true;

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (value == isVisible)
                    return;
                isVisible = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Sets IsVisible to false. The stand-in raises no event before hiding, so cancelable changes
        /// nothing.
        /// </summary>
        public void Hide(bool cancelable) => IsVisible = false;
    }
}
