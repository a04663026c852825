/*
 * Numeric bounds for each adjustable avatar part, plus the list of part kinds. AFLDef gives a Min
 * and Max for every part. Parts chosen from a set also get Num, the count of choices, and parts
 * set on a scale also get Med, their midpoint. AFLPartsType lists the same parts in the same
 * order.
 */
using UnityEngine;

/// <summary>
/// AFLのデフォルトのパラメータ
/// </summary>
public enum AFLDef
{
	/// <summary>
	/// Many members share a value, such as 0 or 10, so turning a number back into a name is
	/// ambiguous; use these members only as numbers.
	/// </summary>
	FacelineType_Min = 0,
	FacelineType_Max = 5,
	/// <summary>
	/// Num counts both ends, so 5 - 0 + 1 gives six face shapes.
	/// </summary>
	FacelineType_Num = FacelineType_Max - FacelineType_Min + 1,
	/// <summary>
	/// The color ranges define no Num or Med.
	/// </summary>
	FacelineColor_Min = 0,
	FacelineColor_Max = 7,
	HairType_Min = 0,
	HairType_Max = 31,
	HairType_Num = HairType_Max - HairType_Min + 1,
	HairColor_Min = 0,
	HairColor_Max = 7,
	EyebrowType_Min = 0,
	EyebrowType_Max = 11,
	EyebrowType_Num = EyebrowType_Max - EyebrowType_Min + 1,
	EyebrowScale_Min = 0,
	EyebrowScale_Max = 10,
	/// <summary>
	/// Integer division gives (0 + 10) / 2 = 5, the exact middle of the 11 steps.
	/// </summary>
	EyebrowScale_Med = (EyebrowScale_Min + EyebrowScale_Max) / 2,
	EyebrowRotate_Min = 0,
	EyebrowRotate_Max = 10,
	EyebrowRotate_Med = (EyebrowRotate_Min + EyebrowRotate_Max) / 2,
	EyebrowX_Min = 0,
	EyebrowX_Max = 10,
	EyebrowX_Med = (EyebrowX_Min + EyebrowX_Max) / 2,
	EyebrowY_Min = 0,
	EyebrowY_Max = 10,
	EyebrowY_Med = (EyebrowY_Min + EyebrowY_Max) / 2,
	EyeType_Min = 0,
	EyeType_Max = 19,
	EyeType_Num = EyeType_Max - EyeType_Min + 1,
	EyeScale_Min = 0,
	EyeScale_Max = 10,
	EyeScale_Med = (EyeScale_Min + EyeScale_Max) / 2,
	EyeRotate_Min = 0,
	EyeRotate_Max = 10,
	EyeRotate_Med = (EyeRotate_Min + EyeRotate_Max) / 2,
	EyeX_Min = 0,
	EyeX_Max = 10,
	EyeX_Med = (EyeX_Min + EyeX_Max) / 2,
	EyeY_Min = 0,
	EyeY_Max = 10,
	EyeY_Med = (EyeY_Min + EyeY_Max) / 2,
	NoseType_Min = 0,
	NoseType_Max = 13,
	NoseType_Num = NoseType_Max - NoseType_Min + 1,
	NoseScale_Min = 0,
	NoseScale_Max = 10,
	NoseScale_Med = (NoseScale_Min + NoseScale_Max) / 2,
	NoseY_Min = 0,
	NoseY_Max = 10,
	NoseY_Med = (NoseY_Min + NoseY_Max) / 2,
	MouthType_Min = 0,
	MouthType_Max = 19,
	MouthType_Num = MouthType_Max - MouthType_Min + 1,
	MouthScale_Min = 0,
	MouthScale_Max = 10,
	MouthScale_Med = (MouthScale_Min + MouthScale_Max) / 2,
	MouthY_Min = 0,
	MouthY_Max = 10,
	MouthY_Med = (MouthY_Min + MouthY_Max) / 2,
	BodyHeight_Min = 0,
	BodyHeight_Max = 127,
	/// <summary>
	/// (0 + 127) / 2 truncates 63.5 to 63, so with 128 possible values the midpoint sits one step
	/// below the true center.
	/// </summary>
	BodyHeight_Med = (BodyHeight_Min + BodyHeight_Max) / 2,
	BodyBuild_Min = 0,
	BodyBuild_Max = 127,
	BodyBuild_Med = (BodyBuild_Min + BodyBuild_Max) / 2,
	AccessoryType_Min = 0,
	AccessoryType_Max = 12,
	AccessoryType_Num = AccessoryType_Max - AccessoryType_Min + 1,
	Accessory_Max = 8,
}

/// <summary>
/// パーツの種類に対応するEnum
/// </summary>
public enum AFLPartsType
{
	/// <summary>
	/// Members are numbered 0 to 22, with Num at 23 as the count; AccessoryTypes corresponds to the
	/// AccessoryType range.
	/// </summary>
	FacelineType,
	FacelineColor,
	HairType,
	HairColor,
	EyebrowType,
	EyebrowScale,
	EyebrowRotate,
	EyebrowX,
	EyebrowY,
	EyeType,
	EyeScale,
	EyeRotate,
	EyeX,
	EyeY,
	NoseType,
	NoseScale,
	NoseY,
	MouthType,
	MouthScale,
	MouthY,
	BodyHeight,
	BodyBuild,
	AccessoryTypes,
	Num,
}
