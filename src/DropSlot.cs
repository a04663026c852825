/*
 * Distinguishes drop slots for non-overkill and overkill defeats; Num is the slot count, 2.
 */
using UnityEngine;

public enum DropSlot
{
	NotOverKill,
	OverKill,
	Num,
}
