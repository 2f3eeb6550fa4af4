/*
 * Holds a time span with an optional default, shows it through TimeSpan.ToString and saves it as a
 * tick count in 16-digit hex. FontWeight turns bold when the value differs from its default.
 */
using System;
using System.Windows;

namespace Utils.Controls
{
	public class TimeSpanItem : ItemBase
	{
		private TimeSpan _selectedTime;

		public TimeSpan SelectedTime
		{
			get { return this._selectedTime; }
			set
			{
				// Only a real change raises the notification, so assigning the same value stays
				// silent.
				if (this._selectedTime != value)
				{
					this._selectedTime = value;
					OnPropertyChanged("");
				}
			}
		}

		public TimeSpan? DefaultTime { get; set; }

		public Visibility DaysVisibility { get; set; }

		public override string DisplayValue
		{
			get { return SelectedTime.ToString(); }
		}

		public override bool IsDefault
		{
			get { return this.DefaultTime == null ? true : this.SelectedTime == this.DefaultTime; }
		}

		public FontWeight FontWeight
		{
			get { return IsDefault ? FontWeights.Normal : FontWeights.Bold; }
			set { }
		}

		public override void SaveToIni(IniFile ini)
		{
			// One second is 10,000,000 ticks and saves as 0000000000989680.
			ini.SetLong(Section, Name, SelectedTime.Ticks, 0, "{0:X16}");
		}

		public override ItemBase Clone()
		{
			TimeSpanItem item = new TimeSpanItem();
			item.Assign(this);
			return item;
		}

		protected override void Assign(ItemBase rhs)
		{
			base.Assign(rhs);
			if (rhs is TimeSpanItem src)
			{
				this.SelectedTime = src.SelectedTime;
				this.DefaultTime = src.DefaultTime;
			}
		}
	}
}
