/*
 * Holds one character's appearance settings as plain integers: part types for the faceline, hair,
 * eyebrows, eyes, nose and mouth, two colors, position, rotation and scale values for the facial
 * parts, body height and build, and an ordered list of accessory types. Construction runs Init,
 * which zeroes every value and creates an empty accessory list. Clone builds a fresh instance and
 * fills it through CopyFrom, and IsParamEqual compares two instances field by field, including the
 * accessory list element by element in order. No value is range-checked here, so any int is stored
 * as given.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
	public class AFLFaceData
	{
		//-------------------------------
		#region メンバ変数
		//顔型
		private int facelineType_;
		//髪型
		private int hairType_;
		//眉
		private int eyebrowType_;
		//目
		private int eyeType_;
		//鼻
		private int noseType_;
		//口
		private int mouthType_;
		//顔色
		private int facelineColor_;
		//髪色
		private int hairColor_;
		//眉の横座標
		private int eyebrowX_;
		//眉の縦座標
		private int eyebrowY_;
		//眉の角度
		private int eyebrowRotate_;
		//眉の拡縮率
		private int eyebrowScale_;
		//目の横座標
		private int eyeX_;
		//目の縦座標
		private int eyeY_;
		//目の角度
		private int eyeRotate_;
		//目の拡縮率
		private int eyeScale_;
		//鼻の縦座標
		private int noseY_;
		//鼻の拡縮率(横のみ)
		private int noseScale_;
		//口の縦座標
		private int mouthY_;
		//口の拡縮率
		private int mouthScale_;
		//身長
		private int bodyHeight_;
		//体系
		private int bodyBuild_;
		//装飾品
		private List<int> accessoryTypes_;
		#endregion
		//-------------------------------
		#region プロパティ
		public int FacelineType
		{
			get
			{
				return facelineType_;
			}
			set
			{
				facelineType_ = value;
			}
		}
		public int HairType
		{
			get
			{
				return hairType_;
			}
			set
			{
				hairType_ = value;
			}
		}
		public int EyebrowType
		{
			get
			{
				return eyebrowType_;
			}
			set
			{
				eyebrowType_ = value;
			}
		}
		public int EyeType
		{
			get
			{
				return eyeType_;
			}
			set
			{
				eyeType_ = value;
			}
		}
		public int NoseType
		{
			get
			{
				return noseType_;
			}
			set
			{
				noseType_ = value;
			}
		}
		public int MouthType
		{
			get
			{
				return mouthType_;
			}
			set
			{
				mouthType_ = value;
			}
		}
		public int FacelineColor
		{
			get
			{
				return facelineColor_;
			}
			set
			{
				facelineColor_ = value;
			}
		}
		public int HairColor
		{
			get
			{
				return hairColor_;
			}
			set
			{
				hairColor_ = value;
			}
		}
		public int EyebrowX
		{
			get
			{
				return eyebrowX_;
			}
			set
			{
				eyebrowX_ = value;
			}
		}
		public int EyebrowY
		{
			get
			{
				return eyebrowY_;
			}
			set
			{
				eyebrowY_ = value;
			}
		}
		public int EyebrowRotate
		{
			get
			{
				return eyebrowRotate_;
			}
			set
			{
				eyebrowRotate_ = value;
			}
		}
		public int EyebrowScale
		{
			get
			{
				return eyebrowScale_;
			}
			set
			{
				eyebrowScale_ = value;
			}
		}
		public int EyeX
		{
			get
			{
				return eyeX_;
			}
			set
			{
				eyeX_ = value;
			}
		}
		public int EyeY
		{
			get
			{
				return eyeY_;
			}
			set
			{
				eyeY_ = value;
			}
		}
		public int EyeRotate
		{
			get
			{
				return eyeRotate_;
			}
			set
			{
				eyeRotate_ = value;
			}
		}
		public int EyeScale
		{
			get
			{
				return eyeScale_;
			}
			set
			{
				eyeScale_ = value;
			}
		}
		public int NoseY
		{
			get
			{
				return noseY_;
			}
			set
			{
				noseY_ = value;
			}
		}
		public int NoseScale
		{
			get
			{
				return noseScale_;
			}
			set
			{
				noseScale_ = value;
			}
		}
		public int MouthY
		{
			get
			{
				return mouthY_;
			}
			set
			{
				mouthY_ = value;
			}
		}
		public int MouthScale
		{
			get
			{
				return mouthScale_;
			}
			set
			{
				mouthScale_ = value;
			}
		}
		public int BodyHeight
		{
			get
			{
				return bodyHeight_;
			}
			set
			{
				bodyHeight_ = value;
			}
		}
		public int BodyBuild
		{
			get
			{
				return bodyBuild_;
			}
			set
			{
				bodyBuild_ = value;
			}
		}
		/// <summary>
		/// The getter hands out the live list, so adding to or removing from it changes this
		/// instance directly. The setter replaces the list reference itself rather than copying its
		/// elements.
		/// </summary>
		public List<int> AccessoryTypes
		{
			get
			{
				return accessoryTypes_;
			}
			set
			{
				accessoryTypes_ = value;
			}
		}
		#endregion

		//-------------------------------
		#region publicメンバ関数
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AFLFaceData()
		{
			// Init creates the accessory list, so every constructed instance starts with a
			// non-null empty list that CopyFrom and IsParamEqual read without further checks.
			Init();
		}
		/// <summary>
		/// 複製作成
		/// </summary>
		/// <returns></returns>
		public AFLFaceData Clone()
		{
			// The copy goes through CopyFrom, which fills the new instance's own accessory list
			// element by element. The clone therefore does not share its list with this instance,
			// and later edits to one list leave the other unchanged.
			var data = new AFLFaceData();
			solritor.Debug.Assert(data != null);

			//パラメータコピー
			data.CopyFrom(this);
			return data;
		}
		/// <summary>
		/// パラメータをコピーする
		/// </summary>
		/// <param name="faceData"></param>
		public void CopyFrom(AFLFaceData faceData)
		{
			solritor.Debug.Assert(faceData != null);

			// Every scalar field is overwritten, so the target ends up with the source's values
			// regardless of what it held before.
			facelineType_ = faceData.facelineType_;
			hairType_ = faceData.hairType_;
			eyebrowType_ = faceData.eyebrowType_;
			eyeType_ = faceData.eyeType_;
			noseType_ = faceData.noseType_;
			mouthType_ = faceData.mouthType_;

			facelineColor_ = faceData.facelineColor_;
			hairColor_ = faceData.hairColor_;
			eyebrowScale_ = faceData.eyebrowScale_;
			eyebrowRotate_ = faceData.eyebrowRotate_;
			eyebrowX_ = faceData.eyebrowX_;
			eyebrowY_ = faceData.eyebrowY_;

			eyeScale_ = faceData.eyeScale_;
			eyeRotate_ = faceData.eyeRotate_;
			eyeX_ = faceData.eyeX_;
			eyeY_ = faceData.eyeY_;

			noseScale_ = faceData.noseScale_;
			noseY_ = faceData.noseY_;
			mouthScale_ = faceData.mouthScale_;
			mouthY_ = faceData.mouthY_;

			bodyHeight_ = faceData.bodyHeight_;
			bodyBuild_ = faceData.bodyBuild_;

			// Clearing and refilling the existing list, rather than assigning the source's list,
			// keeps the two instances' accessory lists separate. For example, copying [3, 7] onto
			// a target holding [1] leaves the target with exactly [3, 7].
			accessoryTypes_.Clear();
			accessoryTypes_.AddRange(faceData.accessoryTypes_);
		}
		/// <summary>
		/// パラメータが一致するかどうか
		/// </summary>
		/// <param name="faceData"></param>
		/// <returns></returns>
		public bool IsParamEqual(AFLFaceData faceData)
		{
			// A null argument never counts as equal.
			if (faceData == null)
			{
				return false;
			}
			// Comparing an instance with itself returns true at once, without walking the fields.
			if (faceData == this)
			{
				return true;
			}

			// The first differing field ends the comparison with false. The order of the checks
			// only affects how soon it stops, not the result.
			if (faceData.facelineType_ != facelineType_)
			{
				return false;
			}
			if (faceData.hairType_ != hairType_)
			{
				return false;
			}
			if (faceData.eyebrowType_ != eyebrowType_)
			{
				return false;
			}
			if (faceData.eyeType_ != eyeType_)
			{
				return false;
			}
			if (faceData.noseType_ != noseType_)
			{
				return false;
			}
			if (faceData.mouthType_ != mouthType_)
			{
				return false;
			}

			if (faceData.facelineColor_ != facelineColor_)
			{
				return false;
			}
			if (faceData.hairColor_ != hairColor_)
			{
				return false;
			}
			if (faceData.eyebrowScale_ != eyebrowScale_)
			{
				return false;
			}
			if (faceData.eyebrowRotate_ != eyebrowRotate_)
			{
				return false;
			}
			if (faceData.eyebrowX_ != eyebrowX_)
			{
				return false;
			}
			if (faceData.eyebrowY_ != eyebrowY_)
			{
				return false;
			}

			if (faceData.eyeScale_ != eyeScale_)
			{
				return false;
			}
			if (faceData.eyeRotate_ != eyeRotate_)
			{
				return false;
			}
			if (faceData.eyeX_ != eyeX_)
			{
				return false;
			}
			if (faceData.eyeY_ != eyeY_)
			{
				return false;
			}

			if (faceData.noseScale_ != noseScale_)
			{
				return false;
			}
			if (faceData.noseY_ != noseY_)
			{
				return false;
			}
			if (faceData.mouthScale_ != mouthScale_)
			{
				return false;
			}
			if (faceData.mouthY_ != mouthY_)
			{
				return false;
			}

			if (faceData.bodyHeight_ != bodyHeight_)
			{
				return false;
			}
			if (faceData.bodyBuild_ != bodyBuild_)
			{
				return false;
			}

			// Accessory lists must match in length and in order. For example, [1, 2] against [1,
			// 2] is equal, while [1, 2] against [2, 1] or against [1, 2, 2] is not.
			if (faceData.accessoryTypes_.Count != accessoryTypes_.Count)
			{
				return false;
			}
			for (int iIdx = 0; iIdx < faceData.accessoryTypes_.Count; iIdx++)
			{
				if (faceData.accessoryTypes_[iIdx] != accessoryTypes_[iIdx])
				{
					return false;
				}
			}

			return true;
		}
		#endregion

		//-------------------------------
		#region privateメンバ関数
		/// <summary>
		/// 初期化
		/// </summary>
		private void Init()
		{
			// Zero is the starting value for every part type, color, position, rotation, scale and
			// body setting.
			facelineType_ = 0;
			hairType_ = 0;
			eyeType_ = 0;
			eyebrowType_ = 0;
			noseType_ = 0;
			mouthType_ = 0;

			facelineColor_ = 0;
			hairColor_ = 0;
			eyebrowX_ = 0;
			eyebrowY_ = 0;
			eyebrowRotate_ = 0;
			eyebrowScale_ = 0;

			eyeX_ = 0;
			eyeY_ = 0;
			eyeRotate_ = 0;
			eyeScale_ = 0;

			noseY_ = 0;
			noseScale_ = 0;
			mouthY_ = 0;
			mouthScale_ = 0;

			bodyHeight_ = 0;
			bodyBuild_ = 0;

			// A new list is created rather than an existing one cleared, since this runs from the
			// constructor before any list exists.
			accessoryTypes_ = new List<int>();
		}
		/// <summary>
		/// 終了
		/// </summary>
		private void Term()
		{
		}
		#endregion
	}
}
