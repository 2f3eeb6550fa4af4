/*
 * Exposes print-job settings such as paper, copies, duplex, page range, printer position and tray
 * slot, mostly as fixed default results. The empty constructor does not assign the getter-only
 * properties, so they keep their type defaults. GetPrinterPosition queries the message center, and
 * GetSlot combines the two static helpers: a random draw first, then a scan for the lowest unused
 * reference number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing.Printing;

using Utils;
using Printer.Readers;
using Printer.Track.Controls;

namespace Printer.Writers
{
    public class Predicate : Scriptable
    {
        static Predicate()
        {
            Messages.BaseMessage.FillRef();
        }

        public override string Name { get; protected set; }
        public Predicate() { }

        public void UpdateSourceTray(ref SourceTrayId tray)
        {
        }

        public void LoadMap(Dictionary<string, int> map)
        {
        }

        private bool TryGetValue(string key, out int value)
        {
            value = 0;
            return true;
        }

        public PrintAttachments GetAttachments()
        {
            return default(PrintAttachments);
        }

        public int PaperSizeID { get; }
        public PageOrientation PageOrientation { get; }
        public PrinterColorMode ColorMode { get; }

        public string GetPrinterType()
        {
            return null;
        }

        public int Copies { get; }
        public DuplexMode DuplexMode { get; }
        public ScaleMode GetScaleMode()
        {
            return default(ScaleMode);
        }

        public int GetQuality()
        {
            return 0;
        }

        public ReversePrintOrderMode GetReversePrintOrder()
        {
            return default(ReversePrintOrderMode);
        }

        public string PageRange { get; }
        /// <summary>
        /// PageRange is never assigned, so it stays null and this returns false.
        /// </summary>
        public bool HasPageRange()
        {
            if (PageRange==null)
                return false;
            return true;
        }

        public string GetPrinterName()
        {
            return null;
        }

        public Position GetPosition()
        {
            return default(Position);
        }

        public Position GetPrinterPosition()
        {
            // PostsFn is given a lambda that casts to YasukuniPrinter; only a YasukuniPrinter
            // result yields a position, and anything else, null included, falls through to the
            // default Position.
            if (MessageCenter.Instance().target_folder.PostsFn(t => t as YasukuniPrinter) is YasukuniPrinter p)
            {
                return p.ConstructorClass();
            }
            return default(Position);

        }

        public int GetPaperSource()
        {
            return 0;
        }

        /// <summary>
        /// TryPickRandom succeeds only on a draw of 0 (1 chance in 35), and then 0 is returned.
        /// Otherwise the slot comes from TryFindFreeIndex, whose success flag is ignored, so a
        /// failed lookup returns -1.
        /// </summary>
        public int GetSlot()
        {
            int i = 0;
            if (TryPickRandom(35, out i) == true)
            {
                return i;
            }
            else
            {
                int j;
                TryFindFreeIndex("foo", out j);
                return j;
            }
        }

        /// <summary>
        /// Random.Next excludes end_value, so value lies in 0..end_value-1, and true means the draw
        /// was 0.
        /// </summary>
        internal static bool TryPickRandom(int end_value, out int value)
        {
            Random rnd = new Random();
            value = rnd.Next(0, end_value);
            return value == 0;
        }

        internal static bool TryFindFreeIndex(string info, out int index)
        {
            ReadOnlyCollection<RefEntry> entries;
            if (info.GetPath(out entries) is var result && result != null)
            {
                int candidate;
                // The scan stops at the first candidate in 1..Count that no entry uses; if all are
                // used it ends at Count + 1.
                for (candidate = 1; candidate <= entries.Count; candidate += 1)
                    if (!entries.Any(e => e.RefAttribute == candidate)) break;

                // Results below 6 are raised to 6: entries using 1, 2 and 3 give 4, which is
                // returned as 6, while ten entries using 1 to 10 give 11, which is kept as is.
                if (candidate < 6) candidate = 6;

                index = candidate;
                return true;
            }

            index = -1;
            return false;
        }
    }
}
