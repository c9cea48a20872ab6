using CommonModule;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace TrackpadModule
{
    /// <summary>
    /// Content of the "RxTx Mapping" window that the trackpad view's RxTx Mapping button shows. It
    /// lists TrackpadModel.RxTxMapping the way the cell tooltips read it: the first AmountOfColumns
    /// entries are the Rx of each column, the rest the Tx of each row.
    /// </summary>
    public partial class RxTxMapping : UserControl
    {
        public RxTxMapping()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window is hidden, not closed, between uses, so the list is rebuilt each time it is
        /// shown and follows the mapping and grid size of that moment.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                DrawRxTxMapping();
            }
        }

        /// <summary>
        /// One up/down per entry, bound to RxTxMapping[i], so a corrected entry shows in the cell
        /// tooltips at the next grid draw. The up/downs are kept in RxTxMappingUpDowns.
        /// </summary>
        public void DrawRxTxMapping()
        {
            TrackpadModel model = TrackpadModel.trackpadModel;

            RxPanel.Children.Clear();
            TxPanel.Children.Clear();
            model.RxTxMappingUpDowns = new List<IntegerUpDown>();

            for (int i = 0; i < model.RxTxMapping.Count; i++)
            {
                bool isRx = i < model.AmountOfColumns;
                IntegerUpDown integerUpDown = new IntegerUpDown
                {
                    Minimum = 0,
                    Width = 60,
                    Margin = new Thickness(5, 1, 1, 1),
                    Foreground = isRx ? Brushes.Blue : Brushes.Green
                };
                CommonFunctions.BindData(model, integerUpDown, $"RxTxMapping[{i}]", IntegerUpDown.ValueProperty);

                StackPanel controlContainer = new StackPanel { Orientation = Orientation.Horizontal };
                controlContainer.Children.Add(new TextBlock
                {
                    Text = isRx ? $"Col {i} (Rx):" : $"Row {i - model.AmountOfColumns} (Tx):",
                    Width = 80,
                    Margin = new Thickness(1, 2, 1, 0)
                });
                controlContainer.Children.Add(integerUpDown);
                (isRx ? RxPanel : TxPanel).Children.Add(controlContainer);

                model.RxTxMappingUpDowns.Add(integerUpDown);
            }
        }
    }
}
