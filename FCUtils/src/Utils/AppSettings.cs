/*
 * Derives a settings folder from a special folder plus SubFolderName, and an INI file path inside
 * it. Setup must run first, because OnInstall rejects an empty FolderPath. Load and Save succeed
 * without doing anything unless a subclass overrides them.
 */
using System;

namespace Utils
{
	#region AppSettings

	public class AppSettings : IniFile
	{
		public Environment.SpecialFolder Fid { get; set; } = Environment.SpecialFolder.CommonApplicationData;
		public string FolderPath { get; protected set; }
		public string FilePath { get; protected set; }
		public string SubFolderName { get; set; }
		public string FileName { get; set; }
		public string FileExt { get; set; } = "ini";
		public string FileNameWithExt => FileName + "." + FileExt;

		public virtual void Setup()
		{
			// With SubFolderName "MyApp" and FileName "settings", FilePath becomes the
			// CommonApplicationData folder followed by "\MyApp\settings.ini".
			FolderPath = CreateFolderPath();
			FilePath = FolderPath + "\\" + FileNameWithExt;
			Func.CreateFolder(FolderPath);
		}

		public ERetcode OnInstall(out string errorDetails)
		{
			errorDetails = "";
			if (FolderPath.IsNullOrEmpty())
				return ERetcode.rc_InvalidParameter;
			// Only the CommonApplicationData case grants access rights; other folders are only
			// created. Either way, the folder must also pass the writability check that follows.
			if (Fid == Environment.SpecialFolder.CommonApplicationData)
			{
				// When files are created in ProgramData folder we must provide full access rights
				// for these files to any users
				if (!Func.Folder_GrantAccess(FolderPath))
				{
					errorDetails = "Couldn't create folder \"" + FolderPath + "\"\nor set full access rights to it!";
					return ERetcode.rc_FileAccessDenied;
				}
			}
			else
			{
				if (!Func.CreateFolder(FolderPath))
				{
					errorDetails = "Couldn't create folder \"" + FolderPath + "\"\nor set full access rights to it!";
					return ERetcode.rc_FileAccessDenied;
				}
			}

			if (!Func.IsFolderWritable(FolderPath))
			{
				errorDetails = "Couldn't write to folder \"" + FolderPath + "\"\nor set full access rights to that folder!";
				return ERetcode.rc_FileAccessDenied;
			}

			return ERetcode.rc_Ok;
		}


		public bool ClearFolder()
		{
			return Func.DeleteFolder(FolderPath);
		}

		protected virtual string CreateFolderPath()
		{
			return Environment.GetFolderPath(Fid) + "\\" + SubFolderName;
		}

		public virtual bool Load()
		{
			return true;
		}

		public virtual bool Save()
		{
			return true;
		}
	}

	#endregion AppSettings

}
