/*
 * Turns enum values into display labels. Most GetNameOf_ methods pass an English text through T._
 * for translation; the _NL_ variants return fixed English strings without it. Every switch falls
 * back to v.ToString() for a value it does not list. NamesOf pairs every value of an enum with its
 * label and integer value, and the position list methods sort those pairs by integer value to
 * build ordered choice lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Localization;

namespace Utils
{
    public static class LocalizedEnums
    {
        /// <summary>
        /// The three listed values get translated labels; any other value, including an integer
        /// cast to the enum, returns ToString(), which is the member name or the number itself.
        /// </summary>
        public static string GetNameOf_MultipageType(MultipageType v)
        {
            return v switch
            {
                MultipageType.AsIs => T._("As in original file"),
                MultipageType.Split => T._("Split into single pages"),
#pragma warning disable format
                MultipageType.Append => T._("Merge into one file"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Six scale modes each get a translated label; anything else falls back to ToString().
        /// </summary>
        public static string GetNameOf_ScaleMode(ScaleMode v)
        {
            return v switch
            {
#pragma warning disable format
                ScaleMode.AsIs         => T._("As is"),
                ScaleMode.Booklet      => T._("Booklet"),
                ScaleMode.Fill         => T._("Fill"),
                ScaleMode.Fit          => T._("Fit"),
                ScaleMode.Shrink       => T._("Shrink"),
                ScaleMode.ZoomLevel    => T._("Zoom level"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Six fit modes are labelled through T._; unlisted values fall back to ToString().
        /// </summary>
        public static string GetNameOf_FitMode(FitMode v)
        {
            return v switch
            {
                FitMode.None          => T._("None"),
                FitMode.FitInSize     => T._("Fit in size"),
                FitMode.FitWidth      => T._("Fit width"),
#pragma warning disable format
                FitMode.FitHeight     => T._("Fit height"),
#pragma warning restore format
                FitMode.FillInSize    => T._("Fill in size"),
                FitMode.Thumbnail     => T._("Thumbnail"),
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Returns untranslated English, so the text is the same in every UI language.
        /// </summary>
        public static string GetNameOf_NL_HtmlToPdfAutoFitMode(HtmlToPdfAutoFitMode v)
        {
            return v switch
            {
                HtmlToPdfAutoFitMode.None => "None",
                HtmlToPdfAutoFitMode.ScaleToFit => "Scale to fit",
#pragma warning disable format
                HtmlToPdfAutoFitMode.ShrinkToFit => "Shrink to fit",
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// The labels do not follow the member names: Vertical is shown as long-edge binding and
        /// Horizontal as short-edge binding.
        /// </summary>
        public static string GetNameOf_DuplexMode(DuplexMode v)
        {
            return v switch
            {
                DuplexMode.AsInPrinter  => T._("As in printer"),
                DuplexMode.Simplex      => T._("Simplex"),
                DuplexMode.Vertical     => T._("Long-edge binding"),
#pragma warning disable format
                DuplexMode.Horizontal   => T._("Short-edge binding"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Besides the two fixed orientations, AsInDocument and AsInPrinter are labelled as
        /// deferring to the document or the printer.
        /// </summary>
        public static string GetNameOf_PageOrientation(PageOrientation v)
        {
            return v switch
            {
#pragma warning disable format
                PageOrientation.Portrait     => T._("Portrait"),
                PageOrientation.Landscape    => T._("Landscape"),
                PageOrientation.AsInDocument => T._("As in document"),
#pragma warning restore format
                PageOrientation.AsInPrinter  => T._("As in printer"),
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Only the two special values get text; every other paper size returns its member name or
        /// number, untranslated.
        /// </summary>
        public static string GetNameOf_NL_PaperSizeId(PaperSizeId v)
        {
            return v switch
            {
                PaperSizeId.PageSizeBased => "Page size based",
#pragma warning disable format
                PaperSizeId.AsInPrinter => "As in printer",
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// The translated counterpart of GetNameOf_NL_PaperSizeId, with the same texts and the same
        /// fallback.
        /// </summary>
        public static string GetNameOf_PaperSizeId(PaperSizeId v)
        {
            return v switch
            {
                PaperSizeId.PageSizeBased => T._("Page size based"),
#pragma warning disable format
                PaperSizeId.AsInPrinter => T._("As in printer"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Returns untranslated English; AsInDocument is worded "The same as for document".
        /// </summary>
        public static string GetNameOf_NL_SourceTrayId(SourceTrayId v)
        {
            return v switch
            {
                SourceTrayId.AsInPrinter => "As in printer",
                SourceTrayId.PageSizeBased => "Page size based",
#pragma warning disable format
                SourceTrayId.AsInDocument => "The same as for document",
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// The translated counterpart of GetNameOf_NL_SourceTrayId, with the same three texts.
        /// </summary>
        public static string GetNameOf_SourceTrayId(SourceTrayId v)
        {
            return v switch
            {
                SourceTrayId.AsInPrinter => T._("As in printer"),
                SourceTrayId.PageSizeBased => T._("Page size based"),
#pragma warning disable format
                SourceTrayId.AsInDocument => T._("The same as for document"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Reads Position on the vertical axis: sub is Top, center is Center, super is Bottom.
        /// </summary>
        public static string GetNameOf_VerticalPosition(Position v)
        {
            return v switch
            {
                Position.sub => T._("Top"),
                Position.center => T._("Center"),
#pragma warning disable format
                Position.super => T._("Bottom"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Labels every Position value with the vertical wording and sorts the pairs by integer
        /// value. Values declared in the order 2, 0, 1 would therefore be listed as 0, 1, 2.
        /// </summary>
        public static List<Tuple<string, int>> GetNamesOf_VerticalPosition()
        {
            return
                NamesOf<Position>(GetNameOf_VerticalPosition)
                .OrderBy(x => x.Item2)
                .ToList()
            ;
        }

        /// <summary>
        /// Reads the same Position values on the horizontal axis: sub is Left and super is Right.
        /// </summary>
        public static string GetNameOf_HorizontalPosition(Position v)
        {
            return v switch
            {
                Position.sub => T._("Left"),
                Position.center => T._("Center"),
#pragma warning disable format
                Position.super => T._("Right"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// The two point units differ only in scale, 1/72 or 1/100 of an inch, and the labels spell
        /// that out.
        /// </summary>
        public static string GetNameOf_MeasurementUnit(Measurement.Unit v)
        {
            return v switch
            {
                Measurement.Unit.Pixel => T._("Pixel"),
                Measurement.Unit.Percent => T._("Percent"),
                Measurement.Unit.Inch => T._("Inch"),
                Measurement.Unit.Millimeter => T._("Millimeter"),
                Measurement.Unit.Centimeter => T._("Centimeter"),
                Measurement.Unit.Point_72i => T._("Point 1/72th of inch"),
                Measurement.Unit.Point_100i => T._("Point 1/100th of inch"),
#pragma warning disable format
                Measurement.Unit.Pica => T._("Pica"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// The horizontal counterpart of GetNamesOf_VerticalPosition, sorted the same way by
        /// integer value.
        /// </summary>
        public static List<Tuple<string, int>> GetNamesOf_HorizontalPosition()
        {
            return
                NamesOf<Position>(GetNameOf_HorizontalPosition)
                .OrderBy(x => x.Item2)
                .ToList()
            ;
        }

        /// <summary>
        /// AsInPrinter leaves the colour choice to the printer's own setting.
        /// </summary>
        public static string GetNameOf_PrinterColorMode(PrinterColorMode v)
        {
            return v switch
            {
                PrinterColorMode.Color => T._("Color"),
                PrinterColorMode.Grayscale => T._("Grayscale"),
#pragma warning disable format
                PrinterColorMode.AsInPrinter => T._("As in printer"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Four quality levels plus AsInPrinter, which defers to the printer; unlisted values fall
        /// back to ToString().
        /// </summary>
        public static string GetNameOf_PrinterResolution(PrinterResolution v)
        {
            return v switch
            {
                PrinterResolution.Draft  => T._("Draft"),
                PrinterResolution.Low    => T._("Low"),
                PrinterResolution.Medium => T._("Medium"),
                PrinterResolution.High   => T._("High"),
#pragma warning disable format
                PrinterResolution.AsInPrinter => T._("As in printer"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Two collation orders are labelled; any other value returns ToString().
        /// </summary>
        public static string GetNameOf_CollationMode(CollationMode v)
        {
            return v switch
            {
                CollationMode.ByPages => T._("By pages"),
#pragma warning disable format
                CollationMode.ByDocuments => T._("By documents"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Three print orders get translated labels; ReverseDuplexSpecial keeps a near-literal
        /// wording.
        /// </summary>
        public static string GetNameOf_ReversePrintOrderMode(ReversePrintOrderMode v)
        {
            return v switch
            {
                ReversePrintOrderMode.Direct => T._("Direct"),
                ReversePrintOrderMode.Reverse => T._("Reverse"),
#pragma warning disable format
                ReversePrintOrderMode.ReverseDuplexSpecial => T._("Reverse duplex special"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// The four attachment print choices are translated; any other value returns ToString().
        /// </summary>
        public static string GetNameOf_PrintAttachments(PrintAttachments v)
        {
            return v switch
            {
                PrintAttachments.Ignore => T._("Ignore"),
                PrintAttachments.AfterMainDocument => T._("After main document"),
                PrintAttachments.BeforeMainDocument => T._("Before main document"),
#pragma warning disable format
                PrintAttachments.PrintOnlyAttachments => T._("Print only attachments"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Each ascending sort key has a descending twin, and all nine are labelled separately.
        /// </summary>
        public static string GetNameOf_SortAttachments(SortAttachments v)
        {
            return v switch
            {
                SortAttachments.Unsorted => T._("Unsorted"),
                SortAttachments.Name => T._("Name"),
                SortAttachments.Type => T._("Type"),
                SortAttachments.Size => T._("Size"),
                SortAttachments.Date => T._("Date"),
                SortAttachments.NameDescending => T._("Name descending"),
                SortAttachments.TypeDescending => T._("Type descending"),
                SortAttachments.SizeDescending => T._("Size descending"),
#pragma warning disable format
                SortAttachments.DateDescending => T._("Date descending"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// The two Combine values differ only in where attachments go relative to the main
        /// document, and the labels say so.
        /// </summary>
        public static string GetNameOf_TreatAttachments(TreatAttachments v)
        {
            return v switch
            {
                TreatAttachments.Combine => T._("Combine (attachments after main doc)"),
                TreatAttachments.Combine_BeforeMainDocument => T._("Combine (attachments before main doc)"),
                TreatAttachments.ConvertOnlyAttachments => T._("Convert attachments only"),
                TreatAttachments.Ignore => T._("Ignore"),
#pragma warning disable format
                TreatAttachments.Separate => T._("Separate"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Returns untranslated English for the four markup modes.
        /// </summary>
        public static string GetNameOf_NL_DOCMarkupMode(DOCMarkupMode v)
        {
            return v switch
            {
                DOCMarkupMode.AsIs => "As is",
                DOCMarkupMode.BalloonRevisions => "Balloon revisions",
                DOCMarkupMode.InLineRevisions => "Inline revisions",
#pragma warning disable format
                DOCMarkupMode.MixedRevisions => "Mixed revisions",
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Returns untranslated English; Word bookmarks are shown as in-text bookmarks.
        /// </summary>
        public static string GetNameOf_NL_DOCExportCreateBookmarks(DOCExportCreateBookmarks v)
        {
            return v switch
            {
                DOCExportCreateBookmarks.ExportCreateNoBookmarks => "Without bookmarks",
                DOCExportCreateBookmarks.ExportCreateHeadingBookmarks => "Heading bookmarks",
#pragma warning disable format
                DOCExportCreateBookmarks.ExportCreateWordBookmarks => "In-text bookmarks",
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Returns untranslated English for the three comment placements.
        /// </summary>
        public static string GetNameOf_NL_XlsPrintCommentsLocation(XlsPrintCommentsLocation v)
        {
            return v switch
            {
                XlsPrintCommentsLocation.PrintNoComments => "Without comments",
                XlsPrintCommentsLocation.PrintSheetEnd => "At the end of sheet",
#pragma warning disable format
                XlsPrintCommentsLocation.PrintInPlace => "As displayed on sheet",
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Two cover page modes, one cover for all copies or one per copy, each with a translated
        /// label.
        /// </summary>
        public static string GetNameOf_CoverPageMode(CoverPageMode v)
        {
            return v switch
            {
#pragma warning disable format
                CoverPageMode.OneCoverForAllCopies => T._("One cover page for all copies"),
                CoverPageMode.CoverForEachCopy => T._("Cover page for each copy"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Labels the four post-processing actions through T._ and falls back to ToString().
        /// </summary>
        public static string GetNameOf_PostProcessFilesAction(TaskProcessor.Communicator.TaskInvoker.PostProcessFilesAction v)
        {
            return v switch
            {
                TaskProcessor.Communicator.TaskInvoker.PostProcessFilesAction.CopyToSpecifiedFolder => T._("Copy to folder"),
                TaskProcessor.Communicator.TaskInvoker.PostProcessFilesAction.MoveToSpecifiedFolder => T._("Move to folder"),
                TaskProcessor.Communicator.TaskInvoker.PostProcessFilesAction.Delete => T._("Delete files"),
#pragma warning disable format
                TaskProcessor.Communicator.TaskInvoker.PostProcessFilesAction.None => T._("None"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Three choices for a file that already exists, each with a translated label.
        /// </summary>
        public static string GetNameOf_ExistingFileMode(ExistingFileMode v)
        {
            return v switch
            {
                ExistingFileMode.CreateNewFile => T._("Create new file"),
                ExistingFileMode.Overwrite => T._("Overwrite"),
#pragma warning disable format
                ExistingFileMode.Skip => T._("Skip"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Labels the three logger verbosity levels through T._; any other number returns
        /// ToString().
        /// </summary>
        public static string GetNameOf_LogVerbosity(IXLogger.Verbosity v)
        {
            return v switch
                {
                IXLogger.Verbosity.Laconic => T._("Laconic"),
                IXLogger.Verbosity.Regular => T._("Regular"),
#pragma warning disable format
                IXLogger.Verbosity.Verbose => T._("Verbose"),
#pragma warning restore format
                _ => v.ToString(),
            };
        }

        /// <summary>
        /// Visits every value that Enum.GetValues returns and pairs the label from GetName with the
        /// value cast to int. The cast goes through object, so the enum's underlying type must be
        /// int or the unboxing throws InvalidCastException.
        /// </summary>
        public static List<Tuple<string, int>> NamesOf<T>(Func<T, string> GetName)
            where T : struct, Enum
        {
            var list = new List<Tuple<string, int>>() { };
            foreach (T item in Enum.GetValues(typeof(T)))
                list.Add(new(GetName(item), (int)(object)item));
            return list;
        }
    }
}
