/*
 * Row items of a settings grid. Each item holds a current value, an optional default and the means
 * to write itself to an IniFile under Section and Name. A null default makes IsDefault true, and
 * ValueItemBase turns IsDefault into the bold or normal FontWeight. Value setters call Changed,
 * which raises PropertyChanged with an empty name so every bound property, DisplayValue and
 * FontWeight included, is re-read. Clone creates the same type and calls Assign. Assign chains to
 * base.Assign and then copies its own fields, mostly into backing fields, so no notifications or
 * side effects fire while copying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Utils.Controls
{
	/// <summary>Base of the rows that show their value in bold while it differs from the default.</summary>
	public abstract class ValueItemBase : ItemBase
	{
		/// <summary>
		/// The weight is worked out on each read from IsDefault, so it follows the value without a
		/// stored field.
		/// </summary>
		public FontWeight FontWeight
		{
			get { return IsDefault ? FontWeights.Normal : FontWeights.Bold; }
			set { }
		}

		/// <summary>
		/// In WPF's change notification an empty property name means that all properties changed.
		/// </summary>
		protected void Changed() => OnPropertyChanged("");
	}

	public class BoolItem : ValueItemBase
	{
		private bool _condition;
		private readonly List<ItemBase> dependants = new List<ItemBase>();

		/// <summary>The dependants are enabled exactly while the condition holds.</summary>
		public bool Condition
		{
			get { return _condition; }
			set
			{
				_condition = value;
				foreach (var d in dependants)
				{
					// Each dependant is notified on its own, because changing Enabled alone raises
					// nothing here.
					d.Enabled = value;
					d.OnPropertyChanged("");
				}
				Changed();
			}
		}

		public bool? DefaultValue { get; set; }

		public void AddDependencyItem(ItemBase item)
		{
			dependants.Add(item);
			// The new dependant takes on the current state at once, without waiting for the next
			// change of Condition.
			item.Enabled = Condition;
		}

		public override string DisplayValue => Condition.ToString();
		/// <summary>
		/// A null default always counts as default; with DefaultValue false, a Condition of true is
		/// shown bold.
		/// </summary>
		public override bool IsDefault => DefaultValue == null || Condition == DefaultValue;
		public override void SaveToIni(IniFile ini) => ini.SetBool(Section, Name, Condition, SaveIndex);

		public override ItemBase Clone()
		{
			var item = new BoolItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is BoolItem src)
			{
				// Only the backing field is copied, so no dependant is touched. The dependants
				// list is not copied either, so the clone starts with none.
				_condition = src.Condition;
				DefaultValue = src.DefaultValue;
			}
		}
	}

	public class LongItem : ValueItemBase
	{
		private long _value;
		public long Value { get { return _value; } set { _value = value; Changed(); } }
		public long? DefaultValue { get; set; }

		public override string DisplayValue => Value.ToString();
		public override bool IsDefault => DefaultValue == null || Value == DefaultValue;
		public override void SaveToIni(IniFile ini) => ini.SetLong(Section, Name, Value, SaveIndex);

		public override ItemBase Clone()
		{
			var item = new LongItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is LongItem src)
			{
				_value = src.Value;
				DefaultValue = src.DefaultValue;
			}
		}
	}

	public class DecimalItem : ValueItemBase
	{
		private decimal _value;
		public decimal Value { get { return _value; } set { _value = value; Changed(); } }
		public decimal? DefaultValue { get; set; }

		public override string DisplayValue => Value.ToString();
		public override bool IsDefault => DefaultValue == null || Value == DefaultValue;
		/// <summary>
		/// The decimal is written through SetFloat, as DecimalItem's storage form.
		/// </summary>
		public override void SaveToIni(IniFile ini) => ini.SetFloat(Section, Name, Value, SaveIndex);

		public override ItemBase Clone()
		{
			var item = new DecimalItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is DecimalItem src)
			{
				_value = src.Value;
				DefaultValue = src.DefaultValue;
			}
		}
	}

	/// <summary>A number edited with up/down buttons within Min..Max; ValueConverter, when set, gives the stored value.</summary>
	public class UpDownItem : ValueItemBase
	{
		private decimal _value;
		public bool Integer { get; set; }
		public decimal Value { get { return _value; } set { _value = value; Changed(); } }
		public decimal? DefaultValue { get; set; }
		public decimal Min { get; set; }
		public decimal Max { get; set; }
		public decimal Step { get; set; }

		/// <summary>
		/// Format is a composite format string with the value as {0}; for example, "{0}%" with
		/// Value 50 shows "50%", and no Format shows the bare number.
		/// </summary>
		public override string DisplayValue => string.Format(Format ?? "{0}", Value);
		public override bool IsDefault => DefaultValue == null || Value == DefaultValue;

		public override void SaveToIni(IniFile ini)
		{
			// ValueConverter's result, when it is set and not null, replaces Value as the stored
			// number. Convert.ToDecimal then accepts any numeric type it returns.
			var v = Convert.ToDecimal(ValueConverter?.Invoke(this) ?? Value);
			// The cast to long drops the fraction toward zero, so 2.7 is stored as 2 and -2.7 as
			// -2.
			if (Integer)
				ini.SetLong(Section, Name, (long)v, SaveIndex);
			else
				ini.SetFloat(Section, Name, v, SaveIndex);
		}

		public override ItemBase Clone()
		{
			var item = new UpDownItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is UpDownItem src)
			{
				Integer = src.Integer;
				_value = src.Value;
				DefaultValue = src.DefaultValue;
				// Min, Max and Step are copied for the clone; the Value setter itself does not
				// check them.
				Min = src.Min;
				Max = src.Max;
				Step = src.Step;
			}
		}
	}

	/// <summary>Several choices at once; with Format "int" the values are stored as numbers, else as text.</summary>
	public class ListTextMultiSelectItem : ValueItemBase
	{
		/// <summary>
		/// Maps each shown text to the value that is stored for it; ListSelectedText holds the
		/// chosen subset with the same values.
		/// </summary>
		public Dictionary<string, object> ListText { get; set; }
		public Dictionary<string, object> ListSelectedText { get; set; }
		public Dictionary<string, object> ListDefaultSelectedText { get; set; }

		public override string DisplayValue => string.Join(", ", ListSelectedText?.Keys ?? Enumerable.Empty<string>());

		/// <summary>
		/// Only the chosen texts are compared, sorted, so {"B","A"} equals a default of {"A","B"};
		/// a null selection counts as empty.
		/// </summary>
		public override bool IsDefault
			=> ListDefaultSelectedText == null || ListDefaultSelectedText.Keys.OrderBy(x => x).SequenceEqual((ListSelectedText?.Keys ?? Enumerable.Empty<string>()).OrderBy(x => x));

		/// <summary>Toggles one choice, as the editor's check boxes do.</summary>
		public void Select(string text, bool selected)
		{
			// The text must be a key of ListText, or the Dictionary lookup throws; removing a text
			// that is not selected does nothing.
			if (selected)
				ListSelectedText[text] = ListText[text];
			else
				ListSelectedText.Remove(text);
			Changed();
		}

		public override void SaveToIni(IniFile ini)
		{
			var values = ListSelectedText?.Values ?? Enumerable.Empty<object>();
			// With "int" every stored value goes through Convert.ToInt32, so "5" and 5 both store
			// 5. Otherwise each value's ToString is written. The order is the dictionary's
			// enumeration order.
			if (Format == "int")
				ini.SetIntList(Section, Name, values.Select(Convert.ToInt32).ToList());
			else
				ini.SetStringList(Section, Name, values.Select(x => x.ToString()).ToList());
		}

		public override ItemBase Clone()
		{
			var item = new ListTextMultiSelectItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is ListTextMultiSelectItem src)
			{
				// New dictionaries are made, so toggling choices on the clone leaves the source's
				// selection alone; the values in them are shared.
				ListText = src.ListText == null ? null : new Dictionary<string, object>(src.ListText);
				ListSelectedText = src.ListSelectedText == null ? null : new Dictionary<string, object>(src.ListSelectedText);
				ListDefaultSelectedText = src.ListDefaultSelectedText == null ? null : new Dictionary<string, object>(src.ListDefaultSelectedText);
			}
		}
	}

	/// <summary>A list choice with a check box; the flag is stored at index 1 of the same entry.</summary>
	public class ListBoxWithCheckBoxItem : ListTextItem
	{
		private bool _condition;
		/// <summary>
		/// Only FontWeight is notified, since the flag changes the bold state but not the list
		/// choice's display.
		/// </summary>
		public bool Condition { get { return _condition; } set { _condition = value; OnPropertyChanged("FontWeight"); } }
		public bool? DefaultCondition { get; set; }
		public string ConditionText { get; set; }

		/// <summary>
		/// The row is default only when both the list choice and the check box match their
		/// defaults.
		/// </summary>
		public override bool IsDefault => base.IsDefault && (DefaultCondition == null || Condition == DefaultCondition);

		public override void SaveToIni(IniFile ini)
		{
			base.SaveToIni(ini);
			// The list choice is written first; the flag then goes to index 1 of the same
			// Section/Name entry.
			ini.SetBool(Section, Name, Condition, 1);
		}

		public override ItemBase Clone()
		{
			var item = new ListBoxWithCheckBoxItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is ListBoxWithCheckBoxItem src)
			{
				_condition = src.Condition;
				DefaultCondition = src.DefaultCondition;
				ConditionText = src.ConditionText;
			}
		}
	}

	/// <summary>A list whose entries its owner fills and changes through the callbacks; OnSave writes it.</summary>
	public class SelfModifyingListTextItem : ValueItemBase
	{
		private object _selectedValue;
		public List<object> ListNames { get; set; } = new List<object>();
		public object SelectedValue { get { return _selectedValue; } set { _selectedValue = value; Changed(); } }
		public object DefaultValue { get; set; }
		public Action<SelfModifyingListTextItem> OnFillList { get; set; }
		public Func<object, SelfModifyingListTextItem, bool> OnItemSelected { get; set; }
		public Action<IniFile, SelfModifyingListTextItem> OnSave { get; set; }
		public Func<object, string> GetDisplayValue { get; set; }

		public override string DisplayValue => GetDisplayValue?.Invoke(SelectedValue) ?? SelectedValue?.ToString();
		/// <summary>
		/// The object == operator compares references, so SelectedValue counts as default only
		/// while it is the same instance as DefaultValue.
		/// </summary>
		public override bool IsDefault => DefaultValue == null || SelectedValue == DefaultValue;
		/// <summary>
		/// Nothing is written when OnSave is not set.
		/// </summary>
		public override void SaveToIni(IniFile ini) => OnSave?.Invoke(ini, this);

		/// <summary>The clone fills its own list, so it never shares the list's controls.</summary>
		public override ItemBase Clone()
		{
			var item = new SelfModifyingListTextItem();
			item.Assign(this);
			// Assign copies neither ListNames nor SelectedValue, so this callback is what fills
			// the clone's list.
			item.OnFillList?.Invoke(item);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is SelfModifyingListTextItem src)
			{
				DefaultValue = src.DefaultValue;
				OnFillList = src.OnFillList;
				OnItemSelected = src.OnItemSelected;
				OnSave = src.OnSave;
				GetDisplayValue = src.GetDisplayValue;
			}
		}
	}

	/// <summary>
	/// Rows of a text and a choice, stored as text/value pairs in one entry; with Format "int"
	/// the value is the choice's number from strIntPairs.
	/// </summary>
	public class StringListMixedWithComboBoxItem : ValueItemBase
	{
		public string FirstColumnHeader { get; set; }
		public string SecondColumnHeader { get; set; }
		private List<Tuple<string, string>> _values = new List<Tuple<string, string>>();
		public List<Tuple<string, string>> Values { get { return _values; } set { _values = value; Changed(); } }
		public List<Tuple<string, string>> DefaultValues { get; set; }
		public List<string> Choices { get; set; }
		public List<Tuple<string, int>> strIntPairs { get; set; }

		public override string DisplayValue => string.Join("; ", Values.Select(v => v.Item1 + " = " + v.Item2));
		/// <summary>
		/// Tuple compares by its items, and order matters: [("a","1"),("b","2")] differs from the
		/// same pairs reversed.
		/// </summary>
		public override bool IsDefault => DefaultValues == null || DefaultValues.SequenceEqual(Values);

		public override void SaveToIni(IniFile ini)
		{
			// The old entry is removed first, so a shorter list leaves no stale indices behind
			// from an earlier save.
			ini.RemoveEntry(Section, Name);
			int n = 0;
			foreach (var v in Values)
			{
				// Pair k takes indices 2k and 2k+1. For example, [("a","Yes"),("b","No")] is
				// written as 0 "a", 1 "Yes", 2 "b", 3 "No".
				ini.SetString(Section, Name, v.Item1, n++);
				if (Format == "int")
					ini.SetInt(Section, Name, strIntPairs?.Find(x => x.Item1 == v.Item2)?.Item2 ?? -1, n++);
				else
					ini.SetString(Section, Name, v.Item2, n++);
			}
		}

		public override ItemBase Clone()
		{
			var item = new StringListMixedWithComboBoxItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is StringListMixedWithComboBoxItem src)
			{
				FirstColumnHeader = src.FirstColumnHeader;
				SecondColumnHeader = src.SecondColumnHeader;
				// The lists are copied and the tuples inside them are shared, as they cannot be
				// changed. This line goes through the setter, so it raises Changed.
				Values = src.Values?.ToList();
				DefaultValues = src.DefaultValues?.ToList();
				Choices = src.Choices?.ToList();
				strIntPairs = src.strIntPairs?.ToList();
			}
		}
	}

	/// <summary>One line of text stored as one string.</summary>
	public abstract class TextValueItemBase : ValueItemBase
	{
		private string _value;
		public string Value { get { return _value; } set { _value = value; Changed(); } }
		public string DefaultValue { get; set; }

		public override string DisplayValue => Value;
		public override bool IsDefault => DefaultValue == null || Value.StatesEqual(DefaultValue);
		/// <summary>
		/// A null value is written as an empty string, and the entry is written without an index.
		/// </summary>
		public override void SaveToIni(IniFile ini) => ini.SetString(Section, Name, Value ?? "");

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is TextValueItemBase src)
			{
				_value = src.Value;
				DefaultValue = src.DefaultValue;
			}
		}
	}

	public class PasswordEditItem : TextValueItemBase
	{
		/// <summary>
		/// Shows one asterisk per character: "abc" gives "***", and null gives an empty string.
		/// </summary>
		public override string DisplayValue => new string('*', Value?.Length ?? 0);

		public override ItemBase Clone()
		{
			var item = new PasswordEditItem();
			item.Assign(this);
			return item;
		}
	}

	public class FolderEditItem : TextValueItemBase
	{
		public Func<string, string> ExpandPathMacros { get; set; }

		public override ItemBase Clone()
		{
			var item = new FolderEditItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is FolderEditItem src)
				ExpandPathMacros = src.ExpandPathMacros;
		}
	}

	public class MacrosEditItem : TextValueItemBase
	{
		public List<Tuple<string, Tuple<string, string>[]>> MacrosList { get; set; }

		public override ItemBase Clone()
		{
			var item = new MacrosEditItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is MacrosEditItem src)
				MacrosList = src.MacrosList;
		}
	}

	/// <summary>Text edited in a box; the list variants keep one value per line.</summary>
	public abstract class TextItemBase : ValueItemBase
	{
		private string _text;
		public string Text { get { return _text; } set { _text = value; Changed(); } }
		public string DefaultText { get; set; }

		/// <summary>
		/// Line breaks show as "; ". A "\r" before each "\n" stays in the shown text.
		/// </summary>
		public override string DisplayValue => Text?.Replace("\n", "; ");
		public override bool IsDefault => DefaultText == null || Text.StatesEqual(DefaultText);

		/// <summary>The non-empty lines, trimmed.</summary>
		protected List<string> Lines => (Text ?? "").Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();

		public override void SaveToIni(IniFile ini) => ini.SetStringList(Section, Name, Lines);

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is TextItemBase src)
			{
				_text = src.Text;
				DefaultText = src.DefaultText;
			}
		}
	}

	public class PageRangeListItem : TextItemBase
	{
		/// <summary>
		/// This type shows and stores the raw text as one string, not the list of lines.
		/// </summary>
		public override string DisplayValue => Text;
		public override void SaveToIni(IniFile ini) => ini.SetString(Section, Name, Text ?? "");

		public override ItemBase Clone()
		{
			var item = new PageRangeListItem();
			item.Assign(this);
			return item;
		}
	}

	public class PasswordStringListItem : TextItemBase
	{
		/// <summary>
		/// Each line is masked with one asterisk per character, so "ab\ncde" shows as "**; ***".
		/// </summary>
		public override string DisplayValue => string.Join("; ", Lines.Select(x => new string('*', x.Length)));

		public override ItemBase Clone()
		{
			var item = new PasswordStringListItem();
			item.Assign(this);
			return item;
		}
	}

	public class EditableStringListItem : TextItemBase
	{
		public override ItemBase Clone()
		{
			var item = new EditableStringListItem();
			item.Assign(this);
			return item;
		}
	}

	/// <summary>A line of two quotes ("") stands for an empty value, so that blank values are kept.</summary>
	public class EditableQuotedStringListItem : TextItemBase
	{
		public override void SaveToIni(IniFile ini)
			=> ini.SetStringList(Section, Name, (Text ?? "").Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).Select(x => x == "\"\"" ? "" : x).ToList());

		public override ItemBase Clone()
		{
			var item = new EditableQuotedStringListItem();
			item.Assign(this);
			return item;
		}
	}

	public class FolderStringListItem : TextItemBase
	{
		public override ItemBase Clone()
		{
			var item = new FolderStringListItem();
			item.Assign(this);
			return item;
		}
	}

	public enum Status { Enabled, Disabled }

	/// <summary>Scale units; the numbers equal Measurement.Unit's, which reads the same key.</summary>
	public enum Units { Pix = (int)Measurement.Unit.Pixel, Percent = (int)Measurement.Unit.Percent }

	/// <summary>
	/// Carries the time before and after a change of a time picker's value.
	/// </summary>
	public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
	{
		public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
		public TimeSpan NewTime { get; set; }
		public TimeSpan OldTime { get; set; }
	}
}
