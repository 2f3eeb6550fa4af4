namespace TaskLauncher.Properties
{
	using System.Configuration;

	/// <summary>The window layout and console history, kept per user (Settings.settings).</summary>
	internal sealed partial class Settings : ApplicationSettingsBase
	{
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		[UserScopedSetting, DefaultSettingValue("100")]
		public double WindowLeft { get => (double)this[nameof(WindowLeft)]; set => this[nameof(WindowLeft)] = value; }

		[UserScopedSetting, DefaultSettingValue("100")]
		public double WindowTop { get => (double)this[nameof(WindowTop)]; set => this[nameof(WindowTop)] = value; }

		[UserScopedSetting, DefaultSettingValue("800")]
		public double WindowWidth { get => (double)this[nameof(WindowWidth)]; set => this[nameof(WindowWidth)] = value; }

		[UserScopedSetting, DefaultSettingValue("450")]
		public double WindowHeight { get => (double)this[nameof(WindowHeight)]; set => this[nameof(WindowHeight)] = value; }

		[UserScopedSetting, DefaultSettingValue("False")]
		public bool Topmost { get => (bool)this[nameof(Topmost)]; set => this[nameof(Topmost)] = value; }

		[UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
		public System.Collections.Specialized.StringCollection CmdLineHistory
		{
			get => (System.Collections.Specialized.StringCollection)this[nameof(CmdLineHistory)];
			set => this[nameof(CmdLineHistory)] = value;
		}
	}
}
