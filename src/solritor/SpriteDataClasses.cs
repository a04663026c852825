/*
 * Defines a tree of sprite animation data: SpriteAnim owns SpriteAnimNode entries, each node owns
 * SpriteAnimAttr entries, each attribute owns SpriteAnimKey entries, and each key may own a
 * SpriteCurve and a SpriteValue. SpriteCell stands apart and holds a position, a size, a pivot and
 * a rotation flag. Clone walks the tree top-down and builds a deep copy level by level, with its
 * loops bounded by the stored counts nodeNum_, attrNum_ and keyNum_. PreDestroy walks the same
 * tree, releasing children from last to first by array length and then dropping the references.
 */
using UnityEngine;

namespace solritor
{
	/// <summary>
	/// Every field is a value type, so the field assignments in Clone give a copy that shares
	/// nothing with the source.
	/// </summary>
	public class SpriteCell
	{
		private Vector2 pos_;
		private Vector2 size_;
		private Vector2 pivot_;
		private bool isRotated_;

		public SpriteCell()
		{
			pos_ = Vector2.zero;
			size_ = Vector2.zero;
			pivot_ = Vector2.zero;
			isRotated_ = false;
		}
		public void PreDestroy() {}

		public SpriteCell Clone()
		{
			SpriteCell vcell = new SpriteCell();
			Debug.Assert(vcell != null);
			vcell.pos_ = pos_;
			vcell.size_ = size_;
			vcell.pivot_ = pivot_;
			vcell.isRotated_ = isRotated_;
			return vcell;
		}


		// プロパティ.
		public Vector2 Pos {get{return pos_;} set{pos_ = value;}}
		public Vector2 Size {get{return size_;} set{size_ = value;}}
		public Vector2 Pivot {get{return pivot_;} set{pivot_ = value;}}
		public bool IsRotated {get{return isRotated_;} set{isRotated_ = value;}}
	}


	// スプライトアニメーション.
	public class SpriteAnim
	{
		private int frameCount_;		// フレーム数（個別ノードで変化しないスプライト単位で保持）.
		private Vector2 canvasSize_;	// Canvasサイズ（パーツ単位から移動）.
		private Vector2 pivot_;			// Pivot（個別ノードで変化しないスプライト単位で保持）.
		private string name_;			// アニメーション名.
		/// <summary>
		/// Clone relies on this count rather than on animNodes_.Length: it reads exactly nodeNum_
		/// entries, so the array must hold at least that many non-null nodes.
		/// </summary>
		public int nodeNum_;
		public SpriteAnimNode[] animNodes_;

		public SpriteAnim()
		{
			frameCount_ = 0;
			canvasSize_ = Vector2.zero;
			pivot_ = Vector2.zero;
			name_ = null;
			nodeNum_ = 0;
			animNodes_ = null;
		}

		/// <summary>
		/// Releases nodes from the last index down to 0, letting each node free its attributes
		/// before its slot is cleared. Null slots are skipped, and a second call only clears name_
		/// again because animNodes_ is already null.
		/// </summary>
		public void PreDestroy()
		{
			name_ = null;

			if (animNodes_ != null) {
				for (int i = animNodes_.Length - 1; i >= 0; i--) {
					if (animNodes_[i] != null) {
						animNodes_[i].PreDestroy();
						animNodes_[i] = null;
					}
				}
				animNodes_ = null;
			}
		}

		/// <summary>
		/// Makes a deep copy: scalar fields are copied directly and each node is cloned in turn.
		/// Name must be non-null here, because string.Copy throws ArgumentNullException on null.
		/// </summary>
		public SpriteAnim Clone()
		{
			SpriteAnim vanim = new SpriteAnim();
			Debug.Assert(vanim != null);

			vanim.frameCount_ = frameCount_;
			vanim.canvasSize_ = canvasSize_;
			vanim.pivot_ = pivot_;
			vanim.name_ = string.Copy(name_);

			vanim.nodeNum_ = nodeNum_;
			// A count of 0 gives an empty array rather than null, so the clone always has a usable
			// AnimNodes array.
			vanim.animNodes_ = new SpriteAnimNode[nodeNum_];
			Debug.Assert(vanim.animNodes_ != null);
			for (int i = 0; i < nodeNum_; i++) {
				vanim.animNodes_[i] = animNodes_[i].Clone();
			}

			return vanim;
		}


		// プロパティ.
		public int FrameCount {get{return frameCount_;} set{frameCount_ = value;}}
		public Vector2 CanvasSize {get{return canvasSize_;} set{canvasSize_ = value;}}
		public Vector2 Pivot {get{return pivot_;} set{pivot_ = value;}}
		public string Name {get{return name_;} set{name_ = value;}}
		public int NodeNum {get{return nodeNum_;} set{nodeNum_ = value;}}
		public SpriteAnimNode[] AnimNodes {get{return animNodes_;} set{animNodes_ = value;}}
	}


	// スプライトアニメーションノード.
	public class SpriteAnimNode
	{
		public int nodeIndex_;				// ノードindex.
		public int attrNum_;				// アトリビュート数.
		public SpriteAnimAttr[] animAttrs_;	// アニメーションアトリビュート群（非圧縮形式・ローカル属性用）.
		public int[] attrKindToListIndexes_;// 高速アクセス用変換テーブル（属性タイプからリスト番号へ変換する）.

		public SpriteAnimNode()
		{
			nodeIndex_ = 0;
			attrNum_ = 0;
			animAttrs_ = null;
			attrKindToListIndexes_ = null;
		}

		/// <summary>
		/// Releases attributes from last to first, then drops the lookup table, which holds plain
		/// ints and only needs its reference cleared.
		/// </summary>
		public void PreDestroy()
		{
			if (animAttrs_ != null) {
				for (int i = animAttrs_.Length - 1; i >= 0; i--) {
					if (animAttrs_[i] != null) {
						animAttrs_[i].PreDestroy();
						animAttrs_[i] = null;
					}
				}
				animAttrs_ = null;
			}
			attrKindToListIndexes_ = null;
		}

		public SpriteAnimNode Clone()
		{
			SpriteAnimNode vnode = new SpriteAnimNode();
			Debug.Assert(vnode != null);

			vnode.nodeIndex_ = nodeIndex_;
			vnode.attrNum_ = attrNum_;
			// As in SpriteAnim.Clone, attrNum_ bounds the copy, so the first attrNum_ entries of
			// animAttrs_ must be non-null.
			vnode.animAttrs_ = new SpriteAnimAttr[attrNum_];
			Debug.Assert(vnode.animAttrs_ != null);
			for (int i = 0; i < attrNum_; i++) {
				vnode.animAttrs_[i] = animAttrs_[i].Clone();
			}
			// The copied table always has 31 entries, whatever the source length. The source table
			// must therefore be non-null and hold at least 31 elements, or the loop throws.
			vnode.attrKindToListIndexes_ = new int[31];
			Debug.Assert(vnode.attrKindToListIndexes_ != null);
			for (int i = 0; i < 31; i++) {
				vnode.attrKindToListIndexes_[i] = attrKindToListIndexes_[i];
			}

			return vnode;
		}


		// プロパティ.
		public int NodeIndex {get{return nodeIndex_;} set{nodeIndex_ = value;}}
		public int AttrNum {get{return attrNum_;} set{attrNum_ = value;}}
		public SpriteAnimAttr[] AnimAttrs {get{return animAttrs_;} set{animAttrs_ = value;}}
		public int[] AttrKindToListIndexes {get{return attrKindToListIndexes_;} set{attrKindToListIndexes_ = value;}}
	}


	// スプライトアニメーションアトリビュート.
	public class SpriteAnimAttr
	{
		private SpriteAttributeKind attrKind_;	// アトリビュートタイプ.
		private int keyNum_;					// キー数.
		private SpriteAnimKey[] animKeys_;		// キー群.

		public SpriteAnimAttr()
		{
			// Invalid marks an attribute whose kind has not been assigned yet.
			attrKind_ = SpriteAttributeKind.Invalid;
			keyNum_ = 0;
			animKeys_ = null;
		}

		public void PreDestroy()
		{
			if (animKeys_ != null) {
				for (int i = animKeys_.Length - 1; i >= 0; i--) {
					if (animKeys_[i] != null) {
						animKeys_[i].PreDestroy();
						animKeys_[i] = null;
					}
				}
				animKeys_ = null;
			}
		}

		public SpriteAnimAttr Clone()
		{
			SpriteAnimAttr vattr = new SpriteAnimAttr();
			Debug.Assert(vattr != null);

			vattr.attrKind_ = attrKind_;
			vattr.keyNum_ = keyNum_;
			// keyNum_ sizes the new key array and bounds the loop, so KeyNum and AnimKeys must be
			// kept in step. A keyNum_ of 0 gives an empty array.
			vattr.animKeys_ = new SpriteAnimKey[keyNum_];
			Debug.Assert(vattr.animKeys_ != null);
			for (int i = 0; i < keyNum_; i++) {
				vattr.animKeys_[i] = animKeys_[i].Clone();
			}

			return vattr;
		}


		// プロパティ.
		public SpriteAttributeKind AttrKind {get{return attrKind_;} set{attrKind_ = value;}}
		public int KeyNum {get{return keyNum_;} set{keyNum_ = value;}}
		public SpriteAnimKey[] AnimKeys {get{return animKeys_;} set{animKeys_ = value;}}
	}


	// スプライトアニメーションキー.
	public class SpriteAnimKey
	{
		private int time_;								// 時間.
		private SpriteInterpolationType interpType_;	// 補間タイプ.
		private SpriteCurve curve_;						// カーブ.
		private SpriteValue value_;						// 値.

		public SpriteAnimKey()
		{
			time_ = 0;
			interpType_ = SpriteInterpolationType.Invalid;
			curve_ = null;
			value_ = null;
		}

		/// <summary>
		/// Curve and value are each released only if present, so a key with either one unset can
		/// still be destroyed.
		/// </summary>
		public void PreDestroy()
		{
			if (curve_ != null) {
				curve_.PreDestroy();
				curve_ = null;
			}
			if (value_ != null) {
				value_.PreDestroy();
				value_ = null;
			}
		}

		public SpriteAnimKey Clone()
		{
			SpriteAnimKey vanim = new SpriteAnimKey();
			Debug.Assert(vanim != null);

			vanim.time_ = time_;
			vanim.interpType_ = interpType_;
			// A null curve or value stays null in the copy instead of being cloned, so keys
			// without a curve survive Clone.
			vanim.curve_ = (curve_ != null) ? curve_.Clone() : null;
			vanim.value_ = (value_ != null) ? value_.Clone() : null;

			return vanim;
		}


		// プロパティ.
		public int Time {get{return time_;} set{time_ = value;}}
		public SpriteInterpolationType InterpType {get{return interpType_;} set{interpType_ = value;}}
		public SpriteCurve Curve {get{return curve_;} set{curve_ = value;}}
		public SpriteValue Value {get{return value_;} set{value_ = value;}}
	}


	// スプライトカーブ.
	public class SpriteCurve
	{
		private float startTime_;		// Float全精度とintで表現したフレーム時間の差分を吸収する為.
		private float startValue_;
		private float endTime_;
		private float endValue_;
		private float startKeyTime_;
		private float endKeyTime_;

		public SpriteCurve()
		{
			startTime_ = 0.0f;
			startValue_ = 0.0f;
			endTime_ = 0.0f;
			endValue_ = 0.0f;
			startKeyTime_ = 0.0f;
			endKeyTime_ = 0.0f;
		}

		public void PreDestroy() {}

		/// <summary>
		/// All six fields are floats, so this field-by-field copy is a complete, independent
		/// duplicate.
		/// </summary>
		public SpriteCurve Clone()
		{
			SpriteCurve curve = new SpriteCurve();
			Debug.Assert(curve != null);
			curve.startTime_ = startTime_;
			curve.startValue_ = startValue_;
			curve.endTime_ = endTime_;
			curve.endValue_ = endValue_;
			curve.startKeyTime_ = startKeyTime_;
			curve.endKeyTime_ = endKeyTime_;
			return curve;
		}


		// プロパティ.
		public float StartTime {get{return startTime_;} set{startTime_ = value;}}
		public float StartValue {get{return startValue_;} set{startValue_ = value;}}
		public float EndTime {get{return endTime_;} set{endTime_ = value;}}
		public float EndValue {get{return endValue_;} set{endValue_ = value;}}
		public float StartKeyTime {get{return startKeyTime_;} set{startKeyTime_ = value;}}
		public float EndKeyTime {get{return endKeyTime_;} set{endKeyTime_ = value;}}
	}
}

// End of file.
