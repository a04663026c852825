/*
 * Holds a position, rotation and scale triple for sprite animation; Clone builds a fresh instance
 * and fills it through CopyFrom.
 */
using UnityEngine;

namespace solritor
{
	// スプライトアニメーション値.
	public class SpriteAnimValue
	{
		public Vector3 pos_;
		public Vector3 rot_;
		public Vector3 scale_;

		public SpriteAnimValue()
		{
			pos_ = Vector3.zero;
			rot_ = Vector3.zero;
			// Scale starts at one, not zero, so a fresh value applies no scaling.
			scale_ = Vector3.one;
		}
		public void PreDestroy() {}

		// 複製を生成.
		public SpriteAnimValue Clone()
		{
			SpriteAnimValue vvalue = new SpriteAnimValue();
			Debug.Assert(vvalue != null);
			vvalue.CopyFrom(this);
			return vvalue;
		}
		public void CopyFrom(SpriteAnimValue src)
		{
			pos_ = src.pos_;
			rot_ = src.rot_;
			scale_ = src.scale_;
		}


		// プロパティ.
		public Vector3 Pos {get{return pos_;} set{pos_ = value;}}
		public Vector3 Rot {get{return rot_;} set{rot_ = value;}}
		public Vector3 Scale {get{return scale_;} set{scale_ = value;}}
	}
}

// End of file.
