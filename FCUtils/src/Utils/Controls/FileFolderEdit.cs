/*
 * ButtonedEdit whose button opens a folder browser starting from the current text and writes the
 * chosen folder back into Text.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Utils.Controls
{
	public class FileFolderEdit : ButtonedEdit
	{
		public static readonly DependencyProperty ExpandPathMacrosProperty =
			DependencyProperty.Register("ExpandPathMacros", typeof(Func<string, string>), typeof(FileFolderEdit), new PropertyMetadata(null));
		public Func<string, string> ExpandPathMacros
		{
			get { return (Func<string, string>)GetValue(ExpandPathMacrosProperty); }
			set { SetValue(ExpandPathMacrosProperty, value); }
		}
		public string OFD_Description { get; set; } = "Select folder";

		#region Constructor

		public FileFolderEdit()
		{
			Click += FileFolder_btn_Click;
		}

		#endregion

		#region Click

		private void FileFolder_btn_Click(object sender, RoutedEventArgs e)
		{
			string SubDir = "";
			// ExpandPathMacros, when set, maps the text to the starting folder; if it is unset or
			// returns null, the raw text is used.
			string RootFolder = ExpandPathMacros?.Invoke(Text) ?? Text;
			// Text changes only when the dialog call returns true, and then takes the folder
			// exactly as the dialog returned it.
			if (Win32.BrowseForFolderDialog(new WindowInteropHelper(Application.Current.MainWindow).Handle,
				out string folder, null, ref SubDir, null, RootFolder,
				OFD_Description, null))
			{
				Text = folder;
			}
		}
		#endregion
	}
}
