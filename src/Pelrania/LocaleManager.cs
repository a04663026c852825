using UnityEngine;

namespace Pelrania
{
/// <summary>
/// The locale of text tables, locale folders and server requests: "ja" on a Japanese system,
/// "en" otherwise (as MiscMenu picks its pages).
/// </summary>
public static class LocaleManager
{
	public static string GetLocale()
	{
		return Application.systemLanguage == SystemLanguage.Japanese ? "ja" : "en";
	}
}
}
