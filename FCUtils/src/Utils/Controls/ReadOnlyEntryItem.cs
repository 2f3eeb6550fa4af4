/*
 * Shows fixed text for an INI entry it does not edit and writes the entry back unchanged on save.
 * Each clone gets its own copy of the entry, so later changes to one entry do not reach the other.
 */
using System.Windows;

namespace Utils.Controls
{
	public class ReadOnlyEntryItem : ItemBase
	{
		public IniFile.Entry Entry { get; set; }
		public string Text { get; set; }

		public override string DisplayValue
		{
			get { return Text; }
		}

		public override void SaveToIni(IniFile ini)
		{
			ini.SetEntry(Section, Entry);
		}

		public override ItemBase Clone()
		{
			ReadOnlyEntryItem item = new ReadOnlyEntryItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is ReadOnlyEntryItem src)
			{
				this.Entry = new IniFile.Entry();
				this.Entry.Assign(src.Entry);
				this.Text = src.Text;
			}
		}
	}
}
