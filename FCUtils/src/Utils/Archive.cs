/*
 * Lists, extracts and creates archives through SharpCompress, and most methods report their
 * outcome as an ERetcode instead of throwing. Listing also walks nested archives: each one is
 * extracted to a temporary folder and listed recursively. Entry.archive records the chain of
 * archive names that leads to each file, and same-named entries are numbered so that ExtractFileTo
 * can later pick the right copy. Extraction methods reopen the archive once for each candidate
 * password and stop at the first attempt that succeeds. Exceptions are caught inside the methods,
 * mostly converted by Exception2Retcode, and opened archives are disposed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SharpCompress;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Common.Zip;
using SharpCompress.Compressors.Deflate;
using SharpCompress.Readers;
using SharpCompress.Writers;


namespace Utils
{
	using IO = System.IO;
	using NET = System.Net;


	public static class Archive
	{
		/// <summary>
		/// Describes one file found in or extracted from an archive. duplicateIndex stays -1 unless
		/// GetFiles numbers it, and archive is filled only by the listing overload that takes a
		/// temp folder.
		/// </summary>
		public class Entry
		{
			/// <summary>
			/// Holds the entry key when listed by GetFiles, but the full extracted disk path when
			/// produced by ExtractFilesByMaskTo.
			/// </summary>
			public string  path;
			/// <summary>
			/// Chain of archives that contain the entry, e.g. "outer.zip*inner.zip\deep.zip" for a
			/// file two levels down; the first separator is '*' and later ones are backslashes.
			/// </summary>
			public string  archive;
			public long    size;
			public DateTime?
			               lastModifiedTime;
			public List<Entry> extra;
			public DateTime? mailDeliveryTime;
			public int duplicateIndex = -1;
		}


		/// <summary>
		/// Passwords to try in order, and which same-named entry to take; a duplicateIndex of 0 or
		/// less selects the first match.
		/// </summary>
		public class ExtractFileParam
		{
			public List<string> srcPwd;
			public int duplicateIndex = -1;
		}


		/// <summary>
		/// Lists the non-directory entries of a single archive level without opening nested
		/// archives. An archive with no files yields rc_FileNotFound, and open or read errors are
		/// converted by Exception2Retcode.
		/// </summary>
		public static ERetcode GetFiles(
			string arcFilepath,
			out List<Entry> result)
		{
			result = new List<Entry>();
			IArchive archive = null;
			try
			{
				var options = new ReaderOptions() { LookForHeader = true };

				// for enable support for unicode file names in zip archives
				if(arcFilepath.ToLowerInvariant().EndsWith(".zip"))
					options.ArchiveEncoding = new ArchiveEncoding() { Forced = Encoding.GetEncoding(866) }; // Для файлов ПОЧТЫ - кодировка имён русская.

				archive = ArchiveFactory.Open(arcFilepath, options);

				
				// Почта Lotus. В одной папке LNPerm находятся 3 файла с одинаковым именем LNPerm.dat.
				// Решение - переименовать дубликаты, например, LNPerm.dat, LNPerm.dat@1, LNPerm.dat@2 
				// Чтобы было понятно, что это - дубликаты, добавлена @.
				var keys_duplicateIndex_d = new Dictionary<string, int>();


				foreach(var e in archive.Entries.Where(e => !e.IsDirectory))
				{
					// Определение дубликата.
					var duplicateIndex = 0;
					// Each repeat of a key gets the next number: three entries with the same key
					// get 0, 1 and 2, the same positions ExtractFileTo counts with
					// ElementAtOrDefault.
					if(keys_duplicateIndex_d.ContainsKey(e.Key))
					{
						duplicateIndex = ++keys_duplicateIndex_d[e.Key];
					}
					else
					{
						keys_duplicateIndex_d.Add(e.Key, 0);
					}

					result.Add(new Entry
					{
						path             = e.Key,
						size             = e.Size,
						lastModifiedTime = e.LastModifiedTime ?? default(DateTime),
						duplicateIndex   = duplicateIndex,
					});
				}
			}
			catch(Exception ex)
			{
				return Exception2Retcode(ex);
			}
			finally
			{
				// Runs before the empty check, so the archive is released on every path, including
				// the early return from catch.
				archive?.Dispose();
			}

			if(result.IsNullOrEmpty())
				return ERetcode.rc_FileNotFound;

			return ERetcode.rc_Ok;
		}

		/// <summary>
		/// Lists an archive including the files inside nested archives, then prefixes every entry's
		/// chain with the outer archive path. Top-level entries get just the path; nested ones get
		/// path*chain.
		/// </summary>
		public static ERetcode GetFiles(
			string p_arcFilepath,
			out List<Entry> p_result,
			string p_tempFolderPath,
			List<string> p_srcPwd = null)
		{
			var ret = __GetFiles1(p_arcFilepath, out p_result, p_tempFolderPath, p_srcPwd);
			if(ret == ERetcode.rc_Ok)
			{
				p_result.ForEach(e => 
				{
					e.archive = string.IsNullOrEmpty(e.archive) ? p_arcFilepath : p_arcFilepath + "*" + e.archive;
				});
			}

			return ret;
		}


		/// <summary>
		/// "%temp%\a2f.xyz"
		/// </summary>
		public static ERetcode ExtractFileToTemp(
			string arcFilepath, string file, string tempFolderPath, out string resultFilepath,
			ExtractFileParam efp = null)
		{
			// The placeholder is expanded only when the folder starts with %temp%.
			if(tempFolderPath.StartsWith("%temp%"))
				tempFolderPath = tempFolderPath.Replace("%temp%", LongPath.GetTempPath());

			// Each extraction gets its own fresh folder, so the caller can delete the extracted
			// file's folder as a whole, as __GetFiles1 does.
			var outFolder = Func.GetUniqueFolder(tempFolderPath, "a2f", true);
			var ret = ExtractFileTo(arcFilepath, file, outFolder, out resultFilepath, efp);
			// A failed extraction leaves no path by which the caller could remove the folder.
			if(ret != ERetcode.rc_Ok)
				Func.DeleteFolder(outFolder);
			return ret;
		}


		/// <summary>
		/// "%temp%\a2f.xyz\filename.ext"
		/// </summary>
		public static ERetcode ExtractFileTo(
			string arcFilepath, string file, string outFolder, out string resultFilepath,
			ExtractFileParam efp = null)
		{
			// Extracts one entry into outFolder under its bare file name, dropping the entry's
			// inner folders; the entry is matched by its full key, ignoring case. Returns
			// rc_FileNotFound when no entry matches; with several passwords it returns the result
			// of the last attempt if none succeeds.
			resultFilepath = "";
			// Out parameters cannot be captured by a lambda, so kr writes here and the value is
			// copied out at the end.
			string resultFilepath2 = ""; // for lambda.

			var ret = ERetcode.rc_UndefinedError;

			// kr opens the archive afresh for one password and returns a code; it is called once
			// per candidate password below.
			Func<string, ERetcode> kr = password =>
			{
				resultFilepath2 = "";

				IArchive archive2 = null;
				try
				{
					var options = new ReaderOptions() { Password = password, LookForHeader = true };

					// for enable support for unicode file names in zip archives
					if(arcFilepath.ToLowerInvariant().EndsWith(".zip"))
						options.ArchiveEncoding = new ArchiveEncoding() { Forced = Encoding.GetEncoding(866) }; // Для файлов ПОЧТЫ - кодировка имён русская.

					archive2 = ArchiveFactory.Open(arcFilepath, options);
					// Both sides are uppercased, so the comparison ignores case; repeating this on
					// later password attempts changes nothing.
					file = file.ToUpperInvariant();

					IArchiveEntry e;
					
					// duplicateIndex counts among the entries with the same key in archive order,
					// matching the numbers GetFiles assigned: index 2 skips the first two matches.
					if(efp != null && efp.duplicateIndex > 0)
					{
						e = archive2.Entries.Where(p => { return !p.IsDirectory && file == p.Key.ToUpperInvariant(); })
							.ElementAtOrDefault(efp.duplicateIndex);
					}
					else
					{
						e = archive2.Entries.FirstOrDefault(p => !p.IsDirectory && file == p.Key.ToUpperInvariant());
					}


					if(e != null)
					{
						resultFilepath2 = Func.AppendTrailingSlash(outFolder) + LongPath.GetFileName(e.Key);
						// Paths of 260 characters or more are written through LongFile.Open
						// instead of the library's WriteToFile.
						if(resultFilepath2.Length < 260) // Стандартный работает.
						{
							var length = (int)e.Size;
							e.WriteToFile(
								resultFilepath2,
								new ExtractionOptions
								{
									ExtractFullPath = false,
									Overwrite = true
								});
							// For a stored (uncompressed) entry whose written file length differs
							// from the entry size, the entry is read again in full into memory and
							// the file is rewritten with exactly that many bytes.
							if(e.CompressionType == CompressionType.None && length != new FileInfo(resultFilepath2).Length)
							{
								using(var za = e.OpenEntryStream())
								{
									var buf = new byte[length];
									ReadFully(za, buf, length);
									using(FileStream zb = LongFile.Open(resultFilepath2, IO.FileMode.Create, IO.FileAccess.Write, IO.FileShare.None))
									{
										zb.Write(buf, 0, length);
									}
								}
							}
						}
						else
						{
							using(var fs2 = LongFile.Open(resultFilepath2, IO.FileMode.Create, IO.FileAccess.Write, IO.FileShare.None))
							{
								e.WriteTo(fs2);
							}
						}
					}
				}
				catch(Exception ex)
				{
					return Exception2Retcode(ex);
				}
				finally
				{
					archive2?.Dispose();
				}

				// A non-empty path means an entry was matched and written without an exception.
				if(!resultFilepath2.IsNullOrEmpty())
					return ERetcode.rc_Ok;

				return ERetcode.rc_FileNotFound;
			};

			// Passwords are tried in list order, stopping at the first rc_Ok; without a list a
			// single attempt runs with no password.
			if(efp != null && !efp.srcPwd.IsNullOrEmpty())
			{
				foreach(var pwd in efp.srcPwd)
				{
					ret = kr(pwd);
					if(ret == ERetcode.rc_Ok)
						break;
				}
			}
			else
			{
				ret = kr(null);
			}

			resultFilepath = resultFilepath2;

			return ret;
		}


		/// <summary>
		/// Options for ExtractFilesByMaskTo. The include masks are matched against each entry's
		/// file name only, and nested archives are unpacked in place by default.
		/// </summary>
		public class ExtractFilesParam
		{
			public List<string> extractIncludeMask = new List<string>() { "*.*" };
			public List<string> extractExcludeMask;
			public bool extractNestedArchives  = true;
			public bool ignoreAnyError         = false;
			public bool putMainDocFilenameBeforeItsAttachmentsInList = true;
			public List<string> srcPwd;
			/// <summary>
			/// When set, decides for each extracted non-archive file whether it enters the result
			/// list; a non-Ok return stops the whole extraction with that code.
			/// </summary>
			public OnExtractFile OnExtractFile;
			public object extraParam;
		}

		public delegate ERetcode OnExtractFile(Entry file, ExtractFilesParam param, out bool addToResultList);


		/// <summary>
		/// Очищает список файлов 'resultFiles' перед распаковкой и заполняет
		/// уже полными путями распакованных файлов.
		/// </summary>
		public static ERetcode ExtractFilesByMaskTo(
			string                   arcFilepath,
			string                   outFolder,
			out List<Entry> resultFiles,
			ExtractFilesParam param)
		{
			// A successful run that matched nothing is reported as rc_FilesNotFound rather than
			// rc_Ok.
			resultFiles = new List<Entry>();

			var ret = _ExtractFilesByMaskTo1(
				arcFilepath,
				outFolder,
				resultFiles,
				param);

			if(ret == ERetcode.rc_Ok)
			{
				if(!resultFiles.IsNullOrEmpty())
					return ERetcode.rc_Ok;
				else
					return ERetcode.rc_FilesNotFound;
			}
			else
			{
				return ret;
			}
		}


		/// <summary>
		/// Этот метод перекладывает настоящую заботу о добавлении
		/// файлов в результирующий список на делегата 'param.onExtractFile'.
		/// Если делегат не определён то файлы добавляются в результирующий список
		/// по умолчанию, в противном случае решение о добавлении принимает
		/// определённый делегат.
		/// </summary>
		private static ERetcode _ExtractFilesByMaskTo1(
			string                   arcFilepath,
			string                   outFolder,
			List<Entry>              resultFiles,
			ExtractFilesParam param)
		{
			var ret = ERetcode.rc_UndefinedError;
			// With no passwords, one attempt runs with an empty password. Otherwise each password
			// is tried until one returns rc_Ok, and the last failure is returned if none does;
			// resultFiles is shared across attempts.
			if(param.srcPwd.IsNullOrEmpty())
			{
				ret = _ExtractFilesByMaskTo2(arcFilepath, outFolder, resultFiles, param, "");
			}
			else
			{
				foreach(var pwd in param.srcPwd)
				{
					ret = _ExtractFilesByMaskTo2(arcFilepath, outFolder, resultFiles, param, pwd);
					if(ret == ERetcode.rc_Ok)
					{
						break;
					}
				}
			}

			return ret;
		}


		/// <summary>
		/// Streams the archive entry by entry and writes each file that passes the filters to
		/// outFolder plus its key, so inner folders are recreated. Nested archives are unpacked
		/// recursively with the same password list into their own folder and then deleted, so only
		/// their contents reach the results.
		/// </summary>
		private static ERetcode _ExtractFilesByMaskTo2(string arcFilepath, string outFolder, List<Entry> resultFiles, ExtractFilesParam param, string password)
		{
			IArchive       archive = null;
			IReader        reader = null;
			var ret = ERetcode.rc_Ok;

			try
			{
				var options = new ReaderOptions() { Password = password, LookForHeader = true };

				// for enable support for unicode file names in zip archives
				if(arcFilepath.ToLowerInvariant().EndsWith(".zip"))
					options.ArchiveEncoding = new ArchiveEncoding() { Forced = Encoding.GetEncoding(866) }; // Для файлов ПОЧТЫ - кодировка имён русская.

				archive = ArchiveFactory.Open(arcFilepath, options);

				reader = archive.ExtractAllEntries();
				while(reader.MoveToNextEntry())
				{
					// Entries whose key fails IsRelativeEntryKey, or whose file name matches none
					// of the include masks, are skipped silently.
					if(!reader.Entry.IsDirectory 
						&& IsRelativeEntryKey(reader.Entry.Key)
						&& Func.IsMatchTextWithWildCardsList(LongPath.GetFileName(reader.Entry.Key), param.extractIncludeMask, false))
					{
						var fpath = Func.AppendTrailingSlash(outFolder) + reader.Entry.Key;
						if(Func.CreateFolder(LongPath.GetDirectoryName(fpath)))
						{
							using(var t = LongFile.Create(fpath))
							{
								reader.WriteEntryTo(t);
							}


							if(param.extractNestedArchives
								&& IsArchivePath(fpath))
							{
								// The nested archive is extracted next to itself, so its files
								// land beside it; a failure there aborts the outer extraction with
								// that code.
								ret = _ExtractFilesByMaskTo1(fpath, LongPath.GetDirectoryName(fpath), resultFiles, param);
								if(ret != ERetcode.rc_Ok)
								{
									return ret;
								}
								Func.DeleteFile(fpath);
							}
							else
							{
								var a = new Entry
								{
									path             = fpath,
									size             = reader.Entry.Size,
									lastModifiedTime = reader.Entry.LastModifiedTime ?? default(DateTime),
								};

								if(param.OnExtractFile == null)
								{
									resultFiles.Add(a);
								}
								else
								{
									ret = param.OnExtractFile(a, param, out var addToResultList);
									if(ret != ERetcode.rc_Ok)
									{
										return ret;
									}
									if(addToResultList)
										resultFiles.Add(a);
								}
							}
						}
						else
						{
							// Stops at the first folder that cannot be created, keeping whatever
							// was already added to resultFiles.
							return ERetcode.rc_CantCreateOutputFolder;
						}
					}
				}
			}
			catch(Exception ex)
			{
				return Exception2Retcode(ex);
			}
			finally
			{
				archive?.Dispose();
				reader?.Dispose();
			}

			return ret;
		}


		/// <summary>
		/// Rejects empty keys, keys containing ':', and keys with a segment made only of dots and
		/// spaces that contains "..". So "a/../b" and "a/.../b" are rejected, while "a/..b" is kept
		/// because trimming leaves "b".
		/// </summary>
		private static bool IsRelativeEntryKey(string key)
		{
			if(string.IsNullOrEmpty(key) || key.IndexOf(':') >= 0)
				return false;

			foreach(var part in key.Split('/', '\\'))
			{
				if(part.Contains("..") && part.Trim('.', ' ').Length == 0)
					return false;
			}

			return true;
		}


		/// <summary>
		/// Reads every entry, directories included, into a byte array keyed by entry key; a later
		/// entry with the same key replaces the earlier one. A short read throws and becomes
		/// rc_FileIOError, and an archive with no entries leaves entries null and also returns
		/// rc_FileIOError.
		/// </summary>
		public static ERetcode ExtractAllToMemory(string arcFilepath, out Dictionary<string, byte[]> entries)
		{
			entries = null;
			IArchive archive = null;
			try
			{
				var options = new ReaderOptions() { LookForHeader = true};

				// for enable support for unicode file names in zip archives
				if(arcFilepath.ToLowerInvariant().EndsWith(".zip"))
					options.ArchiveEncoding = new ArchiveEncoding() { Forced = Encoding.GetEncoding(866) }; // Для файлов ПОЧТЫ - кодировка имён русская.

				archive = ArchiveFactory.Open(arcFilepath, options);
				foreach(var e in archive.Entries)
				{
					using(var s = e.OpenEntryStream())
					{
						var buf = new byte[e.Size];
						var bytesRead = ReadFully(s, buf, (int)e.Size);
						if(bytesRead != (int)e.Size)
						{
							throw new ArchiveException("Read() failed");
						}

						if(entries == null)
							entries = new Dictionary<string, byte[]>();
						entries[e.Key] = buf;
					}
				}
			}
			catch(Exception ex)
			{
				return Exception2Retcode(ex);
			}
			finally
			{
				archive?.Dispose();
			}

			if(entries.IsNullOrEmpty())
				return ERetcode.rc_FileIOError;

			return ERetcode.rc_Ok;
		}


		/// <summary>
		/// Writes all files with their inner folders under outFolder, overwriting existing files;
		/// any exception is swallowed and reported as rc_FileIOError.
		/// </summary>
		public static ERetcode ExtractAll(string arcFilepath, string outFolder)
		{
			try
			{
				var options = new ReaderOptions() { LookForHeader = true };
				if(arcFilepath.ToLowerInvariant().EndsWith(".zip"))
					options.ArchiveEncoding = new ArchiveEncoding() { Forced = Encoding.GetEncoding(866) }; // Для файлов ПОЧТЫ - кодировка имён русская.

				using(var archive = ArchiveFactory.Open(arcFilepath, options))
				{
					var o = new ExtractionOptions()
					{
						ExtractFullPath = true,
						Overwrite = true,
					};
					foreach (var entry in archive.Entries.Where(e => !e.IsDirectory).Select(s => s))
					{
						entry.WriteToDirectory(outFolder, o);
					}
				}
				return ERetcode.rc_Ok;
			}
			catch { }

			return ERetcode.rc_FileIOError;
		}


		public static ERetcode Create(string arcFilepath, in Dictionary<string, object> entries)
		{
			string errDetails;
			return Create(arcFilepath, in entries, out errDetails);
		}

		/// <summary>
		/// Builds a Deflate zip from name/content pairs: strings are stored as UTF-8, byte arrays
		/// as they are, and any other value type aborts with rc_InvalidParameter before anything is
		/// saved. On an exception its text goes to errDetails and rc_FileIOError is returned.
		/// </summary>
		public static ERetcode Create(string arcFilepath, in Dictionary<string, object> entries, out string errDetails)
		{
			errDetails = null;
			// Keeps the entry streams so that each is closed in finally after SaveTo, whether or
			// not saving succeeded.
			var msl = new List<MemoryStream>();
			try
			{
				using(var zip = SharpCompress.Archives.Zip.ZipArchive.Create())
				{
					foreach(var ee in entries)
					{
						byte[] content = null;

						switch(ee.Value)
						{
							case string svalue:
								content = svalue.ToUtf8ByteArray();
								break;

							case byte[] bvalue:
								content = bvalue;
								break;

							default:
								return ERetcode.rc_InvalidParameter;
						}

						var ms = new MemoryStream(content);
						msl.Add(ms);
						zip.AddEntry(ee.Key, ms);
					}


					zip.SaveTo(arcFilepath, new WriterOptions(CompressionType.Deflate));
				}

				return ERetcode.rc_Ok;
			}
			catch(Exception ex)
			{
				errDetails = ex.ToString();
			}
			finally
			{
				msl.ForEach(x => { x.Close(); } );
			}

			return ERetcode.rc_FileIOError;
		}


		/// <summary>
		/// Zips the given disk files with Deflate, storing each at the archive root under its bare
		/// file name; any failure is reported only as rc_FileIOError.
		/// </summary>
		public static ERetcode Create(string arcFilepath, in List<string> files)
		{
			try
			{
				using(var stream = File.Create(arcFilepath))
				{
					using(var writer = WriterFactory.Open(stream, ArchiveType.Zip, CompressionType.Deflate))
					{
						foreach(var filepath in files)
						{
							writer.Write(LongPath.GetFileName(filepath), filepath);
						}
					}
				}

				return ERetcode.rc_Ok;
			}
			catch { }

			return ERetcode.rc_FileIOError;
		}


		// A stream may return fewer bytes than asked for in one Read.
		private static int ReadFully(IO.Stream s, byte[] buf, int count)
		{
			int total = 0;
			// Stops after count bytes, or when Read returns 0 at the end of the stream, so the
			// result can be less than count.
			for (int n; total < count && (n = s.Read(buf, total, count - total)) > 0; total += n) { }
			return total;
		}

		/// <summary>
		/// Checks run in order and the first type match wins, so a derived exception gets the code
		/// of the first base type listed; for example, ArgumentNullException becomes
		/// rc_InvalidParameter.
		/// </summary>
		private static ERetcode Exception2Retcode(Exception e)
		{
			if(e is CryptographicException)
				return ERetcode.rc_IncorrectPassword;

			if(e is FileNotFoundException)
				return ERetcode.rc_FileNotFound;

			if(e is InvalidOperationException)
				return ERetcode.rc_InvalidOperation;

			if(e is ArgumentException)
				return ERetcode.rc_InvalidParameter;

			if(e is InvalidFormatException)
				return ERetcode.rc_FileFormatNotSupported;

			if(e is OutOfMemoryException)
				return ERetcode.rc_OutOfMemory;

			if(e is ArchiveException)
				return ERetcode.rc_FileIOError;

			// Все прочие не относящиеся к аргументам.
			return ERetcode.rc_BadDocumentFile;
		}


		/// <summary>
		/// Orders names the way StrCmpLogicalW does, comparing runs of digits by numeric value, so
		/// "file2" sorts before "file10".
		/// </summary>
		private class FilenameLikeExplorerCompare : IComparer<string>
		{
			public int Compare(string a, string b)
			{
				return NativeMethods.StrCmpLogicalW(a, b);
			}
		}


		/// <summary>
		/// Returns a new sorted list for each handled value and the original list for any other
		/// value. Date sorting puts entries with a null lastModifiedTime first when ascending.
		/// </summary>
		public static List<Entry> SortBy(this List<Entry> list, SortAttachments sa)
		{
			switch(sa)
			{
				case SortAttachments.Name:
					list = list.OrderBy(x => LongPath.GetFileName(x.path), new FilenameLikeExplorerCompare()).ToList();
					break;

				case SortAttachments.Type:
					list = list.OrderBy(x => LongPath.GetExtension(x.path)).ToList();
					break;

				case SortAttachments.Size:
					list = list.OrderBy(x => x.size).ToList();
					break;

				case SortAttachments.Date:
					list = list.OrderBy(x => x.lastModifiedTime).ToList();
					break;


				case SortAttachments.NameDescending:
					list = list.OrderByDescending(x => LongPath.GetFileName(x.path), new FilenameLikeExplorerCompare()).ToList();
					break;

				case SortAttachments.TypeDescending:
					list = list.OrderByDescending(x => LongPath.GetExtension(x.path)).ToList();
					break;

				case SortAttachments.SizeDescending:
					list = list.OrderByDescending(x => x.size).ToList();
					break;

				case SortAttachments.DateDescending:
					list = list.OrderByDescending(x => x.lastModifiedTime).ToList();
					break;

			}

			return list;
		}


		/// <summary>
		/// Lists one level, then extracts each entry with an archive extension to a temp folder and
		/// lists it recursively. Its files are appended with the nested archive's key prepended to
		/// their chain. The nested archive's own entry stays in the list, a failure inside a nested
		/// archive just drops its contents, and rc_Ok is returned once the top level was listed.
		/// </summary>
		internal static ERetcode __GetFiles1(string arcFilepath,out List<Entry> result,	string tempFolderPath,List<string> srcPwd)
		{
			var ret = GetFiles(arcFilepath, out result);
			if(ret != ERetcode.rc_Ok)
				return ret;

			var nestedDocs = new List<Entry>();
			foreach(var a in result)
			{
				if(IsArchivePath(a.path))
				{
					if(tempFolderPath.IsNullOrEmpty())
					{
						// ExtractFileToTemp expands this placeholder.
						tempFolderPath = "%temp%";
					}

					string resultFilepath;
					// Passing the listing's duplicateIndex picks the right copy when several
					// nested archives share a key.
					ret = ExtractFileToTemp(arcFilepath, a.path, tempFolderPath, out resultFilepath, new ExtractFileParam { srcPwd = srcPwd, duplicateIndex = a.duplicateIndex });
					if(ret == ERetcode.rc_Ok)
					{
						List<Entry> nestedDocFiles;
						ret = __GetFiles1(resultFilepath, out nestedDocFiles, tempFolderPath, srcPwd);
						if(ret == ERetcode.rc_Ok)
						{
							foreach(var attachment in nestedDocFiles)
							{
								// For inner.zip holding deep.zip holding a.txt, the innermost call
								// returns a.txt with no chain, the middle call sets "deep.zip",
								// and this level makes it "inner.zip\deep.zip".
								attachment.archive = a.path + (string.IsNullOrEmpty(attachment.archive) ? "" : "\\" + attachment.archive);
								nestedDocs.Add(attachment);
							}
						}
					}

					// Удалить распакованный архив и временные файлы.
					Func.DeleteFolder(LongPath.GetDirectoryName(resultFilepath));
				}
			}

			result.AddRange(nestedDocs);

			return ERetcode.rc_Ok;
		}


		public static bool IsArchivePath(string path) { return IsArchiveExt(LongPath.GetExtension(path)); }

		/// <summary>
		/// Ignores case and one optional leading dot when checking against zip, rar, 7z, tar and
		/// gzip, so ".ZIP" and "zip" both match.
		/// </summary>
		public static bool IsArchiveExt(string ext)
		{
			if(ext.IsNullOrEmpty())
				return false;

			// Extension "." is permitted.
			if(ext[0] == '.')
				ext = ext.Substring(1);

			var iext = ext.ToLowerInvariant();
			if(iext == "zip" || iext == "rar" || iext == "7z" || iext == "tar" || iext == "gzip")
				return true;
			else
				return false;
		}
	}
}
