/*
 * Writes log records as R elements inside a Log root, either straight to the file or, while a
 * current record is set, as children of that record that are written later as one tree. Each
 * element carries a T attribute holding the URL-safe Base64 of a DateTime binary value, and an A
 * attribute holding a sign string. Open strips a trailing </Log> from an existing file so new
 * records land inside the root, and Close appends it again when headers are enabled. Rec nodes
 * keep the owning logger in p and write through its file. Write(out ...) and
 * TryOverwriteWithSpaces together blank an already written record if the file's creation time
 * still matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Utils
{
	///<summary>Writes log messages to file using xml tags.</summary>
	public class XmlLogger : FileLogger
	{
		#region XmlLogger API
		#region Public and protected fields
		/// <summary>
		/// Values written into the A attribute; Rec.Set and SetJobRc choose Ok/Error or
		/// JobOk/JobErr from a return code.
		/// </summary>
		public const string Sign_Trace = "t";
		public const string Sign_Info = "i";
		public const string Sign_Ok = "io";
		public const string Sign_Warning = "w";
		public const string Sign_Error = "e";
		public const string Sign_Fatal = "f";
		public const string Sign_Debug = "d";
		public const string Sign_ExtrnOk = "exo";
		public const string Sign_ExtrnErr = "exe";
		public const string Sign_JobOk = "iod";
		public const string Sign_JobErr = "ed";
		public const string Subattr_Details_T2C = ".dtl";
		public const char chr_Tab = '\uE009';
		public const char chr_NL = '\uE00A';
		#endregion

		#region Public methods
		///<summary>Starts new record with passed params.</summary>
		public XmlLogger.Rec NewRec(string text, string attr = "?")
			=> new XmlLogger.Rec{p=this, text=text.ToSafeXmlElementString(), attr=attr};

		///<summary>Starts new record with "Info" sign and passed message.</summary>
		public XmlLogger.Rec NewRec_Info(string text)    => NewRec(text, Sign_Info);
		///<summary>Starts new record with "Ok" sign and passed message.</summary>
		public XmlLogger.Rec NewRec_Ok(string text)      => NewRec(text, Sign_Ok);
		///<summary>Starts new record with "Trace" sign and passed message.</summary>
		public XmlLogger.Rec NewRec_Trace(string text)   => NewRec(text, Sign_Trace);
		///<summary>Starts new record with "Warning" sign and passed message.</summary>
		public XmlLogger.Rec NewRec_Warning(string text) => NewRec(text, Sign_Warning);
		///<summary>Starts new record with "Error" sign and passed message.</summary>
		public XmlLogger.Rec NewRec_Error(string text)   => NewRec(text, Sign_Error);
		///<summary>Starts new record with "Fatal" sign and passed message.</summary>
		public XmlLogger.Rec NewRec_Fatal(string text)   => NewRec(text, Sign_Fatal);
		///<summary>Starts new record with "Debug" sign and passed message.</summary>
		public XmlLogger.Rec NewRec_Debug(string text)   => NewRec(text, Sign_Debug);

		///<summary>Marks logger's current record as redirecting all logger's output to itself.</summary>
		public XmlLogger.Rec RedirectOutputTo(XmlLogger.Rec rec) {
			// Goes through the CurrRec setter: with no current record, rec becomes current;
			// otherwise rec is only added as a child of the existing current record, which stays
			// current.
			this.CurrRec = rec;
			return rec;
		}

		///<summary>Clears redirection mark from logger's current record which is equal to passed rec
		/// and writes this record if write parameter is true.</summary>
		public void TryRestoreOutput(Rec rec, bool write = true) {
			// Acts only when rec is the current record, so restoring a rec that was nested under
			// another by RedirectOutputTo does nothing; writing emits the whole subtree collected
			// in the meantime.
			if(this.CurrRec==rec) {
				if(write) { this.CurrRec?.Write(); }
				this.CurrRec = null;
			}
		}
		#endregion
		#endregion

		#region XmlLogger internals
		#region Property: currRec_
		/// <summary>
		/// Root of the record tree that PrintRecord feeds while output is redirected; null means
		/// records go straight to the file.
		/// </summary>
		XmlLogger.Rec currRec_;
		///<summary>Gets or sets current Rec. Setting assumes that passed Rec is a child of current Rec.</summary>
		public XmlLogger.Rec CurrRec {
			get => this.currRec_;
			set {
				if(this.currRec_ != value) {
					// Replacement happens only when one side is null; assigning a second record
					// while one is current attaches it as a child instead, e.g. with A current,
					// setting B leaves A current with B in A.recs.
					if(this.currRec_!=null && value!=null) {
						this.currRec_.recs.Add(value);
					} else {
						this.currRec_ = value;
					}
				}
			}
		}
		#endregion

		#region XmlLogger methods (implementation)
		//===========================================================================
		public override void Info(string text) {
			// Info, Ok and Warning need VerbosityLevel above 1 and Trace needs above 2; Error,
			// Fatal and Debug are always recorded.
			if((int)this.VerbosityLevel > 1)
				PrintRecord(text, Sign_Info);
		}
		//===========================================================================
		public override void Ok(string text) {
			if((int)this.VerbosityLevel > 1)
				PrintRecord(text, Sign_Ok);
		}
		//===========================================================================
		public override void Trace(string text) {
			if((int)this.VerbosityLevel > 2)
				PrintRecord(text, Sign_Trace);
		}
		//===========================================================================
		public override void Warning(string text) {
			if((int)this.VerbosityLevel > 1)
				PrintRecord(text, Sign_Warning);
		}
		//===========================================================================
		public override void Error(string text) {
			PrintRecord(text, Sign_Error);
		}
		//===========================================================================
		public override void Fatal(string text) {
			PrintRecord(text, Sign_Fatal);
		}
		//===========================================================================
		public override void Debug(string text) {
			PrintRecord(text, Sign_Debug);
		}
		//===========================================================================
		public void PrintRecord(string text, string attr) {
			// While a record is current, text joins the tree as an escaped child and reaches the
			// file only when that tree is written; otherwise it is written at once, stamped with
			// the current time.
			if(this.CurrRec != null)
				this.CurrRec.Add(text, attr);
			else {
				string xml = "<R T=\"" + Base64.ToBase64StringUrlSafe(DateTime.Now.ToBinary()) + "\" A=\"" + attr + "\">\n" + text.ToSafeXmlElementString() + "</R>\n";
				RawPrint(xml);
			}
		}
		//===========================================================================
		public override bool Open(string path, out string errorDetails) {
			// The header step runs only after the base class reports a successful open.
			bool ret = base.Open(path, out errorDetails);
			if(ret)
				WriteRawHeader();
			return ret;
		}
		public void WriteRawHeader() {
			// fd seeks in _file and truncates it, so it runs inside the logger's thread-safe file
			// action.
			this.ThreadSafeFileIOAction(()=>{
				fd();
			});
		}
		//===========================================================================
		public override void Close() {
			try {
				// The closing root tag is written only when headers are enabled; any exception,
				// including one from base.Close, drops the stream reference instead of
				// propagating.
				if(IsOpened && this.WriteMLFormatHeaders) { RawPrint("</Log>"); }
				base.Close();
			} catch {
				_file = null;
			}
		}
		//===========================================================================
		public override bool AppendFrom(string filepath) {
			if(IsOpened) {
				// A read failure is logged as an error on this logger and reported as false; a
				// logger that is not open returns false without reading.
				if(ReadXmlLogBody(filepath, out string body, out string errdtls)) {
					RawPrint(body);
					return true;
				} else
					Error(errdtls);
			}
			return false;
		}

		//===========================================================================
		public static bool ReadXmlLogBody(string filepath, out string body, out string errorDetails) {
			body = null; errorDetails = null;
			try {
				body = LongFile.ReadAllText(filepath);
				// A leading byte order mark is removed so the "<?xml" test can match.
				if(body.StartsWith('\uFEFF')) body = body.Substring(1);
				// Only files with an xml declaration are cut down: kept from the first "<R " on,
				// minus trailing line breaks and a final "</Log>" (6 characters); a file without
				// the declaration, or with one but no "<R ", is returned whole.
				if(body.StartsWith("<?xml")) {
					int ridx = body.IndexOf("<R ");
					if(ridx != -1) {
						body = body.Substring(ridx).TrimEnd('\r','\n');
						if(body.EndsWith("</Log>"))
						body = body.Substring(0, body.Length-6);
					}
				}
				return true;
			} catch(Exception x) { errorDetails = "Append from \"" + filepath + "\" failed: " + x.Message; }
			return false;
		}

		//===========================================================================
		public override ERetcode GetPart(long pos0, long pos1, long ftime, string targetFilepath) {
			StreamWriter wri = null;
			long srcPos = -1;
			try {
				// The live position is saved so finally can restore it and later log writes
				// continue where they were.
				srcPos = _file.Position;
				FileStream fs = _file;
				wri = new StreamWriter(targetFilepath, false, Encoding.UTF8);
				wri.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><Log>\n");

				// The part is copied only while the file at Path still has the creation time given
				// in ftime; otherwise the target gets only a notice.
				long fileTime = File.GetCreationTime(this.Path).ToFileTime();
				if(ftime != fileTime) {
					wri.Write("Specified logfile was removed/renamed\n");
				} else {
					byte[] buf = new byte[1024];
					// One decoder for all chunks keeps a character split between two chunks whole.
					var dec = Encoding.UTF8.GetDecoder();
					var cbuf = new char[buf.Length];
					fs.Position = pos0;
					// Bytes from pos0 up to pos1 exclusive are copied; the length is cast to int.
					int sizeToRead = (int)(pos1-pos0);
					while(true) {
						// The loop ends when Read returns 0, either because count has dropped to 0
						// or at end of file; e.g. pos0=100, pos1=2148 gives 2048 bytes, read as
						// 1024 and 1024, then a zero-length read ends it.
						int count = Math.Min(sizeToRead, buf.Length);
						int nBytesRead = fs.Read(buf, 0, count);
						if(nBytesRead==0) { break; }
						sizeToRead -= count;
						wri.Write(cbuf, 0, dec.GetChars(buf, 0, nBytesRead, cbuf, 0));
					}
				}
				wri.Write("</Log>");
				return ERetcode.rc_Ok;
			} catch {
				// Any failure, such as a bad target path or position, yields rc_FileIOError;
				// finally still closes the partly written target and restores the position.
				return ERetcode.rc_FileIOError;
			} finally {
				if(wri!=null) { wri.Close(); }
				if(srcPos!=-1) { this._file.Position = srcPos; }
			}
		}
		#endregion

		/// <summary>
		/// Prepares the open file for appending: a file ending in "&lt;/Log&gt;" loses that tag, a
		/// file of 6 bytes or fewer is emptied, and an empty file gets a byte order mark, the xml
		/// declaration and an open Log tag when headers are enabled.
		/// </summary>
		void fd() {
			//  remove trailing tag (assuming it is written by us before):
			if(_file.Length > 6) {
				byte[] trTag = new byte[6];
				_file.Seek(-6, SeekOrigin.End);
				if(6 == _file.Read(trTag, 0, 6))
					if(Func.ByteArrayEquals(trTag, "</Log>".ToUtf8ByteArray()))
						_file.SetLength(_file.Length - 6);
			} else
				_file.SetLength(0);

			//  write header if file is empty:
			if(_file.Length==0 && this.WriteMLFormatHeaders) {
				// These three bytes are the UTF-8 byte order mark, written before the declaration.
				_file.WriteByte(0xEF);
				_file.WriteByte(0xBB);
				_file.WriteByte(0xBF);
				byte[] buf = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Log>\n".ToUtf8ByteArray();
				_file.Write(buf, 0, buf.Length);
			}
		}
		#endregion

		#region XmlLogger.Rec internals
		/// <summary>
		/// Node of a record tree: text is held XML-escaped except for AddRaw and raw-file records,
		/// recs holds children in insertion order, and p is the owning logger whose file and
		/// settings are used when writing.
		/// </summary>
		public class Rec
		{
			#region Public instance methods
			public void Set(string text, string attr) {
				this.text = text.ToSafeXmlElementString();
				this.attr = attr;
			}
			public XmlLogger.Rec Set(ERetcode rc) {
				// Any code other than rc_Ok is shown with the error sign.
				this.attr = (rc==ERetcode.rc_Ok) ? XmlLogger.Sign_Ok : XmlLogger.Sign_Error;
				return this;
			}
			public XmlLogger.Rec SetJobRc(ERetcode rc) {
				this.attr = (rc==ERetcode.rc_Ok) ? XmlLogger.Sign_JobOk : XmlLogger.Sign_JobErr;
				return this;
			}
			public XmlLogger.Rec Add(string text, string attr) {
				// The child shares the logger and is returned so further children can be nested
				// under it.
				var subrec = new XmlLogger.Rec { p=this.p, text=text.ToSafeXmlElementString(), attr=attr };
				this.recs.Add(subrec);
				return subrec;
			}
			public XmlLogger.Rec AddRaw(string text) {
				// Text is stored unescaped and the child takes this record's sign.
				var subrec = new XmlLogger.Rec { p=this.p, text=text, attr=this.attr };
				this.recs.Add(subrec);
				return subrec;
			}
			public void AddRawXml(string rawXmlPath, string message=null) {
				try {
					if(Func.FileExists(rawXmlPath)==false) {
						// A missing file is recorded as a warning child, not raised as an
						// exception.
						this.Add("RawXml sublog file not found: \"" + PathExtensions.ShortenPathUsingMacros(rawXmlPath) + "\"", "w");
						return;
					}
					// The file content, prefixed by message when one is given, is stored unescaped
					// under the "raw" sign, which _Write emits line by line.
					var subrec = new XmlLogger.Rec { p=this.p, text=(message.IsNullOrEmpty() ?LongFile.ReadAllText(rawXmlPath) :message+LongFile.ReadAllText(rawXmlPath)), attr="raw" };
					this.recs.Add(subrec);
				} catch(Exception x) {
					this.Add("Read raw logfile failed: " + x.ToString(), Sign_Error);
				}
			}
			public XmlLogger.Rec AddSublogXml(string sublogXmlPath) {
				FileStream logfile = null;
				try {
					if(Func.FileExists(sublogXmlPath)==false) {
						this.Add("Sublog file not found: \"" + PathExtensions.ShortenPathUsingMacros(sublogXmlPath) + "\"", "w");
						return this;
					}
					// ReadWrite sharing lets the sublog be read while another stream still holds
					// it open for writing.
					logfile = new FileStream(sublogXmlPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					var rdr = new RewindableXmlReader(logfile);

					// Only top-level R elements start subtrees; each is attached directly under
					// this record.
					rdr.OnRootNode = rxr => { if(rxr.Name=="R") { addSublogRec(rxr, null); } };
					rdr.Parse();
				} catch(Exception x) {
					this.Add("Read sublog file failed: " + x.ToString(), Sign_Error);
				} finally {
					if(logfile!=null) { logfile.Close(); }
				}
				return this;
			}
			///<summary>Writes this rec directly into logfile, if the logfile was not renamed/removed. Returns opertion
			/// parameters as out=params for the possible usage in TryOverwrite.</summary>
			public void Write(out long pos, out long size, out long logfileTime) {
				// pos, size and logfileTime are the arguments TryOverwriteWithSpaces needs later;
				// size is the UTF-8 byte count.
				pos = 0; logfileTime = 0;
				var sb = new StringBuilder();
				this._Write(sb);
				var rawtext = sb.ToString().ToUtf8ByteArray();

				size = rawtext.Length;
				DateTime ft = DateTime.MinValue;
				long nPos = 0;
				this.p.ThreadSafeFileIOAction(()=>{
					// Creation time and position are read in the same action as the write, so pos
					// is where these bytes start.
					LongFile.TryGetCreationTime(this.p.Path, out ft);
					nPos = this.p._file.Position;
					this.p._file.Write(rawtext, 0, rawtext.Length);
					this.p._file.Flush();
				});
				pos = nPos;
				logfileTime = ft.ToFileTime();
			}
			///<summary>Writes spacebars instead of given src region, if target logfile is still the same.</summary>
			public static void TryOverwriteWithSpaces(XmlLogger p, long pos, long size, long logfileTime) {
				// A changed or unreadable creation time means the log was replaced, so nothing is
				// overwritten; otherwise size spaces blank the region and the write position is
				// restored.
				if(LongFile.TryGetCreationTime(p.Path, out DateTime ft) && logfileTime==ft.ToFileTime()) {
					var ws = Enumerable.Repeat<byte>(0x20, (int)size).ToArray();
					p.ThreadSafeFileIOAction(()=>{
						long cPos = p._file.Position;
						p._file.Position = pos;
						p._file.Write(ws, 0, ws.Length);
						p._file.Flush();
						p._file.Position = cPos;
					});
				}
			}

			///<summary>Writes this rec and all its children directly into logfile.</summary>
			public void Write() {
				var sb = new StringBuilder();
				this._Write(sb);
				this.p.WriteToFile(sb.ToString().ToUtf8ByteArray());
			}
			void _Write(StringBuilder sb) {
				string si;
				// Each nesting level adds one space of indentation; without EnableIndentation,
				// indent is still tracked but not emitted.
				if(p.EnableIndentation) {
					si = new string(' ', this.indent);
					// T holds the record's creation time from the now field, not the time it is
					// written.
					sb.Append(si+"<R T=\"" + Base64.ToBase64StringUrlSafe(this.now.ToBinary()) + "\" A=\"" + this.attr + "\">\n");
				} else {
					si = "";
					sb.Append("<R T=\"" + Base64.ToBase64StringUrlSafe(this.now.ToBinary()) + "\" A=\"" + this.attr + "\">\n");
				}
				if(this.attr=="raw") {
					// Raw text is emitted line by line, each line trimmed of CR, LF and spaces and
					// prefixed with this record's indent.
					foreach(string ln in this.text.Split('\n')) { sb.Append(si + ln.Trim('\r','\n',' ')+"\n"); }
				} else
					sb.Append(si + this.text);
				// indent is assigned on each write, so a child's indentation depends only on its
				// depth below the record being written.
				foreach(var subrec in this.recs) { subrec.indent=indent+1; subrec._Write(sb); }
				sb.Append(si+"</R>\n");
			}
			#endregion

			#region Rec internals
			internal List<XmlLogger.Rec> recs = new List<XmlLogger.Rec>();
			public string text;
			public string attr;
			/// <summary>
			/// Set when the record is constructed; addSublogRec replaces it with the time read from
			/// the sublog.
			/// </summary>
			DateTime now = DateTime.Now;
			int indent = 0;
			internal XmlLogger p;
			#endregion

			/// <summary>
			/// Copies one sublog R element into a Rec, placed under this record when
			/// previousLogNode is null and under previousLogNode otherwise.
			/// </summary>
			XmlLogger.Rec addSublogRec(RewindableXmlReader rxr, XmlLogger.Rec previousLogNode) {
				string att = rxr.GetAttribute("A");
				var newNode = new XmlLogger.Rec { p=this.p, text=rxr.Value.Trim('\n','\r',' ').ToSafeXmlElementString(), attr=att, now=rxr.GetDateTimeAttribute() };
				if(previousLogNode==null) {
					this.recs.Add(newNode);
				} else {
					if(previousLogNode.recs==null) { previousLogNode.recs = new List<Rec>(); }
					previousLogNode.recs.Add(newNode);
				}
				if(rxr.HasChildren) {
					// The handler is swapped so nested elements reported during ParseChildren
					// attach under newNode, then restored so later siblings attach to the previous
					// parent.
					var saveHandler = rxr.OnRootNode;
					rxr.OnRootNode = rxr2 => addSublogRec(rxr2, newNode);
					rxr.ParseChildren();
					rxr.OnRootNode = saveHandler;
				}
				return newNode;
			}
		}
		#endregion
	}
}
