using Utils;
using Xunit;

namespace FCUtils.Tests
{
	public class IniFileTests
	{
		[Fact]
		public void TextRoundTrip()
		{
			var ini = new IniFile();
			ini.SetString("Query", "Verb", "Convert");
			var back = IniFile.FromString(ini.ToString());
			Assert.Equal("Convert", back.GetString("Query", "Verb"));
		}
	}
}
