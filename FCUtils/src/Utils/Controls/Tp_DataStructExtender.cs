/*
 * Turns Tp_* settings structures into entries of a PropertyItemList editor, and builds (text,
 * value) choice lists for its list boxes. In those lists, negative values mark special entries
 * such as defaults and dividers. The Set overloads add items whose names come from a section plus
 * a prefix. Each overload ties an Enabled bool to the items after it through AddDependencyItem,
 * always on lst.Last() right after the add. AddCoverPageTemplate builds a self-modifying list box
 * that keeps up to four browsed file paths. It stores a browsed path with a leading asterisk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utils.Controls
{
	using Localization;
	using TaskProcessor.Communicator;

	public static class Tp_DataStructExtender
	{
		/// <summary>
		/// Pairs are (display text, key). If exclude is given, that one key is left out.
		/// </summary>
		public static List<Tuple<string, int>> Dict2IniUIList(Dictionary<int, string> from, int? exclude = null)
		{
			var l = new List<Tuple<string, int>>();
			foreach(var d in from)
				if(exclude == null || d.Key != exclude)
					l.Add(new Tuple<string, int>(d.Value, d.Key));

			// Negative keys sort before everything by absolute value (-1, then -2, ...);
			// non-negative keys sort by their display text.
			l = l.OrderBy(x => x, new EnumCompare()).ToList();

			// Inserts a single "---" divider, value -666, between the last negative entry and the
			// first non-negative one. Example: {-1:"Auto", 3:"B", 2:"A"} sorts to Auto, A, B and
			// becomes Auto, ---, A, B. If all keys are negative or none are, no divider is added.
			bool bAfterExc = false;
			for(int i = 0; i < l.Count; i++) {
				if(bAfterExc && l[i].Item2 >= 0) {
					l.Insert(i, new Tuple<string, int>("---", -666));
					break;
				}
				bAfterExc = l[i].Item2 < 0;
			}
			return l;
		}

		class EnumCompare: IComparer<Tuple<string, int>>
		{
			public int Compare(Tuple<string, int> a, Tuple<string, int> b)
			{
				if(a.Item2 < 0 && b.Item2 < 0)
					return Math.Abs(a.Item2) - Math.Abs(b.Item2);
				if(a.Item2 < 0 || b.Item2 < 0)
					return a.Item2 < 0 ? -1 : 1;

				// Among non-negative keys the order uses string.CompareTo, which is
				// culture-sensitive.
				return a.Item1.CompareTo(b.Item1);
			}
		}
		
		public static void Set(this Tp_Font f, PropertyItemList lst, string groupName, string section, string entryNamePrefix, string displayName, Tp_Font defFont)
		{
			// A weight above 400 is passed as bold. A null displayName falls back to the localized
			// "Font".
			lst.AddFontPicker(groupName, section, entryNamePrefix + "Font", displayName ?? T._("Font"), f.family, f.size, f.weight > 400, f.italic, f.underline, f.color, defFont);
		}

		public static void Set(this Tp_PagesCollage p, PropertyItemList lst, string groupName, string section, string entryNamePrefix)
		{
			// Each item after this bool, including the nested watermark's own Enabled bool, is
			// made dependent on it.
			var a = lst.AddBool(groupName, section, entryNamePrefix + "Enabled", entryNamePrefix + T._("Enabled"), p.enabled, false);
			lst.AddSeparator(groupName);

			lst.AddLongUpDown(groupName, section, entryNamePrefix + "HorPagesOnTheSheet", entryNamePrefix + T._("Horizontal pages on the sheet"), p.horPagesOnTheSheet, 1, 1, 1024, 1);
			// lst.Last() is the item just added, so each AddDependencyItem call must directly
			// follow its Add call.
			a.AddDependencyItem(lst.Last());
			lst.AddLongUpDown(groupName, section, entryNamePrefix + "VerPagesOnTheSheet", entryNamePrefix + T._("Vertical pages on the sheet"), p.verPagesOnTheSheet, 1, 1, 1024, 1);
			a.AddDependencyItem(lst.Last());

			lst.AddSeparator(groupName);

			lst.AddFloatUpDown(groupName, section, entryNamePrefix + "HorSpace", entryNamePrefix + T._("Horizontal space"), p.horSpace, 0.5m, 0m, 100m, 1, "{0}% of the long side (width/height)");
			a.AddDependencyItem(lst.Last());
			lst.AddFloatUpDown(groupName, section, entryNamePrefix + "VerSpace", entryNamePrefix + T._("Vertical space"), p.verSpace, 0.5m, 0m, 100m, 1, "{0}% of the long side (width/height)");
			a.AddDependencyItem(lst.Last());

			lst.AddSeparator(groupName);
			lst.AddBool(groupName, section, entryNamePrefix + "DrawFrameRect", entryNamePrefix + T._("Draw rectangular frame"), p.drawFrameRect, true);
			a.AddDependencyItem(lst.Last());
			lst.AddColorPicker(groupName, section, entryNamePrefix + "FrameRectColor", T._("Frame color"), p.frameRectColor, 0xFF000000);
			a.AddDependencyItem(lst.Last());

			lst.AddSeparator(groupName);
			// Nested entries get the prefix plus "TextWatermark.", with "{srcfilepageno}" as the
			// default template.
			var b = p.printTextWatermark.Set(lst, groupName, section, entryNamePrefix + "TextWatermark.", new Tp_TextWatermark { template = "{srcfilepageno}" });
			a.AddDependencyItem(b);
		}

		public static BoolItem Set(this Tp_TextWatermark p, PropertyItemList lst, string groupName, string section, string entryNamePrefix, Tp_TextWatermark defaultWatermark)
		{
			// Returned so that callers can register this Enabled bool as a dependent of their own
			// switch.
			var a = lst.AddBool(groupName, section, entryNamePrefix + "Enabled", entryNamePrefix + T._("Enabled"), p.enabled, false);
			lst.AddTextWatermarkPicker(groupName, section, entryNamePrefix, T._("Text watermark settings"), p, defaultWatermark);
			a.AddDependencyItem(lst.Last());
			return a;
		}

		public static void Set(this Tp_ImageWatermark p, PropertyItemList lst, string groupName, string section, string entryNamePrefix)
		{
			var a = lst.AddBool(groupName, section, entryNamePrefix + "Enabled", entryNamePrefix + T._("Enabled"), p.enabled, false);
			lst.AddImageWatermarkPicker(groupName, section, entryNamePrefix, T._("Image watermark settings"), p);
			a.AddDependencyItem(lst.Last());
		}

		public static void Set(this Tp_Scale s, PropertyItemList lst, string groupName, string section)
		{
			lst.AddPageRangePicker(groupName, section, "PageRange", T._("Page range"), s.pageRange, "all");
			lst.AddListBox(groupName, section, "FitMode", T._("Fit mode"), (int)s.fitMode, -1,
				LocalizedEnums.NamesOf<FitMode>(LocalizedEnums.GetNameOf_FitMode)
			);
			// Width and Height share the entry name "Size". The Height item gets SaveIndex 1 so
			// the two are told apart, but only if the last item is a LongItem.
			lst.AddInt(groupName, section, "Size", T._("Width"), s.width, null);
			lst.AddInt(groupName, section, "Size", T._("Height"), s.height, null);
			var lastLongItem = lst.Last() as LongItem;
			if(lastLongItem != null)
				lastLongItem.SaveIndex = 1;

			lst.AddListBox(groupName, section, "Units", T._("Units"), (int)s.units, 0,
				new List<Tuple<string, int>> {
					new Tuple<string, int>("Pixel", (int)Units.Pix), new Tuple<string, int>("Percent", (int)Units.Percent)
				}
			);
			lst.AddBool(groupName, section, "Nozoom", T._("Don't zoom, if image smaller"), s.nozoom, false);
			lst.AddListBox(groupName, section, "ScaleType", T._("Scale method"), (int)s.scaleType, 2,
				new List<Tuple<string, int>> {
					new Tuple<string, int>(T._("Nearest neighbor"), (int)ScaleType.NearestNeighbor),
					new Tuple<string, int>(T._("Bilinear"), (int)ScaleType.Bilinear),
					new Tuple<string, int>(T._("Bicubic"), (int)ScaleType.Bicubic),
					new Tuple<string, int>(T._("Lanczos"), (int)ScaleType.Lanczos)
				}
			);
			// Alignment is stored as -1, 0 or +1.
			lst.AddListBox(groupName, section, "FitAlign", T._("Fit alignment"), (int)s.fitAlign, 0,
				new List<Tuple<string, int>> {
					new Tuple<string, int>(T._("Left/Top"), -1),
					new Tuple<string, int>(T._("Center"), 0),
					new Tuple<string, int>(T._("Rignt/Bottom"), +1)
				}
			);
			lst.AddColorPicker(groupName, section, "FillColor", T._("Fill color"), s.fillColor, 0xFFFFFFFF);
		}
		
		public static List<Tuple<string, int>> GetCodepagesList()
		{
			// Two fixed entries come first, Default (-1) and a divider (-2). Each encoding that
			// .NET reports follows, shown as "codepage<TAB>display name".
			var cp = new List<Tuple<string, int>> {
				new Tuple<string, int>(T._("Default"), -1),
				new Tuple<string, int>(T._("---"), -2),
			};

			foreach(var e in Encoding.GetEncodings())
				cp.Add(new Tuple<string,int>(string.Format("{0}\t{1}", e.CodePage, e.DisplayName), e.CodePage));

			return cp;
		}

		public static void AddCoverPageTemplate(this PropertyItemList lst, string groupName, string section, string name, string displayName, string selectedValue, string defaultValue, List<string> choices)
		{
			// The four lambdas fill the list, handle a chosen item, save the selection and give an
			// item's display text.
			lst.AddSelfModifyingListBox(groupName, section, name, displayName,
				(SelfModifyingListTextItem lti) => {
					if(choices != null)
						foreach(var c in choices) {
							var cbi = new System.Windows.Controls.ComboBoxItem {
								Content = c
							};
							lti.ListNames.Add(cbi);
							if(c == selectedValue)
								lti.SelectedValue = cbi;
							if(c == defaultValue)
								lti.DefaultValue = cbi;
						}

					// A stored value starting with "*" is a custom file path. It is shown after a
					// visible separator tagged "1" and is itself tagged "*".
					if(selectedValue.StartsWith("*")) {
						lti.ListNames.Add(new System.Windows.Controls.Separator { Tag = "1" });
						var cbi = new System.Windows.Controls.ComboBoxItem {
							Content = selectedValue.TrimStart('*'),
							Tag = "*"
						};
						lti.ListNames.Add(cbi);
						lti.SelectedValue = cbi;
					}
					else
						lti.ListNames.Add(new System.Windows.Controls.Separator { Visibility = System.Windows.Visibility.Hidden, Tag = "1" });

					// Resulting layout: choices, tagged separator, custom paths, untagged
					// separator, browse item.
					lti.ListNames.Add(new System.Windows.Controls.Separator());

					lti.ListNames.Add(new System.Windows.Controls.ComboBoxItem {
						Content = T._("-Browse for file-"),
						Tag = "brw"
					});
				}
				,
				(itemTag, lti) => {
					switch(itemTag as string) {
						case "brw":
							var openFileDlg = new Microsoft.Win32.OpenFileDialog {
								Title = T._("Select file for printing as service page"),
								CheckFileExists = false
							};

							// A cancelled dialog returns false and leaves the list untouched.
							if(!(openFileDlg.ShowDialog() ?? false))
								return false;

							var asteriksElements = new List<object>();
							foreach(var x in lti.ListNames) {
								var s = x as System.Windows.Controls.Separator;
								// The tagged separator is made visible, since a custom entry is
								// about to exist.
								if(s != null && s.Tag != null)
									s.Visibility = System.Windows.Visibility.Visible;
								else {
									var cbi = x as System.Windows.Controls.ComboBoxItem;
									if(cbi != null && (cbi.Tag as string) == "*")
										asteriksElements.Add(x);
								}
							}
							// Keeps at most four custom paths: with four already present, the
							// oldest (first) is removed before the new one is added.
							if(asteriksElements.Count >= 4)
								lti.ListNames.Remove(asteriksElements[0]);

							var cbi2 = new System.Windows.Controls.ComboBoxItem {
								Content = openFileDlg.FileName,
								Tag = "*"
							};
							// Count - 2 puts the new path just before the final separator and the
							// browse item.
							lti.ListNames.Insert(lti.ListNames.Count - 2, cbi2);
							lti.SelectedValue = cbi2;
							break;
						default:
							break;
					}
					return true;
				},
				(ini, lti) => {
					var cbi = lti.SelectedValue as System.Windows.Controls.ComboBoxItem;
					if(cbi != null)
						ini.SetString(lti.Section, lti.Name, cbi.Tag == null ? cbi.Content as string : "*" + (cbi.Content as string));
				}
				,
				si => {
					var cbi = si as System.Windows.Controls.ComboBoxItem;
					// Separators and other non-ComboBoxItem entries, and null content, display as
					// an empty string.
					return cbi == null ? "" : cbi.Content as string ?? "";
				}
			);
		}

	}
}
