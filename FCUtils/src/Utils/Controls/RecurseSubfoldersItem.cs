/*
 * Edits a recurse-subfolders flag together with newline-separated exclude masks, which are trimmed
 * and stripped of blank lines both for display and for saving. The flag goes to the Name key and
 * the masks to the key named by en_SubfolderExcludeMasks.
 */
using System.Linq;

namespace Utils.Controls
{
	public class RecurseSubfoldersItem : ItemBase
	{
		/// <summary>
		/// INI key name for the masks. It must be set before SaveToIni.
		/// </summary>
		public string en_SubfolderExcludeMasks;

		public bool RecurseSubfolders { get; set; }
		public string SubfolderExcludeMasks { get; set; }

		public TaskProcessor.Communicator.Tp_RecurseSubfolders DefaultValue { get; set; }

		public override string DisplayValue
		{
			get
			{
				var v = RecurseSubfolders ? "Enabled" : "Disabled";
				if (!SubfolderExcludeMasks.IsNullOrEmpty())
				{
					// Trimming also drops a carriage return, so "bin\r\n obj \n\n" on an enabled
					// item yields Enabled; Exclude="bin", "obj".
					var parts = SubfolderExcludeMasks.Split('\n').Select(p => p.Trim()).Where(p => !p.IsNullOrEmpty()).ToList();
					if (!parts.IsNullOrEmpty())
					{
						v += "; Exclude=";
						v += "\"" + string.Join("\", \"", parts) + "\"";
					}
				}
				return v;
			}
		}

		public override bool IsDefault
		{
			get
			{
				return this.DefaultValue == null ? true :
					this.DefaultValue.Equals(new TaskProcessor.Communicator.Tp_RecurseSubfolders()
					{
						recurseSubfolders = this.RecurseSubfolders,
						subfolderExcludeMasks = this.SubfolderExcludeMasks,
					});
			}
		}

		public override void SaveToIni(IniFile ini)
		{
			ini.SetBool(Section, Name, RecurseSubfolders);
			// The old entry is cleared first, then written either as a list or as an empty string
			// when no masks remain.
			ini.RemoveEntry(Section, en_SubfolderExcludeMasks);
			var parts = (SubfolderExcludeMasks ?? "").Split('\n').Select(p => p.Trim()).Where(p => !p.IsNullOrEmpty()).ToList();
			if (!parts.IsNullOrEmpty())
				ini.SetStringList(Section, en_SubfolderExcludeMasks, parts);
			else
				ini.SetString(Section, en_SubfolderExcludeMasks, "");
		}

		public override ItemBase Clone()
		{
			RecurseSubfoldersItem item = new RecurseSubfoldersItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is RecurseSubfoldersItem src)
			{
				this.RecurseSubfolders = src.RecurseSubfolders;
				this.SubfolderExcludeMasks = src.SubfolderExcludeMasks;
				this.DefaultValue = src.DefaultValue;
				this.en_SubfolderExcludeMasks = src.en_SubfolderExcludeMasks;
			}
		}
	}
}
