using System.Text;

namespace Pelrania
{
/// <summary>
/// Fills preset texts into a string: "$n" (n = 0..9) becomes preset n. Unset presets are left as written.
/// </summary>
public class TextTagParser
{
	private const int PRESET_MAX = 10;
	private string[] presets_ = new string[PRESET_MAX];

	public void SetPresetText(int index, string text)
	{
		if (index >= 0 && index < PRESET_MAX) presets_[index] = text;
	}

	public void ClearPresetTextAll()
	{
		for (int i = 0; i < PRESET_MAX; ++i) presets_[i] = null;
	}

	public string ParseText(string text)
	{
		if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; ++i)
		{
			int n = (text[i] == '$' && i + 1 < text.Length) ? text[i + 1] - '0' : -1;
			if (n >= 0 && n < PRESET_MAX && presets_[n] != null)
			{
				sb.Append(presets_[n]);
				++i;
			}
			else
			{
				sb.Append(text[i]);
			}
		}
		return sb.ToString();
	}

	public void PreDestroy()
	{
		ClearPresetTextAll();
	}
}
}
