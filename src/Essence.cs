/*
 * Light and Dark essences, with None at zero as the default value.
 */
using UnityEngine;

public enum Essence
{
	None = 0,
	Light = 1,
	Dark = 2,
}
