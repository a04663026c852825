namespace solritor
{
	// ノードタイプ（.uss UNOD の s8 コード: Invalid=-1, Normal=0, Prefab=1）.
	// Invalid は表示を持たない節点（親 Transform のみ）.
	public enum SpriteNodeType
	{
		Invalid = -1,
		Normal = 0,
		Prefab = 1,
	}

	// アトリビュートの種類（.uss の s32 コード）. 値 n は Sprite.AttrFlag のビット n と一致させる.
	public enum SpriteAttributeKind
	{
		Cell = 0, PosX, PosY, PosZ, RotX, RotY, RotZ, SclX, SclY, Alpha,
		Prio, FlipH, FlipV, Hide, Color, Vertex, PivotX, PivotY, AnchorX, AnchorY,
		SizeX, SizeY, ImgFlipH, ImgFlipV, UvTX, UvTY, UvRZ, UvSX, UvSY, BoundR,
		User = 30,
		Invalid = 31,
	}

	// 補間タイプ（.uss の s32 コード: Linear=0, Hermite=1, Bezier=2, Step=3）.
	// Hermite と Bezier のキーだけがカーブ（4×f32）を持つ.
	public enum SpriteInterpolationType
	{
		Invalid = -1,
		Linear = 0,
		Hermite = 1,
		Bezier = 2,
		Step = 3,
	}

	// カラーブレンドタイプ（マテリアルスロット 1..4 の順）.
	public enum SpriteBlendType
	{
		Mix = 0,
		Mul = 1,
		Add = 2,
		Sub = 3,
	}

	// 値の型（.uss の s32 コード: String=0, Int=1, Float=2, Bool=3, Hash=4, Array=5）.
	public enum SpriteValueType
	{
		String = 0,
		Int = 1,
		Float = 2,
		Bool = 3,
		Hash = 4,
		Array = 5,
	}

	// Sprite(int layer) に渡す既定値（通常のレイヤー 0）.
	public static class BlendMode
	{
		public const int NORMAL = 0;
	}
}

// End of file.
