using System;
using Utils.Localization;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utils
{
	// Слой поверх MacrosExpander со стандартным набором макросов
	public class MacrosWrapper
	{
		/* Макросы для обработки пути к выходному файлу (регистр не важен, * перед именем - признак пути):
		  {SrcFileFullPath} 	- полный путь входного файла
		  {SrcFileFullPath(#)} 	- i-я компонента пути
		  {SrcFileFolder} - папка входного файла
		  {SrcFileFolderName} - имя папки входного файла
		  {SrcFilename} - имя входного файла без пути и расширения
		  {SrcFileExt} - расширение имени входного файла
		  {SrcFileType} - название формата входного файла
		  {SrcFileDate(format-param)} - дата последней модификации исходного файла
			format-param - формат в терминах DateTime.ToString, например MM/dd/yyyy (по умолчанию) 
		  {SrcFileTime(format-param)} - время последней модификации исходного файла
			format-param - формат в терминах DateTime.ToString, например HH\:mm\:ss (по умолчанию) 
		  {SrcFilePages} - общее число страниц во входном документе
		  {SrcFilePageNo(format-param)} - текущий номер страницы
			format-param - строка формата, по умолчанию "{0}"
		  {SrcFileMPageNo(format-param)} - текущий номер страницы для многостраничных документов
			format-param - строка формата, по умолчанию "-{0}"
  
		  {DstFileName} - имя выходного файла  без типа
		  {DstFileExt} - тип выходного файла 

		  {WorksheetName} - имя листа Excel с ведущим минусом, или пустая строка
		  {ContainerName}	
	  
		  {Time(format-param)} - текущие время
			format-param - формат в терминах DateTime.ToString, например HH\:mm\:ss (по умолчанию) 
		  {Date(format-param)} - текущая дата
			format-param - формат в терминах DateTime.ToString, например dd.MM.yyyy (по умолчанию) 
  
		  {Author} - Фамилия, инициалы исполнителя 
		  {Creator} - Имя и версия создавшего файл приложения 
		  {CustomText} - произвольный текст
		  {Copies} - число копий
		  {ListItemNo(format-param)}, {SetNo(format-param)} - номера элемента списка и набора
		  {PubDocs}, {MyDocs} - общие и личные документы
		*/
		public const string Macro_SFFullPath = "srcfilefullpath";
		public const string Macro_SFFolder = "srcfilefolder";
		public const string Macro_SFFolderName = "srcfilefoldername";
		public const string Macro_SFName = "srcfilename";
		public const string Macro_SFExt = "srcfileext";
		public const string Macro_SFType = "srcfiletype";
		public const string Macro_SFDate = "srcfiledate";
		public const string Macro_SFTime = "srcfiletime";
		public const string Macro_SFPages = "srcfilepages";
		public const string Macro_SFPageNo = "srcfilepageno";
		public const string Macro_SFMPageNo = "srcfilempageno";

		public const string Macro_DFName = "dstfilename";
		public const string Macro_DFExt = "dstfileext";
		public const string Macro_WSName = "worksheetname";
		public const string Macro_ContainerName = "containername";

		public const string Macro_Time = "time";
		public const string Macro_Date = "date"; // параметр формат

		public const string Macro_Author = "author";
		public const string Macro_Creator = "creator";
		public const string Macro_CustomText = "customtext";

		public const string Macro_Copies = "copies";
		public const string Macro_ListItemNo = "listitemno";
		public const string Macro_SetNo = "setno";

		public const string Macro_CommonDocuments = "pubdocs";
		public const string Macro_MyDocuments = "mydocs";
		/* ---------------------------------  Данные для обработки -------------------------*/
		public int srcFilePages = 1;
		/// <summary>
		/// 0 means no page set: {SrcFilePageNo} then prints 1, while {SrcFileMPageNo} prints 0.
		/// </summary>
		public int srcFilePage = 0;

		// Данные для обработки Macro_SFFullPath, Macro_SFFolder, Macro_SFName, Macro_SFExt
		public string outFileNameTemplate;
		public string srcFilepath;
		public string dstFilename;
		public string dstFileExt;
		public string worksheetName;
		public string author; // полное имя или то, что указали в настройках
		public string creator; // то, что записалость в заголовке
		public string customText;
		public string containerName;
		/// <summary>
		/// Compared in GetExtractedFilename to tell a new container from a repeated one.
		/// </summary>
		string containerPath; // запоминаем имя контейнера и добавляем его к имени исходого файла containerName.srcfilename
		// Каждый следующий вызов GetExtractedFilename будет формировать имя файла относительно контейнера в последнем вызове					
		// событие для обработки дополнительных макросов
		public Func<string, string, string> AdditionalMacroshandler;
		public int copies = -1;
		public int listItemNo = -1;
		public int setNo = -1;
		/// <summary>
		/// AdditionalMacroshandler is not copied, so the clone expands only the standard macros
		/// until a handler is set.
		/// </summary>
		public MacrosWrapper Clone()
		{
			return new MacrosWrapper()
			{
				outFileNameTemplate = outFileNameTemplate,
				srcFilepath = srcFilepath,
				dstFilename = dstFilename,
				dstFileExt = dstFileExt,
				worksheetName = worksheetName,
				srcFilePages = srcFilePages,
				srcFilePage = srcFilePage,
				containerName = containerName,
				containerPath = containerPath,
				author = author,
				creator = creator,
				customText = customText,
				copies = copies,
				listItemNo = listItemNo,
				setNo = setNo,
			};
		}
		// обработка шаблона с напоненением 
		public string Expand(string template, string defValue = null)
		{
			// Once any macro in the template starts with '*', all later date and time macros use
			// defaults without ':' or '/', which are not allowed in file names; macros before it
			// still use the display defaults.
			var forFilePath = false;
			var filePathMacros = new MacrosExpander()
			{
				OnMacro = (macro, param) =>
				{
					try
					{
						// Путь к файлам
						forFilePath = forFilePath || macro.StartsWith("*");
						// Names are matched case-insensitively, so "{SrcFileName}" and
						// "{srcfilename}" agree.
						var macroName = macro.TrimStart('*').ToLowerInvariant();
						switch (macroName)
						{
							case Macro_SFFullPath:
								if (!param.IsNullOrEmpty())
								{
									int npart;
									if (int.TryParse(param, out npart))
									{
										var subpaths = LongPath.GetAllSubPaths(srcFilepath);
										// The parameter is 1-based: "(1)" is the first subpath;
										// zero, negative, out of range or non-numeric values give
										// an empty string.
										if (--npart >= 0 && npart < subpaths.Length)
											return subpaths[npart];
									}
									return "";
								}
								return srcFilepath;
							case Macro_SFFolder:
								return LongPath.GetDirectoryName(srcFilepath);
							case Macro_SFFolderName:
								return LongPath.GetFileName(LongPath.GetDirectoryName(srcFilepath));
							case Macro_SFName:
								return LongPath.GetFileNameWithoutExtension(srcFilepath);
							case Macro_SFExt:
								return LongPath.GetExtension(srcFilepath).TrimStart('.');
							case Macro_SFType:
								{
									var ffi = new FilesInfo();
									FileType fileType;
									FilesInfo.FileFormatDescripion fd;
									// An unrecognized type expands to an empty string, not to the
									// unchanged macro.
									if (ffi.GetFileType(srcFilepath, out fileType) == ERetcode.rc_Ok
									  && (fd = ffi.GetFileDescrByType(fileType)) != null)
										return fd.name;
									return "";
								}
							case Macro_SFDate:
								if (param.IsNullOrEmpty())
									param = forFilePath ? "MM-dd-yyyy" : @"MM/dd/yyyy";
								DateTime lastmodificationtime;
								// The result of TryGetLastWriteTime is ignored; on failure the
								// date printed is whatever the out value holds.
								LongFile.TryGetLastWriteTime(srcFilepath, out lastmodificationtime);
								return lastmodificationtime.ToString(param);
							case Macro_SFTime:
								if (param.IsNullOrEmpty())
									param = forFilePath ? "HH.mm.ss" : @"HH\:mm\:ss";
								LongFile.TryGetLastWriteTime(srcFilepath, out lastmodificationtime);
								return lastmodificationtime.ToString(param);
							case Macro_SFPages:
								return srcFilePages.ToString(); // общее число страниц во входном документе
							case Macro_SFPageNo:
								// 0 is shown as 1 so single-page output still gets a page number.
								var pageno = srcFilePage == 0 ? 1 : srcFilePage;
								if (param.IsNullOrEmpty())
									param = "{0}";
								return string.Format(param, pageno);
							case Macro_SFMPageNo: // для многостраничных
								if (param.IsNullOrEmpty())
									param = "-{0}";
								// Single-page documents get an empty string, so names carry no
								// page suffix; e.g. page 3 of 5 gives "-3".
								return srcFilePages > 1 ? string.Format(param, srcFilePage) : "";

							case Macro_DFName:
								return dstFilename;
							case Macro_DFExt:
								return dstFileExt;
							case Macro_WSName:
								// Prefixes '-' so "{SrcFilename}{WorksheetName}" gives
								// "book-Sheet1", or just "book" without a sheet.
								return worksheetName.IsNullOrEmpty() ? "" : ('-') + worksheetName;
							case Macro_ContainerName:
								return containerName.IsNullOrEmpty() ? "" : containerName;
							/* Дата времени*/
							case Macro_Time:
								if (param.IsNullOrEmpty())
									param = forFilePath ? "HH.mm.ss" : @"HH\:mm\:ss";
								// Time is read separately for each macro, so {Date} and {Time} in
								// one template can straddle midnight.
								return DateTime.Now.ToString(param);
							case Macro_Date:
								if (param.IsNullOrEmpty())
									param = "dd.MM.yyyy";
								return DateTime.Now.ToString(param);
							/* Данные */
							case Macro_Author:
								return author;
							case Macro_Creator:
								return creator;
							case Macro_CustomText:
								return customText;
							case Macro_Copies:
								// Zero or negative copies falls to the final null, leaving
								// "{copies}" unreplaced in the output.
								if (copies > 0)
									return copies.ToString();
								break;
							case Macro_ListItemNo:
								if (!param.IsNullOrEmpty())
									return listItemNo.ToString(param);
								// The default -1 is printed as "-1" when no number was set.
								return listItemNo.ToString();
							case Macro_SetNo:
								if (!param.IsNullOrEmpty())
									return setNo.ToString(param);
								return setNo.ToString();
							/* Специальные папки */
							case Macro_CommonDocuments:
								return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
							case Macro_MyDocuments:
								return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
							default:
								if (AdditionalMacroshandler != null)
									return AdditionalMacroshandler(macro, param);
								break;
						}
					}
					catch
					{
					}
					// Null from here, including after a caught exception, keeps the macro text
					// unchanged in the output.
					return null;
				}
			};
			return filePathMacros.Expand(template, defValue);
		}

		// обработка шаблона с напоненением специально для имени файла позиции из архива/альбома 
		public string GetExtractedFilename(string container, string extractedFilename)
		{
			// Only a change of container extends containerName; repeated calls with the same
			// container keep it, e.g. "arc.zip" then "inner.zip" gives "arc.inner.".
			if (containerPath != container)
			{
				containerPath = container;
				container = Path.GetFileNameWithoutExtension(container);
				if (containerName == null)
					containerName = container + '.';
				else
					containerName = containerName + container + '.';
			}
			// Each call appends to srcFilepath, so extracted names accumulate across calls on the
			// same instance.
			srcFilepath = Path.Combine(srcFilepath, extractedFilename);
			dstFileExt = Path.GetExtension(extractedFilename).TrimStart('.');
			return Expand(outFileNameTemplate, null);
		}

		// Заполнение макросов, соответствующим полям данного класса из словаря по именам макроса там, где они 
		// не пусты.
		public void FillMacrosFromDict(Dictionary<string, string> from)
		{
			// Keys must be exact lowercase macro names; other keys are ignored.
			if (from.IsNullOrEmpty())
				return;
			foreach (var pair in from)
			{
				switch (pair.Key)
				{
					case Macro_DFName:
						dstFilename = from[pair.Key];
						break;
					case Macro_DFExt:
						dstFileExt = from[pair.Key];
						break;
					case Macro_WSName:
						worksheetName = from[pair.Key];
						break;
					case Macro_ContainerName:
						containerName = from[pair.Key];
						break;
					case Macro_Author:
						author = from[pair.Key];
						break;
					case Macro_Creator:
						creator = from[pair.Key];
						break;
					case Macro_CustomText:
						customText = from[pair.Key];
						break;
					case Macro_Copies:
						// A non-numeric value sets the field to 0, since TryParse writes 0 on
						// failure.
						int.TryParse(from[pair.Key], out copies);
						break;
					case Macro_ListItemNo:
						int.TryParse(from[pair.Key], out listItemNo);
						break;
					case Macro_SetNo:
						int.TryParse(from[pair.Key], out setNo);
						break;
				}
			}
		}

		// Список макросов с их описаниями
		// Представляет собой все возможные ряды макросов Item1 (заголовки рядов отображаются в интерфейсе)
		// И их всплывающие подсказки Item2
		public static List<Tuple<string, Tuple<string, string>[]>> Get_OutFilepathTemplate_MacrosList()
		{
			// A null entry inside a row is kept in the list as a separator between groups of
			// items.
			var retVal = new List<Tuple<string, Tuple<string, string>[]>>
		{
			new Tuple<string, Tuple<string, string>[]>(T._("Filename"), new[] 
			{ 
				new Tuple<string, string>(Macro_SFName, T._("Source file name")),
				new Tuple<string, string>(Macro_SFExt, T._("Source file extension")),
				new Tuple<string, string>("srcfilefullpath(1)", T._("Source file path 1-st part")),
				new Tuple<string, string>("srcfilefullpath(2)", T._("Source file path 2-nd part")),
				new Tuple<string, string>("srcfilefullpath(3)", T._("Source file path 3-rd part")),
			}
			),
			new Tuple<string, Tuple<string, string>[]>(T._("Date/Time"), new[] 
			{ 
				new Tuple<string, string>("date(dd.MM.yyyy)", T._("Date (DD.MM.YYYY)")),
				new Tuple<string, string>("date(yyyy)", T._("Year")),
				new Tuple<string, string>("date(MM)", T._("Month")),
				new Tuple<string, string>("date(dd)", T._("Day")),
				null,
				new Tuple<string, string>("time(HH-mm-ss)", T._("Time (HH-MM-SS)")),
				new Tuple<string, string>("time(HH)", T._("Hour")),
				new Tuple<string, string>("time(mm)", T._("Minute")),
				new Tuple<string, string>("time(ss)", T._("Second")),
				new Tuple<string, string>("time(fff)", T._("MSec")),
			}
			),
		};
			return retVal;
		}
	}
}
