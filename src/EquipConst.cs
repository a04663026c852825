/// <summary>
/// Limits each equipment item to four skill and four resistance entries.
/// </summary>
public enum EquipConst
{
	SkillMax = 4,
	ResistanceMax = 4,
}
