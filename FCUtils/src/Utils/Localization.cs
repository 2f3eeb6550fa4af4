namespace Utils.Localization
{
	/// <summary>
	/// Marks the texts shown to the user. No translation catalogue ships with the library, so a
	/// text comes back as written; Enabled lets a caller switch marking off for a scope.
	/// </summary>
	public static class T
	{
		public static bool Enabled { get; set; } = true;

		public static string _(string text) => text;

		/// <summary>The context tells texts that read alike apart for a translator.</summary>
		public static string _(string text, string context) => text;
	}

	public static class TExtensions
	{
		public static string T(this string text) => Localization.T._(text);
	}
}
