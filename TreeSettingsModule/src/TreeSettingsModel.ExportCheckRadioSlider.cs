/*
 * Builds the settings-tree controls for individual XML bit nodes and exports the current setting
 * values to a semicolon-separated file. Each Handle* method turns one Bit node into a WPF control
 * plus a PropertyModel, binds the two, adds the model to its ByteModel, and registers it in two
 * ByteDictionary caches: one keyed by the XmlNode, one keyed by the "grandparent/parent/bit" path.
 * FindProperty reads those caches back before falling back to the XML document.
 * WriteSettingParameterValuesToFile walks ByteDictionary.byteDict and uses CalculatePropValue to
 * turn each model's control state into text, so its rows reflect whatever the bound controls
 * currently hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CommonModule;
using org.mariuszgromada.math.mxparser;
using Argument = org.mariuszgromada.math.mxparser.Argument;
using System.ComponentModel;
using System.Xml;
using System.Text;
using System.IO;
using System.Globalization;
using Microsoft.Win32;
using TreeSettingsModule.UserControls;

namespace TreeSettingsModule
{
  public partial class TreeSettingsModel : INotifyPropertyChanged
  {
    #region Creating the tree from the xml file

    /// <summary>
    /// Asks the user for a target path, writes a delimiter hint and a header, then writes one row
    /// per property of every byte in ByteDictionary.byteDict. If the dialog is cancelled, nothing
    /// is written.
    /// </summary>
    public void WriteSettingParameterValuesToFile()
    {
      SaveFileDialog fileDialog = new SaveFileDialog();
      // The suggested file name is the current IC's device name followed by "_settings".
      fileDialog.FileName = ICModel.CurrentIC.DeviceName + "_settings";
      fileDialog.DefaultExt = ".h";
      fileDialog.Filter = "CSV files (.csv)|*.csv";

      string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      fileDialog.InitialDirectory = myDocumentsPath + "\\Obvevo\\Resources";

      string selectedfolder;
      // ShowDialog returns a nullable bool, so only an explicit true continues; false and null
      // both return before the file is touched.
      bool? result = fileDialog.ShowDialog();
      if (result == true)
      {
        selectedfolder = fileDialog.FileName;
      }
      else
      {
        return;
      }

      // Delete and recreate the file
      System.IO.File.WriteAllText(selectedfolder, string.Empty);

      // The "sep=;" first line tells spreadsheet programs to split columns on semicolons rather
      // than on the locale's default separator.
      System.IO.File.AppendAllText(selectedfolder, "sep=;");
      System.IO.File.AppendAllText(selectedfolder, Environment.NewLine);

      // The column order here must match the order in which each data row is concatenated below.
      System.IO.File.AppendAllText(selectedfolder, "Address;Byte Name;Setting Name;Setting Value");
      System.IO.File.AppendAllText(selectedfolder, Environment.NewLine);

      var parentNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");

      List<string> data = new List<string>();

      // Iterate through the properties and their values
      foreach (var entry in ByteDictionary.byteDict)
      {
        foreach (var item in entry.Value.Properties)
        {
          // Entries typed MultiByteProperty_1 get no row of their own; CalculatePropValue reports
          // multi-byte values only through the MultiByteProperty_0 case.
          if (item.TypeOfControl != "MultiByteProperty_1")
          {
            StringBuilder sb = new StringBuilder();
            // Tabs, line feeds and carriage returns are stripped from the name, so a multi-line
            // setting name still occupies a single CSV row.
            string s = Regex.Replace(item.PropertyName, @"\t|\n|\r", "");
            sb.Append(entry.Key + ";" + entry.Value.Name + ";" + s + ";" + CalculatePropValue(item));
            data.Add(sb.ToString());
          }
        }
      }

      // The writer is opened in append mode so the rows land after the header written above
      // instead of replacing it.
      using (StreamWriter writer = new StreamWriter(selectedfolder, true))
      {
        foreach (var line in data)
        {
          writer.WriteLine(line);
        }
      }
    }
    /// <summary>
    /// Returns the byte count of a memory block. An explicit AmountOfBytes attribute wins and must
    /// parse as an integer. Otherwise the result is the largest numeric suffix after the last '_'
    /// in any descendant's Address, plus one.
    /// </summary>
    public int CalculateAmountOfBytes(XmlNode MemBlockNode)
    {
      if (MemBlockNode.Attributes["AmountOfBytes"] != null)
      {
        return int.Parse(MemBlockNode.Attributes["AmountOfBytes"].Value);
      }
      else
      {
        // Example: descendant addresses "REG_0" and "REG_3" give 3 + 1 = 4. An address without '_'
        // or with a non-numeric suffix counts as 0, and a block with no addressed descendants
        // yields 0 + 1 = 1.
        return   MemBlockNode.SelectNodes(".//*[@Address]")
         .Cast<XmlNode>()
         .Select(n => n.Attributes["Address"].Value) // Extract the "Address" attribute value
         .Select(address =>
         {
           string[] parts = address.Split('_');
           return parts.Length > 1 && int.TryParse(parts[parts.Length - 1], out int result) ? result : 0;
         }) // Split and parse
         .DefaultIfEmpty(0) // Ensure it's never empty
         .Max() + 1; // Find the highest value

      }
    }
    /// <summary>
    /// Converts a property's current control state to the text used in the export, choosing the
    /// conversion by TypeOfControl. Any type not listed falls through to "ERROR".
    /// </summary>
    public string CalculatePropValue(PropertyModel propModel)
    {
      switch (propModel.TypeOfControl)
      {
        case "TreeCheck":
          // A checkbox property is exported as the literal "True" or "False" from its bound
          // TreeCheck flag.
          if (propModel.TreeCheck)
          {
            return "True";
          }
          else
          {
            return "False";
          }

        case "TreeRadio":
          // When the radio group is shown as a combo box, the value is the text after the first
          // ':' in the selected value's string, e.g. "x:Fast" gives "Fast". A null selection gives
          // "ERROR", and a string with no ':' makes the index [1] throw.
          if (propModel.UIControlUsed_Tree?.GetType() == typeof(TreeComboBox))
          {
            return (propModel.UIControlUsed_Tree as TreeComboBox).ComboBoxControl.SelectedValue?.ToString().Split(':')[1] ?? "ERROR";
          }
          else
          {
            // TreeRadioOptions and RadioButtonNames are filled in the same order by
            // HandleRadioControl, so the index of the first true option picks that option's title.
            // If no option is true, IndexOf returns -1 and the indexer throws.
            return propModel.RadioButtonNames[propModel.TreeRadioOptions.IndexOf(true)];
          }

        case "TreeSlider":
          // Slider and first-part multi-byte values are exported as the FinalValue string already
          // held by the model; nothing is computed here.
          return propModel.FinalValue;
        case "MultiByteProperty_0":

          return propModel.FinalValue;
        case "TreeRadioDiscrete":
          {
            // Unlike the TreeRadio case there is no null-conditional here, so UIControlUsed_Tree
            // must be set for this control type.
            if (propModel.UIControlUsed_Tree.GetType() == typeof(TreeComboBox))
            {
              return (propModel.UIControlUsed_Tree as TreeComboBox).ComboBoxControl.SelectedValue?.ToString().Split(':')[1] ?? "ERROR";
            }
            else
            {
              // A per-bit field that holds no single bit (0, or several bits) has no option set.
              return propModel.RadioButtonNames.ElementAtOrDefault(propModel.TreeRadioOptions.IndexOf(true)) ?? "ERROR";
            }


          }
        // Same lookup as TreeRadio: the combo-box path takes the text after ':', and the radio
        // path throws when no option is true.
        case "TreeRadioDiscreteDependant":
          {

            if (propModel.UIControlUsed_Tree.GetType() == typeof(TreeComboBox))
            {
              return (propModel.UIControlUsed_Tree as TreeComboBox).ComboBoxControl.SelectedValue?.ToString().Split(':')[1] ?? "ERROR";
            }
            else
            {
              return propModel.RadioButtonNames[propModel.TreeRadioOptions.IndexOf(true)];
            }

          }
        case "TreeHexIntInput":
          {
            // Hex and integer inputs export the raw numeric TreeSlider value through ToString,
            // formatted with the current culture.
            return propModel.TreeSlider.ToString();
          }
        case "MultiByteProperty_0_HexIntInput":
          {

            return propModel.TreeSlider.ToString();
          }




      }
      return "ERROR";

    }
    /// <summary>
    /// Resolves a path of the form "grandparent/parent/bit", relative to /IC/Modules/Tree, to its
    /// PropertyModel. It tries the path cache first, then locates the XML node and tries the node
    /// cache. Last, it scans the byte whose Address matches the node's parent and compares element
    /// names. It returns null when the node does not exist or no property matches.
    /// </summary>
    private PropertyModel FindProperty(string PropertyNodePath)
    {
      if (ByteDictionary._propertyCache_string.TryGetValue(PropertyNodePath, out var cachedProperty))
      {
        return cachedProperty;
      }
      var node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + PropertyNodePath);

      if (node == null)
      {
        return null;
      }
      // Check if the property is already cached
      if (ByteDictionary._propertyCache.TryGetValue(node, out var cachedProperty2))
      {
        return cachedProperty2;
      }
      // ToList takes a snapshot of the byte's properties, so the scan works on a copy of the list
      // as it was when the scan started.
      foreach (var item in ByteDictionary.GetByte(node.ParentNode.Attributes["Address"].Value).Properties.ToList())
      {
        if (item.Name == node.Name)
        {
          return item;
        }
      }
      return null;
    }

    #region create controls

    #region Checkbox

    /// <summary>
    /// Creates a checkbox for a single-bit setting, binds its checked and enabled state to a new
    /// TreeCheck PropertyModel, and adds it directly under the byte's title item. The title falls
    /// back from the bit's Name to the parent's Name, then to "&lt;EMPTY&gt;".
    /// </summary>
    public void HandleCheckControl(XmlNode Bit, ByteModel newByte, TreeByteTitle newByteTitle, TreeView Tree)
    {
      string Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value?? "<EMPTY>";
      string TreeTooltip = Bit.Attributes["Tooltip"]?.Value;
      TreeCheckBox newCheckBox = new TreeCheckBox
      {
        Title = Title,
        ToolTip = TreeTooltip,
      };

      PropertyModel p = new PropertyModel
      {
        Name = Bit.Name,
        TypeOfControl = "TreeCheck",
        PropertyName = Title,
        UIControlUsed_Tree = newCheckBox
      };
      newCheckBox.PropModel = p;


      // Tags are compared in lower case and default to "basic". An "engineering" tag on the parent
      // byte overrides whatever the bit itself declares.
      string readoutString = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
      string ParentReadoutString = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
      if (ParentReadoutString == "engineering")
      {
        readoutString = ParentReadoutString;
      }
      SetVisibility(readoutString, newCheckBox, p);
      CommonFunctions.BindData(Tree, newCheckBox, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
      // A BitsIndex that fails to parse leaves BitIndex at 0, so the checkbox maps to bit 0. A
      // missing BitsIndex attribute throws at .Value instead.
      int.TryParse(Bit.Attributes["BitsIndex"].Value, out int BitIndex);
      p.Index = BitIndex;
      SetDependantProperty(Bit, p);

      // Binding IsChecked to TreeCheck is what lets CalculatePropValue read the checkbox state
      // from the model alone.
      CommonFunctions.BindData(p, newCheckBox.Checkbox, "TreeCheck", System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
      CommonFunctions.BindData(p, newCheckBox.Checkbox, "IsEnabled", UIElement.IsEnabledProperty);


      // Adding the model to the byte's Properties is what makes the setting appear in the export
      // loop over byteDict.
      newByte.Properties.Add(p);
      // Both caches keep the first model registered for a key; later bits with the same node or
      // path are ignored rather than throwing on a duplicate Add.
      if (!ByteDictionary._propertyCache.ContainsKey(Bit))
      {
        ByteDictionary._propertyCache.Add(Bit, p);
      }
      // The path key joins the grandparent, parent and bit element names, e.g. "Page/Cfg/B3",
      // which is the same form FindProperty expects.
      if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
      {
        ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, p);
      }
      newByteTitle.ByteItem.Items.Add(newCheckBox);
    }

    #endregion

    #region RadioButton
    /// <summary>
    /// Creates a sub-title under the byte title with one radio button per possible value of a bit
    /// field. The selection state lives in the PropertyModel's TreeRadioOptions list, one flag per
    /// button.
    /// </summary>
    public void HandleRadioControl(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
    {
      // GroupNameRadio will be used as GroupName for radio buttons

      //this group of controls: this byte - title would be much better suited if it was a group, but it is what it is. 

      string Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>";
      string TreeTooltip = Bit.Attributes["Tooltip"]?.Value;

      TreeByteTitle newTreeTitle = new TreeByteTitle
      {
        Title = Title,
        ToolTip = TreeTooltip,
      };

      if (AutoExpand)
      {
        newTreeTitle.ByteItem.IsExpanded = true;
      }

      newByteTitle.ByteItem.Items.Add(newTreeTitle);


      PropertyModel p = new PropertyModel
      {
        Name = Bit.Name,
        TypeOfControl = "TreeRadio",
        PropertyName = Title
      };


      string readoutString = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
      string ParentReadoutString = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
      if (ParentReadoutString == "engineering")
      {
        readoutString = ParentReadoutString;
      }
      SetVisibility(readoutString, newTreeTitle, p);

      // BitsIndex can take three forms. A comma list such as "1,4,6" gives 2^3 = 8 options. A
      // range such as "2-4" also gives 2^3 = 8. A single index such as "5" gives 2.
      var indices = Bit.Attributes["BitsIndex"].Value;
      int NoOfRadioButtons = 0;
      if (indices.Contains(',')) //list of indexes split at comma
      {
        p.Indices = indices.Split(',').Select(int.Parse).ToList(); // list of indexes
        NoOfRadioButtons = (int)Math.Pow(2, p.Indices.Count);
      }
      else if (indices.Contains('-')) // normal start index - end index
      {
        var se = indices.Split('-');
        p.StartIndex = int.Parse(se[0]);
        p.EndIndex = int.Parse(se[1]);
        NoOfRadioButtons = (int)Math.Pow(2, p.EndIndex - p.StartIndex + 1);
      }
      else //just single index - single bit
      {
        var ind = int.Parse(indices);
        p.StartIndex = ind;
        p.EndIndex = ind;
        NoOfRadioButtons = 2;
      }

      p.AmountOfRadioButtons = NoOfRadioButtons;
      TreeRadioButton[] RadioButton = new TreeRadioButton[NoOfRadioButtons];

      for (int i = 0; i < NoOfRadioButtons; i++)
      {
        // creating data binding per radio button w/ the converter. 
        string RadioTitle = Bit.Attributes["Value" + i.ToString()]?.Value ?? "empty";

        // Radio buttons sharing a WPF GroupName are mutually exclusive, and appending the byte's
        // Address keeps same-named bits in different bytes from clearing each other.
        RadioButton[i] = new TreeRadioButton
        {
          Title = RadioTitle,
          GroupNameRadio = Bit.Name + Byte.Attributes["Address"]?.Value
        };

        //Adjust width
        CommonFunctions.BindData(Tree, RadioButton[i], "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter_Radio());

        // Only options with a non-empty Value{i} attribute are shown. Every button is still
        // created, bound and named, so the option count always equals the power of two computed
        // above.
        if (!string.IsNullOrEmpty(Bit.Attributes["Value" + i.ToString()]?.Value))
        {
          newTreeTitle.ByteItem.Items.Add(RadioButton[i]);
        }
      }
      SetDependantProperty(Bit, p);
      // The control recorded here is the sub-title's tree item, not a TreeComboBox, so
      // CalculatePropValue takes the radio-name lookup for this property.
      p.UIControlUsed_Tree = newTreeTitle.ByteItem;
      for (int i = 0; i < NoOfRadioButtons; i++)
      {
        // Each false flag is added before binding to TreeRadioOptions[i], so the indexed binding
        // path has an element to attach to. Names are added in the same loop to keep both lists
        // index-aligned.
        p.TreeRadioOptions.Add(false);
        CommonFunctions.BindData(p, RadioButton[i].RadioButton, $"TreeRadioOptions[{i}]", System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
        p.RadioButtonNames.Add(RadioButton[i].Title);
      }

      newByte.Properties.Add(p);
      if (!ByteDictionary._propertyCache.ContainsKey(Bit))
      {
        ByteDictionary._propertyCache.Add(Bit, p);
      }
      if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
      {
        ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, p);
      }
    }

    #endregion

    #region Slider
    /// <summary>
    /// Creates a slider whose raw bit value is shown through a conversion declared by the
    /// TypeOfConversion attribute: multiply, percentage, twoscomplement or math. The slider is
    /// placed under the byte title or under a sub-title, depending on the bit range.
    /// </summary>
    public void HandleSliderWithConversion(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
    {

      // Unlike the other handlers there is no "<EMPTY>" fallback, so the title can be null.
      string Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value;

      TreeByteTitle newTreeTitle = new TreeByteTitle
      {
        Title = Title,
        ToolTip = Bit.Attributes["Tooltip"]?.Value,
      };

      if (AutoExpand)
      {
        newTreeTitle.ByteItem.IsExpanded = true;
      }

      //Create all necessary bindings

      TreeSliderWithConversion newTreeSlider = new TreeSliderWithConversion();


      newTreeSlider.DescriptionSlider = Bit.Attributes["Description"]?.Value;
      newTreeSlider.Unit = Bit.Attributes["Unit"]?.Value;
      newTreeSlider.ToolTip = Bit.Attributes["Tooltip"]?.Value;
      newTreeSlider.SettingNodePath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
      newTreeSlider.Margin = new Thickness(0, 1, 0, 1);

      PropertyModel p = new PropertyModel
      {
        Name = Bit.Name,
        TypeOfControl = "TreeSlider",
        PropertyName = Title,
        UIControlUsed_Tree = newTreeSlider
      };

      newTreeSlider.property = p;



      // bind all values ...
      var BitsSplit = Bit.Attributes["BitsIndex"].Value.Split('-');
      p.StartIndex = int.Parse(BitsSplit[0]);
      p.EndIndex = int.Parse(BitsSplit[1]);
      newTreeSlider.AmountOfBits = p.EndIndex - p.StartIndex + 1;
      var maxn = CommonFunctions.FindMaxFromAmountOfBits(newTreeSlider.AmountOfBits);

      // The maximum comes from SliderMax, then Max, and only then from the bit count. The minimum
      // comes from SliderMin, then Min, then 0.
      newTreeSlider.SliderMax = int.Parse(Bit.Attributes["SliderMax"]?.Value ?? Bit.Attributes["Max"]?.Value ?? maxn.ToString());
      newTreeSlider.SliderMin = int.Parse(Bit.Attributes["SliderMin"]?.Value ?? Bit.Attributes["Min"]?.Value ?? "0");
      SetDependantProperty(Bit, p);

      string readoutString = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
      string ParentReadoutString = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
      if (ParentReadoutString == "engineering")
      {
        readoutString = ParentReadoutString;
      }
      // A missing conversion type stops tree creation with an exception that names the offending
      // setting path.
      if (Bit.Attributes["TypeOfConversion"] == null)
      {
        throw new Exception("'" + Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name + "' is missing 'TypeOfConversion'");
      }
      var Conversion = Bit.Attributes["TypeOfConversion"].Value.ToLower();

      // The type is lowercased before the switch, so matching is case-insensitive. An unrecognised
      // value sets no conversion fields at all.
      switch (Conversion)
      {
        case "multiply":
          // Invariant culture makes "0.5" parse the same on every locale. MultiplyWith defaults to
          // 1, and MultiplyWithNode optionally stores the name of another node.
          newTreeSlider.MultiplicationValue = double.Parse(Bit.Attributes["MultiplyWith"]?.Value ?? "1", CultureInfo.InvariantCulture);
          if (Bit.Attributes["MultiplyWithNode"] != null)
          {
            newTreeSlider.MultiplicationValueNode = Bit.Attributes["MultiplyWithNode"].Value;
          }
          break;

        case "percentage":
          // DivideWith is required for percentage; without it, .Value throws.
          newTreeSlider.PercentageDivideValue = double.Parse(Bit.Attributes["DivideWith"].Value, CultureInfo.InvariantCulture);
          break;
        case "twoscomplement":
          newTreeSlider.DoTwosComplement = true;
          break;

        case "math":
          {
            // The math conversion reads a child Conversion element. Its Expression is evaluated
            // with mXparser, and "value" is always declared as an argument, starting at 0.
            var expressionNode = Bit.SelectSingleNode("Conversion");

            newTreeSlider.expression = new Expression(expressionNode.Attributes["Expression"].Value);
            newTreeSlider.expression.addArguments(new Argument("value", 0));
            // Only version_0 through version_19 are checked, and each is declared as an argument
            // only if the expression text contains that exact name.
            if (expressionNode.Attributes["Expression"].Value.Contains("version")) // create the version arguments used in the expression, populated at runtime
            {
              for (int i = 0; i < 20; i++)
              {
                var version_arg = $"version_{i}";

                if (expressionNode.Attributes["Expression"].Value.Contains($"{version_arg}"))
                {
                  newTreeSlider.expression.addArguments(new Argument(version_arg, 0));
                }

                properties_containing_version_arguments.Add(newTreeSlider);
              }
            }

            // Arguments has the form "name=path,name2=path2". Each name is declared in the
            // expression, argumentnodes keeps every path, and arguments keeps only the names whose
            // path resolved to a property.
            if (expressionNode.Attributes["Arguments"] != null)
            {
              foreach (var arg in expressionNode.Attributes["Arguments"].Value.Split(','))
              {
                var argsplit = arg.Split('=');
                newTreeSlider.expression.addArguments(new Argument(argsplit[0], 0));
                var prop = GetPropertyModelByNode(argsplit[1]);
                if (prop != null) // can be null for macro arguments - GAIN_1 and GAIN_2
                {
                  newTreeSlider.arguments.Add(argsplit[0], prop);
                }
                newTreeSlider.argumentnodes.Add(argsplit[0], argsplit[1]);
              }
            }
            // Add any signed arguments
            if (expressionNode.Attributes["SignedArguments"] != null)
            {
              // SignedArguments is a plain comma-separated list of argument names.
              foreach (var arg in expressionNode.Attributes["SignedArguments"].Value.Split(','))
              {
                newTreeSlider.signedarguments.Add(arg);
              }
            }

            // DecimalPlaces is required on the Conversion element; a missing attribute throws.
            newTreeSlider.DecimalPlaces = int.Parse(expressionNode.Attributes["DecimalPlaces"].Value);

            treeModel.properties_containing_tree_arguments.Add(newTreeSlider);

            break;
          }
      }

      // The Add offset defaults to 0 and is parsed with invariant culture, like the multiplier.
      newTreeSlider.AddValue = double.Parse(Bit.Attributes["Add"]?.Value ?? "0", CultureInfo.InvariantCulture);

      // All Normal Start - End Bits will be packed into one slider with a name. 
      CommonFunctions.BindData(Tree, newTreeSlider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
      CommonFunctions.BindData(p, newTreeSlider.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);
      // For a full-byte slider, the visibility tag is applied to the byte title itself, and the
      // sub-title created above is never added to the tree.
      if (p.StartIndex == 0 && p.EndIndex == 7) // if its a byte slider - dont packet it into a TreeByteTitle
      {
        newByteTitle.ByteItem.Items.Add(newTreeSlider);
        newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
        SetVisibility(readoutString, newByteTitle, p);
      }
      else // otherwise if its a pair of bits, pack it into a sub title
      {
        newTreeTitle.ByteItem.Items.Add(newTreeSlider);
        newByteTitle.ByteItem.Items.Add(newTreeTitle);
        SetVisibility(readoutString, newTreeTitle, p);

      }

      newByte.Properties.Add(p);

      if (!ByteDictionary._propertyCache.ContainsKey(Bit))
      {
        ByteDictionary._propertyCache.Add(Bit, p);
      }
      if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
      {
        ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, p);
      }
    }

    /// <summary>
    /// Creates a slider with no value conversion. Unlike the other handlers, it registers the model
    /// in the byte and in both caches before parsing BitsIndex, so a parse failure still leaves the
    /// model registered.
    /// </summary>
    public void HandleSlider(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
    {
      // this code handles a slider without conversion


      TreeSliderWithoutConversion newTreeSlider = new TreeSliderWithoutConversion
      {
        ToolTip = Bit.Attributes["Tooltip"]?.Value,
        Margin = new Thickness(0, 1, 0, 1),
      };


      PropertyModel p = new PropertyModel
      {
        Name = Bit.Name,
        TypeOfControl = "TreeSlider",
        PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
        UIControlUsed_Tree = newTreeSlider
      };

      newTreeSlider.property = p;
      newByte.Properties.Add(p);
      if (!ByteDictionary._propertyCache.ContainsKey(Bit))
      {
        ByteDictionary._propertyCache.Add(Bit, p);
      }
      if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
      {
        ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, p);
      }


      var BitsSplit = Bit.Attributes["BitsIndex"].Value.Split('-');
      p.StartIndex = int.Parse(BitsSplit[0]);
      p.EndIndex = int.Parse(BitsSplit[1]);
      // The default maximum is the largest value the bit range can hold, e.g. "0-3" gives 2^4 - 1
      // = 15 and "0-7" gives 255.
      var maxn = (int)(Math.Pow(2, p.EndIndex - p.StartIndex + 1) - 1);
      newTreeSlider.SliderMax = int.Parse(Bit.Attributes["SliderMax"]?.Value ?? Bit.Attributes["Max"]?.Value ?? maxn.ToString());
      newTreeSlider.SliderMin = int.Parse(Bit.Attributes["SliderMin"]?.Value ?? Bit.Attributes["Min"]?.Value ?? "0");
      SetDependantProperty(Bit, p);

      // create the title
      TreeByteTitle newTreeTitle = new TreeByteTitle
      {
        Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
        ToolTip = Bit.Attributes["Tooltip"]?.Value,
      };
      if (AutoExpand)
      {
        newTreeTitle.ByteItem.IsExpanded = true;
      }

      string readoutString = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
      string ParentReadoutString = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
      if (ParentReadoutString == "engineering")
      {
        readoutString = ParentReadoutString;
      }
      // Placement depends on SliderMax, not on the bit range. A maximum under 255 puts the slider
      // in its own sub-title, which also receives the visibility tag. Otherwise the byte title
      // receives both, so a "0-7" field with SliderMax 100 still gets a sub-title.
      SetVisibility(readoutString, newTreeSlider.SliderMax < 255 ? newTreeTitle : newByteTitle, p);


      // The width converter is chosen to match that placement: WidthConverter2 for sliders inside
      // a sub-title, WidthConverter for sliders placed directly under the byte title.
      if (newTreeSlider.SliderMax < 255)
      {
        CommonFunctions.BindData(Tree, newTreeSlider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
      }
      else
      {
        CommonFunctions.BindData(Tree, newTreeSlider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter());
      }


      CommonFunctions.BindData(p, newTreeSlider.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);

      if (newTreeSlider.SliderMax < 255) // smaller sliders are packed into a subtitle
      {
        newByteTitle.ByteItem.Items.Add(newTreeTitle);
        newTreeTitle.ByteItem.Items.Add(newTreeSlider);
      }
      else // otherwise add the slider directly
      {
        newByteTitle.ByteItem.Items.Add(newTreeSlider);
      }
    }

    #endregion

    #endregion

    #endregion



  }
}
