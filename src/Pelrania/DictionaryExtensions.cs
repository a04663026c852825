using System.Collections.Generic;

namespace Pelrania
{
public static class DictionaryExtensions
{
	/// <summary>Adds the key, or replaces its value when it is already there.</summary>
	public static void Put<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
	{
		dict[key] = value;
	}
}
}
