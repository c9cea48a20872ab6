using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace CommonModule
{
    /// <summary>
    /// One setting of the chip's settings tree: a bit field inside a register byte (see ByteModel).
    /// The tree and pop-up controls bind to it; its ByteModel packs it into the byte's HexValue
    /// and unpacks it again.
    ///
    /// TypeOfControl tells which fields hold the value:
    /// "TreeCheck" uses Index and TreeCheck; "TreeRadio" uses StartIndex..EndIndex (or the bit
    /// list Indices) and TreeRadioOptions, one entry per field value; "TreeRadioDiscrete" and
    /// "TreeRadioDiscreteDependant" select the option whose RadioDiscreteValues(Dependant) entry
    /// equals the field (a "TreeRadioDiscrete" without RadioDiscreteValues has one option per bit
    /// of the field: option i is bit i set alone); "TreeSlider" and "TreeHexIntInput" hold the field in TreeSlider;
    /// "MultiByteProperty_0" (and its _HexIntInput and _ComboBox_Discrete forms) hold the whole
    /// value of a setting that spans bytes, this byte's bits StartIndex..EndIndex being its bits
    /// MultiByteStartIndex..MultiByteEndIndex; "MultiByteProperty_1" is the part in another
    /// byte, whose whole value lives in the _0 property of the same Name at OtherAddress;
    /// "MultiBitProperty" has no control and reads its bits StartIndex..EndIndex here and
    /// StartIndex_2..EndIndex_2 at OtherAddress.
    /// </summary>
    public class PropertyModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Description from the chip XML

        /// <summary>Element name of the setting in the chip XML.</summary>
        public string Name { get; set; }

        /// <summary>Name shown to the user (the Name attribute).</summary>
        public string PropertyName { get; set; }

        public string TypeOfControl { get; set; }

        /// <summary>First and last bit of the field in its byte, 0..7.</summary>
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }

        /// <summary>Bit range in the other byte of a MultiBitProperty.</summary>
        public int StartIndex_2 { get; set; }
        public int EndIndex_2 { get; set; }

        /// <summary>Bits of the whole multi-byte value that this byte's part holds.</summary>
        public int MultiByteStartIndex { get; set; }
        public int MultiByteEndIndex { get; set; }

        /// <summary>Address key ("0xNN_i") of the other byte of a multi-byte setting.</summary>
        public string OtherAddress { get; set; }

        /// <summary>The bit of a checkbox.</summary>
        public int Index { get; set; }

        /// <summary>The bits of a field given as a list ("0,2,5"); value bit k is Indices[k].</summary>
        public List<int> Indices { get; set; }

        public int AmountOfRadioButtons { get; set; }
        public List<string> RadioButtonNames { get; set; } = new List<string>();
        public List<int> RadioDiscreteValues { get; set; }
        public List<string> RadioDiscreteValuesDependant { get; set; }

        public string DependantPropertyPath { get; set; }
        public string DependantPropertyValue { get; set; }
        public bool ClearPropertyOnHide { get; set; }

        /// <summary>Name of the tree setting whose pop-up control shows this property.</summary>
        public string KeyOfControlToUpdate { get; set; }

        #endregion

        #region Bound values

        private bool _treeCheck;
        public bool TreeCheck
        {
            get => _treeCheck;
            set { if (_treeCheck != value) { _treeCheck = value; OnPropertyChanged(); } }
        }

        private int _treeSlider;
        /// <summary>Value of a slider or number field; the whole value of a multi-byte setting.</summary>
        public int TreeSlider
        {
            get => _treeSlider;
            set
            {
                if (_treeSlider != value)
                {
                    _treeSlider = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(TreeHexValue));
                }
            }
        }

        /// <summary>TreeSlider as hex text ("X2"), for the hex boxes.</summary>
        public string TreeHexValue
        {
            get => TreeSlider.ToString("X2");
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    TreeSlider = Convert.ToInt32(value, 16);
                }
            }
        }

        /// <summary>One entry per option; the selected option is true.</summary>
        public ObservableCollection<bool> TreeRadioOptions { get; set; } = new ObservableCollection<bool>();

        private string _finalValue;
        /// <summary>The value as shown after conversion (set by the slider controls).</summary>
        public string FinalValue
        {
            get => _finalValue;
            set { if (_finalValue != value) { _finalValue = value; OnPropertyChanged(); } }
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set { if (_isEnabled != value) { _isEnabled = value; OnPropertyChanged(); } }
        }

        private bool _isEngineering;
        public bool IsEngineering
        {
            get => _isEngineering;
            set { if (_isEngineering != value) { _isEngineering = value; OnPropertyChanged(); } }
        }

        public bool ShouldBindingsBeReset { get; set; }

        #endregion

        #region Controls

        // The control links are kept in fields of WindowsBase types, so the model also loads
        // where only WindowsBase is present (the tests run under Mono).
        private DependencyObject _uiControlUsedTree;
        private DependencyObject _uiControlUsedPopUp;
        private object _propertiesToUpdate;

        /// <summary>The tree control that shows this property (TreeCheckBox, TreeComboBox, ...).</summary>
        public Control UIControlUsed_Tree
        {
            get => (Control)_uiControlUsedTree;
            set => _uiControlUsedTree = value;
        }

        /// <summary>The pop-up settings control that shows this property.</summary>
        public UserControl UIControlUsed_PopUp
        {
            get => (UserControl)_uiControlUsedPopUp;
            set => _uiControlUsedPopUp = value;
        }

        /// <summary>Whether a change of this property refreshes PropertiesToUpdate.</summary>
        public bool UpdateOtherProperties { get; set; }

        /// <summary>Elements that show something derived from this property.</summary>
        public List<UIElement> PropertiesToUpdate
        {
            get
            {
                if (_propertiesToUpdate == null)
                {
                    _propertiesToUpdate = new List<UIElement>();
                }
                return (List<UIElement>)_propertiesToUpdate;
            }
        }

        #endregion

        #region Field value

        /// <summary>
        /// The whole value of a multi-byte setting: for the combo box of discrete values the value
        /// of the selected option, otherwise TreeSlider.
        /// </summary>
        internal int TotalValue
        {
            get
            {
                if (TypeOfControl == "MultiByteProperty_0_ComboBox_Discrete" && RadioDiscreteValues != null)
                {
                    int selected = TreeRadioOptions.IndexOf(true);
                    if (selected >= 0 && selected < RadioDiscreteValues.Count)
                    {
                        return RadioDiscreteValues[selected];
                    }
                }
                return TreeSlider;
            }
        }

        /// <summary>
        /// Puts bits of the whole value in place (from a byte's part) and, for the combo box of
        /// discrete values, selects the matching option.
        /// </summary>
        internal void SetTotalValueBits(int startBit, int width, int bits)
        {
            int mask = ((1 << width) - 1) << startBit;
            TreeSlider = (TreeSlider & ~mask) | ((bits << startBit) & mask);
            if (TypeOfControl == "MultiByteProperty_0_ComboBox_Discrete" && RadioDiscreteValues != null)
            {
                SelectOption(RadioDiscreteValues.IndexOf(TreeSlider));
            }
        }

        /// <summary>Makes option <paramref name="index"/> the only true one (none for -1).</summary>
        internal void SelectOption(int index)
        {
            for (int i = 0; i < TreeRadioOptions.Count; i++)
            {
                bool selected = i == index;
                if (TreeRadioOptions[i] != selected)
                {
                    TreeRadioOptions[i] = selected;
                }
            }
        }

        #endregion
    }
}
