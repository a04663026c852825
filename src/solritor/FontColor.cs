/*
 * Maps a color name to a Unity Color by a case-insensitive linear scan of a fixed static table of
 * name and color pairs. GetColorByName walks the table from the start and returns the first entry
 * whose name matches. If no entry matches, including for a null name, it returns white. All
 * entries except "Transparency" use the three-component Color constructor, so they have alpha 1.
 * "Transparency" is white with alpha 0. Because the first match wins, a name listed twice
 * ("LightSalmon", "MediumSlateBlue") always resolves to its earlier entry. Different names can
 * share one color, such as Fuchsia and Magenta, or Aqua and Cyan.
 */
using System;
using UnityEngine;

namespace solritor
{
    /// <summary>
    /// 颜色工具
    /// </summary>
    public class FontColor
    {
        /// <summary>
        /// 颜色信息
        /// </summary>
        private struct ColorInfo
        {
            /// <summary>
            /// The key compared by GetColorByName, ignoring case. Uniqueness is not enforced, and
            /// only the first entry with a given name can ever be returned.
            /// </summary>
            public string name;
            /// <summary>
            /// Components are in the 0 to 1 range used by Unity's Color, not 0 to 255. For example,
            /// DarkRed stores 0.545 for red, which is about 139 of 255.
            /// </summary>
            public Color color;

            /// <summary>
            /// 构造函
            /// </summary>
            public ColorInfo(string _name, Color _color)
            {
                // A struct constructor has to assign every field before it returns, so both are
                // set here even though they are plain copies of the arguments.
                name = _name;
                color = _color;
            }
        }

        /// <summary>
        /// 名称查颜色的清单列表
        /// </summary>
        private static ColorInfo[] g_colorInfoList =
            new ColorInfo[]{
            new ColorInfo("IndianRed", new Color(0.804f, 0.361f, 0.361f)),
            new ColorInfo("LightCoral", new Color(0.941f, 0.502f, 0.502f)),
            new ColorInfo("Salmon", new Color(0.980f, 0.502f, 0.447f)),
            new ColorInfo("DarkSalmon", new Color(0.914f, 0.588f, 0.478f)),
            new ColorInfo("LightSalmon", new Color(1.000f, 0.627f, 0.478f)),
            new ColorInfo("Crimson", new Color(0.863f, 0.078f, 0.235f)),
            new ColorInfo("Red", new Color(1.000f, 0.000f, 0.000f)),
            new ColorInfo("FireBrick", new Color(0.698f, 0.133f, 0.133f)),
            new ColorInfo("DarkRed", new Color(0.545f, 0.000f, 0.000f)),
            new ColorInfo("Pink", new Color(1.000f, 0.753f, 0.796f)),
            new ColorInfo("LightPink", new Color(1.000f, 0.714f, 0.757f)),
            new ColorInfo("HotPink", new Color(1.000f, 0.412f, 0.706f)),
            new ColorInfo("DeepPink", new Color(1.000f, 0.078f, 0.576f)),
            new ColorInfo("MediumVioletRed", new Color(0.780f, 0.082f, 0.522f)),
            new ColorInfo("PaleVioletRed", new Color(0.859f, 0.439f, 0.576f)),
            new ColorInfo("LightSalmon", new Color(1.000f, 0.627f, 0.478f)),
            new ColorInfo("Coral", new Color(1.000f, 0.498f, 0.314f)),
            new ColorInfo("Tomato", new Color(1.000f, 0.388f, 0.278f)),
            new ColorInfo("OrangeRed", new Color(1.000f, 0.271f, 0.000f)),
            new ColorInfo("DarkOrange", new Color(1.000f, 0.549f, 0.000f)),
            new ColorInfo("Orange", new Color(1.000f, 0.647f, 0.000f)),
            new ColorInfo("Gold", new Color(1.000f, 0.843f, 0.000f)),
            new ColorInfo("Yellow", new Color(1.000f, 1.000f, 0.000f)),
            new ColorInfo("LightYellow", new Color(1.000f, 1.000f, 0.878f)),
            new ColorInfo("LemonChiffon", new Color(1.000f, 0.980f, 0.804f)),
            new ColorInfo("LightGoldenrodYellow", new Color(0.980f, 0.980f, 0.824f)),
            new ColorInfo("PapayaWhip", new Color(1.000f, 0.937f, 0.835f)),
            new ColorInfo("Moccasin", new Color(1.000f, 0.894f, 0.710f)),
            new ColorInfo("PeachPuff", new Color(1.000f, 0.855f, 0.725f)),
            new ColorInfo("PaleGoldenrod", new Color(0.933f, 0.910f, 0.667f)),
            new ColorInfo("Khaki", new Color(0.941f, 0.902f, 0.549f)),
            new ColorInfo("DarkKhaki", new Color(0.741f, 0.718f, 0.420f)),
            new ColorInfo("Lavender", new Color(0.902f, 0.902f, 0.980f)),
            new ColorInfo("Thistle", new Color(0.847f, 0.749f, 0.847f)),
            new ColorInfo("Plum", new Color(0.867f, 0.627f, 0.867f)),
            new ColorInfo("Violet", new Color(0.933f, 0.510f, 0.933f)),
            new ColorInfo("Orchid", new Color(0.855f, 0.439f, 0.839f)),
            new ColorInfo("Fuchsia", new Color(1.000f, 0.000f, 1.000f)),
            new ColorInfo("Magenta", new Color(1.000f, 0.000f, 1.000f)),
            new ColorInfo("MediumOrchid", new Color(0.729f, 0.333f, 0.827f)),
            new ColorInfo("MediumPurple", new Color(0.576f, 0.439f, 0.859f)),
            new ColorInfo("Amethyst", new Color(0.600f, 0.400f, 0.800f)),
            new ColorInfo("BlueViolet", new Color(0.541f, 0.169f, 0.886f)),
            new ColorInfo("DarkViolet", new Color(0.580f, 0.000f, 0.827f)),
            new ColorInfo("DarkOrchid", new Color(0.600f, 0.196f, 0.800f)),
            new ColorInfo("DarkMagenta", new Color(0.545f, 0.000f, 0.545f)),
            new ColorInfo("Purple", new Color(0.502f, 0.000f, 0.502f)),
            new ColorInfo("Indigo", new Color(0.294f, 0.000f, 0.510f)),
            new ColorInfo("SlateBlue", new Color(0.416f, 0.353f, 0.804f)),
            new ColorInfo("DarkSlateBlue", new Color(0.282f, 0.239f, 0.545f)),
            new ColorInfo("MediumSlateBlue", new Color(0.482f, 0.408f, 0.933f)),
            new ColorInfo("GreenYellow", new Color(0.678f, 1.000f, 0.184f)),
            new ColorInfo("Chartreuse", new Color(0.498f, 1.000f, 0.000f)),
            new ColorInfo("LawnGreen", new Color(0.486f, 0.988f, 0.000f)),
            new ColorInfo("Lime", new Color(0.000f, 1.000f, 0.000f)),
            new ColorInfo("LimeGreen", new Color(0.196f, 0.804f, 0.196f)),
            new ColorInfo("PaleGreen", new Color(0.596f, 0.984f, 0.596f)),
            new ColorInfo("LightGreen", new Color(0.565f, 0.933f, 0.565f)),
            new ColorInfo("MediumSpringGreen", new Color(0.000f, 0.980f, 0.604f)),
            new ColorInfo("SpringGreen", new Color(0.000f, 1.000f, 0.498f)),
            new ColorInfo("MediumSeaGreen", new Color(0.235f, 0.702f, 0.443f)),
            new ColorInfo("SeaGreen", new Color(0.180f, 0.545f, 0.341f)),
            new ColorInfo("ForestGreen", new Color(0.133f, 0.545f, 0.133f)),
            new ColorInfo("Green", new Color(0.000f, 0.502f, 0.000f)),
            new ColorInfo("DarkGreen", new Color(0.000f, 0.392f, 0.000f)),
            new ColorInfo("YellowGreen", new Color(0.604f, 0.804f, 0.196f)),
            new ColorInfo("OliveDrab", new Color(0.420f, 0.557f, 0.137f)),
            new ColorInfo("Olive", new Color(0.502f, 0.502f, 0.000f)),
            new ColorInfo("DarkOliveGreen", new Color(0.333f, 0.420f, 0.184f)),
            new ColorInfo("MediumAquamarine", new Color(0.400f, 0.804f, 0.667f)),
            new ColorInfo("DarkSeaGreen", new Color(0.561f, 0.737f, 0.561f)),
            new ColorInfo("LightSeaGreen", new Color(0.125f, 0.698f, 0.667f)),
            new ColorInfo("DarkCyan", new Color(0.000f, 0.545f, 0.545f)),
            new ColorInfo("Teal", new Color(0.000f, 0.502f, 0.502f)),
            new ColorInfo("Aqua", new Color(0.000f, 1.000f, 1.000f)),
            new ColorInfo("Cyan", new Color(0.000f, 1.000f, 1.000f)),
            new ColorInfo("LightCyan", new Color(0.878f, 1.000f, 1.000f)),
            new ColorInfo("PaleTurquoise", new Color(0.686f, 0.933f, 0.933f)),
            new ColorInfo("Aquamarine", new Color(0.498f, 1.000f, 0.831f)),
            new ColorInfo("Turquoise", new Color(0.251f, 0.878f, 0.816f)),
            new ColorInfo("MediumTurquoise", new Color(0.282f, 0.820f, 0.800f)),
            new ColorInfo("DarkTurquoise", new Color(0.000f, 0.808f, 0.820f)),
            new ColorInfo("CadetBlue", new Color(0.373f, 0.620f, 0.627f)),
            new ColorInfo("SteelBlue", new Color(0.275f, 0.510f, 0.706f)),
            new ColorInfo("LightSteelBlue", new Color(0.690f, 0.769f, 0.871f)),
            new ColorInfo("PowderBlue", new Color(0.690f, 0.878f, 0.902f)),
            new ColorInfo("LightBlue", new Color(0.678f, 0.847f, 0.902f)),
            new ColorInfo("SkyBlue", new Color(0.529f, 0.808f, 0.922f)),
            new ColorInfo("LightSkyBlue", new Color(0.529f, 0.808f, 0.980f)),
            new ColorInfo("DeepSkyBlue", new Color(0.000f, 0.749f, 1.000f)),
            new ColorInfo("DodgerBlue", new Color(0.118f, 0.565f, 1.000f)),
            new ColorInfo("CornflowerBlue", new Color(0.392f, 0.584f, 0.929f)),
            new ColorInfo("MediumSlateBlue", new Color(0.482f, 0.408f, 0.933f)),
            new ColorInfo("RoyalBlue", new Color(0.255f, 0.412f, 0.882f)),
            new ColorInfo("Blue", new Color(0.000f, 0.000f, 1.000f)),
            new ColorInfo("MediumBlue", new Color(0.000f, 0.000f, 0.804f)),
            new ColorInfo("DarkBlue", new Color(0.000f, 0.000f, 0.545f)),
            new ColorInfo("Navy", new Color(0.000f, 0.000f, 0.502f)),
            new ColorInfo("MidnightBlue", new Color(0.098f, 0.098f, 0.439f)),
            new ColorInfo("Cornsilk", new Color(1.000f, 0.973f, 0.863f)),
            new ColorInfo("BlanchedAlmond", new Color(1.000f, 0.922f, 0.804f)),
            new ColorInfo("Bisque", new Color(1.000f, 0.894f, 0.769f)),
            new ColorInfo("NavajoWhite", new Color(1.000f, 0.871f, 0.678f)),
            new ColorInfo("Wheat", new Color(0.961f, 0.871f, 0.702f)),
            new ColorInfo("BurlyWood", new Color(0.871f, 0.722f, 0.529f)),
            new ColorInfo("Tan", new Color(0.824f, 0.706f, 0.549f)),
            new ColorInfo("RosyBrown", new Color(0.737f, 0.561f, 0.561f)),
            new ColorInfo("SandyBrown", new Color(0.957f, 0.643f, 0.376f)),
            new ColorInfo("Goldenrod", new Color(0.855f, 0.647f, 0.125f)),
            new ColorInfo("DarkGoldenrod", new Color(0.722f, 0.525f, 0.043f)),
            new ColorInfo("Peru", new Color(0.804f, 0.522f, 0.247f)),
            new ColorInfo("Chocolate", new Color(0.824f, 0.412f, 0.118f)),
            new ColorInfo("SaddleBrown", new Color(0.545f, 0.271f, 0.075f)),
            new ColorInfo("Sienna", new Color(0.627f, 0.322f, 0.176f)),
            new ColorInfo("Brown", new Color(0.647f, 0.165f, 0.165f)),
            new ColorInfo("Maroon", new Color(0.502f, 0.000f, 0.000f)),
            new ColorInfo("White", new Color(1.000f, 1.000f, 1.000f)),
            new ColorInfo("Snow", new Color(1.000f, 0.980f, 0.980f)),
            new ColorInfo("Honeydew", new Color(0.941f, 1.000f, 0.941f)),
            new ColorInfo("MintCream", new Color(0.961f, 1.000f, 0.980f)),
            new ColorInfo("Azure", new Color(0.941f, 1.000f, 1.000f)),
            new ColorInfo("AliceBlue", new Color(0.941f, 0.973f, 1.000f)),
            new ColorInfo("GhostWhite", new Color(0.973f, 0.973f, 1.000f)),
            new ColorInfo("WhiteSmoke", new Color(0.961f, 0.961f, 0.961f)),
            new ColorInfo("Seashell", new Color(1.000f, 0.961f, 0.933f)),
            new ColorInfo("Beige", new Color(0.961f, 0.961f, 0.863f)),
            new ColorInfo("OldLace", new Color(0.992f, 0.961f, 0.902f)),
            new ColorInfo("FloralWhite", new Color(1.000f, 0.980f, 0.941f)),
            new ColorInfo("Ivory", new Color(1.000f, 1.000f, 0.941f)),
            new ColorInfo("AntiqueWhite", new Color(0.980f, 0.922f, 0.843f)),
            new ColorInfo("Linen", new Color(0.980f, 0.941f, 0.902f)),
            new ColorInfo("LavenderBlush", new Color(1.000f, 0.941f, 0.961f)),
            new ColorInfo("MistyRose", new Color(1.000f, 0.894f, 0.882f)),
            new ColorInfo("Gainsboro", new Color(0.863f, 0.863f, 0.863f)),
            new ColorInfo("LightGrey", new Color(0.827f, 0.827f, 0.827f)),
            new ColorInfo("Silver", new Color(0.753f, 0.753f, 0.753f)),
            new ColorInfo("DarkGray", new Color(0.663f, 0.663f, 0.663f)),
            new ColorInfo("Gray", new Color(0.502f, 0.502f, 0.502f)),
            new ColorInfo("DimGray", new Color(0.412f, 0.412f, 0.412f)),
            new ColorInfo("LightSlateGray", new Color(0.467f, 0.533f, 0.600f)),
            new ColorInfo("SlateGray", new Color(0.439f, 0.502f, 0.565f)),
            new ColorInfo("DarkSlateGray", new Color(0.184f, 0.310f, 0.310f)),
            new ColorInfo("Black", new Color(0.000f, 0.000f, 0.000f)),

            new ColorInfo("Transparency", new Color(1.0f, 1.0f, 1.0f, 0f))
        };

        /// <summary>
        /// 通过颜色名查找颜色
        /// </summary>
        public static Color GetColorByName(string name)
        {
            // The default result when nothing matches. An unknown name therefore returns exactly
            // the same value as "White" (1,1,1,1), so callers cannot tell a typo from a real
            // white. Only "Transparency" differs from it, and only in alpha.
            Color retColor = Color.white;
            // The table is never modified after initialization, so its length is read once and the
            // loop runs over every entry in order.
            int nCount = g_colorInfoList.Length;
            for (int i = 0; i < nCount; ++i)
            {
                // The ordinal case-insensitive comparison means "darkred", "DARKRED" and "DarkRed"
                // all match the same entry, without any culture-specific casing rules. The static
                // string.Equals overload takes a null name without throwing; no table name is
                // null, so a null name matches nothing and falls through to white. Names are not
                // trimmed, so " Red" with a leading space does not match.
                if (string.Equals(g_colorInfoList[i].name, name, StringComparison.OrdinalIgnoreCase))
                {
                    // Color is a struct, so the caller receives a copy, and changing the returned
                    // value cannot alter the table entry.
                    retColor = g_colorInfoList[i].color;
                    // Stopping at the first match is what makes earlier duplicates win. For
                    // example, "lightsalmon" returns the entry in the reds group and never reaches
                    // the second "LightSalmon" further down.
                    break;
                }
            }
            // Each lookup costs up to one comparison per table entry. Names near the end, such as
            // "Black" or "Transparency", and any unknown name take the longest, because the whole
            // table is scanned before returning.
            return retColor;
        }
    }
}
