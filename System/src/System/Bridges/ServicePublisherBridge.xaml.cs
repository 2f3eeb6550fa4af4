/*
 * Code-behind for a WPF window that implements INotifyPropertyChanged and declares fields for a
 * Param, two IniFile objects and an AbortableBackgroundWorker. The constructor only builds the
 * XAML-defined content. The routed, selection-changed and DoWork handlers and the ComboBox helpers
 * have empty bodies. The PropertyItemList builders return null for any input.
 */
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Utils; using Utils.Controls;
using Path = System.IO.Path;
using Microsoft.Win32;
using Printer.Definitions;
using Printer.Writers;

namespace System.Bridges
{
    /// <summary>
    /// ServicePublisherBridge.xaml の相互作用ロジック
    /// </summary>
    public partial class ServicePublisherBridge : Window, INotifyPropertyChanged
	{
		#region Variables
		/// <summary>
		/// Starts false, and no member here changes it.
		/// </summary>
		private bool _Descriptor = false;
		private Param _Dic;
		private IniFile m_Config;
		private IniFile m_Initializer;
		private AbortableBackgroundWorker proxy;
		#endregion

		#region Publics
		/// <summary>
		/// Returns true without checking any state.
		/// </summary>
		public bool GetParam(){ return true; }
		#endregion

		#region Privates
		private void SearchParam(bool isres)
		{
		}
		#endregion

		#region Event
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The body is empty, so calling this does not raise PropertyChanged and bound views
		/// receive no update from it.
		/// </summary>
		protected virtual void OnPropertyChanged(string task) {
		}
		#endregion

		#region Constructor
		/// <summary>
		/// The asset argument is not stored, so _Dic keeps its default null after construction.
		/// </summary>
		public ServicePublisherBridge(Param asset)
		{
			InitializeComponent();
		}

		#region Interface
		private void ConnectParam(object value, System.Windows.RoutedEventArgs selection)
		{
		}

		/// <summary>
		/// Its signature fits a BackgroundWorker DoWork handler, but it sets no Result and does no
		/// work.
		/// </summary>
		private void CollectParam(object param, System.ComponentModel.DoWorkEventArgs reg)
		{
		}

		private void InvokeParam()
		{
		}

		private void ExcludeParam()
		{		
		}

		private void RateParam(IniFile info)
		{
		}

		private void VisitParam(object key, RoutedEventArgs reg)
		{
		}

		private void PublishParam(object reference, RoutedEventArgs attr)
		{
		}

		private void MoveParam(ComboBox info, TextBlock visitor, int consumer_low, bool iskey2)
		{
		}

		private void InitParam(ComboBox first, CollationMode reg)
		{
		}

		private void ForgotParam(ComboBox init, string visitor)
		{
		}

		private void WriteParam(object item, SelectionChangedEventArgs vis)
		{
		}

		private void AssetParam(object v, SelectionChangedEventArgs vis)
		{
		}

		private void DeleteParam(object setup, RoutedEventArgs vis)
		{
		}

		private void SortParam()
		{
		}

		private void PushParam(int indexOf_spec)
		{
		}
		#endregion

		#region PaperSource
		/// <summary>
		/// Returns 0 for every tab item, including null.
		/// </summary>
		private int CreateParam(TabItem param) { return 0; }
		#endregion

		/// <summary>
		/// 定義ファイルから設定を読み取る。
		/// </summary>
		private PropertyItemList SetupParam(in IniFile from) { return null; }

		/// <summary>
		/// Every static builder returns null, so a caller has to handle a null PropertyItemList.
		/// The IniFile is passed as a read-only reference through "in".
		/// </summary>
		public static PropertyItemList CloneParam(in IniFile from, Param col, Window role) { return null; }
		internal static PropertyItemList StopParam(in IniFile _from, Param cont) { return null; }
		internal static PropertyItemList PopParam(in IniFile from) { return null; }
		#endregion

		private void FlushParam(object value, RoutedEventArgs token) {
		}

		private void PatchParam()
		{
		}
		
		//EXCEPTION:なし
	}
}
