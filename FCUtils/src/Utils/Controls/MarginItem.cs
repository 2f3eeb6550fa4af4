/*
 * Holds four margin values, shows them as one line and saves them as indexed values 0 to 3 in
 * left, top, right, bottom order under one INI key.
 */
using System.Windows;

namespace Utils.Controls
{
	public class MarginItem : ItemBase
	{
		public decimal Left { get; set; }
		public decimal Top { get; set; }
		public decimal Right { get; set; }
		public decimal Bottom { get; set; }

		public TaskProcessor.Communicator.Tp_Margins DefaultMargins { get; set; }

		public override string DisplayValue
		{
			get { return $"{Left}, {Top}, {Right}, {Bottom}"; }
		}

		public override bool IsDefault
		{
			get {
				// Without DefaultMargins the item counts as default. Otherwise all four sides must
				// equal it exactly.
				return this.DefaultMargins == null ? true :
					Left == this.DefaultMargins.left && Top == this.DefaultMargins.top && Right == this.DefaultMargins.right && Bottom == this.DefaultMargins.bottom;
			}
		}

		public override void SaveToIni(IniFile ini)
		{
			ini.SetFloat(Section, Name, Left, 0);
			ini.SetFloat(Section, Name, Top, 1);
			ini.SetFloat(Section, Name, Right, 2);
			ini.SetFloat(Section, Name, Bottom, 3);
		}

		public override ItemBase Clone()
		{
			MarginItem item = new MarginItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is MarginItem src)
			{
				this.Left = src.Left;
				this.Top = src.Top;
				this.Right = src.Right;
				this.Bottom = src.Bottom;
				// The default object is shared with the source, not copied.
				this.DefaultMargins = src.DefaultMargins;
			}
		}
	}
}
