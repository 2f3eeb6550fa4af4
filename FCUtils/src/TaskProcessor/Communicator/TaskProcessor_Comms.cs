/*
 * Holds settings for image watermarks, page collages, scaling, outgoing mail, incoming mail and
 * FTP, and stores them as entries in an IniFile section. Every class has a static FromIni that
 * builds an instance with its field defaults and then calls Get. Get reads each field under a
 * fixed key name, which the watermark and collage classes join to a caller-supplied prefix, and
 * falls back to its own default for each key. Set writes the same keys back. Every class except
 * Tp_Scale also has Clone, and the mail and FTP classes build their Clone on Assign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utils;

namespace TaskProcessor.Communicator
{
	/// <summary>
	/// Placement, rotation, size and layering settings for an image, read and written under
	/// prefixed keys so that several of them can live in one section.
	/// </summary>
	public class Tp_ImageWatermark
	{ 
		public bool enabled;
		public string pageRange = "all";
		public string imagePath;
		public Position horPos = Position.super;
		public Position verPos = Position.super;
		public decimal horOffset = 0;
		public decimal verOffset = 0;
		public Measurement.Unit units = Measurement.Unit.Percent;
		public int rotationAngle = 0;
		public bool rotationClockwise = true;
		/// <summary>
		/// The -1 initializer applies only to instances built with new and never loaded; Get falls
		/// back to 3.0 when the key is missing, so loaded and fresh objects differ here.
		/// </summary>
		public decimal imageSizePercent = -1;
		public bool zOrderForeground = true;
		public string url;					

		/// <summary>
		/// Starts from the field defaults, then Get overwrites every field, so the result depends
		/// only on the INI content and Get's own fallbacks.
		/// </summary>
		public static Tp_ImageWatermark FromIni(IniFile ini, string section, string entryNamePrefix)
		{
			Tp_ImageWatermark tp_imageWatermark = new Tp_ImageWatermark();
			tp_imageWatermark.Get(ini, section, entryNamePrefix);
			return tp_imageWatermark;
		}

		/// <summary>
		/// Copies every field one at a time; all are value types, enums or immutable strings, so
		/// the copy shares nothing mutable with the source. A new field must be added here as well
		/// as to Get and Set.
		/// </summary>
		public Tp_ImageWatermark Clone()
		{
			return new Tp_ImageWatermark
			{
				enabled = this.enabled,
				pageRange = this.pageRange,
				imagePath = this.imagePath,
				horPos = this.horPos,
				verPos = this.verPos,
				horOffset = this.horOffset,
				verOffset = this.verOffset,
				units = this.units,
				rotationAngle = this.rotationAngle,
				rotationClockwise = this.rotationClockwise,
				imageSizePercent = this.imageSizePercent,
				zOrderForeground = this.zOrderForeground,
				url = this.url
			};
		}

		/// <summary>
		/// Each key is entryNamePrefix plus a fixed name, e.g. prefix "Wm." reads "Wm.Enabled".
		/// Stored integers are cast straight to Position and Measurement.Unit with no range check,
		/// so a number outside the enum gives an undefined enum value rather than an error.
		/// </summary>
		public void Get(IniFile ini, string section, string entryNamePrefix)
		{
			this.enabled = ini.GetBool(section, entryNamePrefix + "Enabled", false);
			this.pageRange = ini.GetString(section, entryNamePrefix + "PageRange", "all");
			this.imagePath = ini.GetString(section, entryNamePrefix + "ImagePath", "");
			this.horPos = (Position)ini.GetInt(section, entryNamePrefix + "HorPos", (int)Position.super);
			this.verPos = (Position)ini.GetInt(section, entryNamePrefix + "VerPos", (int)Position.super);
			this.horOffset = ini.GetFloat(section, entryNamePrefix + "HorOffset", 0);
			this.verOffset = ini.GetFloat(section, entryNamePrefix + "VerOffset", 0);
			this.units = (Measurement.Unit)ini.GetInt(section, entryNamePrefix + "Units", (int)Measurement.Unit.Percent);
			this.rotationAngle = ini.GetInt(section, entryNamePrefix + "RotationAngle", 0);
			this.rotationClockwise = ini.GetBool(section, entryNamePrefix + "RotationClockwise", true);
			this.imageSizePercent = ini.GetFloat(section, entryNamePrefix + "ImageSizePercent", 3.0m);
			this.zOrderForeground = ini.GetBool(section, entryNamePrefix + "ZOrderForeground", true);
			// The fallback here is null, not an empty string as for ImagePath.
			this.url = ini.GetString(section, entryNamePrefix + "Url", null);
		}

		/// <summary>
		/// Writes exactly the keys Get reads, so Set then Get with the same prefix restores the
		/// object; a key renamed in one method must be renamed in the other.
		/// </summary>
		public void Set(IniFile ini, string section, string entryNamePrefix)
		{
			ini.SetBool(section, entryNamePrefix + "Enabled", this.enabled);
			ini.SetString(section, entryNamePrefix + "PageRange", this.pageRange);
			ini.SetString(section, entryNamePrefix + "ImagePath", this.imagePath);
			ini.SetInt(section, entryNamePrefix + "HorPos", (int)this.horPos);
			ini.SetInt(section, entryNamePrefix + "VerPos", (int)this.verPos);
			ini.SetFloat(section, entryNamePrefix + "HorOffset", this.horOffset);
			ini.SetFloat(section, entryNamePrefix + "VerOffset", this.verOffset);
			ini.SetInt(section, entryNamePrefix + "Units", (int)this.units);
			ini.SetInt(section, entryNamePrefix + "RotationAngle", this.rotationAngle);
			ini.SetBool(section, entryNamePrefix + "RotationClockwise", this.rotationClockwise);
			ini.SetFloat(section, entryNamePrefix + "ImageSizePercent", this.imageSizePercent);
			ini.SetBool(section, entryNamePrefix + "ZOrderForeground", this.zOrderForeground);
			ini.SetString(section, entryNamePrefix + "Url", this.url);
		}
	}

	/// <summary>
	/// Grid and frame settings that carry a nested Tp_TextWatermark, which is loaded, saved and
	/// cloned together with the fields of this class.
	/// </summary>
	public class Tp_PagesCollage
	{		
		public const uint defaultFrameRectColor = 0xFF000000;			// default frame rectangle color (black)

		public bool enabled;
		public int horPagesOnTheSheet = 1;
		public int verPagesOnTheSheet = 1;
		public decimal horSpace = 0.5m;
		public decimal verSpace = 0.5m;
		public bool drawFrameRect = true;
		public uint frameRectColor = defaultFrameRectColor;
		/// <summary>
		/// Created by the initializer so that Get, Set and Clone can use it without a null check;
		/// if a caller assigns null here, those three methods throw a NullReferenceException.
		/// </summary>
		public Tp_TextWatermark printTextWatermark = new Tp_TextWatermark();

		public static Tp_PagesCollage FromIni(IniFile ini, string section, string entryNamePrefix)
		{
			Tp_PagesCollage tp_pagesCollage = new Tp_PagesCollage();
			tp_pagesCollage.Get(ini, section, entryNamePrefix);
			return tp_pagesCollage;
		}

		/// <summary>
		/// Unlike the scalar fields, printTextWatermark is cloned rather than shared by reference,
		/// so edits to the clone's watermark leave the source untouched.
		/// </summary>
		public Tp_PagesCollage Clone()
		{
			return new Tp_PagesCollage
			{
				enabled = this.enabled,
				horPagesOnTheSheet = this.horPagesOnTheSheet,
				verPagesOnTheSheet = this.verPagesOnTheSheet,
				horSpace = this.horSpace,
				verSpace = this.verSpace,
				drawFrameRect = this.drawFrameRect,
				frameRectColor = this.frameRectColor,
				printTextWatermark = this.printTextWatermark.Clone()
			};
		}

		public void Get(IniFile ini, string section, string entryNamePrefix = "")
		{
			this.enabled = ini.GetBool(section, entryNamePrefix + "Enabled", false);
			this.horPagesOnTheSheet = ini.GetInt(section, entryNamePrefix + "HorPagesOnTheSheet", 1);
			this.verPagesOnTheSheet = ini.GetInt(section, entryNamePrefix + "VerPagesOnTheSheet", 1);
			this.horSpace = ini.GetFloat(section, entryNamePrefix + "HorSpace", 0.5m);
			this.verSpace = ini.GetFloat(section, entryNamePrefix + "VerSpace", 0.5m);
			this.drawFrameRect = ini.GetBool(section, entryNamePrefix + "DrawFrameRect", true);
			this.frameRectColor = ini.GetUInt(section, entryNamePrefix + "FrameRectColor", Tp_PagesCollage.defaultFrameRectColor);
			// The nested watermark uses prefix plus "TextWatermark." as its own prefix, e.g.
			// prefix "Collage." gives "Collage.TextWatermark.", which keeps its keys apart from
			// the keys of this class.
			this.printTextWatermark.Get(ini, section, entryNamePrefix + "TextWatermark.");
		}

		public void Set(IniFile ini, string section, string entryNamePrefix = "")
		{
			ini.SetBool(section, entryNamePrefix + "Enabled", this.enabled);
			ini.SetInt(section, entryNamePrefix + "HorPagesOnTheSheet", this.horPagesOnTheSheet);
			ini.SetInt(section, entryNamePrefix + "VerPagesOnTheSheet", this.verPagesOnTheSheet);
			ini.SetFloat(section, entryNamePrefix + "HorSpace", this.horSpace);
			ini.SetFloat(section, entryNamePrefix + "VerSpace", this.verSpace);
			ini.SetBool(section, entryNamePrefix + "DrawFrameRect", this.drawFrameRect);
			// The "{0:X8}" format writes the color as eight hex digits, e.g. the default
			// 0xFF000000 becomes "FF000000"; GetUInt has to accept that form for the value to read
			// back.
			ini.SetUInt(section, entryNamePrefix + "FrameRectColor", this.frameRectColor, 0, "{0:X8}");
			this.printTextWatermark.Set(ini, section, entryNamePrefix + "TextWatermark.");
		}
	}

	/// <summary>
	/// Scaling settings stored under fixed key names with no prefix parameter; unlike its
	/// neighbours this class has no Clone.
	/// </summary>
	public class Tp_Scale
	{
		public const uint defaultFillColor = 0xFFFFFFFF;		// default fillColor (white)

		public string pageRange = "all";
		public FitMode fitMode = FitMode.None;
		public int width;
		public int height;
		public Measurement.Unit units;
		public ScaleType scaleType = ScaleType.Bicubic;
		/// <summary>
		/// Left at the enum's default value by new; Get falls back to Position.center instead.
		/// </summary>
		public Position fitAlign;
		public uint fillColor = defaultFillColor;
		public bool nozoom;

		public static Tp_Scale FromIni(IniFile ini, string section)
		{
			Tp_Scale tp_scale = new Tp_Scale();
			tp_scale.Get(ini, section);
			return tp_scale;
		}

		public void Get(IniFile ini, string section)
		{
			this.pageRange = ini.GetString(section, "PageRange", "all");
			this.fitMode = (FitMode)ini.GetInt(section, "FitMode", (int)FitMode.None);
			// Width and height share the key "Size"; the trailing argument 0 selects the width and
			// 1 the height, and Set writes them with the same pair of arguments.
			this.width = ini.GetInt(section, "Size", 0, 0);
			this.height = ini.GetInt(section, "Size", 0, 1);
			// Get's fallback unit is Millimeter, while a freshly constructed object leaves units
			// at the enum's default value.
			this.units = (Measurement.Unit)ini.GetInt(section, "Units", (int)Measurement.Unit.Millimeter);
			this.nozoom = ini.GetBool(section, "Nozoom", false);
			this.scaleType = (ScaleType)ini.GetInt(section, "ScaleType", (int)ScaleType.Bicubic);
			this.fitAlign = (Position)ini.GetInt(section, "FitAlign", (int)Position.center);
			this.fillColor = ini.GetUInt(section, "FillColor", Tp_Scale.defaultFillColor);
		}

		public void Set(IniFile ini, string section)
		{
			ini.SetString(section, "PageRange", this.pageRange);
			ini.SetInt(section, "FitMode", (int)this.fitMode);
			ini.SetInt(section, "Size", this.width, 0);
			ini.SetInt(section, "Size", this.height, 1);
			ini.SetInt(section, "Units", (int)this.units);
			ini.SetBool(section, "Nozoom", this.nozoom);
			ini.SetInt(section, "ScaleType", (int)this.scaleType);
			ini.SetInt(section, "FitAlign", (int)this.fitAlign);
			ini.SetUInt(section, "FillColor", this.fillColor, 0, "{0:X8}");
		}
	}

	public class Tp_SMTPServerSettings
	{
		/// <summary>
		/// Get uses these as fallbacks for Subject and Body; because they are virtual, a derived
		/// class can supply other defaults without overriding Get.
		/// </summary>
		public virtual string Def_Subject			{ get { return "Subject"; } }
		public virtual string Def_Body				{ get { return "Mail body"; } }

		public string server = "";
		public int authenticationType = 1;
		public int port = 25; 
		public string userName = "";
		public string password = "";
		public string fromAddress = "";
		public string toAddress = "";
		public string replyToAddress = "";
		public string subject = "";
		public string body = "";

		/// <summary>
		/// Only server, sender and recipient are required; e.g. those three filled with an empty
		/// user name and password gives true.
		/// </summary>
		public bool IsDataFilled { get { return !server.IsNullOrEmpty() && !fromAddress.IsNullOrEmpty() && !toAddress.IsNullOrEmpty(); } }

		public static Tp_SMTPServerSettings FromIni(IniFile ini, string section)
		{
			Tp_SMTPServerSettings Tp_SMTPServerSettings = new Tp_SMTPServerSettings();
			Tp_SMTPServerSettings.Get(ini, section);
			return Tp_SMTPServerSettings;
		}

		public Tp_SMTPServerSettings Clone()
		{
			Tp_SMTPServerSettings clone = new Tp_SMTPServerSettings();
			// Clone goes through Assign, so a new field has to be added to Assign (besides Get and
			// Set) for both copy paths to carry it.
			clone.Assign(this);
			return clone;
		}

		public void Assign(Tp_SMTPServerSettings rhs)
		{
			this.server = rhs.server;
			this.authenticationType = rhs.authenticationType;
			this.port = rhs.port;
			this.userName = rhs.userName;
			this.password = rhs.password;
			this.fromAddress = rhs.fromAddress;
			this.toAddress = rhs.toAddress;
			this.replyToAddress = rhs.replyToAddress;
			this.subject = rhs.subject;
			this.body = rhs.body;
		}

		public void Get(IniFile ini, string section)
		{
			server = ini.GetString(section, "Server", "");
			authenticationType = ini.GetInt(section, "AuthenticationType", 1);
			port = ini.GetInt(section, "Port", 25);
			userName = ini.GetString(section, "UserName", "");
			// The password is the only key here read with GetEncryptedString; Set writes it with
			// SetEncryptedString, and the two must stay paired for the stored value to read back.
			password = ini.GetEncryptedString(section, "Password", "");
			fromAddress = ini.GetString(section, "FromAddress", "");
			toAddress = ini.GetString(section, "ToAddress", "");
			replyToAddress = ini.GetString(section, "ReplyToAddress", "");
			subject = ini.GetString(section, "Subject", Def_Subject);
			body = ini.GetString(section, "Body", Def_Body);
		}

		public void Set(IniFile ini, string section)
		{
			ini.SetString(section, "Server", server);
			ini.SetInt(section, "AuthenticationType", authenticationType);
			ini.SetInt(section, "Port", port);
			ini.SetString(section, "UserName", userName);
			ini.SetEncryptedString(section, "Password", password);
			ini.SetString(section, "FromAddress", fromAddress);
			ini.SetString(section, "ToAddress", toAddress);
			ini.SetString(section, "ReplyToAddress", replyToAddress);
			ini.SetString(section, "Subject", subject);
			ini.SetString(section, "Body", body);

		}
	}

	/// <summary>
	/// Incoming mail settings: connection data, message filters, and what to do with processed and
	/// failed messages, read and written under fixed keys in one section.
	/// </summary>
	public class Tp_IncomingEMailSettings
	{
		public enum ServerType
		{
			POP3 = 0,
			IMAP = 1
		}
		public string address;
		public ServerType serverType;
		public string server;
		public string userName;
		public string password;
		public string startFolder;
		public string from;
		public string subject;
		public List<string> hasTheWords;
		public List<string> doesntHaveWords;
		public int size;
		public bool sizeGreatherThan;
		public bool getOnlyUnreadMessages;
		/// <summary>
		/// Held as a tick count; Get's fallback TimeSpan.FromDays(1).Ticks is 864,000,000,000, one
		/// day at 10,000,000 ticks per second.
		/// </summary>
		public long arrivedSince;
		public bool hasAttachment;
		public enum PostProcessAction
		{
			DeleteFromServer = 0,
			MoveToAnotherFolder = 1,
			/// <summary>
			/// None is numbered -1, apart from the two actions numbered from zero, and it is Get's
			/// fallback for both action keys.
			/// </summary>
			None = -1
		}
		public PostProcessAction processedFilesAction;
		public PostProcessAction failedFilesAction;
		public bool processedMarkAsRead;
		public bool failedMarkAsRead;
		public string processedFolder;
		public string failedFolder;

		/// <summary>
		/// Requires an address containing "@" plus server, user name and password; e.g. an address
		/// without "@" makes it false even when all other fields are filled.
		/// </summary>
		public bool IsDataFilled { get { return !address.IsNullOrEmpty() && address.Contains("@") && !server.IsNullOrEmpty() && !userName.IsNullOrEmpty() && !password.IsNullOrEmpty(); } }

		public static Tp_IncomingEMailSettings FromIni(IniFile ini, string section)
		{
			Tp_IncomingEMailSettings Tp_IncomingEMailSettings = new Tp_IncomingEMailSettings();
			Tp_IncomingEMailSettings.Get(ini, section);
			return Tp_IncomingEMailSettings;
		}

		public Tp_IncomingEMailSettings Clone()
		{
			Tp_IncomingEMailSettings clone = new Tp_IncomingEMailSettings();
			clone.Assign(this);
			return clone;
		}

		public void Assign(Tp_IncomingEMailSettings rhs)
		{
			this.address = rhs.address;
			this.serverType = rhs.serverType;
			this.server = rhs.server;
			this.userName = rhs.userName;
			this.password = rhs.password;
			this.startFolder = rhs.startFolder;
			this.from = rhs.from;
			this.subject = rhs.subject;
			// Each list is copied into a new List, so the clone and the source can change their
			// word lists independently; a null list stays null.
			if (rhs.hasTheWords != null)
				this.hasTheWords = new List<string>(rhs.hasTheWords);
			else
				this.hasTheWords = null;
			if (rhs.doesntHaveWords != null)
				this.doesntHaveWords = new List<string>(rhs.doesntHaveWords);
			else	
				this.doesntHaveWords = null;
			this.size = rhs.size;
			this.sizeGreatherThan = rhs.sizeGreatherThan;
			this.getOnlyUnreadMessages = rhs.getOnlyUnreadMessages;
			this.arrivedSince = rhs.arrivedSince;
			this.hasAttachment = rhs.hasAttachment;
			this.processedFilesAction = rhs.processedFilesAction;
			this.failedFilesAction = rhs.failedFilesAction;
			this.processedMarkAsRead = rhs.processedMarkAsRead;
			this.failedMarkAsRead = rhs.failedMarkAsRead;
			this.processedFolder = rhs.processedFolder;
			this.failedFolder = rhs.failedFolder;
		}

		public void Get(IniFile ini, string section)
		{
			address = ini.GetString(section, "Address", "");
			serverType = (ServerType)ini.GetInt(section, "ServerType", (int)ServerType.POP3);
			server = ini.GetString(section, "Server", "");
			userName = ini.GetString(section, "UserName", "");
			// Read with GetString, and Set writes it with SetString, so the stored form matches on
			// both sides.
			password = ini.GetString(section, "Password", "");

			// Falls back to "Inbox" when no start folder is stored.
			startFolder = ini.GetString(section, "StartFolder", "Inbox");
			
			from = ini.GetString(section, "From", "");
			subject = ini.GetString(section, "Subject", "");
			// A missing list key yields the fallback null, which Assign then passes through as
			// null.
			hasTheWords = ini.GetStringList(section, "HasTheWords", null);
			doesntHaveWords = ini.GetStringList(section, "DoesntHaveWords", null);
			size = ini.GetInt(section, "Size", -1);
			sizeGreatherThan = ini.GetBool(section, "SizeGreatherThan", true);
			getOnlyUnreadMessages = ini.GetBool(section, "GetOnlyUnreadMessages", true);
			arrivedSince = ini.GetLong(section, "ArrivedSince", TimeSpan.FromDays(1).Ticks);
			hasAttachment = ini.GetBool(section, "HasAttachment", false);
			processedFilesAction = (PostProcessAction)ini.GetInt(section, "ProcessedFilesAction", (int)PostProcessAction.None);
			failedFilesAction = (PostProcessAction)ini.GetInt(section, "FailedFilesAction", (int)PostProcessAction.None);
			processedMarkAsRead = ini.GetBool(section, "ProcessedMarkAsRead", true);
			failedMarkAsRead = ini.GetBool(section, "FailedMarkAsRead", true);
			processedFolder = ini.GetString(section, "ProcessedFolder", "");
			failedFolder = ini.GetString(section, "FailedFolder", "");
		}

		/// <summary>
		/// The section defaults to "Query" here, while Get requires one; a caller relying on this
		/// default has to pass "Query" to Get to read the same entries back.
		/// </summary>
		public void Set(IniFile ini, string section = "Query")
		{
			ini.SetString(section, "Address", address);
			ini.SetInt(section, "ServerType", (int)serverType);
			ini.SetString(section, "Server", server);
			ini.SetString(section, "UserName", userName);
			ini.SetString(section, "Password", password);
			
			ini.SetString(section, "StartFolder", startFolder);

			ini.SetString(section, "From", from);
			ini.SetString(section, "Subject", subject);
			ini.SetStringList(section, "HasTheWords", hasTheWords);
			ini.SetStringList(section, "DoesntHaveWords", doesntHaveWords);
			ini.SetInt(section, "Size", size);
			ini.SetBool(section, "SizeGreatherThan", sizeGreatherThan);
			ini.SetBool(section, "GetOnlyUnreadMessages", getOnlyUnreadMessages);
			ini.SetLong(section, "ArrivedSince", arrivedSince);
			ini.SetBool(section, "HasAttachment", hasAttachment);
			ini.SetInt(section, "ProcessedFilesAction", (int)processedFilesAction);
			ini.SetInt(section, "FailedFilesAction", (int)failedFilesAction);
			ini.SetBool(section, "ProcessedMarkAsRead", processedMarkAsRead);
			ini.SetBool(section, "FailedMarkAsRead", failedMarkAsRead);
			ini.SetString(section, "ProcessedFolder", processedFolder);
			ini.SetString(section,"FailedFolder", failedFolder);
		}
	}

	public class Tp_FtpSettings
	{
		public string hostName;
		public string userName;
		public string password;
		public string startFolder;
		public List<string> includeMasks;
		/// <summary>
		/// Get falls back to true for RecurseSubfolders, so a loaded object without that key
		/// recurses while one built with new does not.
		/// </summary>
		public bool recurseSubFolders = false;
		public bool moveFiles = false;

		/// <summary>
		/// Only host, user name and password count; startFolder and includeMasks may stay empty.
		/// </summary>
		public bool IsDataFilled { get { return !hostName.IsNullOrEmpty() && !userName.IsNullOrEmpty() && !password.IsNullOrEmpty(); } }

		/// <summary>
		/// Unlike the other FromIni methods, this one defaults the section to "Query", the same
		/// default Set uses.
		/// </summary>
		public static Tp_FtpSettings FromIni(IniFile ini, string section = "Query")
		{
			Tp_FtpSettings Tp_FtpSettings = new Tp_FtpSettings();
			Tp_FtpSettings.Get(ini, section);
			return Tp_FtpSettings;
		}

		public Tp_FtpSettings Clone()
		{
			Tp_FtpSettings clone = new Tp_FtpSettings();
			clone.Assign(this);
			return clone;
		}

		public void Assign(Tp_FtpSettings rhs)
		{
			this.hostName = rhs.hostName;
			this.userName = rhs.userName;
			this.password = rhs.password;
			this.startFolder = rhs.startFolder;
			// Same list rule as in the incoming mail settings: a fresh copy when present, null
			// otherwise.
			this.includeMasks = rhs.includeMasks == null ? null : new List<string>(rhs.includeMasks);
			this.recurseSubFolders = rhs.recurseSubFolders;
			this.moveFiles = rhs.moveFiles;
		}

		public void Get(IniFile ini, string section)
		{
			hostName = ini.GetString(section, "HostName", "");
			userName = ini.GetString(section, "UserName", "");
			password = ini.GetString(section, "Password", "");
			startFolder = ini.GetString(section, "StartFolder", "");
			// The key is the singular "IncludeMask" and Set writes the same name; the two strings
			// must agree for the masks to read back.
			includeMasks = ini.GetStringList(section, "IncludeMask", null);
			recurseSubFolders = ini.GetBool(section, "RecurseSubfolders", true);
			moveFiles = ini.GetBool(section, "MoveFiles", false);
		}

		public void Set(IniFile ini, string section = "Query")
		{
			ini.SetString(section, "HostName", hostName);
			ini.SetString(section, "UserName", userName);
			ini.SetString(section, "Password", password);
			ini.SetString(section, "StartFolder", startFolder);
			ini.SetStringList(section, "IncludeMask", includeMasks);
			ini.SetBool(section, "RecurseSubfolders", recurseSubFolders);
			ini.SetBool(section, "MoveFiles", moveFiles);

		}
	}

}
