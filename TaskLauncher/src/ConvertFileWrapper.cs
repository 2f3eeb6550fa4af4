/*
 * Builds a table of conversion codecs from the engine's helpers and converts files along chains of
 * up to three of them. The constructor asks each enabled helper for its CONVERT types and stores
 * every source and destination pair as a codec. SetConvertSettings fills a preference table that
 * GetConvertHelpers uses to order the codecs of one pair. GetChain finds the shortest route
 * breadth first, and both the query methods and Convert rely on it. Convert gathers the document
 * and its attachments, runs ConvertOne on each, deletes the temporary folders, then calls the main
 * window's metadata and completion handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FCTaskProc;
using TaskProcessor.Communicator;
using TaskLauncher.TaskProcessor.Communicator;
using Utils;
using EHelperID = FCTaskProc.ITaskProc.EHelperID;

namespace TaskLauncher
{
	/// <summary>
	/// Conversions through the engine's helpers. Each enabled helper's CONVERT procedure gives
	/// codecs from a source type to a destination type; a chain joins codecs through intermediate
	/// types, and each step lists its alternative codecs, the preferred first.
	/// </summary>
	internal class ConvertFileWrapper
	{
		internal class Codec
		{
			public EHelperID helperId;
			public FileType src, dst;
			public override string ToString() => $"{helperId}: {src} -> {dst}";
		}

		/// <summary>
		/// GetChain stops after this many levels, so a type that needs four conversions counts as
		/// unreachable.
		/// </summary>
		private const int MaxSteps = 3;
		private readonly MainWindow mw;
		internal List<Codec> codecs = new List<Codec>();
		/// <summary>
		/// Keyed by (source, destination); each list holds helper ids in preference order.
		/// </summary>
		private readonly Dictionary<Tuple<FileType, FileType>, List<EHelperID>> preferences = new Dictionary<Tuple<FileType, FileType>, List<EHelperID>>();

		internal ConvertFileWrapper()
		{
			mw = Application.Current.MainWindow as MainWindow;
			foreach (var hid in mw.GetEnabledHelperIdList())
			{
				var hi = new ITaskProc.CHelperInfo { procedureID = ITaskProc.EProcID.CONVERT, checkInstalledApps = true };
				// A helper that fails or lists no source types adds no codecs; otherwise each
				// source is paired with each destination, so 3 sources and 2 destinations give 6
				// codecs.
				if (mw.tpImpl.GetHelperInfo(hid, ref hi) != ERetCode.eOK || hi.srcFilesList == null)
					continue;
				// The engine's destination type becomes a FileType by its number, so the two enums
				// must share values.
				foreach (var src in hi.srcFilesList)
					foreach (var dst in hi.dstFilesList)
						codecs.Add(new Codec { helperId = hid, src = src, dst = (FileType)(int)dst });
			}
		}

		/// <summary>The codecs from one type straight to another, the preferred first.</summary>
		internal List<Codec> GetConvertHelpers(FileType from, FileType to)
		{
			var list = codecs.Where(c => c.src == from && c.dst == to).ToList();
			// OrderBy is stable: listed helpers come first in list order, and unlisted ones follow
			// in their own order. With preference [Oss, WordDotNET], codecs WordDotNET, X, Oss get
			// keys 1, 2, 0 and become Oss, WordDotNET, X.
			if (preferences.TryGetValue(Tuple.Create(from, to), out var pref))
				list = list.OrderBy(c => pref.Contains(c.helperId) ? pref.IndexOf(c.helperId) : pref.Count).ToList();
			return list;
		}

		/// <summary>The shortest chain from one type to another, or null: its steps, each with its alternative codecs.</summary>
		private List<List<Codec>> GetChain(FileType from, FileType to)
		{
			// Maps each reached type to the type it was first reached from; seeding it with from
			// keeps the search from returning to the start.
			var previous = new Dictionary<FileType, FileType> { [from] = from };
			var level = new List<FileType> { from };
			// Each pass is one breadth-first level, so a type is first reached by the fewest
			// steps; the loop ends after MaxSteps levels, on an empty level, or once to is
			// reached.
			for (int step = 0; step < MaxSteps && level.Count > 0 && !previous.ContainsKey(to); step++)
			{
				var next = new List<FileType>();
				foreach (var t in level)
					foreach (var c in codecs.Where(c => c.src == t && !previous.ContainsKey(c.dst)))
					{
						previous[c.dst] = t;
						next.Add(c.dst);
					}
				level = next;
			}
			// Equal types have no chain, so CanConvert is false for them and no type is listed as
			// its own source.
			if (from == to || !previous.ContainsKey(to))
				return null;
			var chain = new List<List<Codec>>();
			// Walks back from to; each step holds every codec for its pair. With codecs Doc->Pdf
			// and Pdf->Png, Doc to Png gives two steps.
			for (var t = to; t != from; t = previous[t])
				chain.Insert(0, GetConvertHelpers(previous[t], t));
			return chain;
		}

		internal bool CanConvert(FileType src, FileType dst, out List<List<Codec>> chain)
		{
			chain = GetChain(src, dst);
			return chain != null;
		}

		private IEnumerable<FileType> Sources => codecs.Select(c => c.src).Distinct();

		/// <summary>For each type that converts straight to the destination, its helpers.</summary>
		internal ERetcode GetConversionsForFormat(FileType to, out List<Tuple<FileType, List<EHelperID>>> result)
		{
			// Only direct codecs count; Distinct drops repeated helpers while keeping preference
			// order, and types without a direct helper are left out.
			result = Sources.Where(s => s != to)
				.Select(s => Tuple.Create(s, GetConvertHelpers(s, to).Select(c => c.helperId).Distinct().ToList()))
				.Where(t => t.Item2.Count > 0).ToList();
			return ERetcode.rc_Ok;
		}

		/// <summary>For each type that reaches the destination, its chain.</summary>
		internal ERetcode GetConversionsForFormat(out List<Tuple<FileType, List<List<List<Codec>>>>> result, FileType to)
		{
			result = new List<Tuple<FileType, List<List<List<Codec>>>>>();
			foreach (var s in Sources)
				if (CanConvert(s, to, out var chain))
					result.Add(Tuple.Create(s, new List<List<List<Codec>>> { chain }));
			return ERetcode.rc_Ok;
		}

		/// <summary>One list of source types per destination, in the order asked; a list may be empty.</summary>
		internal ERetcode GetConversionsForFormatList(List<FileType> dst, out List<List<FileType>> result)
		{
			result = dst.Select(d => Sources.Where(s => CanConvert(s, d, out _)).ToList()).ToList();
			return ERetcode.rc_Ok;
		}

		/// <summary>
		/// Reads the preferred helpers, [ConvertSettings] SetHelper_&lt;Src&gt;_&lt;Dst&gt;=&lt;helper&gt;,…
		/// as TaskInvoker writes them: the types by name, the helpers by HelperId name.
		/// </summary>
		internal ERetcode SetConvertSettings(IniFile ini, ref string result, ref string errorDetails)
		{
			// Each call replaces the whole table, so a job without entries resets to the codecs'
			// own order.
			preferences.Clear();
			foreach (var name in ini.EnumNames("ConvertSettings", "SetHelper_") ?? new List<string>())
			{
				// Substring(10) strips "SetHelper_"; SetHelper_Pdf_Png splits into Pdf and Png,
				// and any other count of parts is skipped.
				var types = name.Substring(10).Split('_');
				// The types are looked up as extensions of a dummy name such as A.Pdf.
				if (types.Length != 2 || mw.fileInfo.GetFileType("A." + types[0], out var src) != ERetcode.rc_Ok
					|| mw.fileInfo.GetFileType("A." + types[1], out var dst) != ERetcode.rc_Ok)
					continue;
				var helpers = new List<EHelperID>();
				// Reads the entry's values by index up to the first empty one; unknown helper
				// names are dropped, and HelperId maps to EHelperID by number.
				for (int i = 0; ; i++)
				{
					var h = ini.GetString("ConvertSettings", name, "", i);
					if (h.IsNullOrEmpty())
						break;
					var id = h.TryEnumParse(HelperId.Unknown);
					if (id != HelperId.Unknown)
						helpers.Add((EHelperID)(int)id);
				}
				preferences[Tuple.Create(src, dst)] = helpers;
			}
			return ERetcode.rc_Ok;
		}

		/// <summary>The save settings of a destination type: the job's [OutFormat_…] section for the last step.</summary>
		private static ITaskProc.CSaveSettings GetSaveSettings(IniFile ini, FileType type)
		{
			// Raster outputs take RasterizationResolution, 300 when absent; Pdf takes none, and
			// other types get base settings.
			int resolution = ini.GetInt("Query", "RasterizationResolution", 300);
			switch (type)
			{
				case FileType.Pdf: return new ITaskProc.CPDFSaveSettings { ps = FormatSaveSettings.FromIni<Pdf_SaveSettings>(ini) };
				case FileType.Jpeg: return new ITaskProc.CJPEGSaveSettings { js = FormatSaveSettings.FromIni<Jpeg_SaveSettings>(ini), nResolution = resolution };
				case FileType.Png: return new ITaskProc.CPNGSaveSettings { ps = FormatSaveSettings.FromIni<Png_SaveSettings>(ini), nResolution = resolution };
				case FileType.Tiff: return new ITaskProc.CTIFFSaveSettings { ts = FormatSaveSettings.FromIni<Tiff_SaveSettings>(ini), nResolution = resolution };
				default: return new ITaskProc.CSaveSettings();
			}
		}

		/// <summary>
		/// Converts the file to the job's OutFormat, step by step along its chain, and adds the
		/// outputs to outFiles. Intermediate files go to temp folders; the last step writes to the
		/// job's OutFolder under its OutFileNameTemplate. Attachments are extracted unless
		/// ConvertAttachments is Ignore, and converted beside the document.
		/// </summary>
		internal ERetcode Convert(IniFile ini, string path, ref string errorDetails, List<string> outFiles, out List<Archive.Entry> extracted)
		{
			extracted = null;
			if (mw.fileInfo.GetFileType(path, out var srcType) != ERetcode.rc_Ok)
				return ERetcode.rc_UnsupportedFileType;
			var dstType = Func.GetFileType(ini, "Query", "OutFormat", mw.fileInfo);
			var treat = (TreatAttachments)ini.GetInt("Query", "ConvertAttachments", (int)TreatAttachments.Ignore);
			var sources = new List<string>();
			var temp = new List<string>();
			// With ConvertOnlyAttachments the document is left out; if its type can't hold
			// attachments, sources stays empty and the call returns rc_ItemNotFound.
			if (treat != TreatAttachments.ConvertOnlyAttachments)
				sources.Add(path);
			if (treat != TreatAttachments.Ignore && FilesInfo.CanHasAttachments(srcType))
			{
				var rc0 = mw.ExtractContentToTempFolder(path, ini.GetStringList("Query", "SrcPwd"), out var folder, out extracted,
					ini.GetStringList("Query", "ExtractIncludeMask"), ini.GetStringList("Query", "ExtractExcludeMask"),
					(SortAttachments)ini.GetInt("Query", "SortAttachments", (int)SortAttachments.Name), false);
				// Recorded before the check so the finally block deletes it on success; on failure
				// it is deleted here.
				temp.Add(folder);
				if (rc0 != ERetcode.rc_Ok)
				{
					Func.DeleteFolder(folder);
					return rc0;
				}
				sources.AddRange(extracted?.Select(e => e.path).Where(p => p != path) ?? Enumerable.Empty<string>());
			}

			var converted = new List<string>();
			try
			{
				// The first failing source ends the call and outFiles gets nothing, though outputs
				// already written stay on disk.
				foreach (var source in sources)
				{
					var rc = ConvertOne(ini, source, dstType, converted, temp, ref errorDetails);
					if (rc != ERetcode.rc_Ok)
						return rc;
				}
			}
			finally
			{
				// Deletes the extraction folder and every intermediate folder ConvertOne added, on
				// success or failure.
				temp.ForEach(f => Func.DeleteFolder(f));
			}
			if (converted.Count == 0)
				return ERetcode.rc_ItemNotFound;

			if (ini.GetBool("Query", "SaveMetadata"))
			{
				// A failed metadata read is only logged, but a failing load handler aborts before
				// completion handling.
				if (mw.GetFileMetadata(ini, out List<ITaskProc.FileMetadataBase> metadata, ref errorDetails) == ERetcode.rc_Ok)
				{
					var rcm = mw.OnLoadMetadata_Handler(metadata, ref errorDetails);
					if (rcm != ERetcode.rc_Ok)
						return rcm;
				}
				else
					mw.log.Warning($"TL.Metadata of \"{path}\" can't be read\n");
			}
			var rcs = mw.OnConvertCompletedSuccessfully_Handler(converted, ref errorDetails);
			if (rcs != ERetcode.rc_Ok)
				return rcs;

			if (ini.GetBool("Query", "KeepOriginalDateTime"))
			{
				// The entry's second value, index 1, gives the time; the current time when absent.
				var time = ini.GetDateTime("Query", "KeepOriginalDateTime", DateTime.Now, 1);
				converted.ForEach(f => System.IO.File.SetLastWriteTime(f, time));
			}
			outFiles.AddRange(converted);
			return ERetcode.rc_Ok;
		}

		/// <summary>Converts along the chain; the intermediate folders are added to temp for the caller to delete.</summary>
		private ERetcode ConvertOne(IniFile ini, string path, FileType dstType, List<string> outFiles, List<string> temp, ref string errorDetails)
		{
			// The return code is ignored; a file already of the destination type passes through
			// unchanged, not copied to OutFolder.
			mw.fileInfo.GetFileType(path, out var srcType);
			if (srcType == dstType)
			{
				outFiles.Add(path);
				return ERetcode.rc_Ok;
			}
			var chain = GetChain(srcType, dstType);
			if (chain == null)
				return ERetcode.rc_UnsupportedFileType;

			// One input may yield several files, and each is fed to the next step.
			var inputs = new List<string> { path };
			for (int step = 0; step < chain.Count; step++)
			{
				bool last = step == chain.Count - 1;
				// All codecs of a step share one destination, since GetConvertHelpers filtered
				// them by pair.
				var type = chain[step][0].dst;
				var outputs = new List<string>();
				foreach (var input in inputs)
				{
					var rc = ERetcode.rc_UnsupportedFileType;
					// Codecs are tried in preference order; the first that succeeds with output
					// wins, and each failure is appended to errorDetails.
					foreach (var codec in chain[step])
					{
						// Intermediate steps get an empty IniFile, so the job's format keys shape
						// only the final output.
						var ss = last ? GetSaveSettings(ini, type) : GetSaveSettings(new IniFile(), type);
						// Every attempt at an intermediate step gets a new folder, recorded in
						// temp for deletion.
						ss.sOutFolder = last ? ini.GetString("Query", "OutFolder") : Func.GetUniqueFolder(mw.tempFolderPath, "cnv", true);
						ss.sPageRange = ini.GetString("Query", "PageRange", "all");
						ss.nOverwriteExistingFile = (ITaskProc.ExistingFileActions)ini.GetInt("Query", "ExistingFileActions", 0);
						if (!last)
							temp.Add(ss.sOutFolder);
						// At the last step the macros name files after the original path rather
						// than an intermediate.
						var de = new ITaskProc.Convert_DataExchange
						{
							sFile = input,
							jobIniFile = ini,
							helperID = codec.helperId,
							SaveSettings = ss,
							mw = new MacrosWrapper
							{
								srcFilepath = last ? path : input,
								dstFileExt = mw.fileInfo.GetFileExtensionByType(type),
								outFileNameTemplate = last ? ini.GetString("Query", "OutFileNameTemplate", "{*SrcFilename}{*WorksheetName}{*SrcFileMPageNo}.{*DstFileExt}")
									: "{*SrcFilename}{*SrcFileMPageNo}.{*DstFileExt}",
							},
						};
						de.saPassword.UnionWithCheckNull(ini.GetStringList("Query", "SrcPwd"));
						// Text watermarks from the EditOper_ sections apply only at the last step.
						if (last)
							foreach (var section in ini.EnumSections("EditOper_") ?? new List<string>())
							{
								var cw = new ITaskProc.CTextWatermark();
								Tp_TextWatermark.FromIni(ini, section, "").To_CTextWatermark(cw);
								de.EditOperationsList.Add(cw);
							}
						// Clearing first makes only this call's helper lines go into the main log.
						mw.log.ClearTPHelperLog();
						rc = mw.tpImpl.ConvertFile(ref de);
						mw.log.AppendFromTPHelperLog(rc);
						if (rc == ERetcode.rc_Ok && de.saOutFilesList.Count > 0)
						{
							outputs.AddRange(de.saOutFilesList.Select(f => f.m_sFileName));
							break;
						}
						errorDetails += $"{codec}: {Func.GetErrorCodeString(rc)}\n";
					}
					// If every codec failed, the last code ends the conversion; a codec giving
					// rc_Ok with no files leaves rc_Ok, so that input adds nothing.
					if (rc != ERetcode.rc_Ok)
						return rc;
				}
				inputs = outputs;
			}
			outFiles.AddRange(inputs);
			return ERetcode.rc_Ok;
		}
	}
}
