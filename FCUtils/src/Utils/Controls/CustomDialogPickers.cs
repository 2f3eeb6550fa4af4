/*
 * A base settings editor and five concrete editors, each shown inside a property grid row. Every
 * subclass constructor registers labelled editors that bind two-way, by member name, to its own
 * public properties; the base stacks them in one panel. When any editor loses focus,
 * UpdateData(Save) pushes every property back into its editor. It then rebuilds Title through the
 * subclass's MakeTitle and sets TitleFontWeight from the subclass's IsDefault. Title and
 * TitleFontWeight are plain properties without change notification, so a host reads them after
 * UpdateData returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TaskProcessor.Communicator;
using static Utils.Localization.T;

namespace Utils.Controls
{
	/// <summary>
	/// A small editor of settings shown in a property grid row. Its fields are edited in place;
	/// UpdateData(Save) takes them as the current data, shows it in the editors and refreshes the
	/// row's title, which is bold while the data differs from the default.
	/// </summary>
	public abstract class CustomDialogPickerBase : UserControl
	{
		/// <summary>
		/// The only member; every editor's LostFocus passes it, and the base UpdateData does not
		/// look at it.
		/// </summary>
		public enum ActualData { Save }

		private readonly StackPanel panel = new StackPanel { Margin = new Thickness(4) };
		/// <summary>
		/// Holds one entry per AddEditor call, so that UpdateData can refresh every editor at once.
		/// </summary>
		private readonly List<BindingExpressionBase> bindings = new List<BindingExpressionBase>();

		protected CustomDialogPickerBase()
		{
			Content = panel;
		}

		public string Title { get; protected set; }
		public FontWeight TitleFontWeight { get; protected set; } = FontWeights.Normal;

		public virtual void UpdateData(ActualData data)
		{
			// UpdateTarget copies each source property into its editor, so a value changed from
			// code rather than through the editor also shows.
			bindings.ForEach(b => b.UpdateTarget());
			Title = MakeTitle();
			// A non-default value gives a bold title; for example, MaxCopiesPerJob with Value 5
			// and DefaultValue 0 turns bold.
			TitleFontWeight = IsDefault ? FontWeights.Normal : FontWeights.Bold;
		}

		protected abstract string MakeTitle();
		protected abstract bool IsDefault { get; }

		/// <summary>Adds a labelled editor bound two-way to a property or field path of this control.</summary>
		protected void AddEditor(string label, FrameworkElement editor, DependencyProperty dp, string path, IValueConverter converter = null)
		{
			panel.Children.Add(new Label { Content = label, Padding = new Thickness(0, 4, 0, 0) });
			// The source is this control and the path is a member name, so subclasses pass nameof
			// of one of their own public properties; the returned expression is kept for
			// UpdateData.
			bindings.Add(editor.SetBinding(dp, new Binding(path) { Source = this, Mode = BindingMode.TwoWay, Converter = converter }));
			// The title is rebuilt each time this editor loses focus.
			editor.LostFocus += (s, e) => UpdateData(ActualData.Save);
			panel.Children.Add(editor);
		}

		/// <summary>
		/// The combo lists every value of T, and its SelectedItem is bound straight to an enum
		/// property of that type.
		/// </summary>
		protected void AddEnumEditor<T>(string label, string path) where T : struct, Enum
			=> AddEditor(label, new ComboBox { ItemsSource = Enum.GetValues(typeof(T)) }, System.Windows.Controls.Primitives.Selector.SelectedItemProperty, path);

		/// <summary>
		/// One text box serves string and int properties alike; the binding converts the text for
		/// int targets.
		/// </summary>
		protected void AddTextEditor(string label, string path) => AddEditor(label, new TextBox(), TextBox.TextProperty, path);
	}

	public class PostActionOfProcessedFiles : CustomDialogPickerBase
	{
		public TaskInvoker.PostProcessFilesAction Action { get; set; } = TaskInvoker.PostProcessFilesAction.None;
		public string Folder { get; set; }

		public PostActionOfProcessedFiles()
		{
			// The labels are localized; the bound names must stay the property names, because the
			// bindings look the members up by that text.
			AddEnumEditor<TaskInvoker.PostProcessFilesAction>(_("Action"), nameof(Action));
			AddTextEditor(_("Folder"), nameof(Folder));
		}

		protected override bool IsDefault => Action == TaskInvoker.PostProcessFilesAction.None;

		/// <summary>
		/// None and Delete get fixed words; any other action shows its localized name and the
		/// folder, e.g. an action X with Folder "D:\Out" gives X: "D:\Out".
		/// </summary>
		protected override string MakeTitle()
			=> Action == TaskInvoker.PostProcessFilesAction.None ? _("None")
			: Action == TaskInvoker.PostProcessFilesAction.Delete ? _("Delete") : $"{_(Action.ToString())}: \"{Folder}\"";
	}

	public class ScaleMode_PickerControl : CustomDialogPickerBase
	{
		public ScaleMode ScaleMode { get; set; }
		public int ZoomPercent { get; set; } = 100;
		public ScaleMode defValue;

		public ScaleMode_PickerControl()
		{
			AddEnumEditor<ScaleMode>(_("Scale mode"), nameof(ScaleMode));
			AddTextEditor(_("Zoom, %"), nameof(ZoomPercent));
		}

		/// <summary>
		/// Only ScaleMode decides; changing ZoomPercent alone leaves the title in normal weight.
		/// </summary>
		protected override bool IsDefault => ScaleMode == defValue;
		/// <summary>
		/// The percentage shows only in zoom mode: ZoomLevel with ZoomPercent 150 gives "Zoom
		/// 150%", while Fit gives the localized "Fit".
		/// </summary>
		protected override string MakeTitle() => ScaleMode == ScaleMode.ZoomLevel ? $"{_("Zoom")} {ZoomPercent}%" : _(ScaleMode.ToString());
	}

	public class SMTPServerSettings_PickerControl : CustomDialogPickerBase
	{
		/// <summary>
		/// All five editors read and write this one object through the forwarding properties below,
		/// so assigning a new Sss changes what they show after the next UpdateData.
		/// </summary>
		public Tp_SMTPServerSettings Sss { get; set; } = new Tp_SMTPServerSettings();

		public SMTPServerSettings_PickerControl()
		{
			AddTextEditor(_("Server"), nameof(Server));
			AddTextEditor(_("Port"), nameof(Port));
			AddTextEditor(_("User name"), nameof(UserName));
			AddTextEditor(_("From"), nameof(FromAddress));
			AddTextEditor(_("To"), nameof(ToAddress));
		}

		// Bindings need properties: these edit the fields of Sss.
		public string Server { get { return Sss.server; } set { Sss.server = value; } }
		public int Port { get { return Sss.port; } set { Sss.port = value; } }
		public string UserName { get { return Sss.userName; } set { Sss.userName = value; } }
		public string FromAddress { get { return Sss.fromAddress; } set { Sss.fromAddress = value; } }
		public string ToAddress { get { return Sss.toAddress; } set { Sss.toAddress = value; } }

		/// <summary>
		/// The data counts as default while no server name is set, whether null or empty.
		/// </summary>
		protected override bool IsDefault => Sss.server.IsNullOrEmpty();
		/// <summary>
		/// A filled setting shows as server and port, e.g. "mail:25".
		/// </summary>
		protected override string MakeTitle() => Sss.IsDataFilled ? $"{Sss.server}:{Sss.port}" : _("Not set");
	}

	public class LanguageSelector_PickerControl : CustomDialogPickerBase
	{
		private readonly string defaultFullId;
		public string LangId { get; set; }

		/// <summary>The culture name, such as "en-US"; LangId is its language part.</summary>
		public string FullId
		{
			get { return fullId; }
			set
			{
				fullId = value;
				// Both separators are accepted, so "pt-BR" and "pt_BR" both give LangId "pt"; a
				// null FullId gives a null LangId.
				LangId = value?.Split('-', '_')[0];
			}
		}
		private string fullId;

		public LanguageSelector_PickerControl(string langId, string defaultFullId)
		{
			this.defaultFullId = defaultFullId;
			// The underscore is turned into a hyphen so the value matches the names in the combo,
			// which CultureInfo lists in the hyphen form, e.g. "en_US" becomes "en-US".
			FullId = langId?.Replace('_', '-');
			AddEditor(_("Language"), new ComboBox
			{
				ItemsSource = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => c.Name).OrderBy(x => x).ToList()
			}, System.Windows.Controls.Primitives.Selector.SelectedItemProperty, nameof(FullId));
		}

		/// <summary>
		/// The default id is normalized in the same way, so "en_US" as default matches a selected
		/// "en-US".
		/// </summary>
		protected override bool IsDefault => FullId.StatesEqual(defaultFullId?.Replace('_', '-'));

		protected override string MakeTitle()
		{
			try
			{
				// GetCultureInfo throws for a null or unknown name; the raw FullId is then shown
				// instead.
				return CultureInfo.GetCultureInfo(FullId).NativeName;
			}
			catch (Exception)
			{
				return FullId;
			}
		}
	}

	public class MaxCopiesPerJob_PickerControl : CustomDialogPickerBase
	{
		public int Value { get; set; }
		public int DefaultValue { get; set; }

		public MaxCopiesPerJob_PickerControl()
		{
			AddTextEditor(_("Copies per job (0 or less: no limit)"), nameof(Value));
		}

		protected override bool IsDefault => Value == DefaultValue;
		/// <summary>
		/// Zero and negative values both mean no limit: -1 shows "No limit", while 3 shows "3".
		/// </summary>
		protected override string MakeTitle() => Value <= 0 ? _("No limit") : Value.ToString();
	}
}
