/*
 * Row models for PropertyGrid. ItemBase holds what every row shares: INI section and key name,
 * display name, grouping, and styling values derived from the display name. Each subclass supplies
 * DisplayValue and IsDefault, SaveToIni, which writes its value to an IniFile under Section and
 * Name, and Clone, which builds a new instance and copies fields through the chain of Assign
 * overrides. StringItem edits free text; ListTextItem picks one of a list of names and writes the
 * matching value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Controls
{
    public abstract class ItemBase : System.ComponentModel.INotifyPropertyChanged
    {
        public string Section { get; set; } = "General";
        private string _groupName;
        /// <summary>
        /// Falls back to Section while no group name is set, so rows group by section by default.
        /// </summary>
        public string GroupName
        {
            get 
            {
                return this._groupName ?? this.Section;
            }
            set   
            {
                if (this._groupName != value)
                {
                    this._groupName = value;     
                }
            }
        }   
        public string SubGroup1 { get; set; }
        public string Format { get; set; }
        public bool Enabled { get; set; } = true;
        public int SaveIndex { get; set; }

        private string _name;
        /// <summary>
        /// The first non-null Name also becomes DisplayName while DisplayName is unset; renaming
        /// later does not change a DisplayName that is already set.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    if (DisplayName == null)
                    {
                        DisplayName = value;
                    }
                }
            }
        }
        public string DisplayName { get; set; }

        public virtual string DisplayValue
        {
            get
            {
                return "?";
            }
        }


        public virtual bool IsDefault
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A row whose DisplayName is "---" is drawn 1 unit high, with a fixed background brush and
        /// a negative right margin. Any other row gets automatic height (NaN), no background brush
        /// and a right margin of 6. The setters of these three properties ignore what is assigned.
        /// </summary>
        public double RowHeight
        {
            get
            {
                return (DisplayName == "---") ? 1 : double.NaN;
            }
            set { }
        }
        public System.Windows.Media.SolidColorBrush RowBackground
        {
            get
            {
                return (DisplayName == "---") ? new System.Windows.Media.SolidColorBrush(Func.ToColor(0xFFF0F0F0)) : null;
            }
            set { }
        }

        public System.Windows.Thickness RowMargin
        {
            get
            {
                return (DisplayName == "---") ? new System.Windows.Thickness(0, 0, -1, 0) : new System.Windows.Thickness(0, 0, 6, 0);
            }
            set { }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public abstract void SaveToIni(IniFile ini);

        public Func<ItemBase, object> ValueConverter { get; set; }

        public abstract ItemBase Clone();
        /// <summary>
        /// GroupName is read through its getter, so a copy without its own group name stores the
        /// Section value as an explicit group name and will not follow later Section changes. Name
        /// is assigned before DisplayName, which is then overwritten with the source's value. The
        /// ValueConverter delegate is shared, not copied.
        /// </summary>
        protected virtual void Assign(ItemBase rhs)
        {
            GroupName = rhs.GroupName;
            SubGroup1 = rhs.SubGroup1;
            Section = rhs.Section;
            Format = rhs.Format;
            SaveIndex = rhs.SaveIndex;
            Name = rhs.Name;
            DisplayName = rhs.DisplayName;
            Enabled = rhs.Enabled;
            ValueConverter = rhs.ValueConverter;
        }
    }

    public class StringItem : ItemBase
    {
        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    // An empty property name tells bindings that every property changed, so
                    // DisplayValue and FontWeight refresh along with Text.
                    OnPropertyChanged("");
                }
            }
        }
        public string DefaultValue { get; set; }

        public override string DisplayValue
        {
            get
            {
                return Text;
            }
        }

        /// <summary>
        /// With no DefaultValue every text counts as default; otherwise only an exact,
        /// case-sensitive match does. Example: Text "5" with DefaultValue "3" is not default, so
        /// FontWeight becomes bold.
        /// </summary>
        public override bool IsDefault
        {
            get
            {
                return DefaultValue == null || Text == DefaultValue;
            }
        }
        public System.Windows.FontWeight FontWeight
        {
            get
            {
                return IsDefault ? System.Windows.FontWeights.Normal : System.Windows.FontWeights.Bold; 
            }
            set { }
        }

        /// <summary>
        /// Writes Text under Section and Name whatever its value, including when it equals the
        /// default.
        /// </summary>
        public override void SaveToIni(IniFile ini)
        {
            ini.SetString(Section, Name, Text);
        }

        public override ItemBase Clone()
        {
            StringItem copy = new StringItem();
            copy.Assign(this);           
            return copy;
        }

        /// <summary>
        /// Text and DefaultValue are copied only when rhs is a StringItem; for any other type just
        /// the shared fields are copied.
        /// </summary>
        protected override void Assign(ItemBase rhs)
        {
            base.Assign(rhs);
            StringItem st_rhs = rhs as StringItem;
            if(st_rhs != null)
            {
                Text = st_rhs.Text;
                DefaultValue = st_rhs.DefaultValue;
            }
        }
    }

    public class ListTextItem : ItemBase
    {
        /// <summary>
        /// Parallel lists: the name at an index is what is shown, and the value at the same index
        /// is what SaveToIni writes.
        /// </summary>
        public List<object> ListNames { get; set; } = new List<object>();
        public List<string> ListValues { get; set; } = new List<string>();

        private string _selectedText;
        public string SelectedText
        {
            get
            {
                return _selectedText;
            }
            set
            {
                if (_selectedText != value)
                {
                    _selectedText = value;
                    // Only FontWeight is announced; bindings to DisplayValue are not told of the
                    // change.
                    OnPropertyChanged("FontWeight");
                }
            }
        }

        public string DefaultText { get; set; }

        public System.Windows.FontWeight FontWeight
        {
            get
            {
                return IsDefault ? System.Windows.FontWeights.Normal : System.Windows.FontWeights.Bold; 
            }
        }

        public override string DisplayValue
        {
            get
            {
                return SelectedText;
            }
        }

        public override bool IsDefault
        {
            get
            {
                return DefaultText == null || SelectedText == DefaultText;
            }
        }

        /// <summary>
        /// Example: with names Low and High, values 1 and 2, and High selected, 2 is written, as an
        /// int when Format is "int" (int.Parse throws if the value is not an integer) or as text
        /// otherwise. Nothing is written when SelectedText is null, empty or not among ListNames.
        /// </summary>
        public override void SaveToIni(IniFile ini)
        {
            if (!string.IsNullOrEmpty(SelectedText))
            {
                int sel = ListNames.IndexOf(SelectedText);
                if (sel != -1)
                {
                    if(Format == "int")
                    {
                        ini.SetInt(Section, Name, int.Parse(ListValues[sel]));
                    }
                    else
                    {
                        ini.SetString(Section, Name, ListValues[sel]);
                    }
                }
            }
        }

        public override ItemBase Clone()
        {
            ListTextItem copy = new ListTextItem();
            copy.Assign(this);           
            return copy;
        }

        protected override void Assign(ItemBase rhs)
        {
            base.Assign(rhs);
            ListTextItem rlt_rhs = rhs as ListTextItem;
            if(rlt_rhs != null)
            {
                // ToList gives the copy its own lists, so adding or removing entries on one does
                // not affect the other; the entries themselves are shared.
                ListNames = rlt_rhs.ListNames.ToList();
                ListValues = rlt_rhs.ListValues.ToList();
                SelectedText = rlt_rhs.SelectedText;
                DefaultText = rlt_rhs.DefaultText;
            }
        }
    }
}
