/*
 * Builds an ordered list of typed setting items, each tagged with a group, a section and a key
 * name, and each filled from caller values and defaults before it is appended. The list-box
 * variants build index-aligned ListNames and ListValues, turning choices that start with "---" or
 * "n--" into plain or labelled separators, and then swap the stored selected and default values
 * for the matching display names. Begin_SubGroup and End_SubGroup share a start index and two
 * names, so every item added between the two calls is restamped. FromIniFile turns INI entries
 * into generic items, while RemoveDuplicates and RemoveItem prune entries by section and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using TaskProcessor.Communicator;

namespace Utils.Controls
{
	public class PropertyItemList : List<ItemBase>
	{
		/// <summary>
		/// Count at the last Begin_SubGroup call, where End_SubGroup starts restamping. Only one
		/// start index is kept, so subgroups cannot nest; a second Begin call overwrites the first.
		/// </summary>
		private int beg;

		/// <summary>
		/// Group name saved by Begin_SubGroup and written onto each item in the subgroup range by
		/// End_SubGroup.
		/// </summary>
		private string _groupName;

		/// <summary>
		/// Subgroup name saved by Begin_SubGroup and written to SubGroup1 by End_SubGroup.
		/// </summary>
		private string _subGroupName;

		/// <summary>
		/// Returns a new list with the result of item.Clone for each entry, in the same order. The
		/// subgroup start index and the two saved names are not carried over.
		/// </summary>
		public PropertyItemList Clone()
		{
			PropertyItemList propertyItemList = new PropertyItemList();
			foreach (ItemBase item in this)
			{
				propertyItemList.Add(item.Clone());
			}
			return propertyItemList;
		}

		/// <summary>
		/// Section and Name are empty strings, so every separator looks the same to
		/// ItemBase_Comparer, and RemoveDuplicates keeps only the first one.
		/// </summary>
		public void AddSeparator(string groupName)
		{
			Add(new SeparatorItem
			{
				GroupName = groupName,
				Section = "",
				Name = "",
				DisplayName = "---"
			});
		}

		/// <summary>
		/// Returns the created item so the caller can set more properties after it is already in
		/// the list.
		/// </summary>
		public BoolItem AddBool(string groupName, string section, string name, string displayName, bool value, bool? defaultValue)
		{
			BoolItem item = new BoolItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Condition = value,
				DefaultValue = defaultValue
			};
			Add(item);
			return item;
		}

		/// <summary>
		/// Returns the appended item. A null defaultValue leaves DefaultValue unset.
		/// </summary>
		public DecimalItem AddFloat(string groupName, string section, string name, string displayName, decimal value, decimal? defaultValue = null)
		{
			DecimalItem decimalItem = new DecimalItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Value = value,
				DefaultValue = defaultValue
			};
			Add(decimalItem);
			return decimalItem;
		}

		/// <summary>
		/// The int is widened into a LongItem, and the item is returned for further setup.
		/// </summary>
		public LongItem AddInt(string groupName, string section, string name, string displayName, int value, int? defaultValue = null)
		{
			LongItem item = new LongItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Value = value,
				DefaultValue = defaultValue
			};
			Add(item);
			return item;
		}

		/// <summary>
		/// Uses LongItem as well, so the full uint range fits without overflow. Unlike AddInt, this
		/// method returns nothing.
		/// </summary>
		public void AddUInt(string groupName, string section, string name, string displayName, uint value, uint? defaultValue = null)
		{
			LongItem item = new LongItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Value = value,
				DefaultValue = defaultValue
			};
			Add(item);
		}

		public void AddString(string groupName, string section, string name, string displayName, string value, string defaultValue = null)
		{
			Add(new StringItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Text = value,
				DefaultValue = defaultValue
			});
		}

		/// <summary>
		/// Integer = false marks this spin item as fractional, and AddLongUpDown sets the flag to
		/// true. A null format becomes "{0}", which shows the bare value.
		/// </summary>
		public void AddFloatUpDown(string groupName, string section, string name, string displayName, decimal value, decimal? defValue, decimal min, decimal max, decimal step, string format = null)
		{
			Add(new UpDownItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Integer = false,
				Value = value,
				DefaultValue = defValue,
				Min = min,
				Max = max,
				Step = step,
				Format = (format ?? "{0}")
			});
		}

		public void AddLongUpDown(string groupName, string section, string name, string displayName, long value, long? defValue, long min, long max, long step, string format = null)
		{
			UpDownItem item = new UpDownItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Integer = true,
				Value = value,
				DefaultValue = defValue,
				Min = min,
				Max = max,
				Step = step,
				Format = (format ?? "{0}")
			};
			Add(item);
		}

		/// <summary>
		/// Stores the enum's name as the selected text and its int value as the list value, so
		/// Format is "int".
		/// </summary>
		public void AddEnum<T>(string groupName, string section, string name, string displayName, T selectedValue, T? defaultValue, List<T> values = null) where T : struct, Enum
		{
			ListTextItem listTextItem = new ListTextItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = "int",
				SelectedText = selectedValue.ToString()
			};
			// Nullable ToString gives an empty string when defaultValue has no value, so a missing
			// default becomes empty DefaultText.
			listTextItem.DefaultText = defaultValue.ToString() ?? "";
			// When values is supplied, only those members are offered, in the caller's order.
			// Otherwise every member returned by Enum.GetValues is offered.
			if (values != null)
			{
				foreach (T value in values)
				{
					listTextItem.ListNames.Add(value.ToString());
					// The value is unboxed as int, so T must have int as its underlying type. An
					// enum based on another integral type throws InvalidCastException here.
					listTextItem.ListValues.Add(((int)(object)value).ToString());
				}
			}
			else
			{
				foreach (T item in Enum.GetValues(typeof(T)))
				{
					listTextItem.ListNames.Add(item.ToString());
					listTextItem.ListValues.Add(((int)(object)item).ToString());
				}
			}
			Add(listTextItem);
		}

		/// <summary>
		/// ListText maps each display string to its int id. When two choices share a display
		/// string, the later one overwrites the earlier. selectedItems must not be null, because
		/// Contains is called on it for each choice.
		/// </summary>
		public void AddListBoxMultiSelect(string groupName, string section, string name, string displayName, in List<int> selectedItems, in List<int> defaultSelectedItems, in List<Tuple<int, string>> choices, bool sort = false)
		{
			ListTextMultiSelectItem listTextMultiSelectItem = new ListTextMultiSelectItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = "int",
				ListText = new Dictionary<string, object>(),
				ListSelectedText = new Dictionary<string, object>()
			};
			// When sort is true, a sorted copy ordered by display text is used and the caller's
			// list is left untouched. Only the order of insertion changes.
			List<Tuple<int, string>> list = (sort ? choices.OrderBy(x => x.Item2).ToList() : choices);
			foreach (Tuple<int, string> item in list)
			{
				listTextMultiSelectItem.ListText[item.Item2] = item.Item1;
				if (selectedItems.Contains(item.Item1))
				{
					listTextMultiSelectItem.ListSelectedText[item.Item2] = item.Item1;
				}
				// ListDefaultSelectedText is created only when defaults were passed and at least
				// one choice exists. It can end up empty when no default id matches a choice.
				if (defaultSelectedItems != null)
				{
					if (listTextMultiSelectItem.ListDefaultSelectedText == null)
					{
						listTextMultiSelectItem.ListDefaultSelectedText = new Dictionary<string, object>();
					}
					if (defaultSelectedItems.Contains(item.Item1))
					{
						listTextMultiSelectItem.ListDefaultSelectedText[item.Item2] = item.Item1;
					}
				}
			}
			Add(listTextMultiSelectItem);
		}

		/// <summary>
		/// Keys are the ToString names of the values. Selected and default entries store the enum
		/// value itself, and each later duplicate name overwrites the earlier one.
		/// </summary>
		public void AddEnumMultiSelect<T>(string groupName, string section, string name, string displayName, in List<T> selectedItems, in List<T> defaultSelectedItems, in List<T> choices = null, string format = null, bool sort = false) where T : Enum
		{
			ListTextMultiSelectItem ms = new ListTextMultiSelectItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = format,
				ListText = new Dictionary<string, object>(),
				ListSelectedText = new Dictionary<string, object>()
			};
			if (sort)
			{
				// OrderBy on an enum sorts by underlying numeric value, not by name.
				selectedItems.OrderBy(x => x).ToList().ForEach(e =>
				{
					ms.ListSelectedText[e.ToString()] = e;
				});
				if (choices != null)
				{
					choices.OrderBy(x => x).ToList().ForEach(e =>
					{
						ms.ListText[e.ToString()] = e;
					});
				}
				else
				{
					// Without choices, every name from Enum.GetNames is listed, sorted as strings.
					// The stored values are then the name strings rather than enum values.
					Enum.GetNames(typeof(T)).OrderBy(x => x).ToList()
						.ForEach(e =>
						{
							ms.ListText[e.ToString()] = e;
						});
				}
			}
			else
			{
				selectedItems.ForEach(e =>
				{
					ms.ListSelectedText[e.ToString()] = e;
				});
				if (choices != null)
				{
					choices.ForEach(e =>
					{
						ms.ListText[e.ToString()] = e;
					});
				}
				else
				{
					Enum.GetNames(typeof(T)).ToList().ForEach(e =>
					{
						ms.ListText[e.ToString()] = e;
					});
				}
			}
			// DefaultSelectedText stays unset when no defaults are given, which lets an item
			// without defaults be told apart from one with an empty default set.
			if (defaultSelectedItems != null)
			{
				ms.ListDefaultSelectedText = new Dictionary<string, object>();
				defaultSelectedItems.ForEach(e =>
				{
					ms.ListDefaultSelectedText[e.ToString()] = e;
				});
			}
			Add(ms);
		}

		/// <summary>
		/// ListNames holds display objects and ListValues holds the matching ids as strings, at the
		/// same index. Example: choices ("Low",1), ("High",2) with selectedValue 2 give
		/// SelectedText "2", which the lookup below turns into "High".
		/// </summary>
		public void AddListBox(string groupName, string section, string name, string displayName, int selectedValue, int? defaultValue, List<Tuple<string, int>> choices)
		{
			ListTextItem listTextItem = new ListTextItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = "int",
				SelectedText = selectedValue.ToString()
			};
			// A null defaultValue leaves DefaultText null. Because every list value is an int's
			// text, the lookup below then finds nothing and DefaultText stays null.
			listTextItem.DefaultText = defaultValue?.ToString();
			foreach (Tuple<string, int> choice in choices)
			{
				// A choice starting with "---" becomes an unlabelled Separator, but its id is
				// still added so the two lists stay index-aligned.
				if (choice.Item1.StartsWith("---"))
				{
					listTextItem.ListNames.Add(new Separator());
					listTextItem.ListValues.Add(choice.Item2.ToString());
				}
				else if (choice.Item1.StartsWith("n--"))
				{
					listTextItem.ListNames.Add(new Separator
					{
						Template = GetNamedSeparatorTemplate(choice.Item1.Substring(3))
					});
					listTextItem.ListValues.Add(choice.Item2.ToString());
				}
				else
				{
					listTextItem.ListNames.Add(choice.Item1);
					listTextItem.ListValues.Add(choice.Item2.ToString());
				}
			}
			// Replaces the stored id with its display name. When the id is not among the choices,
			// SelectedText keeps the raw id text.
			int index = listTextItem.ListValues.IndexOf(listTextItem.SelectedText);
			if (index != -1)
			{
				listTextItem.SelectedText = (string)listTextItem.ListNames[index];
			}
			index = listTextItem.ListValues.IndexOf(listTextItem.DefaultText);
			if (index != -1)
			{
				listTextItem.DefaultText = (string)listTextItem.ListNames[index];
			}
			Add(listTextItem);
		}

		/// <summary>
		/// Same mapping as the int overload, but ids are strings, so Format is "string" and the
		/// caller's value is matched directly against the second tuple element.
		/// </summary>
		public void AddListBox(string groupName, string section, string name, string displayName, string value, string defaultValue, List<Tuple<string, string>> choices)
		{
			ListTextItem listTextItem = new ListTextItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = "string",
				SelectedText = value,
				DefaultText = defaultValue
			};
			foreach (Tuple<string, string> choice in choices)
			{
				if (choice.Item1.StartsWith("---"))
				{
					listTextItem.ListNames.Add(new Separator());
					listTextItem.ListValues.Add(choice.Item2.ToString());
				}
				else if (choice.Item1.StartsWith("n--"))
				{
					listTextItem.ListNames.Add(new Separator
					{
						Template = GetNamedSeparatorTemplate(choice.Item1.Substring(3))
					});
					listTextItem.ListValues.Add(choice.Item2.ToString());
				}
				else
				{
					listTextItem.ListNames.Add(choice.Item1);
					listTextItem.ListValues.Add(choice.Item2.ToString());
				}
			}
			// For example, value "a4" with choice ("A4 sheet","a4") turns SelectedText into "A4
			// sheet".
			int index = listTextItem.ListValues.IndexOf(listTextItem.SelectedText);
			if (index != -1)
			{
				listTextItem.SelectedText = (string)listTextItem.ListNames[index];
			}
			index = listTextItem.ListValues.IndexOf(listTextItem.DefaultText);
			if (index != -1)
			{
				listTextItem.DefaultText = (string)listTextItem.ListNames[index];
			}
			Add(listTextItem);
		}

		/// <summary>
		/// With a null or empty choices list the method returns without adding anything, so no item
		/// exists for this key.
		/// </summary>
		public void AddListBox(string groupName, string section, string name, string displayName, string value, string defaultValue, List<string> choices)
		{
			if (choices.IsNullOrEmpty())
			{
				return;
			}
			ListTextItem listTextItem = new ListTextItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = "string",
				SelectedText = value,
				DefaultText = defaultValue
			};
			// A plain string is both display name and value. Separator entries keep their full
			// prefixed text as the value, so they stay aligned with ListNames.
			foreach (string choice in choices)
			{
				if (choice.StartsWith("---"))
				{
					listTextItem.ListNames.Add(new Separator());
					listTextItem.ListValues.Add(choice);
				}
				else if (choice.StartsWith("n--"))
				{
					listTextItem.ListNames.Add(new Separator
					{
						Template = GetNamedSeparatorTemplate(choice.Substring(3))
					});
					listTextItem.ListValues.Add(choice.ToString());
				}
				else
				{
					listTextItem.ListNames.Add(choice);
					listTextItem.ListValues.Add(choice);
				}
			}
			// For plain entries the name equals the value, so this lookup leaves SelectedText and
			// DefaultText unchanged.
			int index = listTextItem.ListValues.IndexOf(listTextItem.SelectedText);
			if (index != -1)
			{
				listTextItem.SelectedText = (string)listTextItem.ListNames[index];
			}
			index = listTextItem.ListValues.IndexOf(listTextItem.DefaultText);
			if (index != -1)
			{
				listTextItem.DefaultText = (string)listTextItem.ListNames[index];
			}
			Add(listTextItem);
		}

		/// <summary>
		/// Combines a list selection with a checkbox. Condition and DefaultCondition hold the
		/// checkbox state, and ConditionText is its caption. Unlike AddListBox, only the "---"
		/// prefix is handled, so an "n--" choice appears as ordinary text.
		/// </summary>
		public void AddListBoxWithCheckBox(string groupName, string section, string name, string displayName, int selectedValue, int defaultValue, List<Tuple<string, int>> choices, string boolText, bool boolValue, bool? defaultBoolValue)
		{
			ListBoxWithCheckBoxItem listBoxWithCheckBoxItem = new ListBoxWithCheckBoxItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = "int",
				SelectedText = selectedValue.ToString(),
				DefaultText = defaultValue.ToString(),
				Condition = boolValue,
				DefaultCondition = defaultBoolValue,
				ConditionText = boolText
			};
			foreach (Tuple<string, int> choice in choices)
			{
				if (choice.Item1.StartsWith("---"))
				{
					listBoxWithCheckBoxItem.ListNames.Add(new Separator());
					listBoxWithCheckBoxItem.ListValues.Add(choice.Item2.ToString());
				}
				else
				{
					listBoxWithCheckBoxItem.ListNames.Add(choice.Item1);
					listBoxWithCheckBoxItem.ListValues.Add(choice.Item2.ToString());
				}
			}
			int index = listBoxWithCheckBoxItem.ListValues.IndexOf(listBoxWithCheckBoxItem.SelectedText);
			if (index != -1)
			{
				listBoxWithCheckBoxItem.SelectedText = (string)listBoxWithCheckBoxItem.ListNames[index];
			}
			index = listBoxWithCheckBoxItem.ListValues.IndexOf(listBoxWithCheckBoxItem.DefaultText);
			if (index != -1)
			{
				listBoxWithCheckBoxItem.DefaultText = (string)listBoxWithCheckBoxItem.ListNames[index];
			}
			Add(listBoxWithCheckBoxItem);
		}

		/// <summary>
		/// The item fills and maintains its own list through the supplied callbacks, and the
		/// getDisplayValue and onSave delegates are stored for later use.
		/// </summary>
		public void AddSelfModifyingListBox(string groupName, string section, string name, string displayName, Action<SelfModifyingListTextItem> onFillList, Func<object, SelfModifyingListTextItem, bool> onItemSelected, Action<IniFile, SelfModifyingListTextItem> onSave, Func<object, string> getDisplayValue)
		{
			SelfModifyingListTextItem selfModifyingListTextItem = new SelfModifyingListTextItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				OnFillList = onFillList,
				OnItemSelected = onItemSelected,
				OnSave = onSave,
				GetDisplayValue = getDisplayValue
			};
			// OnFillList runs once right away, before the item is added to this list, so the
			// callback sees a detached item. onFillList must not be null.
			selfModifyingListTextItem.OnFillList(selfModifyingListTextItem);
			Add(selfModifyingListTextItem);
		}

		/// <summary>
		/// Plain string overload: the value pairs, defaults and choice strings are stored as given,
		/// without any lookup.
		/// </summary>
		public void AddStringListMixedWithComboBox(string groupName, string section, string name, string displayName, string firstColumnHeader, string secondColumnHeader, List<Tuple<string, string>> values, List<Tuple<string, string>> defaultValues, List<string> choices)
		{
			Add(new StringListMixedWithComboBoxItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = "string",
				FirstColumnHeader = firstColumnHeader,
				SecondColumnHeader = secondColumnHeader,
				Values = values,
				DefaultValues = defaultValues,
				Choices = choices
			});
		}

		/// <summary>
		/// Int overload: each pair's int is replaced by the display name of the first choice
		/// carrying that id. strIntPairs keeps the original choices. Example: value ("x",3) with
		/// choice ("Red",3) is stored as ("x","Red").
		/// </summary>
		public void AddStringListMixedWithComboBox(string groupName, string section, string name, string displayName, string firstColumnHeader, string secondColumnHeader, List<Tuple<string, int>> values, List<Tuple<string, int>> defaultValues, List<Tuple<string, int>> choices)
		{
			StringListMixedWithComboBoxItem stringListMixedWithComboBoxItem = new StringListMixedWithComboBoxItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Format = "int",
				FirstColumnHeader = firstColumnHeader,
				SecondColumnHeader = secondColumnHeader,
				strIntPairs = choices
			};
			stringListMixedWithComboBoxItem.Values = new List<Tuple<string, string>>();
			foreach (Tuple<string, int> value in values)
			{
				Tuple<string, int> item = choices.Find(x => x.Item2 == value.Item2);
				// A value whose id matches no choice is dropped without any error.
				if (item != null)
				{
					stringListMixedWithComboBoxItem.Values.Add(new Tuple<string, string>(value.Item1, item.Item1));
				}
			}
			// DefaultValues is only built when defaults were passed, and unmatched default ids are
			// dropped in the same way.
			if (defaultValues != null)
			{
				stringListMixedWithComboBoxItem.DefaultValues = new List<Tuple<string, string>>();
				foreach (Tuple<string, int> value in defaultValues)
				{
					Tuple<string, int> item = choices.Find(x => x.Item2 == value.Item2);
					if (item != null)
					{
						stringListMixedWithComboBoxItem.DefaultValues.Add(new Tuple<string, string>(value.Item1, item.Item1));
					}
				}
			}
			// The combo box offers only the display names, in the same order as choices.
			stringListMixedWithComboBoxItem.Choices = new List<string>();
			choices.ForEach(x =>
			{
				stringListMixedWithComboBoxItem.Choices.Add(x.Item1);
			});
			Add(stringListMixedWithComboBoxItem);
		}

		/// <summary>
		/// showRadioBtn_Defalut picks Visible or Collapsed for the item's default radio button. The
		/// unit defaults to inches.
		/// </summary>
		public void AddPaperSizePicker(string groupName, string section, string name, string displayName, Paper.PD paperSize, Paper.PD defaultPaperSize, Measurement.Unit unit = Measurement.Unit.Inch, bool showRadioBtn_Defalut = true)
		{
			Add(new PaperSizeItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				PaperSize = paperSize,
				DefaultPaperSize = defaultPaperSize,
				Unit = unit,
				DefaultRbtVisibility = (showRadioBtn_Defalut ? Visibility.Visible : Visibility.Collapsed)
			});
		}

		public void AddMarginsPicker(string groupName, string section, string name, string displayName, decimal left, decimal top, decimal right, decimal bottom, Tp_Margins defaultMargins)
		{
			Add(new MarginItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Left = left,
				Top = top,
				Right = right,
				Bottom = bottom,
				DefaultMargins = defaultMargins
			});
		}

		/// <summary>
		/// The packed uint colour is converted with Func.ToColor and wrapped in a new
		/// SolidColorBrush.
		/// </summary>
		public void AddFontPicker(string groupName, string section, string name, string displayName, string fontFamily, decimal fontSize, bool bold, bool italic, bool underline, uint color, Tp_Font defaultFont)
		{
			Add(new FontPickerItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Family = fontFamily,
				Size = fontSize,
				Bold = bold,
				Italic = italic,
				Underline = underline,
				TextColor = new SolidColorBrush(Func.ToColor(color)),
				DefaultFont = defaultFont
			});
		}

		/// <summary>
		/// The exclude masks are joined into one newline-separated text by List2Text.
		/// </summary>
		public void AddRecurseSubfoldersPicker(string groupName, string section, string name, string displayName, bool recurseSubfolders, string en_SubfolderExcludeMasks, List<string> subfolderExcludeMasks, Tp_RecurseSubfolders defaultValue)
		{
			Add(new RecurseSubfoldersItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				RecurseSubfolders = recurseSubfolders,
				en_SubfolderExcludeMasks = en_SubfolderExcludeMasks,
				SubfolderExcludeMasks = List2Text(in subfolderExcludeMasks),
				DefaultValue = defaultValue
			});
		}

		public void AddPageRangePicker(string groupName, string section, string name, string displayName, string pageRangeText, string pageRangeDefaultText)
		{
			Add(new PageRangeListItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Text = pageRangeText,
				DefaultText = pageRangeDefaultText
			});
		}

		public void AddPasswordEdit(string groupName, string section, string name, string displayName, string psw, string defaultPassword)
		{
			Add(new PasswordEditItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Value = psw,
				DefaultValue = defaultPassword
			});
		}

		/// <summary>
		/// Both password lists are joined into newline-separated text by List2Text. An empty list,
		/// or one whose first entry is empty, becomes "".
		/// </summary>
		public void AddPasswordListPicker(string groupName, string section, string name, string displayName, List<string> pswList, List<string> defaultPswList)
		{
			Add(new PasswordStringListItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Text = List2Text(in pswList),
				DefaultText = List2Text(in defaultPswList)
			});
		}

		public void AddTextEditorPicker(string groupName, string section, string name, string displayName, List<string> strList, string defaultText = null)
		{
			Add(new EditableStringListItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Text = List2Text(in strList),
				DefaultText = defaultText
			});
		}

		/// <summary>
		/// Uses List2QuotedText, so an empty entry after the first becomes a pair of double quotes
		/// instead of a blank line.
		/// </summary>
		public void AddQuotedTextEditorPicker(string groupName, string section, string name, string displayName, List<string> strList, string defaultText = null)
		{
			Add(new EditableQuotedStringListItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Text = List2QuotedText(in strList),
				DefaultText = defaultText
			});
		}

		public void AddFolderListPicker(string groupName, string section, string name, string displayName, List<string> strList, string defaultText = null)
		{
			Add(new FolderStringListItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Text = List2Text(in strList),
				DefaultText = defaultText
			});
		}

		/// <summary>
		/// The delegate is stored on the item as ExpandPathMacros and is not called here.
		/// </summary>
		public void AddFolderPicker(string groupName, string section, string name, string displayName, string folder, string defaultFolder, Func<string, string> expansPathMacros)
		{
			Add(new FolderEditItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Value = folder,
				DefaultValue = defaultFolder,
				ExpandPathMacros = expansPathMacros
			});
		}

		public void AddMacrosPicker(string groupName, string section, string name, string displayName, string macrosString, string defValue, List<Tuple<string, Tuple<string, string>[]>> lst)
		{
			Add(new MacrosEditItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Value = macrosString,
				DefaultValue = defValue,
				MacrosList = lst
			});
		}

		public void AddTimeSpanPicker(string groupName, string section, string name, string displayName, TimeSpan time, TimeSpan? defaultTime, bool daysVisible)
		{
			Add(new TimeSpanItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				SelectedTime = time,
				DefaultTime = defaultTime,
				DaysVisibility = (daysVisible ? Visibility.Visible : Visibility.Collapsed)
			});
		}

		/// <summary>
		/// A null defaultColor leaves DefaultColor null. Otherwise both colours go through
		/// Func.ToColor.
		/// </summary>
		public void AddColorPicker(string groupName, string section, string name, string displayName, uint color, uint? defaultColor)
		{
			ColorItem colorItem = new ColorItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				SelectedColor = Func.ToColor(color)
			};
			colorItem.DefaultColor = defaultColor.HasValue ? Func.ToColor(defaultColor.Value) : null;
			Add(colorItem);
		}

		/// <summary>
		/// Unlike most Add methods, the display name passes through Utils.Localization.T._ before
		/// it is stored. Init then loads the watermark settings into the item.
		/// </summary>
		public void AddImageWatermarkPicker(string groupName, string section, string name, string displayName, Tp_ImageWatermark iw)
		{
			ImageWatermarkPickerItem imageWatermarkPickerItem = new ImageWatermarkPickerItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = Utils.Localization.T._(displayName, "")
			};
			imageWatermarkPickerItem.Init(iw);
			Add(imageWatermarkPickerItem);
		}

		/// <summary>
		/// The default watermark is set before Init runs with the current settings, and the display
		/// name goes through Utils.Localization.T._.
		/// </summary>
		public void AddTextWatermarkPicker(string groupName, string section, string name, string displayName, Tp_TextWatermark ptw, Tp_TextWatermark defaultWatermark)
		{
			TextWatermarkPickerItem textWatermarkPickerItem = new TextWatermarkPickerItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = Utils.Localization.T._(displayName, ""),
				DefaultWatermark = defaultWatermark
			};
			textWatermarkPickerItem.Init(ptw);
			Add(textWatermarkPickerItem);
		}

		public void AddCustomDialogPicker(string groupName, string section, string name, string displayName, CustomDialogData data)
		{
			Add(new CustomDialogPickerItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Data = data
			});
		}

		/// <summary>
		/// Wraps an existing IniFile.Entry with fixed text, for a value that is shown but not
		/// edited.
		/// </summary>
		public void AddReadOnlyItem(string groupName, string section, string name, string displayName, string text, IniFile.Entry entry)
		{
			Add(new ReadOnlyEntryItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				Text = text,
				Entry = entry
			});
		}

		public void AddListBoxFillPicker<T>(string groupName, string section, string name, string displayName, List<string> selected, List<Tuple<string, T>> choices)
		{
		}

		/// <summary>
		/// Holds a nested PropertyItemList together with the IniFile result and the makeTitle
		/// delegate that builds a title from it.
		/// </summary>
		public void AddSubGrid(string groupName, string section, string name, string displayName, PropertyItemList subGrid, IniFile result, Func<IniFile, string> makeTitle)
		{
			Add(new PropertyGridListItem
			{
				GroupName = groupName,
				Section = section,
				Name = name,
				DisplayName = displayName,
				SubGrid = subGrid,
				Result = result,
				MakeTitle = makeTitle
			});
		}

		/// <summary>
		/// Call before adding the subgroup's items. It only records the current Count and names,
		/// and changes nothing yet.
		/// </summary>
		public void Begin_SubGroup(string groupName, string subGroupName)
		{
			beg = base.Count;
			_groupName = groupName;
			_subGroupName = subGroupName;
		}

		/// <summary>
		/// Overwrites GroupName and SubGroup1 on every item added since Begin_SubGroup, replacing
		/// any group passed to the Add methods. Called without Begin, it starts at index 0 with
		/// null names.
		/// </summary>
		public void End_SubGroup()
		{
			for (int i = beg; i < base.Count; i++)
			{
				base[i].GroupName = _groupName;
				base[i].SubGroup1 = _subGroupName;
			}
		}

		/// <summary>
		/// Returns null for a null or empty file, or when no section list is returned. Keys within
		/// each section are sorted by the default string comparer. The items get no GroupName.
		/// </summary>
		public static List<ItemBase> FromIniFile(IniFile rhs)
		{
			if (rhs == null || rhs.IsEmpty())
			{
				return null;
			}
			List<string> sections = rhs.EnumSections(null);
			if (sections == null)
			{
				return null;
			}
			List<ItemBase> items = new List<ItemBase>();
			foreach (string section in sections)
			{
				List<string> names = rhs.EnumNames(section, null);
				if (names == null)
				{
					continue;
				}
				foreach (string item in names.OrderBy(x => x))
				{
					// Both the value and the entry are needed, and a key is skipped when either
					// one is null.
					object value = rhs.GetValue(section, item, 0);
					IniFile.Entry entry = rhs.GetEntry(section, item);
					if (value == null || entry == null)
					{
						continue;
					}
					// Chooses the item type from the runtime type name of the value. A
					// single-value entry of a known type becomes an editable item, and continue
					// moves straight to the next key. A break, a multi-value entry or any other
					// type such as byte falls through to NonEditableItem.
					switch (value.GetType().Name.ToLowerInvariant())
					{
					case "string":
						if (entry.values.Count == 1)
						{
							items.Add(new StringItem
							{
								Section = section,
								Name = item,
								Text = (string)value
							});
							continue;
						}
						break;
					case "boolean":
						if (entry.values.Count == 1)
						{
							items.Add(new BoolItem
							{
								Section = section,
								Name = item,
								Condition = (bool)value
							});
							continue;
						}
						break;
					case "char":
					case "int16":
					case "uint16":
					case "int32":
					case "uint32":
					case "int64":
					case "uint64":
						if (entry.values.Count == 1)
						{
							// char becomes its code point. A uint64 above long.MaxValue makes
							// Convert.ToInt64 throw OverflowException.
							items.Add(new LongItem
							{
								Section = section,
								Name = item,
								Value = Convert.ToInt64(value)
							});
							continue;
						}
						break;
					case "decimal":
					case "single":
					case "double":
						if (entry.values.Count == 1)
						{
							// Convert.ToDecimal throws OverflowException for NaN, infinity, or a
							// double beyond the decimal range.
							items.Add(new DecimalItem
							{
								Section = section,
								Name = item,
								Value = Convert.ToDecimal(value)
							});
							continue;
						}
						break;
					}
					items.Add(new NonEditableItem
					{
						Section = section,
						Name = item,
						Entry = entry
					});
				}
			}
			return items;
		}

		/// <summary>
		/// Joins entries with "\n", so ["a","b"] gives "a\nb". It returns "" when the list is null
		/// or empty, or when its first entry is null or empty, even if later entries hold text.
		/// </summary>
		private static string List2Text(in List<string> strList)
		{
			if (strList.IsNullOrEmpty() || strList[0].IsNullOrEmpty())
			{
				return "";
			}
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string str in strList)
			{
				// After a non-empty first entry the builder is never empty, so every later entry,
				// even an empty one, is preceded by a newline.
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append("\n");
				}
				stringBuilder.Append(str);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Like List2Text, but an empty or null entry after the first is written as two double
		/// quotes, so ["a","","b"] gives "a", a line holding "", and "b" on three lines.
		/// </summary>
		public static string List2QuotedText(in List<string> strList)
		{
			if (strList.IsNullOrEmpty() || strList[0].IsNullOrEmpty())
			{
				return "";
			}
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string str in strList)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append("\n");
				}
				if (str.IsNullOrEmpty())
				{
					stringBuilder.Append("\"\"");
				}
				else
				{
					stringBuilder.Append(str);
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Parses a new ControlTemplate on each call. It uses three columns, with separators on
		/// either side of the centred label. SecurityElement.Escape encodes &lt;, &gt;, &amp;, and
		/// both quote marks so the label cannot break the XAML attribute.
		/// </summary>
		private ControlTemplate GetNamedSeparatorTemplate(string text)
		{
			return (ControlTemplate)XamlReader.Parse("<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType=\"Separator\"><Grid><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width=\"Auto\"/><ColumnDefinition/></Grid.ColumnDefinitions><Separator Grid.Column=\"0\"/><TextBlock Grid.Column=\"1\" Text=\"" + System.Security.SecurityElement.Escape(text) + "\" VerticalAlignment=\"Center\" Margin=\"5,0,5,0\"/><Separator Grid.Column=\"2\"/></Grid></ControlTemplate>");
		}

		/// <summary>
		/// Distinct keeps the first item for each section and name pair, in the original order. The
		/// list is then cleared and refilled in place.
		/// </summary>
		public void RemoveDuplicates()
		{
			List<ItemBase> collection = ((IEnumerable<ItemBase>)this).Distinct(new ItemBase_Comparer()).ToList();
			Clear();
			AddRange(collection);
		}

		/// <summary>
		/// Removes only the first item matching both section and name. The break is required,
		/// because changing a List during foreach makes the next step throw
		/// InvalidOperationException.
		/// </summary>
		public void RemoveItem(string section, string name)
		{
			foreach (ItemBase item in this)
			{
				if (item.Section == section && item.Name == name)
				{
					Remove(item);
					break;
				}
			}
		}

		/// <summary>
		/// Two items are equal when both Name and Section match, and GroupName and item type are
		/// ignored. The hash uses Name alone, which fits that equality, but a null Name throws in
		/// GetHashCode.
		/// </summary>
		private class ItemBase_Comparer : IEqualityComparer<ItemBase>
		{
			public bool Equals(ItemBase x, ItemBase y)
			{
				return x.Name == y.Name && x.Section == y.Section;
			}

			public int GetHashCode(ItemBase item)
			{
				return item.Name.GetHashCode();
			}
		}
	}
}
