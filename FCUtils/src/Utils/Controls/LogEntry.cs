/*
 * Holds one log line (a timestamp, a message, a short attribute code and nested child entries) and
 * turns it into display data for a log viewer. Building an entry through the LogViewerControl
 * constructor calls Init, which reads the attribute code and picks a localized level label, a
 * level icon template from the control's resources and, for most levels, packed foreground and
 * background colors. GetPara then walks the entry and its children depth-first. It appends one
 * XAML Paragraph per entry to a shared StringBuilder and indents each nesting level further.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Utils.Localization;

namespace Utils.Controls {
    public class LogEntry {
        /// <summary>
        /// Position shown by OrdNumber; zero or negative values display as an empty string.
        /// </summary>
        public int rootIndex;
        /// <summary>
        /// Counter shared by all instances; only the parameterless constructor draws from it, so
        /// entries built by the other two constructors keep seqNo at zero.
        /// </summary>
        private static int _seqNo;
        internal int seqNo;
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Level code read by Init: the first character picks the level and later characters refine
        /// it, e.g. "i", "io", "iod", "ed" or "exe".
        /// </summary>
        public string attr = "i";
        /// <summary>
        /// Child entries that GetPara renders one level deeper; the parameterless constructor
        /// leaves this null, which is why GetPara checks before iterating.
        /// </summary>
        public List<LogEntry> Contents { get; set; }
        string _unescaped;

        /// <summary>
        /// Unescapes Message on the first read and caches the result, so later changes to Message
        /// are not reflected here; a null Message yields null and is tried again on each read.
        /// </summary>
        public string Message_XmlUnescaped {
            get {
                if (_unescaped == null) {
                    _unescaped = Message?.FromSafeXmlElementString();       // 21.08.13
                }
                return _unescaped;
            }
        }

        /// <summary>
        /// Second precision in the invariant culture, unlike GetPara, which adds milliseconds and
        /// formats with the current culture.
        /// </summary>
        public string DateTimeDisplay {
            get {
                return DateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public string OrdNumber {
            get {
                if (rootIndex <= 0)
                    return "";
                return rootIndex.ToString();
            }
        }

        public DataTemplate LevelImagePath { get; private set; }
        public string LevelText { get; private set; }
        internal uint Background { get; private set; }
        internal uint Foreground { get; private set; }

        public LogEntry() {
            seqNo = _seqNo++;
        }

        /// <summary>
        /// Copies the scalar fields but starts with an empty child list; the level label, icon and
        /// colors are not copied and stay unset until Init runs on the copy.
        /// </summary>
        public LogEntry(LogEntry le) {
            DateTime = le.DateTime;
            rootIndex = le.rootIndex;
            Message = le.Message;
            attr = le.attr;
            Contents = new List<LogEntry>();
        }

        public LogEntry(LogViewerControl cntl, DateTime dt, string atr, string msg) {
            DateTime = dt;
            Message = msg;
            attr = atr;
            Contents = new List<LogEntry>();

            Init(cntl.Resources);
        }

        /// <summary>
        /// Sets LevelText, LevelImagePath and the two packed colors from attr. A null or empty
        /// attr, an unknown first letter, or 'g'/'h' leave all of them unset, and a zero Background
        /// then makes GetPara write uncoloured text.
        /// </summary>
        internal void Init(ResourceDictionary res) {
            if (attr.IsNullOrEmpty()) return;
            switch (attr[0]) {
                case 'i':
                    // "i", or "i" followed by any letter other than 'o', gives Info with no
                    // colors; "io" gives Success and "iod" gives Job ok, both with the same
                    // colors.
                    if (attr.Length > 1) {
                        if (attr[1] == 'o') {   // Ok
                            if (attr.Length > 2) {
                                if (attr[2] == 'd') {       // Document Ok
                                    Background = 4281240407;
                                    Foreground = 4294967295;
                                    LevelText = T._("Job ok");
                                    LevelImagePath = res["Level_Document_Ok"] as DataTemplate;
                                }
                            } else {
                                Background = 4281240407;
                                Foreground = 4294967295;
                                LevelText = T._("Success");
                                LevelImagePath = res["Level_Ok"] as DataTemplate;
                            }
                        } else {
                            LevelText = T._("Info");
                            LevelImagePath = res["Level_Info"] as DataTemplate;
                        }
                    } else {
                        LevelText = T._("Info");
                        LevelImagePath = res["Level_Info"] as DataTemplate;
                    }
                    break;
                case 't':
                    Background = 4280295679;
                    Foreground = 4294967295;
                    LevelText = T._("Trace");
                    LevelImagePath = res["Level_Trace"] as DataTemplate;
                    break;
                case 'w':
                    Background = 4294967040;
                    Foreground = 4278190080;
                    LevelText = T._("Warning");
                    LevelImagePath = res["Level_Warning"] as DataTemplate;
                    break;
                case 'e':
                    // Exactly three letters with 'x' in the middle: "exe" is an Error with a
                    // different background from the plain error, and any other third letter shows
                    // as Success; "ed" is a job error; every other 'e' code falls through to the
                    // plain Error.
                    if (attr.Length == 3 && attr[1] == 'x') {
                        if (attr[2] == 'e') {
                            Background = 4294962926;
                            Foreground = 4278190080;
                            LevelText = T._("Error");
                            LevelImagePath = res["Level_Error"] as DataTemplate;
                        } else {
                            Background = 4293853166;
                            Foreground = 4278190080;
                            LevelText = T._("Success");
                            LevelImagePath = res["Level_Ok"] as DataTemplate;
                        }
                    } else if (attr.Length == 2 && attr[1] == 'd') {
                        Background = 4294901760;
                        Foreground = 4294967295;
                        LevelText = T._("Job err");
                        LevelImagePath = res["Level_Document_Error"] as DataTemplate;
                    } else {
                        Background = 4294901760;
                        Foreground = 4294967295;
                        LevelText = T._("Error");
                        LevelImagePath = res["Level_Error"] as DataTemplate;
                    }
                    break;
                case 'f':
                    Background = 4278190080;
                    Foreground = 4294967295;
                    LevelText = T._("Fatal");
                    LevelImagePath = res["Level_Fatal"] as DataTemplate;
                    break;
                case 'd':
                    Background = 4294912512;
                    Foreground = 4278190080;
                    LevelText = T._("Debug");
                    LevelImagePath = res["Level_Debug"] as DataTemplate;
                    break;
                case 'g':
                case 'h':           // gh - legacy debug
                    break;
            }
        }
        /// <summary>
        /// Appends this entry and, recursively, its children as XAML Paragraph markup; each level
        /// indents by 24, so tabs = 2 writes Margin="48,0,0,0" and its children are written with
        /// tabs = 3.
        /// </summary>
        internal void GetPara(System.Text.StringBuilder sb, int tabs) {
            string msg;
            // Every trailing '\xE00A' character is stripped and replaced by a single newline.
            if (Message.EndsWith('\xE00A')) {         // 20.08.13
                msg = Message.TrimEnd('\xE00A') + "\n";
            } else {
                msg = Message;
            }
            sb.Append(string.Format("<Paragraph Margin=\"{0},0,0,0\">", tabs * 24));
            // Zero means Init set no colors, so the line is written without a Span; otherwise both
            // colors are written as eight-digit hex after '#', a form XAML parses as a color.
            if (Background == (uint)0) {
                sb.Append(DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg);
            } else {
                sb.Append(
                    string.Format(
                        "<Span Foreground=\"#{0:X8}\" Background=\"#{1:X8}\">{2} {3}</Span>", Foreground, Background, DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), msg
                        )
                    );
            }
            sb.Append("</Paragraph>");
            if (!((IEnumerable<LogEntry>)Contents).IsNullOrEmpty()) {          // 20.08.13
                foreach (var le in Contents) {
                    le.GetPara(sb, tabs + 1);
                }
            }
        }
    }
}
