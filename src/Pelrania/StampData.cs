/*
 * Accepts a stamp ID only when it is non-empty and starts with "stamp_", ignoring case.
 */
using System;

namespace Pelrania
{
	public class StampData
	{
		public static bool IsValidID(string id)
		{
			return !string.IsNullOrEmpty(id) && id.StartsWith("stamp_", StringComparison.OrdinalIgnoreCase);
		}
	}
}
