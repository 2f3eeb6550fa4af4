/*
 * Carries an INI entry through unchanged: it shows no value, writes the entry back as is on save,
 * and gives each clone its own Entry copy.
 */
namespace Utils.Controls
{
	public class NonEditableItem : ItemBase
	{
		public IniFile.Entry Entry { get; set; }

		public override string DisplayValue
		{
			get { return ""; }
		}

		public override void SaveToIni(IniFile ini)
		{
			ini.SetEntry(Section, Entry);
		}

		public override ItemBase Clone()
		{
			NonEditableItem item = new NonEditableItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is NonEditableItem src)
			{
				this.Entry = new IniFile.Entry();
				this.Entry.Assign(src.Entry);
			}
		}
	}
}
