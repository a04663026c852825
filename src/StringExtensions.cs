/*
 * Adds a string extension that upper-cases the first character and lower-cases the rest; a string
 * of one or no characters is simply upper-cased.
 */
using System;

public static class StringExtensions
{
    //"tEST".Capitalize(); // Test
    public static string Capitalize(this string target)
    {
        // 文字が1文字以下ならall_upperかall_lowerを返して終わり
        if (target.Length > 1)
        {
            // 先頭を大文字にする
            return System.Char.ToUpper(target[0]) + target.Substring(1, target.Length - 1).ToLower();
        }
        else
        {
            return target.ToUpper();
        }
    }
}
