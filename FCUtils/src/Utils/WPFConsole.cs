/*
 * Builds a WPF console. A read-only RichTextBox receives colored text appended at its end, and an
 * editable ComboBox collects commands, keeps a most-recent-first history, splits each line into
 * words and passes them to a callback. Output is trimmed from the top once a counter of appended
 * pieces reaches 300, and a call to CR makes the next Print overwrite the previous piece instead
 * of adding one. CreateWindow builds a window holding both controls and returns a wired console
 * through its out parameter. Print, Cls, CR and ClearTextFromPos do nothing while the
 * application's main window is not visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Utils
{
    public class WPFConsole
    {

        public RichTextBox doc;

        public ComboBox cmd;

        public delegate void RunCmd(List<string> argv);

        public RunCmd RunCmdFun;

        private const int maxLines = 300;

        /// <summary>
        /// Counts Print calls that appended new text since the last trim or clear, not visual
        /// lines; after a trim it is reset to the remaining block count.
        /// </summary>
        private int lines;

        /// <summary>
        /// Range written by the most recent Print; together with cr it lets one line be redrawn in
        /// place.
        /// </summary>
        private TextRange tr_prev;

        /// <summary>
        /// Set by CR and consumed by the next Print, which then replaces the text of tr_prev rather
        /// than appending.
        /// </summary>
        private bool cr;

        public WPFConsole(RichTextBox doc, ComboBox cmd, RunCmd RunCmdFun)
        {
            this.doc = doc;
            this.cmd = cmd;
            this.RunCmdFun = RunCmdFun;
            cmd.KeyDown += Cmd_cbx_KeyDown;
        }

        public bool IsEnabled()
        {
            return Application
                .Current.MainWindow.Visibility == Visibility.Visible;
        }

        public void Cls()
        {
            if (!IsEnabled())
                return;
            doc.Document.Blocks.Clear();
            lines = 0;
        }

        public void CR()
        {
            if (!IsEnabled())
                return;
            // Without a previous range there is nothing to overwrite, so the flag is left unset.
            if (tr_prev != null)
                cr = true;
        }

        /// <summary>
        /// Pair with ClearTextFromPos: save this count, print more, then pass it back to drop
        /// everything printed since.
        /// </summary>
        public int GetConsolePos()
        {
            return doc.Document.Blocks.Count;
        }

        public void ClearTextFromPos(int pos)
        {
            if (!IsEnabled())
                return;
            // Removes blocks from the end until pos remain, e.g. 10 blocks with pos 7 removes 3; a
            // pos at or beyond the count removes nothing and prints nothing.
            int count = doc.Document.Blocks.Count - pos;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    doc.Document.Blocks.Remove(doc.Document.Blocks.LastBlock);
                }
                Print("\n");
            }
        }

        public void Print(
            string text,
            uint back = 0xFFFFFFFF,
            uint fore = 0xFF000000
        )
        {
            if (!IsEnabled())
                return;
            TextRange tr;
            if (cr && tr_prev != null)
            {
                tr = tr_prev;
                cr = false;
            }
            else
            {
                // The counter is incremented before the test, so the trim runs on the 300th
                // appended piece.
                if (++lines >= maxLines)
                {
                    // The bound is re-read after each removal, so with 300 blocks the loop stops
                    // at i = 100 and removes 100 blocks from the top.
                    for (
                        int i = 0;
                        i < doc.Document.Blocks.Count/2;
                        i++
                    )
                    {
                        doc
                            .Document
                            .Blocks
                            .Remove(doc.Document.Blocks.FirstBlock);
                    }
                    lines = doc.Document.Blocks.Count;
                }
                // An empty range at the document end; assigning Text below inserts the new text
                // there.
                tr =
                    new TextRange(doc.Document.ContentEnd,
                    doc.Document.ContentEnd);
            }
            tr.Text = text;
            // Colors are set on the range just written, so they cover only this piece of text.
            tr.ApplyPropertyValue(
                TextElement.BackgroundProperty,
                new SolidColorBrush(Func.ToColor(back))
            );
            tr.ApplyPropertyValue(
                TextElement.ForegroundProperty,
                new SolidColorBrush(Func.ToColor(fore))
            );
            tr_prev = tr;
            doc.ScrollToEnd();
            Func.DoEvents();
        }

        /// <summary>
        /// Each preset below only fixes the background and foreground colors passed to Print.
        /// </summary>
        public void Ok(string text)
        {
            Print(text, 0xFF2E8B57, 0xFFFFFFFF);
        }

        public void Info(string text)
        {
            Print(text, 0xFFDDDDDD, 0xFF000000);
        }

        public void Error(string text)
        {
            Print(text, 0xFFFF0000, 0xFFFFFFFF);
        }

        public void Warning(string text)
        {
            Print(text, 0xFFFFFF00, 0xFF000000);
        }

        public void Debug(string text)
        {
            Print(text, 0xFF000000, 0xFFFFFFFF);
        }

        public void Progress(string text)
        {
            Print(text, 0xFFFFFFFF, 0xFF2E8B57);
        }

        private void Cmd_cbx_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter with some text in the box runs a command.
            if (e.Key == Key.Return && !cmd.Text.IsNullOrEmpty())
            {
                string cmd_string = cmd.Text;
                // Every earlier copy is removed before the insert at index 0, so the history holds
                // each command once, newest first.
                while (cmd.Items.Contains(cmd_string))
                {
                    cmd.Items.Remove(cmd_string);
                }
                cmd.Items.Insert(0, cmd_string);
                cmd.Text = "";
                Func.DoEvents();
                if (RunCmdFun != null)
                {
                    // Splitting on quotes makes even-index pieces unquoted text, split on spaces
                    // with empties dropped, and odd-index pieces quoted text kept whole; copy "a
                    // b" c gives ["copy ", "a b", " c"] and then the words copy, a b and c.
                    var words =
                        cmd_string
                            .Split('"')
                            .Select((element, index) =>
                                index%2 == 0
                                ? element
                                    .Split(
                                        new char[] { ' ' },
                                        StringSplitOptions.RemoveEmptyEntries
                                    )
                                : new string[] { element }
                            )
                            .SelectMany(element => element)
                            .ToList();
                    // A line of only spaces yields no words and does not reach the callback.
                    if (!words.IsEmpty())
                    {
                        RunCmdFun(words);
                    }
                }
            }
        }

        public static Window CreateWindow(
            Window owner,
            RunCmd runCmd,
            string title,
            out WPFConsole con
        )
        {
            // The out parameter must be assigned on every path, so it is cleared before the
            // console exists.
            con = null;
            var g = new Grid();
            var win =
                new Window()
                {
                    Owner = owner,
                    Width = 500,
                    Height = 350,
                    MinWidth = 500,
                    MinHeight = 350,
                    WindowStartupLocation =
                        WindowStartupLocation.CenterScreen,
                    Title = title,
                    Content = g
                };
            TextOptions
                .SetTextRenderingMode(win, TextRenderingMode.ClearType);
            TextOptions
                .SetTextFormattingMode(win, TextFormattingMode.Display);
            g.ColumnDefinitions.Add(new ColumnDefinition());
            // The first row takes the remaining height for the output, and the auto-sized second
            // row fits the command box.
            g.RowDefinitions.Add(new RowDefinition());
            g.RowDefinitions.Add(
                new RowDefinition() { Height = GridLength.Auto }
            );
            var doc =
                new RichTextBox() {
                    IsReadOnly = true,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
                };
            doc.SetValue(Block.LineHeightProperty, 0.95);
            g.Children.Add(doc);
            Grid.SetColumn(doc, 0);
            Grid.SetRow(doc, 0);
            var cbx = new ComboBox() { IsEditable = true };
            g.Children.Add(cbx);
            Grid.SetColumn(cbx, 0);
            Grid.SetRow(cbx, 1);
            // A double-click copies the text of the run around the caret into the command box; any
            // exception from reading the caret is ignored.
            doc
                .PreviewMouseDoubleClick +=
                (sender, e)
                =>
                {
                if (sender is RichTextBox)
                {
                    var rtb = sender as RichTextBox;
                    try
                    {
                        var caret = rtb.CaretPosition;
                        cbx.Text =
                            caret.GetTextInRun(LogicalDirection.Backward) +
                            caret.GetTextInRun(LogicalDirection.Forward);
                    }
                    catch
                    {
                    }
                }
                };
            con = new WPFConsole(doc, cbx, runCmd);
            win
                .Loaded +=
                (s,
                e)
                =>
                {
                // Focusing the command box on load lets typing go straight to the command line.
                cbx.Focus();
                };
            return win;
        }

    }
}
