/*
 * Stores one animation key value as an object tagged with its kind, which may be a scalar, a
 * string, or a hash or array that nests further values. Clone recurses so the copy shares no
 * containers, and the getters read the value leniently instead of throwing on the wrong kind.
 */
namespace solritor
{
	// ハッシュ値の要素.
	public class SpriteHashElem
	{
		public string Key {get; set;}
		public SpriteValue Value {get; set;}
	}

	// スプライトアニメーションキーの値.
	public class SpriteValue
	{
		private SpriteValueType type_;
		/// <summary>
		/// Only the constructors set type_, each with a matching value_, so the casts in
		/// GetValueFloat fit; Clone keeps the kind when it swaps in copied containers.
		/// </summary>
		private object value_;	// string, int, float, bool, SpriteHashElem[] または SpriteValue[].

		public SpriteValue(string value) { type_ = SpriteValueType.String; value_ = value; }
		public SpriteValue(int value) { type_ = SpriteValueType.Int; value_ = value; }
		public SpriteValue(float value) { type_ = SpriteValueType.Float; value_ = value; }
		public SpriteValue(bool value) { type_ = SpriteValueType.Bool; value_ = value; }
		public SpriteValue(SpriteHashElem[] value) { type_ = SpriteValueType.Hash; value_ = value; }
		public SpriteValue(SpriteValue[] value) { type_ = SpriteValueType.Array; value_ = value; }

		public void PreDestroy()
		{
			// After this, the string and hash getters give null.
			value_ = null;
		}

		// 複製を生成（ハッシュ・配列は要素ごとに複製）.
		public SpriteValue Clone()
		{
			// Strings and boxed scalars stay shared with the original, since they cannot be
			// changed in place.
			SpriteValue vvalue = (SpriteValue)MemberwiseClone();
			SpriteHashElem[] hash = value_ as SpriteHashElem[];
			if (hash != null) {
				SpriteHashElem[] dst = new SpriteHashElem[hash.Length];
				for (int i = 0; i < hash.Length; i++) {
					dst[i] = new SpriteHashElem();
					dst[i].Key = hash[i].Key;
					// A null element value stays null instead of being cloned.
					dst[i].Value = (hash[i].Value != null) ? hash[i].Value.Clone() : null;
				}
				vvalue.value_ = dst;
			}
			SpriteValue[] array = value_ as SpriteValue[];
			if (array != null) {
				SpriteValue[] dst = new SpriteValue[array.Length];
				for (int i = 0; i < array.Length; i++) {
					dst[i] = (array[i] != null) ? array[i].Clone() : null;
				}
				vvalue.value_ = dst;
			}
			return vvalue;
		}

		// 数値として取得（Int・Float はその値, Bool は 1/0, その他は 0）.
		public float GetValueFloat()
		{
			switch (type_) {
			case SpriteValueType.Int:	return (float)(int)value_;
			case SpriteValueType.Float:	return (float)value_;
			// For example, true reads as 1.0, and String, Hash and Array values read as 0.
			case SpriteValueType.Bool:	return (bool)value_ ? 1.0f : 0.0f;
			default:					return 0.0f;
			}
		}

		// 文字列として取得（String 以外は null）.
		public string GetValueString()
		{
			return value_ as string;
		}

		// ハッシュとして取得（Hash 以外は null）.
		public SpriteHashElem[] GetHashValue()
		{
			return value_ as SpriteHashElem[];
		}
	}
}

// End of file.
