/*
 * Builds and maintains a 2D avatar face out of Unity GameObjects that carry SpriteRenderers. The
 * constructor creates a fixed set of part objects (face, eyes, eyebrows, nose and mouth), while
 * hair and accessory objects are cut out of loaded prefabs. SetFaceData drives everything: when
 * the faceline type changes it discards hair and accessories, then SetupAllParts takes sprites
 * from a static name-to-sprite table, colors from palette arrays and positions from a per-shape
 * layout table. Parts are spaced in z by a priority offset times the parent's interval. Update
 * must run each frame to advance the blink counter and push the display offset and scale onto the
 * face root, and PreDestroy releases the created objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Each instance owns its GameObjects; static tables are filled once by the static constructor
	/// and shared by all instances.
	/// </summary>
	public class AvatarFacePrefab
	{
		#region Variable
		// ゆらゆらのレンジ
		private const float	g_eyebrowXRange			= 0.15f;
		private const float	g_eyebrowYRange			= 0.15f;
		private const float	g_eyebrowRotateRange	= 0.25f;
		private const float	g_eyebrowScaleRange		= 1f;

		private const float	g_eyeXRange				= 0.15f;
		private const float	g_eyeYRange				= 0.15f;
		/// <summary>
		/// Rotation is 360 * range * (value - 5) / 10, so with 0.25 a slider value of 7 tilts 18
		/// degrees and 5 gives none.
		/// </summary>
		private const float	g_eyeRotateRange		= 0.25f;
		/// <summary>
		/// Scale is 1 + range * (value - 5) / 10, so with 1 a value of 7 gives 1.2 and 0 gives 0.5.
		/// </summary>
		private const float	g_eyeScaleRange			= 1f;

		private const float	g_noseYRange			= 0.15f;
		private const float	g_noseScaleRange		= 1f;

		private const float	g_mouthYRange			= 0.15f;
		private const float	g_mouthScaleRange		= 1f;

		/// <summary>
		/// Added to every eye, eyebrow, nose and mouth x before the factor 128, shifting them by
		/// -10.24; right-side parts add it after negating the center, so left and right x are not
		/// mirror images about zero.
		/// </summary>
		private const float g_dirOfs	= -0.08f;
		/// <summary>
		/// Right eye and eyebrow get x scale -0.8 * scale: the sign mirrors the left sprite and 0.8
		/// narrows it.
		/// </summary>
		private const float g_rightScale= 0.8f;

		/// <summary>
		/// Mustache y relative to its nose parent: -0.06 * 128 = -7.68.
		/// </summary>
		private const float g_mustacheOfs = -0.06f;

		/// <summary>
		/// z spacing used when no parent sprite supplies one; z = interval * priority, so the face
		/// at 5.0 sits at -0.01 and hair at 5.6 at -0.0112.
		/// </summary>
		private const float INTV_PER_PRIO		= -0.002f;

		/// <summary> まばたきの開き時間最小.</summary>
		private const int	BLINK_OPEN_TIME_MIN	= 120;
		/// <summary> まばたきの開き時間最大.</summary>
		private const int	BLINK_OPEN_TIME_MAX	= 240;
		/// <summary> まばたきの閉じ時間.</summary>
		private const int	BLINK_CLOSE_TIME	= 9;
		#endregion

		#region Type Define
		/// <summary>
		/// Per-faceline-shape layout; centers are fractions multiplied by 128 in the setup methods,
		/// e.g. a ROUND eyebrow center of (0.2, 0.55) yields x = 128 * (0.2 - 0.08) = 15.36 and y =
		/// 70.4 before slider terms.
		/// </summary>
		private struct PARTS_POS_INFO
		{
			public Vector2	facelineCenter;
			public Vector2	facelineSize;
			public Vector2	hairCenter;
			public Vector2	hairSize;
			public Vector2	eyebrowCenter;
			public Vector2	eyebrowSize;
			public Vector2	eyeCenter;
			public Vector2	eyeSize;
			public Vector2	noseCenter;
			public Vector2	noseSize;
			public Vector2	mouthCenter;
			public Vector2	mouthSize;
			public Vector2	accessoryCenter;
			public Vector2	accessorySize;
			public float	dirOfs;

			public PARTS_POS_INFO(Vector2 _facelineCenter, Vector2 _facelineSize, Vector2 _hairCenter, Vector2 _hairSize, Vector2 _eyebrowCenter, Vector2 _eyebrowSize, Vector2 _eyeCenter, Vector2 _eyeSize, Vector2 _noseCenter, Vector2 _noseSize, Vector2 _mouthCenter, Vector2 _mouthSize, Vector2 _accessoryCenter, Vector2 _accessorySize, float _dirOfs)
			{
				this.facelineCenter		= _facelineCenter;
				this.facelineSize		= _facelineSize;
				this.hairCenter			= _hairCenter;
				this.hairSize			= _hairSize;
				this.eyebrowCenter		= _eyebrowCenter;
				this.eyebrowSize		= _eyebrowSize;
				this.eyeCenter			= _eyeCenter;
				this.eyeSize			= _eyeSize;
				this.noseCenter			= _noseCenter;
				this.noseSize			= _noseSize;
				this.mouthCenter		= _mouthCenter;
				this.mouthSize			= _mouthSize;
				this.accessoryCenter	= _accessoryCenter;
				this.accessorySize		= _accessorySize;
				this.dirOfs				= _dirOfs;
			}
		}

		/// <summary>
		/// Keys into PartNames, which gives the child object names created by InstantiateFaceManual
		/// and later resolved with Find.
		/// </summary>
		public enum Parts
		{
			Face,
			HairBack,
			HairFront,
			RightEye,
			LeftEye,
			RightEyebrow,
			LeftEyebrow,
			Nose,
			Mouth,
		}
		#endregion

		#region Static Variable
		/// <summary>
		/// Folder prefix both for registering sprites and for building hair and accessory prefab
		/// paths.
		/// </summary>
		private static string FaceSpritesLocation	= "avatar_base";
		private static string FacePrefabLocation	= "avatar_base";

		/// <summary>
		/// Keyed by sprite name after its last '/'; the setup methods use the indexer, so a part
		/// name with no registered sprite throws KeyNotFoundException.
		/// </summary>
		private static Dictionary<string, Sprite>	FaceSprites		= new Dictionary<string, Sprite>();
		private static Dictionary<Parts, string>	PartNames		= new Dictionary<Parts, string>();
		/// <summary>
		/// One entry per shape, filled in the static constructor; GetFacelineShapeType only yields
		/// ROUND, OVAL or SQUARE, all three present.
		/// </summary>
		private static Dictionary<AvatarFaceParts.FACELINE_SHAPE_TYPE, PARTS_POS_INFO>
													PartsPosInfos	= new Dictionary<AvatarFaceParts.FACELINE_SHAPE_TYPE, PARTS_POS_INFO>();

		/// <summary>
		/// Indexed by FacelineColor; eight entries, so valid indices are 0 to 7.
		/// </summary>
		public static Color[] g_facelineColorList = new Color[]
		{
			new Color( 1f,     0.862f, 0.588f ),
			new Color( 1f,     0.862f, 0.76f  ),
			new Color( 0.937f, 0.862f, 0.764f ),
			new Color( 0.843f, 0.619f, 0.286f ),
			new Color( 0.584f, 0.368f, 0.176f ),
			new Color( 0.4f,   0.643f, 0.141f ),
			new Color( 0.921f, 0.545f, 0.376f ),
			new Color( 0.733f, 0.764f, 0.811f ),
		};

		/// <summary>
		/// Indexed by HairColor; also tints eyebrows, beards and mustaches.
		/// </summary>
		public static Color[] g_hairColorList = new Color[]
		{
			new Color( 0.584f, 0.333f, 0.125f ),
			new Color( 0.603f, 0.45f,  0.309f ),
			new Color( 0.835f, 0.752f, 0.694f ),
			new Color( 0.564f, 0.364f, 0.513f ),
			new Color( 0.329f, 0.388f, 0.568f ),
			new Color( 0.231f, 0.219f, 0.219f ),
			new Color( 0.49f,  0.619f, 0.411f ),
			new Color( 0.827f, 0.764f, 0.247f ),
		};

		/// <summary>
		/// Indexed by casting a PARTS_TYPE value; each entry times intervalPerPrio_ becomes a
		/// part's z. Back hair's -10 puts it on the opposite side of zero from the rest (+0.02 with
		/// the default interval); among the others eyes 5.2 &lt; mouth 5.3 &lt; nose 5.4 &lt;
		/// eyebrows 5.5 &lt; hair 5.6.
		/// </summary>
		private static float[] g_partsTypePrioOfsList = new float[]
		{
			 5.0f,		// PARTS_TYPE.FACELINE
			 0.0f,
			-10.0f,		// PARTS_TYPE.BACK_HAIR
			 5.6f,		// PARTS_TYPE.HAIR
			 5.5f,		// PARTS_TYPE.EYEBROW_L
			 5.5f,
			 5.2f,		// PARTS_TYPE.EYE_L
			 5.2f,
			 5.4f,		// PARTS_TYPE.NOSE
			 5.3f,		// PARTS_TYPE.MOUTH
			 5.1f,
		};

		/// <summary>
		/// Indexed by casting an ACCESSORY_TYPE; the mustache entry is applied relative to the
		/// nose's own offset.
		/// </summary>
		private static float[] g_accessoryTypePrioOfsList = new float[]
		{
			5.1f ,		// BEARD	
			5.35f,		// MUSTACHE	
			5.1f ,		// SCAR		
			5.1f ,		// TATTO	
			5.1f ,		// CHEEK	
			5.1f ,		// TWO_COLOR
			5.1f ,		// THREE_COLOR
			5.6f ,		// MASK		
			6.1f ,		// HAIR_PIN
			6.2f ,		// EARRINGS
		};

		/// <summary>
		/// Maps FacelineType 0 to 5 onto three shapes in pairs: 0 and 1 ROUND, 2 and 3 OVAL, 4 and
		/// 5 SQUARE.
		/// </summary>
		private static AvatarFaceParts.FACELINE_SHAPE_TYPE[] g_facelineShapeTypeList = new AvatarFaceParts.FACELINE_SHAPE_TYPE[]
		{
			AvatarFaceParts.FACELINE_SHAPE_TYPE.ROUND,			// 丸１
			AvatarFaceParts.FACELINE_SHAPE_TYPE.ROUND,			// 丸２
			AvatarFaceParts.FACELINE_SHAPE_TYPE.OVAL,			// 楕２
			AvatarFaceParts.FACELINE_SHAPE_TYPE.OVAL,			// 楕１
			AvatarFaceParts.FACELINE_SHAPE_TYPE.SQUARE,			// 角２
			AvatarFaceParts.FACELINE_SHAPE_TYPE.SQUARE,			// 角１
		};

		/// <summary>
		/// Maps an index from AccessoryTypes to the category that decides its tint and placement;
		/// 13 entries.
		/// </summary>
		private static AvatarFaceParts.ACCESSORY_TYPE[] g_accessoryTypeList = new AvatarFaceParts.ACCESSORY_TYPE[]
		{
			AvatarFaceParts.ACCESSORY_TYPE.BEARD,
			AvatarFaceParts.ACCESSORY_TYPE.BEARD,
			AvatarFaceParts.ACCESSORY_TYPE.MUSTACHE,
			AvatarFaceParts.ACCESSORY_TYPE.MUSTACHE,
			AvatarFaceParts.ACCESSORY_TYPE.MUSTACHE,
			AvatarFaceParts.ACCESSORY_TYPE.SCAR,
			AvatarFaceParts.ACCESSORY_TYPE.SCAR,
			AvatarFaceParts.ACCESSORY_TYPE.TATTO,
			AvatarFaceParts.ACCESSORY_TYPE.TATTO,
			AvatarFaceParts.ACCESSORY_TYPE.CHEEK,
			AvatarFaceParts.ACCESSORY_TYPE.EARRINGS,
			AvatarFaceParts.ACCESSORY_TYPE.EARRINGS,
			AvatarFaceParts.ACCESSORY_TYPE.EARRINGS,
		};
		#endregion

		#region Variables

		/// <summary>
		/// Stays null until SetFaceData receives a non-null value; the setup methods dereference
		/// it.
		/// </summary>
		private AFLFaceData				faceData_ = null;
		/// <summary>
		/// Clone of the last applied data, compared only on FacelineType.
		/// </summary>
		private AFLFaceData				prevFaceData_;
		/// <summary>
		/// Container object under the parent; its own child named "face" carries the skin sprite.
		/// </summary>
		private GameObject				face_;
		private Transform				faceTransform_;
		/// <summary>
		/// HairType of the hair currently built; DestroyHairs sets -1 so the next InstantiateHair
		/// reloads.
		/// </summary>
		private int						hairType_;
		private bool					isDisp_;
		private Vector3					dispOfs_;
		/// <summary>
		/// z distance per priority unit, taken from the parent sprite or INTV_PER_PRIO.
		/// </summary>
		private float					intervalPerPrio_;
		private Vector3					scaleRatio_;
		/// <summary>
		/// Remaining Update calls before the blink state toggles.
		/// </summary>
		private int						blinkCount_;
		private bool					isBlinkClosing_;
		/// <summary>
		/// Starts at -1 so the first SetAlpha with any other value is applied.
		/// </summary>
		private float					alpha_;

		/// <summary>
		/// Keyed by the accessory index from AccessoryTypes, allowing SetupPartsAccessories to diff
		/// requested against built ones.
		/// </summary>
		private Dictionary<int, GameObject> accessorys_ = new Dictionary<int, GameObject>();

		/// <summary>
		/// Front and back hair objects after being reparented under the face container.
		/// </summary>
		private List<GameObject>	hairs_			= new List<GameObject>();
		/// <summary>
		/// Equipment accessory parts extracted by ApplyFaceAccePart.
		/// </summary>
		private List<GameObject>	faceAcces_		= new List<GameObject>();
		#endregion

		#region Static Constructor
		/// <summary>
		/// Registers sprites under the sprite location, then fills the part-name and layout tables.
		/// </summary>
		static AvatarFacePrefab()
		{
			foreach( Sprite sprite in DataLoader.GetAllAssets<Sprite>(FaceSpritesLocation) )
			{
				// Keeps the text after the last '/', e.g. "face/eye_01" becomes "eye_01"; a name
				// ending in '/' is kept whole.
				string spriteName = sprite.name.Contains("/") && !sprite.name.EndsWith("/", StringComparison.Ordinal)
					? sprite.name.Substring(sprite.name.LastIndexOf('/') + 1)
					: sprite.name;

				// The filter tests the full name, and Dictionary.Add throws on a duplicate key, so
				// two sprites with the same stripped name would fail the type initializer.
				if( sprite.name.StartsWith("face", StringComparison.Ordinal) )
				{
					// Reloaded by full path under the location rather than using the enumerated
					// instance.
					FaceSprites.Add(spriteName, DataLoader.GetAsset<Sprite>(FaceSpritesLocation + "/" + sprite.name));
				}
			}

			// These strings must match the names passed to CreateFaceParts, since the setup
			// methods find children by them.
			PartNames.Add(Parts.Face,			"face");
			PartNames.Add(Parts.HairBack,		"hair_B");
			PartNames.Add(Parts.HairFront,		"hair_F");
			PartNames.Add(Parts.RightEye,		"R_eye");
			PartNames.Add(Parts.LeftEye,		"L_eye");
			PartNames.Add(Parts.RightEyebrow,	"R_eyebrow");
			PartNames.Add(Parts.LeftEyebrow,	"L_eyebrow");
			PartNames.Add(Parts.Nose,			"nose");
			PartNames.Add(Parts.Mouth,			"mouth");

			// ROUND nose center (-0.03, 0.33) becomes x = 128 * (-0.11) = -14.08 and y = 42.24
			// before the slider term.
			PartsPosInfos.Add(AvatarFaceParts.FACELINE_SHAPE_TYPE.ROUND, new PARTS_POS_INFO(
				new Vector2( 0f,    0f    ), new Vector2(1f,   1f  ),
				new Vector2( 0f,    0f    ), new Vector2(1f,   1f  ),
				new Vector2( 0.2f,  0.55f ), new Vector2(0.2f, 0.2f),
				new Vector2( 0.22f, 0.43f ), new Vector2(1f,   1f  ),
				new Vector2(-0.03f, 0.33f ), new Vector2(0.2f, 0.2f),
				new Vector2( 0.06f, 0.13f ), new Vector2(0.3f, 0.3f),
				new Vector2( 0f,    0f    ), new Vector2(1f,   1f  ),
				-0.04f));

			PartsPosInfos.Add(AvatarFaceParts.FACELINE_SHAPE_TYPE.OVAL, new PARTS_POS_INFO(
				new Vector2( 0f,    0f    ), new Vector2(1f,   1f  ),
				new Vector2( 0f,    0f    ), new Vector2(1f,   1f  ),
				new Vector2( 0.2f,  0.63f ), new Vector2(0.2f, 0.2f),
				new Vector2( 0.18f, 0.5f  ), new Vector2(1f,   1f  ),
				new Vector2(-0.05f, 0.35f ), new Vector2(0.2f, 0.2f),
				new Vector2( 0.03f, 0.12f ), new Vector2(0.3f, 0.3f),
				new Vector2( 0f,    0.08f ), new Vector2(1f,   1f  ),
				-0.04f));

			PartsPosInfos.Add(AvatarFaceParts.FACELINE_SHAPE_TYPE.SQUARE, new PARTS_POS_INFO(
				new Vector2( 0f,    0.01f ), new Vector2(1f,   1f  ),
				new Vector2( 0f,    0f    ), new Vector2(1f,   1f  ),
				new Vector2( 0.2f,  0.55f ), new Vector2(0.2f, 0.2f),
				new Vector2( 0.18f, 0.43f ), new Vector2(1f,   1f  ),
				new Vector2(-0.05f, 0.3f  ), new Vector2(0.2f, 0.2f),
				new Vector2( 0.03f, 0.1f  ), new Vector2(0.3f, 0.3f),
				new Vector2( 0f,    0.01f ), new Vector2(1f,   1f  ),
				-0.04f));
		}
		#endregion

		#region Constructor
		public AvatarFacePrefab(solritor.Sprite parentSpr = null, GameObject parentObj = null, AvatarFacePrefab shareFace = null, solritor.Sprite shareSpr = null, PlayerData player = null, bool createFaceAcce = true)
		{
			// Requires at least one of the five arguments to be non-null.
			solritor.Debug.Assert(!(
				parentSpr	== null &&
				parentObj	== null &&
				shareFace	== null &&
				shareSpr	== null &&
				player		== null));

			Init(parentSpr, parentObj, shareFace, shareSpr, player, createFaceAcce);
		}
		#endregion

		#region Operation
		/// <summary>
		/// Destroys the face root, hair, face-data accessories and equipment accessories.
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		public void Update()
		{
			// Blink runs before the transform write, once per call.
			UpdateBlink();
			UpdateTransform();
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Acts only on a change of state; the face-accessory objects are toggled explicitly
		/// besides the face root.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			if( isDisp_ != isDisp )
			{
				face_.SetActive(isDisp);

				if( faceAcces_ != null )
				{
					foreach( GameObject obj in faceAcces_ )
					{
						if( obj == null )
						{
							continue;
						}

						obj.SetActive(isDisp);
					}
				}

				isDisp_ = isDisp;
			}
		}

		public void SetDispOffset(Vector3 dispOfs)
		{
			// Stored only; UpdateTransform applies it on the next Update.
			dispOfs_ = dispOfs;
		}

		public void SetScaleRatio(Vector3 scaleRatio)
		{
			// Only x and y are used; UpdateTransform forces z scale to 1.
			scaleRatio_ = scaleRatio;
		}

		public void SetAlpha(float alpha)
		{
			// Skips the call when unchanged; the value is passed for face_ alone, not for the
			// separately held face accessories.
			if(alpha_!=alpha)
			{
				alpha_ = alpha;
			
				if(face_)
				{
					solritor.Util.SetSpriteAlpha(face_, alpha_);
				}
			}
		}
		#endregion

		#region Accessor
		public AFLFaceData GetFaceData()
		{
			return faceData_;
		}

		/// <summary>
		/// A null argument is ignored and keeps the current face.
		/// </summary>
		public void SetFaceData(AFLFaceData faceData)
		{
			if(faceData == null)
			{
				return;
			}

			faceData_ = faceData;

			// The first call has no previous data, so hair and accessories are rebuilt; a
			// different faceline type also discards them because their prefabs are per shape.
			if( prevFaceData_ == null || 
				faceData_.FacelineType != prevFaceData_.FacelineType )
			{
				// 違う顔モデルなら髪形や装飾品はリセットしたほうが良さそうなので消す。
				DestroyHairs();
				DestroyAccessorys();
			}

			SetupAllParts();

			// Keeps a clone for the next faceline comparison.
			prevFaceData_ = faceData_.Clone();
		}

		/// <summary>
		/// Unlike GetFacelineColorByIndex this indexes directly, so FacelineColor must lie in 0 to
		/// 7; white when no data is set.
		/// </summary>
		public Color GetSkinColor()
		{
			if(faceData_!=null)
			{
				return AvatarFacePrefab.g_facelineColorList[faceData_.FacelineColor];
			}

			return Color.white;
		}

		public Color GetHairColor()
		{
			if(faceData_!=null)
			{
				return AvatarFacePrefab.g_hairColorList[faceData_.HairColor];
			}

			return Color.white;
		}

		/// <summary>
		/// Returns the same value as GetSkinColor.
		/// </summary>
		public Color GetFacelineColor()
		{
			if(faceData_!=null)
			{
				return AvatarFacePrefab.g_facelineColorList[faceData_.FacelineColor];
			}

			return Color.white;
		}

		/// <summary>
		/// Any index outside 0 to 7, including negatives, yields white.
		/// </summary>
		public static Color GetFacelineColorByIndex(int index)
		{
			if(index>=0 && index<AvatarFacePrefab.g_facelineColorList.Length)
			{
				return AvatarFacePrefab.g_facelineColorList[index];
			}

			return Color.white;
		}

		public static Color GetHairColorByIndex(int index)
		{
			if(index>=0 && index<AvatarFacePrefab.g_hairColorList.Length)
			{
				return AvatarFacePrefab.g_hairColorList[index];
			}

			return Color.white;
		}

		/// <summary>
		/// Out-of-range indices fall back to BEARD.
		/// </summary>
		public static AvatarFaceParts.ACCESSORY_TYPE GetAccessoryTypeByIndex(int index)
		{
			if( index>=0 && index<AvatarFacePrefab.g_accessoryTypeList.Length )
			{
				return AvatarFacePrefab.g_accessoryTypeList[index];
			}

			return AvatarFaceParts.ACCESSORY_TYPE.BEARD;
		}
		#endregion

		#region Implementation
		/** 初期化. */
		private void Init(solritor.Sprite parentSpr, GameObject parentObj, AvatarFacePrefab shareFace, solritor.Sprite shareSpr, PlayerData player, bool createFace)
		{
			isDisp_			= false;
			dispOfs_		= Vector3.zero;
			scaleRatio_		= Vector3.one;

			// Sentinel so the first real alpha differs.
			alpha_			= -1.0f;

			blinkCount_		= 0;
			isBlinkClosing_	= false;
			faceData_ = null;

			if( parentSpr != null )
			{
				// A parent sprite dictates the z spacing so face parts interleave with its own
				// priorities.
				intervalPerPrio_ = parentSpr.GetPosZIntervalPerPriority();
			}
			else
			{
				intervalPerPrio_ = INTV_PER_PRIO;
			}

			// Without an explicit parent object, the face attaches to the parent sprite's
			// "head_attach" object.
			if(parentObj==null && parentSpr!=null)
			{
				parentObj = parentSpr.FindGameObject("head_attach");
			} 

			InstantiateFaceManual(parentObj ? parentObj.transform : null);
			// The face starts hidden to match isDisp_ being false, so the first SetDisp applies.
			face_.SetActive(false);

			if( createFace )
			{
				// Face accessories are built under the same parent object as the face.
				CreateFaceAcce(player, parentSpr, parentObj.transform);

				if( faceAcces_ != null )
				{
					foreach( GameObject obj in faceAcces_ )
					{
						if( obj == null )
						{
							continue;
						}

						obj.SetActive(false);
					}
				}
			}
		}

		/** 終了. */
		private void Term()
		{
			// UnityEngine.Object.Destroy is deferred to the end of the frame; the lists are
			// cleared immediately.
			UnityEngine.Object.Destroy(face_);
			DestroyHairs();
			DestroyAccessorys();

			DestroyFaceAcce();
		}

		/** 髪を削除. */
		private void DestroyHairs()
		{
			foreach(GameObject hair in hairs_)
			{
				UnityEngine.Object.Destroy(hair);
			}

			hairs_.Clear();
			// Forces InstantiateHair to rebuild on the next setup.
			hairType_ = -1;
		}

		/** 装飾品を削除. */
		private void DestroyAccessorys()
		{
			// Clears the map after queueing destruction so SetupPartsAccessories starts from
			// nothing.
			foreach( KeyValuePair<int, GameObject> kvp in accessorys_ )
			{
				UnityEngine.Object.Destroy(kvp.Value);
			}

			accessorys_.Clear();
		}

		/** フェイス装飾を削除. */
		private void DestroyFaceAcce()
		{
			// Null entries are skipped because objects may already have been destroyed elsewhere.
			if( faceAcces_ != null )
			{
				foreach( GameObject obj in faceAcces_ )
				{
					if( obj == null )
					{
						continue;
					}

					UnityEngine.Object.Destroy(obj);
				}

				faceAcces_.Clear();
			}
		}

		/// <summary>
		/// Returns before the face exists; writes position and scale only when changed, using
		/// Unity's approximate Vector3 comparison.
		/// </summary>
		private void UpdateTransform()
		{
			if(faceTransform_==null)
			{
				return;
			}

			Vector3 scale = new Vector3(scaleRatio_.x, scaleRatio_.y, 1.0f);

			if(faceTransform_.localPosition!=dispOfs_)
			{
				faceTransform_.localPosition = dispOfs_;
			}
			if(faceTransform_.localScale!=scale)
			{
				faceTransform_.localScale = scale;
			}
		}

		#region Parts Instantiate
		/** フェイスをインスタンスする。どのパーツを外しても常時存在しているのは, 顔, 右目, 左目, 右眉, 左眉, 鼻, 口. */
		private void InstantiateFaceManual(Transform root)
		{
			int layer = root.gameObject.layer;

			//face
			face_ = CreateFaceParts(root, "face", layer);
			faceTransform_ = face_.transform;

			CreateFaceParts(faceTransform_, "face", layer);
			CreateFaceParts(faceTransform_, "L_eye", layer);
			CreateFaceParts(faceTransform_, "R_eye", layer);
			CreateFaceParts(faceTransform_, "L_eyebrow", layer);
			CreateFaceParts(faceTransform_, "R_eyebrow", layer);
			CreateFaceParts(faceTransform_, "nose", layer);
			CreateFaceParts(faceTransform_, "mouth", layer);
		}

		/** フェイスパーツを生成. */
		private GameObject CreateFaceParts(Transform parent, string name, int layer)
		{
			// New objects get an empty SpriteRenderer; sprite, color and transform are filled
			// later by the setup methods.
			GameObject obj = new GameObject(name);

			obj.transform.parent = parent;
			obj.layer = layer;

			obj.AddComponent<SpriteRenderer>();

			return obj;
		}
		#endregion

		/// <summary>
		/// Does nothing without data; hair precedes accessories, and the nose exists before a
		/// mustache is parented to it.
		/// </summary>
		private void SetupAllParts()
		{
			if( faceData_ == null )
			{
				return;
			}

			Color skinColor		= GetSkinColor();
			Color hairColor		= GetHairColor();
			// Lowercased shape name such as "round", "oval" or "square", used in prefab paths.
			String faceTypeString = GetFacelineShapeType(faceData_.FacelineType).ToString().ToLower();

			// Layout chosen by shape, so faceline types 2 and 3 share the OVAL numbers.
			PARTS_POS_INFO posInfo = AvatarFacePrefab.PartsPosInfos[GetFacelineShapeType(faceData_.FacelineType)];

			SetupPartsFace(faceTypeString, skinColor);
			SetupPartsHair(faceTypeString, hairColor);
			SetupPartsEyes(posInfo);
			SetupPartsEyebrows(posInfo, hairColor);
			SetupPartsNose(posInfo, skinColor);
			SetupPartsMouth(posInfo);
			SetupPartsAccessories(faceTypeString, posInfo);
		}
		#region Value Convert
		/// <summary>
		/// E.g. 3 gives OVAL; 9 or -1 falls back to entry 0, ROUND.
		/// </summary>
		private AvatarFaceParts.FACELINE_SHAPE_TYPE GetFacelineShapeType(int facelineType)
		{
			if(facelineType>=0 && facelineType<AvatarFacePrefab.g_facelineShapeTypeList.Length)
			{
				return AvatarFacePrefab.g_facelineShapeTypeList[facelineType];
			}

			return AvatarFacePrefab.g_facelineShapeTypeList[0];
		}

		private string GetFaceName(int facelineType)
		{
			return AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.FACELINE, facelineType);
		}

		private string GetHairName(int hairType)
		{
			return AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.HAIR, hairType);
		}

		private string GetHairBackName(int hairType)
		{
			// Suffix selects the back-hair child inside a hair prefab.
			return GetHairName(hairType) + "_B";
		}

		private string GetHairFrontName(int hairType)
		{
			// Suffix selects the front-hair child inside a hair prefab.
			return GetHairName(hairType) + "_F";
		}

		private string GetEyeName(int eyeType)
		{
			return AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYE_L, eyeType);
		}

		private string GetEyebrowName(int eyebrowType)
		{
			return AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYEBROW_L, eyebrowType);
		}

		private string GetNoseName(int noseType)
		{
			return AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.NOSE, noseType);
		}

		private string GetMouthName(int mouthType)
		{
			return AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.MOUTH, mouthType);
		}

		private string GetAccessoryName(int accessoryType)
		{
			return AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.ACCESSORY, accessoryType);
		}
		#endregion

		#region Setup Parts
		/// <summary>
		/// Uses the inner "face" child; its z is interval * 5.0, -0.01 by default.
		/// </summary>
		private void SetupPartsFace(string faceTypeString, Color skinColor)
		{
			Transform			trf		= faceTransform_.Find(AvatarFacePrefab.PartNames[Parts.Face]);
			SpriteRenderer		sprRend	= trf.GetComponent<SpriteRenderer>();

			String faceName = GetFaceName(faceData_.FacelineType);

			if(sprRend!=null)
			{
				sprRend.sprite = AvatarFacePrefab.FaceSprites[faceName];
				sprRend.color = skinColor;
			}

			trf.localPosition = new Vector3(0f, 0f, intervalPerPrio_ * AvatarFacePrefab.g_partsTypePrioOfsList[0]);
		}

		private void SetupPartsHair(string faceTypeString, Color hairColor)
		{
			InstantiateHair(faceTypeString);
			SetupHairColor(hairColor);
		}

		private void InstantiateHair(string faceTypeString)
		{
			// Skips reloading when the built hair already matches the data.
			if(hairType_==faceData_.HairType)
			{
				return;
			}

			String hairName = GetHairName(faceData_.HairType);

			// This name means no hair: existing hair is removed and the type recorded so it is not
			// retried.
			if (hairName == "hair_00")
			{
				DestroyHairs();
				hairType_ = faceData_.HairType;
				return;
			}

			// Path is location / shape "_" hair name, e.g. "avatar_base/oval_" followed by the
			// hair name.
			String asset = new StringBuilder().Append(FacePrefabLocation).Append("/").Append(faceTypeString).Append("_").Append(hairName).ToString();
			UnityEngine.Object faceObj = DataLoader.GetAsset<UnityEngine.Object>(asset);

			// A missing prefab leaves the current hair and hairType_ unchanged, so the next setup
			// tries again.
			if(faceObj==null)
			{
				Debug.Log("<color=red>AvatarFacePrefab: No Hair Prefab \"" + asset + "\"</color>");
				return;
			}
					
			GameObject obj = UnityEngine.Object.Instantiate(faceObj) as GameObject;
			solritor.Util.SetLayer(obj, face_.layer);

			// Old hair is removed only after the new prefab loaded, so a failed load keeps the
			// previous hair.
			DestroyHairs();

			Transform hairTrf = obj.transform.Find(GetHairFrontName(faceData_.HairType));

			if(hairTrf)
			{
				// Assigning Transform.parent keeps the world pose and rewrites local values;
				// saving and restoring them keeps the prefab's offsets relative to the face.
				Vector3		pos = hairTrf.localPosition;
				Quaternion	rot = hairTrf.localRotation;
				Vector3		scale = hairTrf.localScale;

				hairTrf.parent			= faceTransform_;
				// z is replaced by the hair priority so front hair stacks above eyebrows.
				pos.z					= intervalPerPrio_ * AvatarFacePrefab.g_partsTypePrioOfsList[(int)AvatarFaceParts.PARTS_TYPE.HAIR];
				hairTrf.localPosition	= pos;
				hairTrf.localRotation	= rot;
				hairTrf.localScale		= scale;

				hairs_.Add(hairTrf.gameObject);
			}

			hairTrf = obj.transform.Find(GetHairBackName(faceData_.HairType));

			if(hairTrf)
			{
				Vector3		pos = hairTrf.localPosition;
				Quaternion	rot = hairTrf.localRotation;
				Vector3		scale = hairTrf.localScale;

				hairTrf.parent			= faceTransform_;
				// Back hair uses the -10 priority, placing it behind the face.
				pos.z					= intervalPerPrio_ * AvatarFacePrefab.g_partsTypePrioOfsList[(int)AvatarFaceParts.PARTS_TYPE.HAIR_B];
				hairTrf.localPosition	= pos;
				hairTrf.localRotation	= rot;
				hairTrf.localScale		= scale;

				hairs_.Add(hairTrf.gameObject);
			}

			hairType_ = faceData_.HairType;

			// Only the leftover prefab root is destroyed; the reparented children survive.
			UnityEngine.Object.Destroy(obj);
		}

		private void SetupHairColor(Color hairColor)
		{
			// Color is reapplied on every setup, even when the hair objects were kept.
			foreach(GameObject hair in hairs_)
			{
				SetupColorChild(hair.transform, hairColor);
			}
		}

		private void SetupPartsEyes(PARTS_POS_INFO posInfo)
		{
			String	eyeName = GetEyeName(faceData_.EyeType);

			float posX;
			// Slider values are centred on 5 and each step moves 1.92 units; for ROUND with EyeY
			// 7, y = 55.04 + 3.84 = 58.88.
			float posY				= 128f * posInfo.eyeCenter.y + 19.2f * (faceData_.EyeY - 5) / 10f;
			float posZ				= intervalPerPrio_ * AvatarFacePrefab.g_partsTypePrioOfsList[(int)AvatarFaceParts.PARTS_TYPE.EYE_L];
			float rotate			= 360f * (AvatarFacePrefab.g_eyeRotateRange * (faceData_.EyeRotate - 5) / 10f);
			float scale				= 1f + AvatarFacePrefab.g_eyeScaleRange * (faceData_.EyeScale - 5) / 10f;

			//left
			SpriteRenderer lSprRend = faceTransform_.Find(AvatarFacePrefab.PartNames[Parts.LeftEye]).GetComponent<SpriteRenderer>();

			if(lSprRend != null)
			{
				lSprRend.sprite		= AvatarFacePrefab.FaceSprites[eyeName];

				// For ROUND, 128 * (0.22 - 0.08) = 17.92, plus 1.92 per EyeX step above 5.
				posX				= 128f * (posInfo.eyeCenter.x + AvatarFacePrefab.g_dirOfs) + 19.2f * (faceData_.EyeX - 5) / 10f;

				Transform trf		= lSprRend.transform;
				trf.localPosition	= new Vector3(posX, posY, posZ);
				trf.localRotation	= Quaternion.AngleAxis(rotate, Vector3.forward);
				trf.localScale		= new Vector3(scale, scale, 1f);
			}

			// right
			SpriteRenderer rSprRend = faceTransform_.Find(AvatarFacePrefab.PartNames[Parts.RightEye]).GetComponent<SpriteRenderer>();

			if(rSprRend!=null)
			{
				rSprRend.sprite		= AvatarFacePrefab.FaceSprites[eyeName];

				// For ROUND the base is 128 * (-0.22 - 0.08) = -38.4; EyeX is subtracted, so
				// raising it moves both eyes apart.
				posX				= 128f * (-posInfo.eyeCenter.x + AvatarFacePrefab.g_dirOfs) - 19.2f * (faceData_.EyeX - 5) / 10f;

				Transform trf		= rSprRend.transform;
				trf.localPosition	= new Vector3(posX, posY, posZ);
				// Negated angle mirrors the left eye's tilt.
				trf.localRotation	= Quaternion.AngleAxis(-rotate, Vector3.forward);
				trf.localScale		= new Vector3(-AvatarFacePrefab.g_rightScale * scale, scale, 1f);
			}
		}

		// 眉毛
		private void SetupPartsEyebrows(PARTS_POS_INFO posInfo, Color hairColor)
		{
			String	eyebrowName = GetEyebrowName(faceData_.EyebrowType);

			float posX;
			// Same slider scheme as the eyes, centred on the eyebrow layout.
			float posY				= 128f * posInfo.eyebrowCenter.y + 19.2f * (faceData_.EyebrowY - 5) / 10f;
			float posZ				= intervalPerPrio_ * AvatarFacePrefab.g_partsTypePrioOfsList[(int)AvatarFaceParts.PARTS_TYPE.EYEBROW_L];
			float rotate			= 360f * (AvatarFacePrefab.g_eyebrowRotateRange * (faceData_.EyebrowRotate - 5) / 10f);
			float scale				= 1f + AvatarFacePrefab.g_eyebrowScaleRange * (faceData_.EyebrowScale - 5) / 10f;

			// left
			SpriteRenderer lSprRend = faceTransform_.Find(AvatarFacePrefab.PartNames[Parts.LeftEyebrow]).GetComponent<SpriteRenderer>();

			if(lSprRend != null)
			{
				lSprRend.sprite		= AvatarFacePrefab.FaceSprites[eyebrowName];
				// Eyebrows take the hair color.
				lSprRend.color		= hairColor;

				posX				= 128f * (posInfo.eyebrowCenter.x + AvatarFacePrefab.g_dirOfs) + 19.2f * (faceData_.EyebrowX - 5) / 10f;

				Transform trf		= lSprRend.transform;
				trf.localPosition	= new Vector3(posX, posY, posZ);
				trf.localRotation	= Quaternion.AngleAxis(rotate, Vector3.forward);
				trf.localScale		= new Vector3(scale, scale, 1f);
			}

			// right
			SpriteRenderer rSprRend = faceTransform_.Find(AvatarFacePrefab.PartNames[Parts.RightEyebrow]).GetComponent<SpriteRenderer>();

			if(rSprRend != null)
			{
				rSprRend.sprite		= AvatarFacePrefab.FaceSprites[eyebrowName];
				rSprRend.color		= hairColor;

				posX				= 128f * (-posInfo.eyebrowCenter.x + AvatarFacePrefab.g_dirOfs) - 19.2f * (faceData_.EyebrowX - 5) / 10f;

				Transform trf		= rSprRend.transform;
				trf.localPosition	= new Vector3(posX, posY, posZ);
				trf.localRotation	= Quaternion.AngleAxis(-rotate, Vector3.forward);
				trf.localScale		= new Vector3(-AvatarFacePrefab.g_rightScale * scale, scale, 1f);
			}
		}

		// 鼻 
		private void SetupPartsNose(PARTS_POS_INFO posInfo, Color skinColor)
		{
			String	noseName = GetNoseName(faceData_.NoseType);

			// The nose has no x slider or rotation; only y and scale follow the data.
			SpriteRenderer sprRend = faceTransform_.Find(AvatarFacePrefab.PartNames[Parts.Nose]).GetComponent<SpriteRenderer>();

			if(sprRend != null)
			{
				sprRend.sprite			= AvatarFacePrefab.FaceSprites[noseName];
				sprRend.color			= skinColor;
			}

			Vector3 pos;
			pos = new Vector3();
			pos.x = 128f * (posInfo.noseCenter.x + AvatarFacePrefab.g_dirOfs);
			pos.y = 128f * posInfo.noseCenter.y + 19.2f * (faceData_.NoseY - 5) / 10f;
			pos.z = intervalPerPrio_ * AvatarFacePrefab.g_partsTypePrioOfsList[(int)AvatarFaceParts.PARTS_TYPE.NOSE];
			// E.g. NoseScale 3 gives 1 - 0.2 = 0.8.
			float scale			= 1f + AvatarFacePrefab.g_noseScaleRange * (faceData_.NoseScale - 5) / 10f;

			Transform trf		= sprRend.transform;
			trf.localPosition	= pos;
			trf.localScale		= new Vector3(scale, scale, 1f);
		}

		// 口 
		private void SetupPartsMouth(PARTS_POS_INFO posInfo)
		{
			String	mouthName = GetMouthName(faceData_.MouthType);

			// The mouth sprite is not tinted.
			SpriteRenderer sprRend = faceTransform_.Find(AvatarFacePrefab.PartNames[Parts.Mouth]).GetComponent<SpriteRenderer>();

			if(sprRend != null)
			{
				sprRend.sprite	= AvatarFacePrefab.FaceSprites[mouthName];
			}

			Vector3 pos;
			pos = new Vector3();
			pos.x = 128f * (posInfo.mouthCenter.x + AvatarFacePrefab.g_dirOfs);
			pos.y = 128f*posInfo.mouthCenter.y;
			pos.y += 19.2f*(faceData_.MouthY-5)/10f;
			pos.z = intervalPerPrio_ * AvatarFacePrefab.g_partsTypePrioOfsList[(int)AvatarFaceParts.PARTS_TYPE.MOUTH];
			float scale			= 1f + AvatarFacePrefab.g_mouthScaleRange * (faceData_.MouthScale - 5) / 10f;

			Transform trf		= sprRend.transform;
			trf.localPosition	= pos;
			trf.localScale		= new Vector3(scale, scale, 1f);
		}

		private void SetupPartsAccessories(string faceTypeString, PARTS_POS_INFO posInfo)
		{
			// Starts by treating every built accessory as removable; requested ones are taken out
			// of this copy.
			Dictionary<int, GameObject> destroyAccessory = new Dictionary<int, GameObject>(accessorys_);

			foreach(int accessory in faceData_.AccessoryTypes)
			{
				AvatarFaceParts.ACCESSORY_TYPE type = GetAccessoryTypeByIndex(accessory);

				// An accessory already built is reused and only recolored and repositioned; a
				// duplicated index is handled the same way.
				if(accessorys_.ContainsKey(accessory))
				{
					// consume
					destroyAccessory.Remove(accessory);

					GameObject obj = accessorys_[accessory];

					SetupAccessoryColor(obj.transform, type);
					SetupAccessoryTransform(obj.transform, type, posInfo);

					continue;
				}

				// generate
				GameObject generated = InstantiateAccessory(accessory, faceTypeString, type);

				// A failed load is not recorded, so the next setup retries it.
				if(generated)
				{
					accessorys_.Add(accessory, generated);

					SetupAccessoryColor(generated.transform, type);
					SetupAccessoryTransform(generated.transform, type, posInfo);
				}
			}

			// destory
			foreach(KeyValuePair<int, GameObject> kvp in destroyAccessory)
			{
				accessorys_.Remove(kvp.Key);
				UnityEngine.Object.Destroy(kvp.Value);
			}
			destroyAccessory.Clear();
		}

		private GameObject InstantiateAccessory(int accessoryType, string faceTypeString, AvatarFaceParts.ACCESSORY_TYPE type)
		{
			String accessoryName = GetAccessoryName(accessoryType);
			// Path is location "/acce_" shape "_" name, e.g. "avatar_base/acce_round_" followed by
			// the accessory name.
			String asset = new StringBuilder().Append(FacePrefabLocation).Append("/acce_").Append(faceTypeString).Append("_").Append(accessoryName).ToString();
			UnityEngine.Object faceObj = DataLoader.GetAsset<UnityEngine.Object>(asset);

			if(faceObj==null)
			{
				Debug.Log("<color=red>AvatarFacePrefab: No Accessory Prefab \"" + asset + "\"</color>");
				return null;
			}

			GameObject	obj = UnityEngine.Object.Instantiate(faceObj) as GameObject;
			Transform	trf = obj.transform;
			Vector3		pos	= trf.localPosition;
			Quaternion	rot = trf.localRotation;
			Vector3		scale = trf.localScale;

			// A mustache is parented to the nose object so it follows the nose's position and
			// scale.
			if(type==AvatarFaceParts.ACCESSORY_TYPE.MUSTACHE)
			{
				trf.parent = faceTransform_.Find(AvatarFacePrefab.PartNames[Parts.Nose]);
			}
			else
			{
				trf.parent = faceTransform_;
			}

			// Restores the prefab's local rotation and scale after reparenting; the position is
			// overwritten by SetupAccessoryTransform.
			trf.localPosition	= pos;
			trf.localRotation	= rot;
			trf.localScale		= scale;

			solritor.Util.SetLayer(obj, face_.layer);

			return obj;
		}

		private void SetupAccessoryColor(Transform accessoryRoot, AvatarFaceParts.ACCESSORY_TYPE type)
		{
			Color color = Color.white;

			// Beard and mustache follow the hair color, scar the skin color; every other type is
			// white.
			switch(type)
			{
				case AvatarFaceParts.ACCESSORY_TYPE.BEARD:
				case AvatarFaceParts.ACCESSORY_TYPE.MUSTACHE:
					color = GetHairColor();
					break;

				case AvatarFaceParts.ACCESSORY_TYPE.SCAR:
					color = GetSkinColor();
					break;
			}

			SetupColorChild(accessoryRoot, color);
		}

		/// <summary>
		/// Depth-first over the whole hierarchy; objects without a SpriteRenderer are passed
		/// through.
		/// </summary>
		private void SetupColorChild(Transform trf, Color col)
		{
			SpriteRenderer sprRend = trf.GetComponent<SpriteRenderer>();

			if(sprRend)
			{
				sprRend.color = col;
			}

			for(int i=0; i<trf.childCount; ++i)
			{
				SetupColorChild(trf.GetChild(i), col);
			}
		}

		private void SetupAccessoryTransform(Transform accessoryRoot, AvatarFaceParts.ACCESSORY_TYPE type, PARTS_POS_INFO posInfo)
		{
			Vector3 pos;
			pos = new Vector3();
			
			// Under the nose, z = interval * (5.35 - 5.4) = interval * -0.05, so the nose's own
			// 5.4 plus this offset lands at depth 5.35; x is 0 and y is -7.68.
			if(type==AvatarFaceParts.ACCESSORY_TYPE.MUSTACHE)
			{
				pos.y = g_mustacheOfs * 128f;
				pos.z = intervalPerPrio_ * (g_accessoryTypePrioOfsList[(int)AvatarFaceParts.ACCESSORY_TYPE.MUSTACHE]-g_partsTypePrioOfsList[(int)AvatarFaceParts.PARTS_TYPE.NOSE]);
			}
			else
			{
				// Other accessories sit at the face container's origin with only a priority z.
				pos.z = intervalPerPrio_ * g_accessoryTypePrioOfsList[(int)type];
			}

			accessoryRoot.localPosition = pos;
		}
		#endregion

		private void UpdateBlink()
		{
			// Counts Update calls; starting from 0 and not closing, the first Update enters a
			// 9-call closing phase.
			if(--blinkCount_<=0)
			{
				if (isBlinkClosing_)
				{
					// Random.Range with int arguments excludes the maximum, so +1 makes the open
					// phase 120 to 240 calls inclusive.
					blinkCount_ = UnityEngine.Random.Range(AvatarFacePrefab.BLINK_OPEN_TIME_MIN, AvatarFacePrefab.BLINK_OPEN_TIME_MAX+1);
					isBlinkClosing_ = false;
				}
				else
				{
					blinkCount_ = AvatarFacePrefab.BLINK_CLOSE_TIME;
					isBlinkClosing_ = true;
				}
			}
		}

		/// <summary>  フェイス装飾を再作成.</summary>
		public void ReCreateFaceAcce(PlayerData player, solritor.Sprite parentSpr)
		{
			DestroyFaceAcce();

			GameObject parentObj = null;
			if( parentSpr != null )
			{
				parentObj = parentSpr.FindGameObject("head_attach");
			}

			if(parentObj!=null)
			{
				CreateFaceAcce(player, parentSpr, parentObj.transform);
			}
		}

		private void CreateFaceAcce(PlayerData player, solritor.Sprite parentSpr, Transform root)
		{
			// Also resets intervalPerPrio_, which later setup calls use for z.
			if( parentSpr != null )
			{
				intervalPerPrio_ = parentSpr.GetPosZIntervalPerPriority();
			}
			else
			{
				intervalPerPrio_ = INTV_PER_PRIO;
			}

			InstantiateAccessories(root, player);
		}

		private void InstantiateAccessories(Transform root, PlayerData player)
		{
			string face = string.Empty;

			// A missing or null Face slot leaves the name empty, which builds nothing.
			if( player != null && 
				player.Accessories.ContainsKey(PlayerAccessorySlot.Face) &&
				player.Accessories[PlayerAccessorySlot.Face] != null)
			{
				face = player.Accessories[PlayerAccessorySlot.Face];
			}

			InstantiateFaceAccessory(root, face, player);
		}

		private void InstantiateFaceAccessory(Transform root, string faceRes, PlayerData player)
		{
			if(faceRes==string.Empty)
			{
				return;
			}

			StringBuilder sb = new StringBuilder().Append(faceRes);

			// Same pairing as g_facelineShapeTypeList; any other faceline type leaves the name
			// unchanged.
			switch( player.FaceData.FacelineType )
			{
				case 0 : 
				case 1 :
					sb = sb.Replace("accessory_", "accessory_round_");
					break;

				case 2 :
				case 3 :
					sb = sb.Replace("accessory_", "accessory_oval_");
					break;

				case 4 :
				case 5 :
					sb = sb.Replace("accessory_", "accessory_square_");
					break;
			}

			// Path is name "/prefabs/" name, e.g. a value "accessory_01" with type 2 becomes
			// "accessory_oval_01/prefabs/accessory_oval_01".
			String asset = new StringBuilder().Append(sb.ToString()).Append("/prefabs/").Append(sb.ToString()).ToString();
			UnityEngine.Object faceObj = DataLoader.GetAsset<UnityEngine.Object>(asset);

			if(faceObj==null)
			{
				Debug.Log("<color=red>AvatarAccessoryPrefab: No Accessory Prefab \"" + asset + "\"</color>");
				return;
			}

			GameObject obj = UnityEngine.Object.Instantiate(faceObj) as GameObject;
			Transform acce = obj.transform;
			// Parented to root temporarily while the matching child is extracted.
			obj.transform.parent = root;

			// Stripping the prefix gives the child name to extract, e.g. "oval_01".
			sb = sb.Replace("accessory_", string.Empty);
			// Priority 5.52 sits between eyebrows (5.5) and hair (5.6).
			ApplyFaceAccePart(root, AvatarFacePrefab.PartNames[Parts.Face], 		acce, sb.ToString(), 5.52f);

			// Destroys the remainder of the prefab; the extracted child has already been moved
			// out.
			if( obj )
			{
				UnityEngine.Object.Destroy(obj);
			}

			return;
		}

		/// <remarks>
		/// 装備するフェイス装飾品のパーツ単体を作る.
		///   root:		アバターのルート.
		/// modelPart:		生成するアバターのパーツ.
		///    acce:	安易しようとしている装飾品のオブジェクト.
		///    bodyPartName:	どのアバター用のパーツだけ取り出すか.
		/// </remarks>
		private void ApplyFaceAccePart(Transform root, string modelPart, Transform acce, string bodyPartName, float zOffset)
		{
			// A prefab without a child of that name adds nothing.
			Transform target = acce.Find(bodyPartName);
			if (target == null)
			{
				return;
			}

			target.gameObject.layer = root.gameObject.layer;

			Vector3 pos		= target.localPosition;
			// Reparenting keeps the world pose, so x and y are restored from the prefab, z set
			// from zOffset, and rotation and scale reset to identity.
			target.parent	= root.Find(modelPart);
			pos.z			= intervalPerPrio_ * zOffset;
			target.localPosition	= pos;
			target.localRotation	= Quaternion.identity;
			target.localScale		= Vector3.one;

			faceAcces_.Add(target.gameObject);
		}
		#endregion
	}
}
