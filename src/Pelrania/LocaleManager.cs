using System.Globalization;

namespace Pelrania
{
/// <summary>
/// The locale used for text tables, locale folders and server requests: "ja" on a Japanese
/// system, "en" otherwise.
/// </summary>
public static class LocaleManager
{
	public static string GetLocale()
	{
		return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? "ja" : "en";
	}
}
}
