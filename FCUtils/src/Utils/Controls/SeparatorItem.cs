/*
 * Carries only the base item state: it saves nothing, and Clone copies just what the base Assign
 * copies.
 */
namespace Utils.Controls
{
	public class SeparatorItem : ItemBase
	{
		public override void SaveToIni(IniFile ini)
		{
		}

		public override ItemBase Clone()
		{
			SeparatorItem item = new SeparatorItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
		}
	}
}
