/*
 * Fixed limits for per-enemy arrays; DropMax is Num 2 times 2, giving 4 drop entries.
 */
using UnityEngine;

public enum EnemyConst
{
	SkillMax = 4,
	DropMax = (int)DropSlot.Num * 2,
	ResistanceMax = 12,
	WeaknessMax = 12,
}
