/*
 * Shows an XML log file as a list of entries with a details pane. LoadFromFile stores the path,
 * and LoadXml streams the file through RewindableXmlReader. The reader's callback turns each R
 * element into a LogEntry tree through AddNode, and each Header element into a built-in entry.
 * Root entries are dropped by the Enable_ flags in EnableRecord and by FilterText in FilterMatch.
 * The counter fields are reset at the start of each load, filled during parsing, and read by
 * StatisticText and ResizeGridColumns. TryLoadExternXml reuses the same reader to return entries
 * without touching the displayed list.
 */
using System; 
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Markup;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;

namespace Utils.Controls
{
  public partial class LogViewerControl : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Last path given to LoadFromFile; refresh, filter reload, Remove and the parse-error text all
    /// reuse it.
    /// </summary>
    string _logFilepath;

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
       // LoadXml raises this with an empty name, which WPF bindings treat as "all properties
       // changed", so the computed getters below are all re-read.
       PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// Receives the selected entry and returns the entry ShowDetails actually renders; when null,
    /// the selected entry is used as is.
    /// </summary>
    public Func<LogEntry, LogEntry> OnShowDetails { get;set;}
    /// <summary>
    /// When set, Remove calls this with the log path instead of deleting the file itself, and
    /// returns its result.
    /// </summary>
    public Func<string, bool> OnClearLog { get;set;}
    /// <summary>
    /// When non-empty, LoadXml keeps only root entries where this text appears, ignoring case, in
    /// the entry's message or any descendant's message.
    /// </summary>
    public string FilterText { get;set;}
    /// <summary>
    /// Lets F5 inside the details box re-render the selected entry instead of reloading the file.
    /// </summary>
    public bool CanRefreshDetailedText { get;set;}
    public string StatisticText
    {
      // Categories with a zero count are left out, e.g. 10 nodes, 4 roots and 2 errors gives
      // "Total: 10, Root: 4, Error: 2".
      get =>
        $"Total: {totalRecords}, Root: {rootRecords}" 
      + (infoRecords    > 0 ? $", Info: {infoRecords}"     : "") 
      + (successRecords > 0 ? $", Success: {successRecords}" : "") 
      + (traceRecors    > 0 ? $", Trace: {traceRecors}"     : "") 
      + (warnRecords    > 0 ? $", Warning: {warnRecords}"   : "") 
      + (errorRecords   > 0 ? $", Error: {errorRecords}"   : "") 
      + (fatalRecords   > 0 ? $", Fatal: {fatalRecords}"   : "")
      + (dbgRecords     > 0 ? $", Debug: {dbgRecords}"     : "");
      set{}
    }
    public Visibility VisibleIfEmpty
    {
      get => LogEntries.IsNullOrEmpty() ? Visibility.Visible : Visibility.Collapsed;
      set{}
    }
    public bool HasLogContent{get=> ! LogEntries.IsNullOrEmpty(); set{}}

    /// <summary>
    /// EnableRecord reads these flags only while parsing, so a change shows after the next load.
    /// </summary>
    public bool Enable_dbg { get;set; } = true;
    public bool Enable_succ { get;set; } = true;
    public bool Enable_err { get;set; } = true;
    public bool Enable_warn { get;set; } = true;
    public bool Enable_info { get;set; } = true;
    public bool Enable_fatal { get;set; } = true;
    public bool Enable_trace { get;set; } = true;
    public bool Enable_jobok { get;set; } = true;
    public bool Enable_joberr { get;set; } = true;
    public bool ShowHeader { get;set; } = true;

    /// <summary>
    /// Holds only root entries; children live in each entry's Contents.
    /// </summary>
    public ObservableCollection<LogEntry> LogEntries { get; set; } = new ObservableCollection<LogEntry>();

    public LogViewerControl()
    {
      InitializeComponent();
      // The F5 gesture is attached to a command created here, so the key works only inside this
      // control's command scope.
      FindReplace.Connect(this, Details_txt);
      RoutedCommand Refresh = new RoutedCommand("Refresh_Command", typeof(LogViewerControl)); 
        Refresh.InputGestures.Add(new KeyGesture(Key.F5)); 
      CommandBindings.Add(new CommandBinding(Refresh, Refresh_Command_Execute));
    }
    private void LW_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if(LW.SelectedItem is LogEntry le)
        ShowDetails(le); 
    }
    void LW_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    { 
       // A double click brings the first bottom tab forward so the details are visible.
       if(Bottom_tab.SelectedIndex != 0)
         Bottom_tab.SelectedIndex = 0;
    }  

    // Restores only the markup that AppLogger writes as <<Bold>> or <<Span Background="...">>; any
    // other escaped text stays text, so no log content is read as XAML.
    private static readonly Regex FlowDocTag = new Regex("&lt;&lt;(/?(?:Bold|Span(?: Background=\"\\w+\")?))&gt;&gt;");
    /// <summary>
    /// For example "&amp;lt;&amp;lt;Bold&amp;gt;&amp;gt;" becomes "&lt;Bold&gt;", and a Span tag
    /// keeps its single-word Background value.
    /// </summary>
    private string RestoreFlowDocSyntax(string str)
    {
      return FlowDocTag.Replace(str, "<$1>");
    }
    void ShowDetails(LogEntry le)
    {
      try
      {
        // The hook's return value replaces le for the rest of the method, including the fallback
        // in the catch.
        le = OnShowDetails == null ? le : OnShowDetails(le);
        StringBuilder strb = new StringBuilder(1024);
        // xml:space="preserve" keeps the spaces and line breaks of log text in the parsed
        // document.
        strb.Append("<FlowDocument xml:space=\"preserve\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">");
        // Entries whose code contains ".dtl", such as the built-in header, are shown as a
        // two-column table instead of through GetPara.
        if(le.attr.Contains(".dtl"))
        {
          strb.Append("<Paragraph>" + le.Message + "</Paragraph>");
          strb.Append("<Table>" 
                +       "<Table.Columns>"
                +           "<TableColumn Width=\"190\"/>"
                +           "<TableColumn Width=\"Auto\"/>"
                +       "</Table.Columns>"
                + "<TableRowGroup>");
          // Rows come only from the first child's message; an entry without children throws here,
          // and the catch shows the plain fallback.
          string []lines = RestoreFlowDocSyntax(le.Contents[0].Message).Split(new [] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
 
          foreach(string line in lines)
          {
            // Splits at the first tab-like '\xE009' or colon, whichever comes first; "Path: C:\x"
            // gives "Path" and " C:\x", so later colons stay in the value.
            string []twoColumns = line.Split(new[] { '\xE009', ':' }, 2);
            if(twoColumns.Length == 2)
              strb.Append("<TableRow><TableCell><Paragraph>" + twoColumns[0] + "</Paragraph></TableCell><TableCell><Paragraph>" + twoColumns[1] + "</Paragraph></TableCell></TableRow>");
            else
              strb.Append("<TableRow><TableCell><Paragraph></Paragraph></TableCell><TableCell><Paragraph>" + RestoreFlowDocSyntax(line) + "</Paragraph></TableCell></TableRow>");
          }
          strb.Append("</TableRowGroup></Table>");
        }
        else
          le.GetPara(strb, 0);
          // Runs after both branches and closes the document opened above.
          strb.Append("</FlowDocument>");
        using(MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(strb.ToString())))
        {
          ms.Position = 0;
          // Text that is not valid XAML throws, and the catch shows the plain fallback.
          if(XamlReader.Load(ms) is FlowDocument fc_doc)
            Details_txt.Document = fc_doc;
        }
      } catch {
        // Fallback view: the entry's raw message, then a red notice naming the file.
        Details_txt.Document.Blocks.Clear();
        Paragraph p;
        Details_txt.Document.Blocks.Add(p = new Paragraph(new Run(le.Message)));
        Details_txt.Document.Blocks.Add(new Paragraph(new Run("\n\n Error parsing \"" + _logFilepath + "\" ") 
        { Background = Brushes.Red, Foreground = Brushes.White, FontSize = p.FontSize + 3   }));
      }
    }

    void ResizeGridColumns()
    {
      // LoadContent builds a throwaway instance of the cell template, so its name and font can be
      // measured without touching real rows.
      GridViewColumn gc = GridView.Columns[0];
      if(gc.CellTemplate.LoadContent() is TextBlock tb && tb.Name == "OrdNumber_txt")
      {
        // Sized for one more digit than the root count; with 250 roots it measures "9999", plus 3
        // units of padding on each side.
        var sz = Func.GetTextSize(tb, new string('9', rootRecords.ToString().Length + 1));
        gc.Width = 3 + sz.Width + 3;
      }
      gc = GridView.Columns[3];
      if(gc.CellTemplate.LoadContent() is TextBlock tb2 && tb2.Name == "Message_txt")
      {
        // Sized from the longest root message seen in LoadXml, plus one character, using 'Z' as a
        // wide glyph.
        var sz = Func.GetTextSize(tb2, new string('Z', maxMessageLen + 1));
        gc.Width = 3 + sz.Width + 3;
      }
    }
    void FilterTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Enter reloads the file so the current FilterText is applied.
      if(e.Key == Key.Return && sender is TextBox)
        LoadXml(_logFilepath);
    }
    void Clear_Click(object sender, RoutedEventArgs e)
    {
       Remove();      
    }

    public bool Remove() {
      if(OnClearLog == null)
      {
        if(!Func.DeleteFile(_logFilepath))
          return false;
        // The reload clears the list, details and counters after the file is gone.
        return LoadXml(_logFilepath);
      }
      return OnClearLog(_logFilepath);
    }
    
    public void HideTabControl()
    {
      // Runs only while the details grid still sits in a tab, so a second call does nothing.
      if(DetailsText_grd.Parent is TabItem ti)
      {
        // A WPF element can have only one logical parent, so it is detached from the tab before
        // MainGrid takes it.
        ti.Content = null;
        EventDetails_txt.Visibility = Visibility.Visible;
        Grid.SetRow(DetailsText_grd, 2);
        MainGrid.Children.Add(DetailsText_grd);
        Bottom_tab.Visibility = Visibility.Collapsed;
      }
    }

    void Refresh_Click(object sender, RoutedEventArgs e)
    {
      Refresh();
    }
    void Refresh()
    {
      LoadXml(_logFilepath);
    }
    public bool LoadFromFile(string logFilepath)
    {
      return LoadXml(_logFilepath = logFilepath);
    }
    bool LoadXml(string logFilepath)
    {
      Stream file = null;
      try
      {
        // Counters are reset before parsing because AddNode and EnableRecord only ever add to
        // them.
        rootRecords = totalRecords = dbgRecords = successRecords = errorRecords = warnRecords = infoRecords = fatalRecords = traceRecors = maxMessageLen = 0;

        // The list is unbound before LogEntries is cleared and refilled, then bound again at the
        // end.
        LW.ItemsSource = null;
        LogEntries.Clear();
        Details_txt.Document.Blocks.Clear();

        if(logFilepath.IsNullOrEmpty() || !Func.FileExists(logFilepath))
        {
          // The missing-file case still notifies bindings so the statistics and empty-state
          // properties show the cleared state.
          OnPropertyChanged(string.Empty);
          return false;
        }

        try
        {
          // FileShare.ReadWrite lets the file be read while another process still has it open for
          // writing.
          file = new FileStream(logFilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
          new RewindableXmlReader(file)
          {
            OnRootNode = (rxr) => 
            {
                if (rxr.Name == "R")      // root
                {
                  // Counters are saved before AddNode, which counts the root and all its children.
                  var n_totalRecords = totalRecords;
                  var n_rootRecords = rootRecords;
                  var n_dbgRecords = dbgRecords;
                  var n_succRecords = successRecords;
                  var n_errRecords  = errorRecords;
                  var n_warnRecords = warnRecords;
                  var n_infoRecords = infoRecords;
                  var n_fatalRecords = fatalRecords;
                  var n_traceRecords = traceRecors;
                  var le = AddNode(rxr, null);
                  if(le != null)
                  {
                    if(!FilterText.IsNullOrEmpty() && !FilterMatch(le))
                    {
                      // A root hidden by the filter is rolled back, so the statistics count only
                      // shown entries.
                      totalRecords = n_totalRecords; rootRecords = n_rootRecords; dbgRecords = n_dbgRecords; successRecords = n_succRecords; 
                      errorRecords = n_errRecords; warnRecords = n_warnRecords; infoRecords = n_infoRecords; 
                      fatalRecords = n_fatalRecords; traceRecors = n_traceRecords;
                      return;
                    }
                    LogEntries.Add(le);
                    if(maxMessageLen < le.Message.Length)
                      maxMessageLen = le.Message.Length;
                  }
                } else if (rxr.Name == "Header")
                {
                  var appName = rxr.GetAttribute("AppName");
                  // "o" is the round-trip ISO 8601 format; an attribute in another form throws,
                  // and the inner catch ends the parse.
                  var dt = DateTime.ParseExact(rxr.GetAttribute("LoggingStartTime"), "o", CultureInfo.InvariantCulture);
                  // The ".dtl" code makes ShowDetails render the header text as a table. The
                  // header skips the filter, the type flags and all counters.
                  var hdr = new LogEntry() { Message = $"Log of \"{appName}\"", DateTime = dt, attr="hdr.dtl",
                    Contents = new List<LogEntry>() { new LogEntry(){ Message = rxr.Value, DateTime = dt, attr = "i"} }
                  };
                  hdr.Init(LW.Resources);
                  if(ShowHeader)
                    LogEntries.Add(hdr);
                }
              }
            }.Parse();

            // With a single entry there is nothing to choose from, so its details are shown at
            // once.
            if(LogEntries.Count == 1)
              ShowDetails(LogEntries[0]);
        } 
        catch (Exception e) 
        { 
          // Entries parsed before the error are still bound and counted below.
          MessageBox.Show(e.ToString());
        }

        LW.ItemsSource = LogEntries;
        OnPropertyChanged(string.Empty);
        ResizeGridColumns();
        // The header entry alone also counts as content.
        return !LogEntries.IsEmpty();
      }
      catch (Exception e)
      {  MessageBox.Show(e.ToString());}
      finally 
      { file?.Dispose(); }
      return false;
    }

    LogEntry AddNode(RewindableXmlReader rxr, LogEntry le)
    {
      // Type flags are applied to roots only; children of an accepted root are always kept, and
      // only totalRecords counts them.
      string atr = rxr.GetAttribute("A");
      if(le == null)
        if(!EnableRecord(atr))
          return null; 
      var newNode = new LogEntry()
              { Message = rxr.Value.Trim(new char[] { '\n', '\r', ' ' }) , attr = atr, 
                DateTime = rxr.GetDateTimeAttribute()};
      newNode.Init(LW.Resources);

      if(le == null)
        newNode.rootIndex = ++rootRecords;
      else 
      {
        if(le.Contents == null)
          le.Contents = new List<LogEntry>();
        le.Contents.Add(newNode);
      } 
      totalRecords ++;
      if(rxr.HasChildren)
      {
        // The reader's callback is swapped so ParseChildren hands child elements to this method
        // with newNode as parent. It is then restored so later roots reach the outer handler
        // again.
        var prevCallback = rxr.OnRootNode;
        rxr.OnRootNode = (rxr2) => { AddNode(rxr2, newNode); };
        rxr.ParseChildren();
        rxr.OnRootNode = prevCallback;
        // List.Sort is not stable, so equal timestamps fall back to seqNo for a fixed order.
        newNode.Contents.Sort((a, b) => 
        { 
          var rc = a.DateTime.CompareTo(b.DateTime);
          if(rc == 0)
            return a.seqNo.CompareTo(b.seqNo);
          return rc;
        });
      }
      return newNode;
    }

    LogEntry AddExternNode(RewindableXmlReader rxr, LogEntry parent)
    {
      // Same tree building as AddNode, but without type filtering and without touching
      // totalRecords or the per-type counters.
      var node = new LogEntry()
              { Message = rxr.Value.Trim(new char[] { '\n', '\r', ' ' }), attr = rxr.GetAttribute("A"),
                DateTime = rxr.GetDateTimeAttribute()};
      node.Init(LW.Resources);

      if(parent != null)
      {
        if(parent.Contents == null)
          parent.Contents = new List<LogEntry>();
        parent.Contents.Add(node);
      }
      else
        node.rootIndex = ++rootRecords;

      if(rxr.HasChildren)
      {
        var savedCallback = rxr.OnRootNode;
        rxr.OnRootNode = (child) => { AddExternNode(child, node); };
        rxr.ParseChildren();
        rxr.OnRootNode = savedCallback;
        node.Contents.Sort((x, y) =>
        {
          var byTime = x.DateTime.CompareTo(y.DateTime);
          return byTime != 0 ? byTime : x.seqNo.CompareTo(y.seqNo);
        });
      }
      return node;
    }

    /// <summary>
    /// Per-type counters count accepted root entries only; totalRecords counts every node under
    /// them too.
    /// </summary>
    int rootRecords, totalRecords, dbgRecords, successRecords, errorRecords, warnRecords, infoRecords, fatalRecords, traceRecors;
    int maxMessageLen;

    private bool EnableRecord(string atr)
    {
      // Dispatches on the first character of the record code. Null or empty codes throw here, and
      // unlisted first characters are accepted without counting.
      switch(atr[0])
      {
        case 'i':
          // Under 'i', codes whose second character is 'o' count as success. Exactly "iod" is
          // gated by Enable_jobok, and other "io" codes by Enable_succ.
          if(atr.Length > 1 && atr[1]=='o') 
          {
            if(atr.Length == 3 && atr[2] == 'd')
            {
              if(!Enable_jobok)
                return false;
              successRecords ++;
            } else {
              if(!Enable_succ)
                return false;
              successRecords ++;
            }
          } else {
            if(!Enable_info)
              return false;
            infoRecords ++;
          } break;
        case 't':
          if(!Enable_trace)
            return false;
          traceRecors ++;
          break; 
        case 'w':
          if(!Enable_warn)
            return false;
          warnRecords ++;
          break;
        case 'e':
          // Three-character "ex?" codes count as errors when the third character is 'e', and as
          // successes otherwise. Exactly "ed" is gated by Enable_joberr.
          if(atr.Length == 3 && atr[1]=='x') 
          {
            if(atr[2] == 'e')
            {
              if(!Enable_err)
                return false;
              errorRecords ++;
            } else {
              if(!Enable_succ)
                return false;
              successRecords ++;
            } 
          }
          else if(atr.Length == 2 && atr[1]=='d') 
          {
            if(!Enable_joberr)
              return false;
            errorRecords ++;
          } else {
            if(!Enable_err)
              return false;
            errorRecords ++;
          } break;
        case 'f':
          if(!Enable_fatal)
            return false;
          fatalRecords ++;
          break;
        case 'd':
          if(!Enable_dbg)
            return false;
          dbgRecords ++;
          break;
        // 'g' and header codes are always accepted and add to no type counter.
        case 'g': 
          break; 
        case 'h':   // header
          break;
      }
      return true;
    }

    private bool FilterMatch(LogEntry node)
    {
      // Depth-first search: a match in any descendant keeps the whole root.
      if(node.Message.Contains(FilterText, StringComparison.InvariantCultureIgnoreCase))
        return true;
      if(!node.Contents.IsNullOrEmpty())
        foreach(var child in node.Contents)
          if(FilterMatch(child))
            return true;
      return false;
    }

    public void EnableAllRecords(){
      // Like all Enable_ flags, these take effect on the next load.
      Enable_jobok = Enable_joberr = Enable_trace = Enable_fatal =
      Enable_info = Enable_warn = Enable_err = Enable_succ = Enable_dbg = true;
    }
    public void DisableAllRecordsExcept(
      bool dbg = false,
      bool succ = false,
      bool err = false,
      bool warn = false,
      bool info = false,
      bool fatal = false,
      bool trace = false,
      bool jobok = false,
      bool joberr = false
    )
    {
          Enable_dbg = dbg;
          Enable_succ = succ;
          Enable_err = err;
          Enable_warn = warn;
          Enable_info = info;
          Enable_fatal = fatal;
          Enable_trace = trace;
          Enable_jobok = jobok; 
          Enable_joberr = joberr; 
    }
    void Refresh_Command_Execute(object sender, ExecutedRoutedEventArgs e)
    { 
      // F5 in the details box re-renders only when CanRefreshDetailedText is set, and otherwise
      // does nothing. F5 anywhere else reloads the file.
      if(Details_txt.IsKeyboardFocused)
      {
        if(CanRefreshDetailedText)
          if(LW.SelectedItem is LogEntry le)
            ShowDetails(le);      
      } else
        Refresh();
    }

    public bool TryLoadExternXml(string logFilepath, out List<LogEntry> log2)
    {
      log2 = null;
      if(logFilepath.IsNullOrEmpty() || !Func.FileExists(logFilepath))
        return false;
      Stream file = null;
      var result = new List<LogEntry>();
      try 
      { 
        file = new FileStream(logFilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        new RewindableXmlReader(file)
        { OnRootNode = (rxr) => 
          {
            if (rxr.Name == "R") // root
            { 
              var le = AddExternNode(rxr, null);
              if(le != null)
                result.Add(le);
            }
          }
        }.Parse(); 
      } 
      catch {}
      finally 
      {  file?.Dispose(); }
      // log2 stays null unless at least one root was read.
      if(!result.IsNullOrEmpty())
        log2 = result;
      return ! result.IsNullOrEmpty();
    }
  }
}
