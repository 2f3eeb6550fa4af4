/*
 * Shows a modal message dialog whose text is parsed as inline XAML, with up to three buttons, an
 * optional check box and a standard icon. Each static Show overload creates the window, stores its
 * extra settings and calls ShowModal. ShowModal builds the document through SetXaml, labels or
 * hides the buttons for the chosen ButtonKind, picks the icon and blocks in ShowDialog. When the
 * window loads, Window_Loaded measures the text, sizes the text box and window between minimum and
 * work-area limits, then centres the window. The click handlers store a Result in rc, which
 * ShowModal returns once the dialog has closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using Utils.Localization;
using Utils.Styles;

namespace Utils.Controls {
    /// <summary>
    /// Interaction logic for RichMsgBox.xaml.
    /// </summary>
    public partial class RichMsgBox : Window {
        /// <summary>
        /// Optional hooks that apply custom window chrome, the first before InitializeComponent and
        /// the second on load; when SetWindowStyle is null the constructor falls back to a
        /// fixed-size three-D border, and Window_Loaded uses the system caption and border sizes.
        /// </summary>
        public static Action<Window, Styles.WindowChrome_Style.WindowKind> SetWindowStyle = null;
        public static Action<Window, Styles.WindowChrome_Style.WindowKind> SetWindowStyle_WinLoaded = null;

        /// <summary>
        /// Shared members carry the same numbers as MessageBoxResult, and the first four ButtonKind
        /// members match MessageBoxButton.
        /// </summary>
        public enum Result { None, OK, Cancel, Yes = 6, No = 7, Close = 9, CustomButton = 10 };
        public enum ButtonKind {
            OK = 0,
            OKCancel = 1,
            YesNoCancel = 3,
            YesNo = 4,
            CustomButtonClose,
            CustomButtonCancel
        };

        public string CheckBoxText { get; set; }
        public bool CheckBoxChecked { get; set; }

        /// <summary>
        /// Starts as Cancel, so closing the window without pressing a button returns Cancel.
        /// </summary>
        Result rc = Result.Cancel;
        ButtonKind buttons;
        string _text;
        string customButtonText = "";

        const int textXYMargin = 20;
        const int fixedLeftSpacing = 6;

        RichMsgBox() {
            if (SetWindowStyle == null) {
                ResizeMode = System.Windows.ResizeMode.NoResize;
                WindowStyle = System.Windows.WindowStyle.ThreeDBorderWindow;
            }

            SetWindowStyle?.Invoke(this, Styles.WindowChrome_Style.WindowKind.Dialog);
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            SetWindowStyle_WinLoaded?.Invoke(this, Styles.WindowChrome_Style.WindowKind.Dialog);

            // Narrowest inner width for the text box: the largest of its own minimum plus margins,
            // the visible buttons plus the text box margins, and the check box's full width, less
            // the text box margins.
            double RichTextMinWidth() {
                double minText = Text_txt.Margin.Left + Text_txt.MinWidth + Text_txt.Margin.Right;
                double minButtons = Text_txt.Margin.Left + Full_X(B1_btn) + Full_X(B2_btn) + Full_X(B3_btn) + Text_txt.Margin.Right;
                double minCheck = 0;
                if (CheckBoxText != null) {
                    minCheck = Full_X2(OptionalCheckBox_cbx);
                }

                return Math.Max(Math.Max(minText, minButtons), minCheck)
                    - Text_txt.Margin.Left - Text_txt.Margin.Right;
            }

            double Full_Y(FrameworkElement fe) {
                return fe.Margin.Top + fe.ActualHeight + fe.Margin.Bottom;
            }

            // Collapsed buttons count as zero; visible ones count their DesiredSize width plus
            // margins.
            double Full_X(System.Windows.Controls.Button fe) {
                if (fe.Visibility != System.Windows.Visibility.Visible)
                    return 0;

                return fe.Margin.Left + fe.DesiredSize.Width + fe.Margin.Right;
            }

            double Full_X2(FrameworkElement fe) {
                return fe.Margin.Left + fe.ActualWidth + fe.Margin.Right;
            }

            // Without check box text, the check box and separator rows collapse to zero height and
            // add no space.
            if (CheckBoxText == null) {
                RowCbx_col.Height = RowSep_col.Height = new GridLength(0);
            }
            // With a 1600 × 900 work area these limits are 1400 × 750.
            double workingAreaMaxWidth = SystemParameters.WorkArea.Width * 7 / 8;
            double workingAreaMaxHeight = SystemParameters.WorkArea.Height * 5 / 6;
            System.Windows.Size sizeText =
                Func.GetTextSize(_text, Text_txt.Document.FontFamily, Text_txt.Document.FontSize, Text_txt.Document.FontStyle
                       , Text_txt.Document.FontWeight, Text_txt.Document.FontStretch);
            sizeText.Width += 52;       // building width, else with is not enough

            // Width is clamped from both sides: for example, a measured 300 becomes 352 after the
            // allowance, is raised to the minimum if that is larger, and would be capped at 1400
            // in the example above.
            if (sizeText.Width > workingAreaMaxWidth) {
                sizeText.Width = workingAreaMaxWidth;
            } else if (sizeText.Width < RichTextMinWidth()) {
                sizeText.Width = RichTextMinWidth();
            }

            // The width is applied and laid out before the height is measured, because the flow
            // document's height depends on how its text wraps at this width.
            Text_txt.Width = sizeText.Width;
            Text_txt.UpdateLayout();

            // Height is the document's laid-out height plus the 20 padding above and below it,
            // plus 8 more on OS versions numbered below 12, then capped at the work-area limit.
            sizeText.Height = Func.GetFlowDocumentHeight(Text_txt.Document) + textXYMargin * 2;
            if ((int)OSVersionInfo.VersionNumber < 12) {
                sizeText.Height += 8;
            }

            if (sizeText.Height > workingAreaMaxHeight) {
                sizeText.Height = workingAreaMaxHeight;
            }

            Text_txt.Height = sizeText.Height;
            Text_txt.UpdateLayout();

            // On OS versions below 12 the window size is computed directly from caption and border
            // sizes, taken from the system when no chrome hook is set and from WindowChrome_Style
            // otherwise; on later versions the main grid is sized and the window sizes itself to
            // its content.
            if ((int)OSVersionInfo.VersionNumber < 12) {
                double captionHeight;
                double verticalBorderWidth;
                double horizontalBorderHeight;

                if (SetWindowStyle == null) {
                    captionHeight = SystemParameters.WindowCaptionHeight;
                    verticalBorderWidth = SystemParameters.ThinVerticalBorderWidth;
                    horizontalBorderHeight = SystemParameters.ThinHorizontalBorderHeight;
                } else {
                    var WinChromeStyle = Utils.Styles.WindowChrome_Style.Instance;
                    captionHeight = WinChromeStyle.CaptionHeight;
                    verticalBorderWidth = WinChromeStyle.BorderThickness.Right;
                    horizontalBorderHeight = WinChromeStyle.BorderThickness.Bottom;
                }

                this.Width = verticalBorderWidth + Col_1.Width.Value + sizeText.Width + verticalBorderWidth;
                // Caption, both borders, and the text box and button row with their margins, plus
                // the separator and check box rows when a check box is shown.
                double controlHeight = horizontalBorderHeight + captionHeight + Full_Y(Text_txt) +
                    Full_Y(Buttons_grd) + horizontalBorderHeight;
                if (CheckBoxText != null) {
                    controlHeight += Full_Y(Separ_sep) + Full_Y(OptionalCheckBox_cbx);
                }
                this.Height = controlHeight;
            } else {
                Main_grd.Width = Col_1.Width.Value + sizeText.Width;
                double controlHeight = Full_Y(Text_txt)
                    + Full_Y(Buttons_grd);
                if (CheckBoxText != null) {
                    controlHeight += Full_Y(Separ_sep) + Full_Y(OptionalCheckBox_cbx);
                }
                Main_grd.Height = controlHeight;

                // Layout rounding on the window's root border snaps the sized content to whole
                // device pixels.
                if (this.GetVisualChild(0) is Border border) {
                    border.UseLayoutRounding = true;
                }
                SizeToContent = SizeToContent.WidthAndHeight;
            }

            // Centring uses ActualWidth and ActualHeight, so the sizes set above are laid out
            // first.
            UpdateLayout();
            // Centres on the primary screen whatever the Owner or WindowStartupLocation.
            Left = (SystemParameters.FullPrimaryScreenWidth - this.ActualWidth) / 2;
            Top = (SystemParameters.FullPrimaryScreenHeight - this.ActualHeight) / 2;
        }

        /// <summary>
        /// Wraps the caller's text in a FlowDocument Paragraph (padding 14 on the left, 20
        /// elsewhere), so the text may contain inline XAML elements, and xml:space="preserve" keeps
        /// its spaces and line breaks. _text is kept for measuring in Window_Loaded. If anything
        /// throws, the raw text is added as one plain Run to the existing document instead.
        /// </summary>
        void SetXaml(string text) {
            try {
                _text = text;

                string xaml = "<FlowDocument xml:space=\"preserve\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">";
                xaml += String.Format("<Paragraph Padding=\"{0},{1},{2},{3}\">",14, textXYMargin, textXYMargin, textXYMargin);
                xaml += text;
                xaml += "</Paragraph></FlowDocument>";
                // The markup is encoded as UTF-16 bytes for XamlReader; a parsed root that is not
                // a FlowDocument leaves the current document in place.
                using (MemoryStream stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(xaml))) {
                    stream.Position = 0;
                    if (XamlReader.Load(stream) is System.Windows.Documents.FlowDocument doc) {
                        Text_txt.Document = doc;
                    }
                }
            } catch {
                Text_txt.Document.Blocks.Add(new Paragraph(new Run(text)));
            }

            // Runs after both the parsed and the fallback path.
            Text_txt.Background = this.Background;
        }

        public static Result Show(string text,
           string title = "",
           ButtonKind buttons = ButtonKind.OK,
           MessageBoxImage image = MessageBoxImage.Asterisk,
           Window owner = null) {
            RichMsgBox dlg = new RichMsgBox() { Owner = owner };
            return dlg.ShowModal(text, title, buttons, image);
        }
        public static Result Show(string text,
           string customButtonText,
           string title,
           ButtonKind buttons,
           MessageBoxImage image = MessageBoxImage.Asterisk,
           Window owner = null) {
            RichMsgBox dlg = new RichMsgBox() { Owner = owner, customButtonText = customButtonText };
            return dlg.ShowModal(text, title, buttons, image);
        }

        /// <summary>
        /// The check box starts from isCheckBoxChecked, and CheckBoxChecked is copied back into it
        /// after the dialog closes.
        /// </summary>
        public static Result Show(string checkBoxText, ref bool isCheckBoxChecked,
                                                                string text,
            string title,
            ButtonKind buttons,
            MessageBoxImage image = MessageBoxImage.Asterisk,
            Window owner = null) {
            RichMsgBox dlg = new RichMsgBox() { Owner = owner, CheckBoxText = checkBoxText, CheckBoxChecked = isCheckBoxChecked };
            var res = dlg.ShowModal(text, title, buttons, image);
            isCheckBoxChecked = dlg.CheckBoxChecked;
            return res;
        }

        Result ShowModal(string text,
           string title,
           ButtonKind buttons,
           MessageBoxImage image) {
            // The dialog centres itself when it is the application's main window; otherwise, with
            // no owner given, the main window becomes its owner.
            if (Application.Current.MainWindow == this)         // 20.10.10
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else if (Owner == null) {
                Owner = Application.Current.MainWindow;
            }
            Title = title;
            SetXaml(text);

            // The kind is stored for the click handlers. Each case marks the last visible button
            // IsCancel, so Escape yields that button's Result: OK for OK, No for YesNo, Close for
            // CustomButtonClose, otherwise Cancel.
            switch (this.buttons = buttons) {
                case ButtonKind.OK:
                    B1_btn.Content = T._("OK");
                    B1_btn.IsCancel = true;
                    B2_btn.Visibility = B3_btn.Visibility = Visibility.Collapsed;
                    break;
                case ButtonKind.OKCancel:
                    B1_btn.Content = T._("OK");
                    B2_btn.Content = T._("Cancel");
                    B2_btn.IsCancel = true;
                    B3_btn.Visibility = Visibility.Collapsed;
                    break;
                case ButtonKind.YesNoCancel:
                    B1_btn.Content = T._("Yes");
                    B2_btn.Content = T._("No");
                    B3_btn.Content = T._("Cancel");
                    B3_btn.IsCancel = true;
                    break;
                case ButtonKind.YesNo:
                    B1_btn.Content = T._("Yes");
                    B2_btn.Content = T._("No");
                    B2_btn.IsCancel = true;
                    B3_btn.Visibility = Visibility.Collapsed;
                    break;
                case ButtonKind.CustomButtonClose:
                    B1_btn.Content = this.customButtonText;
                    // A NaN width lets the custom button size itself to its caption.
                    B1_btn.Width = double.NaN;
                    B2_btn.Content = T._("Close");
                    B2_btn.IsCancel = true;
                    B3_btn.Visibility = Visibility.Collapsed;
                    break;

                case ButtonKind.CustomButtonCancel:
                    B1_btn.Content = this.customButtonText;
                    B1_btn.Width = double.NaN;
                    B2_btn.Content = T._("Cancel");
                    B2_btn.IsCancel = true;
                    B3_btn.Visibility = Visibility.Collapsed;
                    break;
            }
            switch (image) {
                case MessageBoxImage.Error:
                    Icon_icn.ContentTemplate = Resources["Error"] as DataTemplate;
                    //Note:MessageBoxImage.Error == MessageBoxImage.Hand == MessageBoxImage.Stop
                    break;
                case MessageBoxImage.Question:
                    Icon_icn.ContentTemplate = Resources["Question"] as DataTemplate;
                    break;
                case MessageBoxImage.Exclamation:
                    Icon_icn.ContentTemplate = Resources["Warning"] as DataTemplate;
                    //Note:MessageBoxImage.Warning == MessageBoxImage.Exclamation
                    break;
                case MessageBoxImage.Asterisk:
                    Icon_icn.ContentTemplate = Resources["Information"] as DataTemplate;
                    // Note:MessageBoxImage.Information == MessageBoxImage.Asterisk
                    break;
                case MessageBoxImage.None:
                    break;
            }

            // Blocks until the window closes; rc then holds the value set by a click handler, or
            // Cancel if none ran.
            ShowDialog();
            return rc;
        }

        /// <summary>
        /// Sets the Result that matches the first button's caption for the current kind, then
        /// closes.
        /// </summary>
        private void B1_btn_Click(object sender, RoutedEventArgs e) {
            switch (buttons) {
                case ButtonKind.OK:
                case ButtonKind.OKCancel:
                    rc = Result.OK;
                    break;
                case ButtonKind.YesNoCancel:
                case ButtonKind.YesNo:
                    rc = Result.Yes;
                    break;
                case ButtonKind.CustomButtonClose:
                case ButtonKind.CustomButtonCancel:
                    rc = Result.CustomButton;
                    break;
            }
            this.Close();
        }

        /// <summary>
        /// The second button means Cancel, No or Close depending on the kind; it is collapsed for
        /// OK.
        /// </summary>
        private void B2_btn_Click(object sender, RoutedEventArgs e) {
            switch (buttons) {
                case ButtonKind.OK:
                case ButtonKind.OKCancel:
                    rc = Result.Cancel;
                    break;
                case ButtonKind.YesNoCancel:
                case ButtonKind.YesNo:
                    rc = Result.No;
                    break;
                case ButtonKind.CustomButtonClose:
                    rc = Result.Close;
                    break;
                case ButtonKind.CustomButtonCancel:
                    rc = Result.Cancel;
                    break;
            }
            this.Close();
        }

        /// <summary>
        /// Visible only for YesNoCancel, where it is the Cancel button.
        /// </summary>
        private void B3_btn_Click(object sender, RoutedEventArgs e) {
            rc = Result.Cancel;
            this.Close();
        }

    }
}
