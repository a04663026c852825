using UnityEngine;
using System.Collections.Generic;
using System;

namespace solritor
{
/// <summary>
/// A sprite, which is constructed by multiple parts sprites.
/// </summary>
public class Sprite
{
	private const ushort BYTE_ORDER_MARK = 0xFEFF;
	private const ushort FORMAT_VERSION = 0x0000;
	private const uint USSHEAD_TYPE_USS = 0x4453534Bu;
	private const uint UNODHEAD_TYPE = 0x444F4E55u;
	private const uint UCELHEAD_TYPE = 0x4C454355u;
	private const uint UANMHEAD_TYPE = 0x4D4E4155u;

	/// <summary>
	/// The prefab path.
	/// <value>If string.Empty, the prefab isn't set.</value>
	/// </summary>
	private string prefabPath_ = string.Empty;

	public Sprite(int layer = 0)
	{
		Init(layer);
	}
	public void PreDestroy(bool unloadAssets = false)
	{
		Term(unloadAssets);
	}

	/// <summary>
	/// Clone this instance.
	/// </summary>
	public Sprite Clone()
	{
		Sprite cln = new Sprite(0);
		// The clone gets no asset, so IsLoaded returns false for it even when nodes were copied.
		Debug.Assert(cln != null);

		// Copy param.
		cln.layer_ = this.layer_;
		cln.isByShare_ = true;
		cln.asset_ = null;
		cln.assetDataSize_ = 0;
		cln.assetPath_ = null;
		cln.prefabPath_ = this.prefabPath_;
		if(prefabPath_ != string.Empty)
		{
			UnityEngine.Object obj = Pelrania.DataLoader.GetAsset<UnityEngine.Object>(prefabPath_);
			if(obj == null)
			{
				//DEBUG: ERROR.
				Debug.Print("<color=red>solritorSprite: No Prefab=" + prefabPath_ + "</color>");
			}
			else
			{
				prefab_ = (GameObject.Instantiate(obj) as GameObject).transform;
			}
		}
		if(this.nodes_ != null)
		{
			int nodeNum = this.nodes_.Length;
			cln.nodes_ = new SpriteNode[nodeNum];
			Debug.Assert(cln.nodes_ != null);
			for(int nno=0;nno<nodeNum;nno++)
			{
				cln.nodes_[nno] = this.nodes_[nno].Clone(prefab_);
			}
			// Parent links are restored only after all nodes are cloned, because a parent may come
			// later in the array.
			for(int nno=0;nno<nodeNum;nno++)
			{
				DispObject dispObj = cln.nodes_[nno].GetDispObject();
				int pno = cln.nodes_[nno].GetParentNodeIndex();
				if(pno >= 0)
				{
					DispObject parentDispObj = cln.nodes_[pno].GetDispObject();
					dispObj.GetTransform().parent = parentDispObj.GetTransform();
				}
			}
			if(prefab_)
			{
				GameObject.Destroy(prefab_.gameObject);
				prefab_ = null;
			}
		}
		else
		{
			cln.nodes_ = null;
		}

		if(this.cellss_ != null)
		{
			int textureNum = this.cellss_.Length;
			cln.cellss_ = new SpriteCell[textureNum][];
			Debug.Assert(cln.cellss_ != null);
			for(int tno=0;tno<textureNum;tno++)
			{
				int cellNum = this.cellss_[tno].Length;
				cln.cellss_[tno] = new SpriteCell[cellNum];
				Debug.Assert(cln.cellss_[tno] != null);
				for(int cno=0;cno<cellNum;cno++)
				{
					// Cells and animations are deep-copied, while the material arrays below copy
					// references to the same materials.
					cln.cellss_[tno][cno] = this.cellss_[tno][cno].Clone();
				}
			}
		}
		else
		{
			cln.cellss_ = null;
		}

		if(this.materialss_ != null)
		{
			int textureNum = this.materialss_.Length;
			cln.materialss_ = new UnityEngine.Material[textureNum][];
			Debug.Assert(cln.materialss_ != null);
			for(int tno=0;tno<textureNum;tno++)
			{
				cln.materialss_[tno] = new Material[5];
				Debug.Assert(cln.materialss_[tno] != null);
				for(int bno=0;bno<5;bno++)
				{
					cln.materialss_[tno][bno] = this.materialss_[tno][bno];
				}
			}
		}
		else
		{
			cln.materialss_ = null;
		}

		if(this.anims_ != null)
		{
			int animNum = this.anims_.Length;
			cln.anims_ = new SpriteAnim[animNum];
			Debug.Assert(cln.anims_ != null);
			for(int ano=0;ano<animNum;ano++)
			{
				cln.anims_[ano] = this.anims_[ano].Clone();
			}
		}
		else
		{		
			cln.anims_ = null;
		}
		cln.animNum_ = this.animNum_;
		cln.animNo_ = this.animNo_;
		cln.prevAnimNo_ = this.prevAnimNo_;
		if(this.animNum_ > 0)
		{
			cln.animCurFrames_ = new float[this.animNum_];
			Debug.Assert(cln.animCurFrames_ != null);
			cln.animIsLoops_ = new bool[this.animNum_];
			Debug.Assert(cln.animIsLoops_ != null);
			cln.animIsEnds_ = new bool[this.animNum_];
			Debug.Assert(cln.animIsEnds_ != null);
			for(int ano=0;ano<this.animNum_;ano++)
			{
				cln.animCurFrames_[ano] = this.animCurFrames_[ano];
				cln.animIsLoops_[ano] = this.animIsLoops_[ano];
				cln.animIsEnds_[ano] = this.animIsEnds_[ano];
			}
		}
		else
		{
			cln.animCurFrames_ = null;
			cln.animIsLoops_ = null;
			cln.animIsEnds_ = null;
		}
		cln.animIntpTime_ = this.animIntpTime_;
		cln.animIntpCount_ = this.animIntpCount_;
		if(this.nodeIgnores_ != null)
		{
			cln.nodeIgnores_ = new bool[this.nodeIgnores_.Length];
			Debug.Assert(cln.nodeIgnores_ != null);
			this.nodeIgnores_.CopyTo(cln.nodeIgnores_, 0);
		}
		else
		{
			cln.nodeIgnores_ = null;
		}
		if(this.nodeVariableAttrFlagss_ != null)
		{
			cln.nodeVariableAttrFlagss_ = new AttrFlag[this.nodeVariableAttrFlagss_.Length];
			Debug.Assert(cln.nodeVariableAttrFlagss_ != null);
			this.nodeVariableAttrFlagss_.CopyTo(cln.nodeVariableAttrFlagss_, 0);
		}
		else
		{
			cln.nodeVariableAttrFlagss_ = null;
		}

		cln.callback_ = this.callback_;
		cln.evalAttrFlags_ = this.evalAttrFlags_;
		cln.updateCount_ = this.updateCount_;
		cln.isDisp_ = this.isDisp_;
		cln.pos_ = this.pos_;
		cln.posOfs_ = this.posOfs_;
		cln.intervalPerIndex_ = this.intervalPerIndex_;
		cln.intervalPerPrio_ = this.intervalPerPrio_;
		cln.rot_ = this.rot_;
		cln.scale_ = this.scale_;
		cln.isFlipH_ = this.isFlipH_;
		cln.isFlipV_ = this.isFlipV_;

		return cln;
	}

	private void Init(int layer)
	{
		layer_ = layer;
		isByShare_ = false;
		asset_ = null;
		assetDataSize_ = 0;
		assetPath_ = null;
		nodes_ = null;
		cellss_ = null;
		materialss_ = null;
		anims_ = null;
		animNum_ = 0;
		animNo_ = 0;
		prevAnimNo_ = -1;
		animCurFrames_ = null;
		animIsLoops_ = null;
		animIsEnds_ = null;
		animIntpTime_ = 0;
		animIntpCount_ = 0.0f;
		nodeIgnores_ = null;
		nodeVariableAttrFlagss_ = null;
		callback_ = null;
		evalAttrFlags_ = AttrFlag.None;
		updateCount_ = 0;
		InitParam();
	}

	private void Term(bool unloadAssets = false)
	{
		Unload(unloadAssets);
	}

	/// <summary>
	/// Update display objects. (Must be called once per frame.)
	/// </summary>
	public void Update()
	{
		if(nodes_ == null)
		{
			return;
		}

		// Exec callback.
		if(callback_ != null)
		{
			// The callback runs before the nodes are evaluated, so any position, flag or animation
			// change it makes shows in this same frame.
			callback_(this);
		}

		// Update all nodes.
		for(int nno=0;nno<nodes_.Length;nno++)
		{
			// Ignore node.
			if(nodeIgnores_ != null && nodeIgnores_[nno])
			{
				continue;
			}

			// Once evaluated at least once, a hidden sprite only pushes its hidden state and skips
			// all evaluation. The very first update (count 0) evaluates everything even while
			// hidden, so the nodes start with correct values.
			if(updateCount_ > 0 && !isDisp_)
			{
				nodes_[nno].SetDisp(isDisp_, true);
			}
			else
			{
				nodes_[nno].SetDisp(isDisp_);

				// Get attribute evaluation flags.
				bool isRootNode = (nodes_[nno].GetParentNodeIndex() < 0);
				// After the first update, only attributes with two or more distinct values in the
				// current animation are re-evaluated. A constant attribute keeps what the first
				// update wrote.
				AttrFlag attrFlags = (nodeVariableAttrFlagss_ != null) ? nodeVariableAttrFlagss_[nno] : AttrFlag.All;
				// While blending between animations, every attribute changes each frame even if
				// its own keys are constant, so all attributes are evaluated.
				if(animIntpTime_ > 0)
				{
					attrFlags = AttrFlag.All;
				}

				// Eval node's local parames.
				SpriteAnimValue animVal = nodes_[nno].GetAnimValueCache();
				Vector3 pidpos;
				Vector3 pidrot;
				Vector3 pidscale;
				// Only root nodes take the sprite's own position, rotation and scale. Children
				// start from identity because their transform parent already applies them.
				if(isRootNode)
				{
					pidpos = pos_;
					pidrot = rot_;
					// A root flip is applied as a negative scale on that axis.
					pidscale.x = isFlipH_ ? -scale_.x : scale_.x;
					pidscale.y = isFlipV_ ? -scale_.y : scale_.y;
					pidscale.z = scale_.z;
				}
				else
				{
					pidpos = Vector3.zero;
					pidrot = Vector3.zero;
					pidscale = Vector3.one;
				}
				// An update count of 0, after load or ReevalAnim, forces every attribute to be
				// evaluated.
				if(updateCount_ <= 0 || (attrFlags & AttrFlag.Pos) != 0)
				{
					animVal.pos_.x = GetCurrentValue(nno, SpriteAttributeKind.PosX);
					animVal.pos_.y = GetCurrentValue(nno, SpriteAttributeKind.PosY);
				}
				if(updateCount_ <= 0 || (attrFlags & AttrFlag.Rot) != 0)
				{
					animVal.rot_.z = GetCurrentValue(nno, SpriteAttributeKind.RotZ);
				}
				if(updateCount_ <= 0 || (attrFlags & AttrFlag.Scl) != 0)
				{
					animVal.scale_.x = GetCurrentValue(nno, SpriteAttributeKind.SclX);
					animVal.scale_.y = GetCurrentValue(nno, SpriteAttributeKind.SclY);
				}
				pidpos.x += animVal.pos_.x;
				pidpos.y += animVal.pos_.y;
				pidrot.z += animVal.rot_.z;
				pidscale.x *= animVal.scale_.x;
				pidscale.y *= animVal.scale_.y;

				// Eval node's positions.
				if(nodes_[nno].GetNodeType() == SpriteNodeType.Prefab)
				{
					int prio = nodes_[nno].GetArrayIndex();
					float prioVal = nodes_[nno].prio;
					// This value marks a priority not yet evaluated. For prefab nodes the priority
					// is evaluated once and cached on the node, so later Prio keys have no effect
					// on them.
					if(prioVal == -123456.0f)
					{
						prioVal = GetCurrentValue(nno, SpriteAttributeKind.Prio);
						nodes_[nno].prio = prioVal;
					} 
					int pnno = nodes_[nno].GetParentNodeIndex();
					if(pnno >= 0)
					{
						prio -= nodes_[pnno].GetArrayIndex();
						prioVal -= nodes_[pnno].prio;
					}
					// Prefab nodes get their depth in the position, relative to the parent,
					// because the child transform already inherits the parent's z. For example,
					// interval per index 0.01 with index 5 and parent index 2, plus interval per
					// priority 0.1 with priority 3 and parent priority 1, gives 0.03 + 0.2 = 0.23,
					// plus posOfs_.z.
					pidpos.z += posOfs_.z+intervalPerIndex_*prio+intervalPerPrio_*prioVal;
				}
				nodes_[nno].SetPos(pidpos);
				nodes_[nno].SetRot(pidrot);
				nodes_[nno].SetScale(pidscale);

				// Display plane object.
				bool pidIsDisp = isDisp_;
				bool isExistInAnim = IsNodeExistInCurrentAnim(nno);
				if(nodes_[nno].GetNodeType() == SpriteNodeType.Normal)
				{
					// Eval priority.
					if(updateCount_ <= 0 || (attrFlags & AttrFlag.Prio) != 0)
					{
						Vector3 posOfs = posOfs_;
						int prio = nodes_[nno].GetArrayIndex();
						float prioVal = GetCurrentValue(nno, SpriteAttributeKind.Prio);
						// Normal nodes get their depth through the position offset, using the
						// absolute array index and priority rather than values relative to the
						// parent. For example, index 4, priority 2 and intervals 0.01 and 0.1 give
						// z + 0.24.
						posOfs.z += intervalPerIndex_*prio+intervalPerPrio_*prioVal;
						nodes_[nno].SetPosOffset(posOfs);
					}

					// Eval alpha.
					if(updateCount_ <= 0 || (attrFlags & AttrFlag.Alpha) != 0)
					{
						float alpha = GetCurrentValue(nno, SpriteAttributeKind.Alpha);
						nodes_[nno].SetAlpha(alpha);
					}

					// Eval flip.
					if(updateCount_ <= 0 || (attrFlags & AttrFlag.Flip) != 0)
					{
						// Any nonzero key value means the flip is on.
						bool flipH = (GetCurrentValue(nno, SpriteAttributeKind.FlipH) != 0.0f);
						bool flipV = (GetCurrentValue(nno, SpriteAttributeKind.FlipV) != 0.0f);
						nodes_[nno].SetFlipH(flipH);
						nodes_[nno].SetFlipV(flipV);
					}

					// Eval hide attribute.
					if(updateCount_ <= 0 || (attrFlags & AttrFlag.Hide) != 0)
					{
						bool isHideAttr = (GetCurrentValue(nno, SpriteAttributeKind.Hide) != 0.0f);
						nodes_[nno].SetDispByHideAttribute(!isHideAttr);
					}

					// Eval vertex color.
					bool isHasColorAttr = false;
					SpriteBlendType blendType = SpriteBlendType.Mix;
					if(updateCount_ <= 0 || (attrFlags & (AttrFlag.Color | AttrFlag.Cell)) != 0)
					{
						Color col = Color.white;
						if(GetCurrentColorValue(nno, ref blendType, ref col))
						{
							nodes_[nno].SetVertexColor(col);
							isHasColorAttr = true;
						}
					}

					// Eval pivot.
					if(updateCount_ <= 0 || (attrFlags & AttrFlag.Pivot) != 0)
					{
						Vector2 pivotOfs;
						pivotOfs.x = GetCurrentValue(nno, SpriteAttributeKind.PivotX);
						pivotOfs.y = GetCurrentValue(nno, SpriteAttributeKind.PivotY);
						nodes_[nno].SetPivotOffset(pivotOfs);
					}

					// Eval cell.
					if(updateCount_ <= 0 || (attrFlags & AttrFlag.Cell) != 0)
					{
						int cell = (int)GetCurrentValue(nno, SpriteAttributeKind.Cell);
						// The cell value packs the texture index in the high 16 bits and the cell
						// index in the low 16 bits, each sign-extended through short. For example,
						// 0x00020005 gives texture 2, cell 5. The default of -1 (no Cell key yet)
						// gives -1 for both, which fails the range check below.
						int textureIndex = (short)((cell >> 16) & 0xFFFF);
						int cellIndex = (short)(cell & 0xFFFF);

						if(0 <= textureIndex && textureIndex < cellss_.Length &&
							0 <= cellIndex && cellIndex < cellss_[textureIndex].Length)
						{
							// Material slot 0 is the plain vertex-colour material. Slots 1 to 4
							// hold the material for blend type (slot - 1), matching the order
							// built in ReadCellBlock, so a blend type is shifted up by one here.
							// The blend materials are used only when the node has a Color track.
							int shaderIndex = isHasColorAttr ? (int)(blendType + 1) : 0;
							if(materialss_ != null && materialss_[textureIndex] != null && materialss_[textureIndex][shaderIndex] != null)
							{
								nodes_[nno].SetMaterial(materialss_[textureIndex][shaderIndex]);
							}
							else
							{
								nodes_[nno].SetMaterial(null);
							}
							if(cellss_ != null && cellss_[textureIndex] != null && cellss_[textureIndex][cellIndex] != null)
							{
								nodes_[nno].SetCell(cellss_[textureIndex][cellIndex]);
							}
							else
							{
								nodes_[nno].SetCell(null);
							}
						}
						else
						{
							// An out-of-range or missing cell hides the node through
							// SetDispByAnim. This is how a node stays invisible before its first
							// Cell key.
							isExistInAnim = false;
						}
					}
				}
				nodes_[nno].SetDispBySprite(pidIsDisp);
				nodes_[nno].SetDispByAnim(isExistInAnim);
				nodes_[nno].Update();
			}
		}

		// Counting for interpolation.
		updateCount_++;
	}

	/// <summary>
	/// Load from *.uss file.
	/// </summary>
	/// <param name="path">File path.</param>
	/// <param name="prefabPath">Prefab path.</param>
	public void Load(string path, string prefabPath = "")
	{
		LoadShare(path, null, prefabPath);
	}

	/// <summary>
	/// Load from *.uss file with shared texture cell.
	/// </summary>
	/// <param name="path">File path.</param>
	/// <param name="prefabPath">Prefab path.</param>
	public void LoadShare(string path, Sprite shareSpr, string prefabPath = "")
	{
		// Unload previous.
		Unload();

		// Init values.
		InitParam();

		// Load a prefab.
		prefabPath_ = prefabPath;
		if(prefabPath != string.Empty)
		{
			UnityEngine.Object obj = Pelrania.DataLoader.GetAsset<UnityEngine.Object>(prefabPath);
			if(obj == null)
			{
				//DEBUG: ERROR.
				Debug.Print("<color=red>solritorSprite: No Prefab=" + prefabPath + "</color>");
			}
			else
			{
				prefab_ = (GameObject.Instantiate(obj) as GameObject).transform;
			}
		}

		// Load a asset.
		isByShare_ = (shareSpr != null);
		asset_ = Pelrania.DataLoader.GetAsset<UnityEngine.TextAsset>(path);
		if(asset_ == null)
		{
			return;
		}
		// This must be set before Read, because ReadHeader compares it to the declared size.
		assetDataSize_ = asset_.bytes.Length;
		assetPath_ = path;

		Pelrania.BinaryReader reader = new Pelrania.BinaryReader(asset_.bytes);

		// Read data.
		Read(reader, shareSpr);

		// Setup the node ignore flags with current animation.
		SetupNodeIgnoreByCurrentAnim();

		// Setup the attribute variable flags.
		SetupNodeVariableAttributeByCurrentAnim();

		// A zero count makes the first Update evaluate every attribute.
		updateCount_ = 0;
	}

	/// <summary>
	/// Unload assets.
	/// </summary>
	public void Unload(bool unloadAssets = false)
	{
		// Release anims.
		animIsEnds_ = null;
		animIsLoops_ = null;
		animCurFrames_ = null;
		if(anims_ != null)
		{
			for(int ano=anims_.Length-1;ano>=0;ano--)
			{
				if(anims_[ano] != null)
				{
					anims_[ano].PreDestroy();
					anims_[ano] = null;
				}
			}
			anims_ = null;
		}

		// Release materials.
		if(materialss_ != null)
		{
			for(int i=materialss_.Length-1;i>=0;i--)
			{
				if(materialss_[i] != null)
				{
					for(int j=materialss_[i].Length-1;j>=0;j--)
					{
						if(materialss_[i][j] != null)
						{
							// Materials are destroyed only by the sprite that created them. Their
							// textures are unloaded only when unloadAssets is requested.
							if(isByShare_ == false)
							{
								if(unloadAssets)
								{
									Resources.UnloadAsset(materialss_[i][j].mainTexture);
								}
								UnityEngine.GameObject.Destroy(materialss_[i][j]);
							}
							materialss_[i][j] = null;
						}
					}
					materialss_[i] = null;
				}
			}
			materialss_ = null;
		}

		// Release cells.
		if(cellss_ != null)
		{
			for(int i=cellss_.Length-1;i>=0;i--)
			{
				if(cellss_[i] != null)
				{
					for(int j=cellss_[i].Length-1;j>=0;j--)
					{
						if(cellss_[i][j] != null)
						{
							cellss_[i][j].PreDestroy();
							cellss_[i][j] = null;
						}
					}
					cellss_[i] = null;
				}
			}
			cellss_ = null;
		}

		// Release nodes.
		if(nodes_ != null)
		{
			for(int i=nodes_.Length-1;i>=0;i--)
			{
				if(nodes_[i] != null)
				{
					nodes_[i].PreDestroy();
					nodes_[i] = null;
				}
			}
			nodes_ = null;
		}

		// Unload asset.
		if(asset_ != null)
		{
			if(unloadAssets)
			{
				Resources.UnloadAsset(asset_);
			}
			asset_ = null;
		}

		assetPath_ = null;
	}

	/// <summary>
	/// Return a sprite is loaded or not.
	/// </summary>
	public bool IsLoaded()
	{
		return (asset_ != null);
	}

	/// <summary>
	/// Get the layer.
	/// </summary>
	public int GetLayer()
	{
		return layer_;
	}

	/// <summary>
	/// Get animation numbers.
	/// </summary>
	public int GetAnimNum()
	{
		// This returns 0 whenever anims_ is null, which makes every frame accessor treat the
		// sprite as having no animation.
		if(anims_ != null)
		{
			return animNum_;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Set a animation number.
	/// </summary>
	/// <param name="animNo">Animation number.</param>
	public void SetAnimNo(int animNo)
	{
		SetAnimNo(animNo, 0);
	}

	/// <summary>
	/// Set a animation number.
	/// </summary>
	/// <param name="animNo">Animation number.</param>
	/// <param name="animIntpTime">Animation interpolation time.</param>
	public void SetAnimNo(int animNo, int animIntpTime)
	{
		// The previous number is recorded even when it equals the new one. Re-setting the same
		// animation restarts the blend count but skips the node setup and re-evaluation below.
		prevAnimNo_ = animNo_;
		animNo_ = animNo;
		animIntpTime_ = animIntpTime;
		animIntpCount_ = 0.0f;

		if(nodeIgnores_ == null || animNo_ != prevAnimNo_)
		{
			SetupNodeIgnoreByCurrentAnim();
		}
		if(nodeVariableAttrFlagss_ == null || animNo_ != prevAnimNo_)
		{
			SetupNodeVariableAttributeByCurrentAnim();
		}
		// A new animation forces a full evaluation on the next Update, because the
		// variable-attribute flags only describe changes within one animation.
		if(animNo_ != prevAnimNo_)
		{
			ReevalAnim();
		}
	}

	/// <summary>
	/// Set a animation number with the animation name.
	/// </summary>
	/// <param name="animName">Animation name.</param>
	public void SetAnimNo(string animName)
	{
		SetAnimNo(animName, 0);
	}

	/// <summary>
	/// Set a animation number with the animation name.
	/// </summary>
	/// <param name="animName">Animation name.</param>
	/// <param name="animIntpTime">Animation interpolation time.</param>
	public void SetAnimNo(string animName, int animIntpTime)
	{
		SetAnimNo(SearchAnimNoByName(animName), animIntpTime);
	}

	/// <summary>
	/// Get a set animation number.
	/// </summary>
	public int GetAnimNo()
	{
		return animNo_;
	}

	/// <summary>
	/// Search a animation number with the name.
	/// </summary>
	/// <param name="animName">Animation name.</param>
	/// <returns>Animation number. If is not exist the animation, return -1.</returns>
	public int SearchAnimNoByName(string animName)
	{
		int animNum = GetAnimNum();
		for(int i=0;i<animNum;i++)
		{
			if(anims_[i] != null && anims_[i].Name == animName)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Return the have animation or not.
	/// </summary>
	/// <param name="animNo">Animation number.</param>
	/// <returns>If animation has registered, true.</returns>
	public bool IsAnimNoExist(int animNo)
	{
		int animNum = GetAnimNum();
		return (animNo >= 0 && animNo < animNum);
	}

	/// <summary>
	/// Return the have animation or not.
	/// </summary>
	/// <param name="animName">Animation name.</param>
	/// <returns>If animation has registered, true.</returns>
	public bool IsAnimNoExist(string animName)
	{
		return (SearchAnimNoByName(animName) >= 0);
	}

	/// <summary>
	/// Restart current animation from the head.
	/// </summary>
	public void RestartAnim()
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			// Frames are stored per animation. Switching animations does not reset the frame, so
			// returning to an animation resumes where it stopped unless restarted.
			animCurFrames_[animNo_] = 0.0f;
			animIsEnds_[animNo_] = false;
		}
	}

	/// <summary>
	/// Proceed animation.
	/// </summary>
	/// <param name="frame">Frame count. (0-60)</param>
	/// <param name="isWithoutIntp">If this parameter is true, interpolation time is not countup.</param>
	/// <note>Must be call once per frame.</note>
	public void TickAnim(float frame, bool isWithoutIntp = false)
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			animCurFrames_[animNo_] += frame;
			if(frame > 0.0f)
			{
				if(animCurFrames_[animNo_] >= anims_[animNo_].FrameCount)
				{
					if(animIsLoops_[animNo_])
					{
						// A looping animation wraps by whole lengths. For example, length 30 at
						// frame 28 plus 5 gives 3. Reverse playback wraps the same way below zero.
						while(animCurFrames_[animNo_] >= anims_[animNo_].FrameCount)
						{
							animCurFrames_[animNo_] -= anims_[animNo_].FrameCount;
						}
					}
					else
					{
						// A non-looping animation clamps at its length, or at 0 when playing
						// backwards, and reports end. RestartAnim clears that flag.
						animCurFrames_[animNo_] = anims_[animNo_].FrameCount;
						animIsEnds_[animNo_] = true;
					}
				}
			}
			else if(frame < 0.0f)
			{
				if(animCurFrames_[animNo_] < 0.0f)
				{
					if(animIsLoops_[animNo_])
					{
						while(animCurFrames_[animNo_] < 0.0f)
						{
							animCurFrames_[animNo_] += anims_[animNo_].FrameCount;
						}
					}
					else
					{
						animCurFrames_[animNo_] = 0.0f;
						animIsEnds_[animNo_] = true;
					}
				}
			}
			// The blend counter advances with the same frame step and is clamped at the blend
			// time. The tick after it reaches the time clears both, which ends interpolation in
			// GetCurrentValue.
			if(!isWithoutIntp && animIntpTime_ > 0)
			{
				if(animIntpCount_ < animIntpTime_)
				{
					animIntpCount_ += frame;
					if(animIntpCount_ > animIntpTime_)
					{
						animIntpCount_ = animIntpTime_;
					}
				}
				else
				{
					animIntpTime_ = 0;
					animIntpCount_ = 0.0f;
				}
			}
		}
	}

	/// <summary>
	/// Get the current animation frame.
	/// </summary>
	public float GetAnimCurrentFrame()
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			return animCurFrames_[animNo_];
		}		
		else
		{
			return 0.0f;
		}
	}

	/// <summary>
	/// Set the current animation frame.
	/// </summary>
	/// <param name="frame">Animation frame.</param>
	public void SetAnimCurrentFrame(float frame)
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			animCurFrames_[animNo_] = frame;
		}		
	}

	/// <summary>
	/// Get the set animation frame.
	/// </summary>
	public int GetAnimFrame()
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			return anims_[animNo_].FrameCount;
		}		
		return 0;
	}

	/// <summary>
	/// Set animation loop.
	/// </summary>
	/// <param name="isLoop">If set to <c>true</c> is loop.</param>
	public void SetAnimLoop(bool isLoop)
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			animIsLoops_[animNo_] = isLoop;
		}
	}

	/// <summary>
	/// Return the set animation is loop or not.
	/// </summary>
	/// <returns><c>true</c> if current animation is loop; Otherwise, <c>false</c>.</returns>
	public bool IsAnimLoop()
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			return animIsLoops_[animNo_];
		}
		return false;
	}

	/// <summary>
	/// Return the set animation is end or not.
	/// </summary>
	public bool IsAnimEnd()
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			return animIsEnds_[animNo_];
		}
		return false;
	}

	/// <summary>
	/// Setup the node ignore flags.
	/// </summary>
	public void SetupNodeIgnoreByCurrentAnim()
	{
		// This runs only once animations exist, and animations are read after nodes, so nodes_ is
		// set by then.
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			// Prepare the flags.
			if(nodeIgnores_ == null || nodes_.Length != nodeIgnores_.Length)
			{
				nodeIgnores_ = null;
				nodeIgnores_ = new bool[nodes_.Length];
				Debug.Assert(nodeIgnores_ != null);
			}
			// Setup the node ignore flags.
			for(int nno=0;nno<nodes_.Length;nno++)
			{
				bool isExist = IsNodeExistInCurrentAnim(nno);
				// Nodes absent from the current animation are hidden right away, not on the next
				// Update.
				nodes_[nno].SetDisp(isDisp_ && isExist, true);
				nodeIgnores_[nno] = !isExist;
			}
		}
	}

	/// <summary>
	/// Setup the node has variable attribute flags.
	/// </summary>
	public void SetupNodeVariableAttributeByCurrentAnim()
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			// Prepare the flags.
			if(nodeVariableAttrFlagss_ == null || nodes_.Length != nodeVariableAttrFlagss_.Length)
			{
				nodeVariableAttrFlagss_ = null;
				nodeVariableAttrFlagss_ = new AttrFlag[nodes_.Length];
				Debug.Assert(nodeVariableAttrFlagss_ != null);
			}
			// Setup the node variable attribute flags.
			for(int nno=0;nno<nodes_.Length;nno++)
			{
				AttrFlag flags = AttrFlag.None;
				for(SpriteAttributeKind attrKind=SpriteAttributeKind.Cell;
					attrKind<=SpriteAttributeKind.User;attrKind++)
				{
					if(GetValueNumInCurrentAnim(nno, attrKind) >= 2)
					{
						// The flag bit position is the attribute kind's integer value. AttrFlag
						// bit n must therefore stay aligned with SpriteAttributeKind value n for
						// Cell through User, or the Pos, Rot and similar masks used in Update test
						// the wrong attributes.
						flags |= (AttrFlag)(1 << (int)attrKind);
					}
				}
				nodeVariableAttrFlagss_[nno] = flags;
			}
		}
	}

	/// <summary>
	/// Set callback delegate.
	/// </summary>
	/// <param name="callback">Callback delegate.</param>
	public void SetCallback(CallbackDelegate callback)
	{
		callback_ = callback;
	}

	/// <summary>
	/// Reset callback delegate.
	/// </summary>
	public void ResetCallback()
	{
		callback_ = null;
	}

	/// <summary>
	/// Enum for evaluation attribute flags.
	/// </summary>
	public enum AttrFlag
	{
		Cell	= (1 << 0),
		PosX	= (1 << 1),
		PosY	= (1 << 2),
		PosZ	= (1 << 3),
		RotX	= (1 << 4),
		RotY	= (1 << 5),
		RotZ	= (1 << 6),
		SclX	= (1 << 7),
		SclY	= (1 << 8),
		Alpha	= (1 << 9),
		Prio	= (1 << 10),
		FlipH	= (1 << 11),
		FlipV	= (1 << 12),
		Hide	= (1 << 13),
		Color	= (1 << 14),
		Vertex	= (1 << 15),
		PivotX	= (1 << 16),
		PivotY	= (1 << 17),
		AnchorX	= (1 << 18),
		AnchorY	= (1 << 19),
		SizeX	= (1 << 20),
		SizeY	= (1 << 21),
		ImgFlipH	= (1 << 22),
		ImgFlipV	= (1 << 23),
		UvTX	= (1 << 24),
		UvTY	= (1 << 25),
		UvRZ	= (1 << 26),
		UvSX	= (1 << 27),
		UvSY	= (1 << 28),
		BoundR	= (1 << 29),
		User	= (1 << 30),
		None	= 0,
		/// <summary>
		/// All sets every bit, so every attribute is evaluated.
		/// </summary>
		All		= (-1),
		Pos		= (PosX | PosY | PosZ),
		Rot		= (RotX | RotY | RotZ),
		Scl		= (SclX | SclY),
		Flip	= (FlipH | FlipV),
		Pivot	= (PivotX | PivotY),
		Anchor	= (AnchorX | AnchorY),
		Size	= (SizeX | SizeY),
		ImgFlip	= (ImgFlipH | ImgFlipV),
		UvT		= (UvTX | UvTY),
		UvR		= (UvRZ),
		UvS		= (UvSX | UvSY),
	};

	/// <summary>
	/// Set a evaluation attribute flags.
	/// </summary>
	public void SetEvalAttributeFlags(AttrFlag attrFlags)
	{
		evalAttrFlags_ = attrFlags;
	}

	/// <summary>
	/// Return a current evaluation attribute flags.
	/// </summary>
	public AttrFlag GetEvalAttributeFlags()
	{
		return evalAttrFlags_;
	}

	/// <summary>
	/// Reevaluate animation again.
	/// </summary>
	public void ReevalAnim()
	{
		// Counting reset.
		updateCount_ = 0;
	}

	/// <summary>
	/// Set a display.
	/// </summary>
	/// <param name="isDisp">If set to <c>true</c> is to display.</param>
	public void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}

	/// <summary>
	/// Set a display.
	/// </summary>
	/// <param name="isDisp">If set to <c>true</c> is to display.</param>
	/// <param name="isImmediately">If set to <c>true</c> is immediately.</param>
	public void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if(isImmediately)
		{
			// An immediate change runs a full Update, including the callback.
			Update();
		}
	}

	/// <summary>
	/// Return the display or not.
	/// </summary>
	/// <returns><c>true</c> if is display; Otherwise, <c>false</c>.</returns>
	public bool IsDisp()
	{
		return isDisp_;
	}

	/// <summary>
	/// Set a position.
	/// </summary>
	public void SetPos(Vector3 pos)
	{
		pos_ = pos;
	}

	/// <summary>
	/// Get a position.
	/// </summary>
	public Vector3 GetPos()
	{
		return pos_;
	}

	/// <summary>
	/// Set a position offset.
	/// </summary>
	/// <note>
	/// This value must be set before <c>Update()</c>.
	/// </note>
	public void SetPosOffset(Vector3 posOfs)
	{
		posOfs_ = posOfs;
	}

	/// <summary>
	/// Get a position offset.
	/// </summary>
	public Vector3 GetPosOffset()
	{
		return posOfs_;
	}

	/// <summary>
	/// Set a position z-axis interval value per index for Z coordinate.
	/// </summary>
	/// <note>
	/// This value must be set before <c>Update()</c>.
	/// </note>
	public void SetPosZIntervalPerIndex(float interval)
	{
		intervalPerIndex_ = interval;
	}

	/// <summary>
	/// Get a position z-axis interval value per index for Z coordinate.
	/// </summary>
	public float GetPosZIntervalPerIndex()
	{
		return intervalPerIndex_;
	}

	/// <summary>
	/// Set a position z-axis interval value per priority for Z coordinate.
	/// </summary>
	/// <note>
	/// This value must be set before <c>Update()</c>.
	/// </note>
	public void SetPosZIntervalPerPriority(float interval)
	{
		intervalPerPrio_ = interval;
	}

	/// <summary>
	/// Get a position z-axis interval value per priority for Z coordinate.
	/// </summary>
	public float GetPosZIntervalPerPriority()
	{
		return intervalPerPrio_;
	}

	/// <summary>
	/// Set a rotation.
	/// </summary>
	public void SetRot(Vector3 rot)
	{
		rot_ = rot;
	}

	/// <summary>
	/// Get a rotation.
	/// </summary>
	public Vector3 GetRot()
	{
		return rot_;
	}

	/// <summary>
	/// Set a scale.
	/// </summary>
	public void SetScale(Vector3 scale)
	{
		scale_ = scale;
	}

	/// <summary>
	/// Get a scale.
	/// </summary>
	public Vector3 GetScale()
	{
		return scale_;
	}

	/// <summary>
	/// Set a root sprite horizontal flip.
	/// <param name="isFlipH">Horizontal flip or not.</param>
	/// </summary>
	/// <note>Outside this sprite is not flipped.</note>
	public void SetFlipH(bool isFlipH)
	{
		isFlipH_ = isFlipH;
	}

	/// <summary>
	/// Get a root sprite horizontal flip state.
	/// </summary>
	/// <returns>If root sprite is horizontal flipped, true.</returns>
	/// <note>Outside this sprite is not flipped.</note>
	public bool IsFlipH()
	{
		return isFlipH_;
	}

	/// <summary>
	/// Set a root sprite vertical flip.
	/// <param name="isFlipV">Vertical flip or not.</param>
	/// </summary>
	/// <note>Outside this sprite is not flipped.</note>
	public void SetFlipV(bool isFlipV)
	{
		isFlipV_ = isFlipV;
	}

	/// <summary>
	/// Get a root sprite vertical flip state.
	/// </summary>
	/// <returns>If root sprite is vertical flipped, true.</returns>
	/// <note>Outside this sprite is not flipped.</note>
	public bool IsFlipV()
	{
		return isFlipV_;
	}

	/// <summary>
	/// Set a all nodes vertex color.
	/// </summary>
	public void SetVertexColor(Color vtxColor)
	{
		if(nodes_ == null)
		{
			return;
		}
		for(int i=0;i<nodes_.Length;i++)
		{
			SetNodeVertexColorImpl(i, vtxColor, false);
		}
	}

	/// <summary>
	/// Set a all nodes vertex alpha.
	/// </summary>
	public void SetVertexAlpha(float vtxAlpha)
	{
		if(nodes_ == null)
		{
			return;
		}
		for(int i=0;i<nodes_.Length;i++)
		{
			SetNodeVertexAlphaImpl(i, vtxAlpha, false);
		}
	}

	/// <summary>
	/// Set a all nodes uv margin.
	/// </summary>
	public void SetUvMargin(float uvMargin)
	{
		if(nodes_ == null)
		{
			return;
		}
		for(int i=0;i<nodes_.Length;i++)
		{
			SetNodeUvMarginImpl(i, uvMargin, false);
		}
	}
	
	/// <summary>
	/// Add colliders for all nodes.
	/// </summary>
	public void AddCollider()
	{
		if(nodes_ == null)
		{
			return;
		}
		for(int i=0;i<nodes_.Length;i++)
		{
			AddNodeColliderImpl(i, false);
		}
	}

	/// <summary>
	/// Delete colliders for all nodes.
	/// </summary>
	public void DeleteCollider()
	{
		if(nodes_ == null)
		{
			return;
		}
		for(int i=0;i<nodes_.Length;i++)
		{
			DeleteNodeColliderImpl(i, false);
		}
	}
	
	/// <summary>
	/// Get a list of collider.
	/// </summary>
	public MeshCollider[] GetColliderList()
	{
		if(nodes_ == null)
		{
			return null;
		}
		List<MeshCollider> list = new List<MeshCollider>();
		for(int i=0;i<nodes_.Length;i++)
		{
			MeshCollider col = nodes_[i].GetCollider();
			if(col != null)
			{
				list.Add(col);
			}
		}
		if(list.Count > 0)
		{
			MeshCollider[] cols_ = new MeshCollider[list.Count];
			Debug.Assert(cols_ != null);
			for(int i=0;i<list.Count;i++)
			{
				cols_[i] = list[i];
			}
			return cols_;
		}
		return null;		
	}

	/// <summary>
	/// Set a GameObject for parent of this sprite.
	/// </summary>
	public void SetParentGameObject(GameObject parentObj)
	{
		if(nodes_ == null)
		{
			return;
		}
		int layer = 0;
		if(parentObj != null)
		{
			layer = parentObj.layer;
		}
		for(int i=0;i<nodes_.Length;i++)
		{
			bool isRootNode = (nodes_[i].GetParentNodeIndex() < 0);
			DispObject dispObj = nodes_[i].GetDispObject();
			if(isRootNode)
			{
				// Only root nodes are re-parented, but the layer is applied to every node.
				dispObj.GetTransform().parent = (parentObj != null) ? parentObj.transform : null;
			}
			dispObj.GetGameObject().layer = layer;
		}
	}

	/// <summary>
	/// Get a DispObject by node name.
	/// </summary>
	/// <returns>If couldn't found for the name, return null.</returns>
	public DispObject FindDispObject(string name)
	{
		if(nodes_ == null)
		{
			return null;
		}
		for(int i=0;i<nodes_.Length;i++)
		{
			DispObject dispObj = nodes_[i].GetDispObject();
			GameObject obj = dispObj.GetGameObject();
			// The first node with a matching name wins.
			if(obj.name == name)
			{
				return dispObj;
			}
		}
		return null;		
	}

	/// <summary>
	/// Get a GameObject by node name.
	/// </summary>
	/// <returns>If couldn't found for the name, return null.</returns>
	public GameObject FindGameObject(string name)
	{
		DispObject dispObj = FindDispObject(name);
		if(dispObj != null)
		{
			return dispObj.GetGameObject();
		}
		return null;
	}
	
	/// <summary>
	/// Get the node attribute current value by the node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="attrKind">Attribute kind.</param>
	/// <returns>Attribute value. If fail to search the node with the name, return 0.0.</returns>
	public float GetNodeAttributeCurrentValue(string name, SpriteAttributeKind attrKind)
	{
		int nodeIndex = FindNodeIndex(name);
		if(nodeIndex >= 0)
		{
			return GetCurrentValue(nodeIndex, attrKind);
		}
		return 0.0f;
	}

	/// <summary>
	/// Set node's display flag by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="isDisp">If set to <c>true</c> is to display.</param>
	public void SetNodeDisp(string name, bool isDisp)
	{
		SetNodeDisp(name, isDisp, false);
	}

	/// <summary>
	/// Set node's display flag by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="isDisp">If set to <c>true</c> is to display.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	public void SetNodeDisp(string name, bool isDisp, bool isRecursive)
	{
		SetNodeDispImpl(FindNodeIndex(name), isDisp, isRecursive);
	}

	/// <summary>
	/// Set node's display flag by node index.
	/// </summary>
	/// <param name="nodeIndex">Node index.</param>
	/// <param name="isDisp">If set to <c>true</c> is display.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	void SetNodeDispImpl(int nodeIndex, bool isDisp, bool isRecursive)
	{
		if(nodes_ == null)
		{
			return;
		}
		if(nodeIndex < 0 || nodeIndex >= nodes_.Length)
		{
			return;
		}
		nodes_[nodeIndex].SetDispByIndividual(isDisp);
		if(isRecursive)
		{
			for(int i=0;i<nodes_.Length;i++)
			{
				if(nodes_[i].GetParentNodeIndex() == nodeIndex)
				{
					// Children are found by scanning for the parent index, so the whole subtree
					// below the node is reached.
					SetNodeDispImpl(i, isDisp, isRecursive);
				}
			}
		}
	}

	/// <summary>
	/// Set node's vertex color by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="vtxColor">Vertex color.</param>
	public void SetNodeVertexColor(string name, Color vtxColor)
	{
		SetNodeVertexColor(name, vtxColor, false);
	}

	/// <summary>
	/// Set node's vertex color by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="vtxColor">Vertex color.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	public void SetNodeVertexColor(string name, Color vtxColor, bool isRecursive)
	{
		SetNodeVertexColorImpl(FindNodeIndex(name), vtxColor, isRecursive);
	}

	/// <summary>
	/// Set node's vertex color by node index.
	/// </summary>
	/// <param name="nodeIndex">Node index.</param>
	/// <param name="vtxColor">Vertex color.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	void SetNodeVertexColorImpl(int nodeIndex, Color vtxColor, bool isRecursive)
	{
		if(nodes_ == null)
		{
			return;
		}
		if(nodeIndex < 0 || nodeIndex >= nodes_.Length)
		{
			return;
		}
		nodes_[nodeIndex].SetVertexColor(vtxColor);
		if(isRecursive)
		{
			for(int i=0;i<nodes_.Length;i++)
			{
				if(nodes_[i].GetParentNodeIndex() == nodeIndex)
				{
					SetNodeVertexColorImpl(i, vtxColor, isRecursive);
				}
			}
		}
	}

	/// <summary>
	/// Set node's vertex alpha by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="vtxAlpha">Vertex alpha.</param>
	public void SetNodeVertexAlpha(string name, float vtxAlpha)
	{
		SetNodeVertexAlpha(name, vtxAlpha, false);
	}

	/// <summary>
	/// Set node's vertex alpha by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="vtxAlpha">Vertex alpha.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	public void SetNodeVertexAlpha(string name, float vtxAlpha, bool isRecursive)
	{
		SetNodeVertexAlphaImpl(FindNodeIndex(name), vtxAlpha, isRecursive);
	}

	/// <summary>
	/// Set node's vertex alpha by node index.
	/// </summary>
	/// <param name="nodeIndex">Node index.</param>
	/// <param name="vtxAlpha">Vertex alpha.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	void SetNodeVertexAlphaImpl(int nodeIndex, float vtxAlpha, bool isRecursive)
	{
		if(nodes_ == null)
		{
			return;
		}
		if(nodeIndex < 0 || nodeIndex >= nodes_.Length)
		{
			return;
		}
		nodes_[nodeIndex].SetVertexAlpha(vtxAlpha);
		if(isRecursive)
		{
			for(int i=0;i<nodes_.Length;i++)
			{
				if(nodes_[i].GetParentNodeIndex() == nodeIndex)
				{
					SetNodeVertexAlphaImpl(i, vtxAlpha, isRecursive);
				}
			}
		}
	}
	
	/// <summary>
	/// Set node's uv margin by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="uvMargin">Uv margin.</param>
	public void SetNodeUvMargin(string name, float uvMargin)
	{
		SetNodeUvMargin(name, uvMargin, false);
	}

	/// <summary>
	/// Set node's uv margin by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="uvMargin">Uv margin.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	public void SetNodeUvMargin(string name, float uvMargin, bool isRecursive)
	{
		SetNodeUvMarginImpl(FindNodeIndex(name), uvMargin, isRecursive);
	}
	
	/// <summary>
	/// Set node's uv margin by node index.
	/// </summary>
	/// <param name="nodeIndex">Node index.</param>
	/// <param name="uvMargin">Uv margin.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	void SetNodeUvMarginImpl(int nodeIndex, float uvMargin, bool isRecursive)
	{
		if(nodes_ == null)
		{
			return;
		}
		if(nodeIndex < 0 || nodeIndex >= nodes_.Length)
		{
			return;
		}
		nodes_[nodeIndex].SetUvMargin(uvMargin);
		if(isRecursive)
		{
			for(int i=0;i<nodes_.Length;i++)
			{
				if(nodes_[i].GetParentNodeIndex() == nodeIndex)
				{
					SetNodeUvMarginImpl(i, uvMargin, isRecursive);
				}
			}
		}
	}

	/// <summary>
	/// Add collider for one node by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	public void AddNodeCollider(string name)
	{
		AddNodeCollider(name, false);
	}

	/// <summary>
	/// Add collider for one node by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	public void AddNodeCollider(string name, bool isRecursive)
	{
		AddNodeColliderImpl(FindNodeIndex(name), isRecursive);
	}

	/// <summary>
	/// Add collider for one node by node index.
	/// </summary>
	/// <param name="nodeIndex">Node index.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	void AddNodeColliderImpl(int nodeIndex, bool isRecursive)
	{
		if(nodes_ == null)
		{
			return;
		}
		if(nodeIndex < 0 || nodeIndex >= nodes_.Length)
		{
			return;
		}
		nodes_[nodeIndex].AddCollider();
		if(isRecursive)
		{
			for(int i=0;i<nodes_.Length;i++)
			{
				if(nodes_[i].GetParentNodeIndex() == nodeIndex)
				{
					AddNodeColliderImpl(i, isRecursive);
				}
			}
		}
	}

	/// <summary>
	/// Delete collider for one node by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	public void DeleteNodeCollider(string name)
	{
		DeleteNodeCollider(name, false);
	}

	/// <summary>
	/// Delete collider for one node by node name.
	/// </summary>
	/// <param name="name">Node name.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	public void DeleteNodeCollider(string name, bool isRecursive)
	{
		DeleteNodeColliderImpl(FindNodeIndex(name), isRecursive);
	}

	/// <summary>
	/// Delete collider for one node by node index.
	/// </summary>
	/// <param name="nodeIndex">Node index.</param>
	/// <param name="isRecursive">If set to <c>true</c> children are recursive.</param>
	void DeleteNodeColliderImpl(int nodeIndex, bool isRecursive)
	{
		if(nodes_ == null)
		{
			return;
		}
		if(nodeIndex < 0 || nodeIndex >= nodes_.Length)
		{
			return;
		}
		nodes_[nodeIndex].DeleteCollider();
		if(isRecursive)
		{
			for(int i=0;i<nodes_.Length;i++)
			{
				if(nodes_[i].GetParentNodeIndex() == nodeIndex)
				{
					DeleteNodeColliderImpl(i, isRecursive);
				}
			}
		}
	}
	
	/// <summary>
	/// Get one collider by node name.
	/// </summary>
	/// <returns>Collider.</returns>
	/// <param name="name">Node name.</param>
	public MeshCollider GetNodeCollider(string name)
	{
		return GetNodeColliderImpl(FindNodeIndex(name));
	}

	/// <summary>
	/// Get one collider by node index.
	/// </summary>
	/// <returns>Collider.</returns>
	/// <param name="nodeIndex">Node index.</param>
	MeshCollider GetNodeColliderImpl(int nodeIndex)
	{
		if(nodes_ == null)
		{
			return null;
		}
		if(nodeIndex < 0 || nodeIndex >= nodes_.Length)
		{
			return null;
		}
		return nodes_[nodeIndex].GetCollider();
	}

	/// <summary>
	/// Get node index number by node name.
	/// </summary>
	/// <returns>If the node isn't found, return -1.</returns>
	/// <param name="name">Node name.</param>
	int FindNodeIndex(string name)
	{
		if(nodes_ == null)
		{
			return -1;
		}
		for(int i=0;i<nodes_.Length;i++)
		{
			DispObject dispObj = nodes_[i].GetDispObject();
			GameObject obj = dispObj.GetGameObject();
			if(obj.name == name)
			{
				return i;
			}
		}
		return -1;		
	}

	/// <summary>
	/// Get a materilal numbers.
	/// </summary>
	int GetMaterialNum()
	{
		if(materialss_ != null)
		{
			return materialss_.Length;
		}
		return 0;
	}

	/// <summary>
	/// Get a material.
	/// </summary>
	/// <param name="textureIndex">Texture index.</param>
	/// <param name="shaderIndex">Shader index.</param>
	Material GetMaterial(int textureIndex, int shaderIndex)
	{
		if(materialss_ != null)
		{
			if(materialss_[textureIndex] != null)
			{
				return materialss_[textureIndex][shaderIndex];
			}
			else
			{
				return null;
			}
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Initialize param values.
	/// </summary>
	void InitParam()
	{
		isDisp_ = true;
		pos_ = Vector3.zero;
		posOfs_ = Vector3.zero;
		intervalPerIndex_ = 0.0f;
		intervalPerPrio_ = 0.0f;
		rot_ = Vector3.zero;
		scale_ = Vector3.one;
		isFlipH_ = false;
		isFlipV_ = false;
	}

	/// <summary>
	/// Read form a BinaryAsset.
	/// </summary>
	bool Read(Pelrania.BinaryReader reader, Sprite shareSpr)
	{
		// Read header.
		if(! ReadHeader(reader))
		{
			return false;
		}

		// Read node data block.
		if(! ReadNodeBlock(reader))
		{
			return false;
		}

		// Read cell data block.
		if(! ReadCellBlock(reader, shareSpr))
		{
			return false;
		}

		// Read anim data block.
		if(! ReadAnimBlock(reader))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Read header.
	/// </summary>
	bool ReadHeader(Pelrania.BinaryReader reader)
	{
		uint magicCode = (uint)reader.ReadU32();
		ushort byteOrderMark = (ushort)reader.ReadU16();
		ushort formatVersion = (ushort)reader.ReadU16();
		uint fileSize = (uint)reader.ReadU32();
		ushort headerSize = (ushort)reader.ReadU16();
		ushort chunkNum = (ushort)reader.ReadU16();
		if(magicCode != USSHEAD_TYPE_USS)
		{
			return false;
		}
		if(byteOrderMark != BYTE_ORDER_MARK)
		{
			return false;
		}
		if(formatVersion != FORMAT_VERSION)
		{
			return false;
		}
		// The declared size must equal the asset's byte length, which is why assetDataSize_ is set
		// before Read. A truncated or padded file is rejected.
		if(fileSize != assetDataSize_)
		{
			return false;
		}
		// The header is 16 bytes and is followed by exactly three chunks: nodes, cells and
		// animations, in that order.
		if(headerSize != 0x10)
		{
			return false;
		}
		if(chunkNum != 0x03)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Read node datas.
	/// </summary>
	bool ReadNodeBlock(Pelrania.BinaryReader reader)
	{
		long startPos = reader.GetPosition();

		uint magicCode = (uint)reader.ReadU32();
		uint size = (uint)reader.ReadU32();
		uint num = (uint)reader.ReadU32();
		if(magicCode != UNODHEAD_TYPE)
		{
			return false;
		}

		int[] nodeOffsets = new int[num];
		for(int nno=0;nno<num;nno++)
		{
			nodeOffsets[nno] = (int)reader.ReadU32();
		}
		nodes_ = new SpriteNode[num];
		Debug.Assert(nodes_ != null);
		for(int nno=0;nno<num;nno++)
		{
			// All offsets in a block are relative to the start of that block's header.
			reader.SetPosition(startPos + nodeOffsets[nno]);
			int parentNodeIndex = (int)reader.ReadS32();
			int index = (int)reader.ReadS32();
			SpriteNodeType type = (SpriteNodeType)reader.ReadS8();
			// The three bytes after the node type are read and discarded to keep the layout
			// aligned.
			reader.ReadS8();
			reader.ReadS8();
			reader.ReadS8();
			string name = reader.ReadStringData();
			reader.SeekToAlignment(4);
			nodes_[nno] = new SpriteNode();
			nodes_[nno].InitDisp(name, index, parentNodeIndex, type, layer_, prefab_);
		}
		// Parenting happens only after every node exists, because a parent index may refer to a
		// later node.
		for(int nno=0;nno<num;nno++)
		{
			DispObject dispObj = nodes_[nno].GetDispObject();
			int pno = nodes_[nno].GetParentNodeIndex();
			if(pno >= 0)
			{
				DispObject parentDispObj = nodes_[pno].GetDispObject();
				dispObj.GetTransform().parent = parentDispObj.GetTransform();
			}
		}
		// The prefab instance is only needed while the nodes are built from it, so it is destroyed
		// here.
		if(prefab_)
		{
			GameObject.Destroy(prefab_.gameObject);
			prefab_ = null;
		}

		return true;
	}

	/// <summary>
	/// Read cell datas.
	/// </summary>
	bool ReadCellBlock(Pelrania.BinaryReader reader, Sprite shareSpr)
	{
		long startPos = reader.GetPosition();

		uint magicCode = (uint)reader.ReadU32();
		uint blockSize = (uint)reader.ReadU32();
		// With a prefab, the nodes come from the prefab, so the cell block is skipped. No cells or
		// materials are created.
		if(prefabPath_ != string.Empty)
		{
			// blockSize includes the 8 header bytes already read.
			reader.Seek(((int)blockSize - 8));
			return true;
		}

		uint num = (uint)reader.ReadU32();
		if(magicCode != UCELHEAD_TYPE)
		{
			return false;
		}
		// A shared sprite must have the same texture count, because materials are borrowed from it
		// by texture index.
		if(shareSpr != null)
		{
			int textureNum = shareSpr.GetMaterialNum();
			Debug.Assert(num == textureNum);
			if(num != textureNum)
			{
				return false;
			}
		}

		int[] textureOffsets = new int[num];
		for(int tno=0;tno<num;tno++)
		{
			textureOffsets[tno] = (int)reader.ReadU32();
		}
		cellss_ = new SpriteCell[num][];
		Debug.Assert(cellss_ != null);
		materialss_ = new UnityEngine.Material[num][];
		Debug.Assert(materialss_ != null);
		for(int tno=0;tno<num;tno++)
		{
			reader.SetPosition(startPos + textureOffsets[tno]);
			uint cellNum = (uint)reader.ReadU32();
			string name = reader.ReadStringData();
			reader.SeekToAlignment(4);
			cellss_[tno] = new SpriteCell[cellNum];
			Debug.Assert(cellss_[tno] != null);
			for(int cno=0;cno<cellNum;cno++)
			{
				cellss_[tno][cno] = new SpriteCell();
				Debug.Assert(cellss_[tno][cno] != null);

				Vector2 pos;
				pos.x = reader.ReadFloat();
				pos.y = reader.ReadFloat();
				Vector2 size;
				size.x = reader.ReadFloat();
				size.y = reader.ReadFloat();
				Vector2 pivot;
				pivot.x = reader.ReadFloat();
				pivot.y = reader.ReadFloat();
				int isRotated = (int)reader.ReadS32(); // (0:FALSE 1:TRUE)

				cellss_[tno][cno].Pos = pos;
				cellss_[tno][cno].Size = size;
				cellss_[tno][cno].Pivot = pivot;
				cellss_[tno][cno].IsRotated = (isRotated != 0);
			}

			// The texture path is the asset's directory plus the texture name without ".png". For
			// example, "Sprites/a.uss" and "b.png" give "Sprites/b".
			int match = name.LastIndexOf(".png");
			if(match != -1)
			{
				name = name.Substring(0, match);
			}
			string texpath = assetPath_;
			match = texpath.LastIndexOf("/");
			if(match != -1)
			{
				texpath = texpath.Substring(0, match+1);
			}
			texpath += name;

			// There are five materials per texture: slot 0 without blending, and slots 1 to 4 for
			// each blend type. Update depends on this layout.
			materialss_[tno] = new Material[5];
			Debug.Assert(materialss_[tno] != null);
			for(int i=0;i<5;i++)
			{
				if(shareSpr != null)
				{
					// Borrowed materials are only referenced. Unload leaves them to the sharing
					// sprite because isByShare_ is set.
					materialss_[tno][i] = shareSpr.GetMaterial(tno, i);
				}
				else
				{
					UnityEngine.Material mtl;
					if(i == 0)
					{
						mtl = new UnityEngine.Material(Shader.Find("Custom/TransTex_VtxColor"));
					}
					else
					{
						switch((SpriteBlendType)(i-1))
						{
						case SpriteBlendType.Mix:
						default:
							mtl = new UnityEngine.Material(Shader.Find("Custom/TransTex_VtxColor_Mix"));
							break;
						case SpriteBlendType.Mul:
							mtl = new UnityEngine.Material(Shader.Find("Custom/TransTex_VtxColor_Mul"));
							break;
						case SpriteBlendType.Add:
							mtl = new UnityEngine.Material(Shader.Find("Custom/TransTex_VtxColor_Add"));
							break;
						case SpriteBlendType.Sub:
							mtl = new UnityEngine.Material(Shader.Find("Custom/TransTex_VtxColor_Sub"));
							break;
						}
					}
					mtl.color = Color.white;
					mtl.mainTexture = Pelrania.DataLoader.GetAsset<Texture2D>(texpath);
					if(mtl.mainTexture == null)
					{
						Debug.Error(texpath + " is not found.");
					}
					else
					{
						mtl.mainTexture.wrapMode = TextureWrapMode.Clamp;
						mtl.mainTexture.filterMode = FilterMode.Bilinear;
					}

					materialss_[tno][i] = mtl;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Read anmation datas.
	/// </summary>
	bool ReadAnimBlock(Pelrania.BinaryReader reader)
	{
		long startPos = reader.GetPosition();

		uint magicCode = (uint)reader.ReadU32();
		uint size = (uint)reader.ReadU32();
		uint num = (uint)reader.ReadU32();
		if(magicCode != UANMHEAD_TYPE)
		{
			return false;
		}

		int[] animOffsets = new int[num];
		for(int ano=0;ano<num;ano++)
		{
			animOffsets[ano] = (int)reader.ReadU32();
		}
		anims_ = new SpriteAnim[num];
		Debug.Assert(anims_ != null);
		animCurFrames_ = new float[num];
		Debug.Assert(animCurFrames_ != null);
		animIsLoops_ = new bool[num];
		Debug.Assert(animIsLoops_ != null);
		animIsEnds_ = new bool[num];
		Debug.Assert(animIsEnds_ != null);
		for(int i=0;i<num;i++)
		{
			animCurFrames_[i] = 0.0f;
			// Every animation starts at frame 0 and loops by default.
			animIsLoops_[i] = true;
			animIsEnds_[i] = false;
		}
		animNum_ = (int)num;

		for(int ano=0;ano<num;ano++)
		{
			reader.SetPosition(startPos + animOffsets[ano]);
			int version = (int)reader.ReadS32();
			int frame = (int)reader.ReadS32();
			int reserve = (int)reader.ReadS32();
			Vector2 canvasSize;
			canvasSize.x = reader.ReadFloat();
			canvasSize.y = reader.ReadFloat();
			Vector2 pivot;
			pivot.x = reader.ReadFloat();
			pivot.y = reader.ReadFloat();
			int nodeNum = (int)reader.ReadU32();
			string name = reader.ReadStringData();
			reader.SeekToAlignment(4);
			anims_[ano] = new SpriteAnim();
			anims_[ano].FrameCount = frame;
			anims_[ano].CanvasSize = canvasSize;
			anims_[ano].Pivot = pivot;
			anims_[ano].Name = name;
			anims_[ano].NodeNum = nodeNum;

			int[] nodeAnimOffsets = new int[nodeNum];
			for(int nno=0;nno<nodeNum;nno++)
			{
				nodeAnimOffsets[nno] = (int)reader.ReadU32();
			}
			SpriteAnimNode[] animNodes = new SpriteAnimNode[nodeNum];
			Debug.Assert(animNodes != null);
			anims_[ano].AnimNodes = animNodes;
			for(int nno=0;nno<nodeNum;nno++)
			{
				reader.SetPosition(startPos + nodeAnimOffsets[nno]);
				int nodeIndex = (int)reader.ReadS32();
				int attrNum = (int)reader.ReadU32();
				animNodes[nno] = new SpriteAnimNode();
				animNodes[nno].NodeIndex = nodeIndex;
				animNodes[nno].AttrNum = attrNum;

				int[] attrOffsets = new int[attrNum];
				for(int atno=0;atno<attrNum;atno++)
				{
					attrOffsets[atno] = (int)reader.ReadU32();
				}
				SpriteAnimAttr[] animAttrs = new SpriteAnimAttr[attrNum];
				Debug.Assert(animAttrs != null);
				animNodes[nno].AnimAttrs = animAttrs;
				// There is one slot per attribute kind from 0 to 30, matching AttrFlag bits. -1
				// means the node has no track for that kind.
				int[] attrKindToListIndex = new int[31];
				Debug.Assert(attrKindToListIndex != null);
				for(int i=0;i<31;i++)
				{
					attrKindToListIndex[i] = -1;
				}
				animNodes[nno].AttrKindToListIndexes = attrKindToListIndex;
				for(int atno=0;atno<attrNum;atno++)
				{
					reader.SetPosition(startPos + attrOffsets[atno]);
					SpriteAttributeKind attrKind = (SpriteAttributeKind)reader.ReadS32();
					Debug.Assert((int)attrKind >= 0 && (int)attrKind < 31 || attrKind == SpriteAttributeKind.Invalid);
					// Invalid kinds are kept in the list but never mapped, so they are never
					// evaluated.
					if(attrKind != SpriteAttributeKind.Invalid)
					{
						attrKindToListIndex[(int)attrKind] = atno;
					}
					int keyNum = (int)reader.ReadU32();
					animAttrs[atno] = new SpriteAnimAttr();
					animAttrs[atno].AttrKind = attrKind;
					animAttrs[atno].KeyNum = keyNum;

					int[] keyOffsets = new int[keyNum];
					for(int ano2=0;ano2<keyNum;ano2++)
					{
						keyOffsets[ano2] = (int)reader.ReadU32();
					}
					SpriteAnimKey[] animKeys = new SpriteAnimKey[keyNum];
					Debug.Assert(animKeys != null);
					animAttrs[atno].AnimKeys = animKeys;
					for(int ano2=0;ano2<keyNum;ano2++)
					{
						reader.SetPosition(startPos + keyOffsets[ano2]);
						int time = (int)reader.ReadS32();
						SpriteInterpolationType interpType = (SpriteInterpolationType)reader.ReadS32();
						animKeys[ano2] = new SpriteAnimKey();
						animKeys[ano2].Time = time;
						animKeys[ano2].InterpType = interpType;

						SpriteCurve curve = null;
						// Only Hermite and Bezier keys carry curve data in the file. Other keys
						// have a null Curve.
						if(interpType == SpriteInterpolationType.Hermite ||
							interpType == SpriteInterpolationType.Bezier)
						{
							curve = new SpriteCurve();
							curve.StartTime = reader.ReadFloat();
							curve.StartValue = reader.ReadFloat();
							curve.EndTime = reader.ReadFloat();
							curve.EndValue = reader.ReadFloat();
						}
						animKeys[ano2].Curve = curve;

						SpriteValue val = null;
						int valType = (int)reader.ReadS32();
						// An unknown value type leaves the key's Value null.
						if(valType == (int)SpriteValueType.String)
						{
							string valStr = reader.ReadStringData();
							reader.SeekToAlignment(4);
							val = new SpriteValue(valStr);
						}
						else if(valType == (int)SpriteValueType.Int)
						{
							int valInt = (int)reader.ReadS32();
							val = new SpriteValue(valInt);
						}
						else if(valType == (int)SpriteValueType.Float)
						{
							float valFloat = reader.ReadFloat();
							val = new SpriteValue(valFloat);
						}
						else if(valType == (int)SpriteValueType.Bool)
						{
							bool valBool = (reader.ReadS32() != 0);
							val = new SpriteValue(valBool);
						}
						else if(valType == (int)SpriteValueType.Hash)
						{
							SpriteHashElem[] valHash = ReadAnimHashValue(reader);
							val = new SpriteValue(valHash);
						}
						else if(valType == (int)SpriteValueType.Array)
						{
							SpriteValue[] valArray = ReadAnimArrayValue(reader);
							val = new SpriteValue(valArray);
						}
						animKeys[ano2].Value = val;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Read a animation hash value.
	/// </summary>
	SpriteHashElem[] ReadAnimHashValue(Pelrania.BinaryReader reader)
	{
		int num = (int)reader.ReadU32();
		SpriteHashElem[] elems = new SpriteHashElem[num];
		Debug.Assert(elems != null);
		for(int ano=0;ano<num;ano++)
		{
			elems[ano] = new SpriteHashElem();
			Debug.Assert(elems[ano] != null);
			string key = reader.ReadStringData();
			reader.SeekToAlignment(4);
			elems[ano].Key = key;
			SpriteValue val = null;
			int valType = (int)reader.ReadS32();
			if(valType == (int)SpriteValueType.String)
			{
				string valStr = reader.ReadStringData();
				reader.SeekToAlignment(4);
				val = new SpriteValue(valStr);
			}
			else if(valType == (int)SpriteValueType.Int)
			{
				int valInt = (int)reader.ReadS32();
				val = new SpriteValue(valInt);
			}
			else if(valType == (int)SpriteValueType.Float)
			{
				float valFloat = reader.ReadFloat();
				val = new SpriteValue(valFloat);
			}
			else if(valType == (int)SpriteValueType.Bool)
			{
				bool valBool = (reader.ReadS32() != 0);
				val = new SpriteValue(valBool);
			}
			else if(valType == (int)SpriteValueType.Hash)
			{
				SpriteHashElem[] valHash = ReadAnimHashValue(reader);
				val = new SpriteValue(valHash);
			}
			else if(valType == (int)SpriteValueType.Array)
			{
				SpriteValue[] valArray = ReadAnimArrayValue(reader);
				val = new SpriteValue(valArray);
			}
			elems[ano].Value = val;
		}
		return elems;
	}

	/// <summary>
	/// Read a animation array value.
	/// </summary>
	SpriteValue[] ReadAnimArrayValue(Pelrania.BinaryReader reader)
	{
		int num = (int)reader.ReadU32();
		SpriteValue[] values = new SpriteValue[num];
		Debug.Assert(values != null);
		for(int ano=0;ano<num;ano++)
		{
			SpriteValue val = null;
			int valType = (int)reader.ReadS32();
			if(valType == (int)SpriteValueType.String)
			{
				string valStr = reader.ReadStringData();
				reader.SeekToAlignment(4);
				val = new SpriteValue(valStr);
			}
			else if(valType == (int)SpriteValueType.Int)
			{
				int valInt = (int)reader.ReadS32();
				val = new SpriteValue(valInt);
			}
			else if(valType == (int)SpriteValueType.Float)
			{
				float valFloat = reader.ReadFloat();
				val = new SpriteValue(valFloat);
			}
			else if(valType == (int)SpriteValueType.Bool)
			{
				bool valBool = (reader.ReadS32() != 0);
				val = new SpriteValue(valBool);
			}
			else if(valType == (int)SpriteValueType.Hash)
			{
				SpriteHashElem[] valHash = ReadAnimHashValue(reader);
				val = new SpriteValue(valHash);
			}
			else if(valType == (int)SpriteValueType.Array)
			{
				SpriteValue[] valArray = ReadAnimArrayValue(reader);
				val = new SpriteValue(valArray);
			}
			values[ano] = val;
		}
		return values;
	}

	/// <summary>
	/// By evaluating the animation values, to determine the visibility of the node.
	/// </summary>
	/// <param name="nodeNo">Node index number.</param>
	/// <returns>If the node exists, true; Otherwise, false.</returns>
	bool IsNodeExistInCurrentAnim(int nodeNo)
	{
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			SpriteAnim anim = anims_[animNo_];
			int nodeNum = anim.nodeNum_;
			for(int i=0;i<nodeNum;i++)
			{
				SpriteAnimNode animNode = anim.animNodes_[i];
				if(animNode.nodeIndex_ == nodeNo)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Referring to the animation of value, to determine whether to fluctuate.
	/// </summary>
	/// <param name="nodeNo">Node index number.</param>
	/// <param name="attrKind">Target attribute kind.</param>
	/// <returns>If no animation values changes, 1.</returns>
	int GetValueNumInCurrentAnim(int nodeNo, SpriteAttributeKind attrKind)
	{
		int valueNum = 1;
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			SpriteAnim anim = anims_[animNo_];
			int nodeNum = anim.nodeNum_;
			for(int i=0;i<nodeNum;i++)
			{
				SpriteAnimNode animNode = anim.animNodes_[i];
				if(animNode.nodeIndex_ != nodeNo)
				{
					continue;
				}
				if(attrKind == SpriteAttributeKind.Invalid)
				{
					continue;
				}
				int attrListIndex = animNode.attrKindToListIndexes_[(int)attrKind];
				if(attrListIndex < 0)
				{
					continue;
				}
				SpriteAnimAttr animAttr = animNode.animAttrs_[attrListIndex];
				valueNum = (int)animAttr.KeyNum;
				// A first key after frame 0 means the span before it counts as one more value. So
				// a single key at frame 10 yields 2 and the attribute is treated as variable. A
				// missing track or missing node yields 1, meaning constant.
				if(animAttr.KeyNum > 0 && animAttr.AnimKeys[0].Time > 0)
				{
					valueNum++;
				}
				break;
			}
		}
		return valueNum;
	}

	/// <summary>
	/// By evaluating the animation values, to determine the attribute value of the node.
	/// </summary>
	/// <param name="nodeNo">Node index number.</param>
	/// <param name="attrKind">Target attribute kind.</param>
	/// <returns>Evaluated attribute value.</returns>
	float GetCurrentValue(int nodeNo, SpriteAttributeKind attrKind)
	{
		float prop = 0.0f;
		if(attrKind == SpriteAttributeKind.Cell)
		{
			// These are the defaults when the node has no track for the attribute: cell -1 (none),
			// scale and alpha 1, everything else 0.
			prop = -1.0f;
		}
		else if(attrKind == SpriteAttributeKind.SclX ||
			attrKind == SpriteAttributeKind.SclY ||
			attrKind == SpriteAttributeKind.Alpha)
		{
			prop = 1.0f;
		}
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			SpriteAnim anim = anims_[animNo_];
			int nodeNum = anim.nodeNum_;
			for(int i=0;i<nodeNum;i++)
			{
				SpriteAnimNode animNode = anim.animNodes_[i];
				if(animNode.nodeIndex_ != nodeNo)
				{
					continue;
				}
				if(attrKind == SpriteAttributeKind.Invalid)
				{
					continue;
				}
				int attrListIndex = animNode.attrKindToListIndexes_[(int)attrKind];
				if(attrListIndex < 0)
				{
					continue;
				}
				SpriteAnimAttr animAttr = animNode.animAttrs_[attrListIndex];
				// The frame is truncated to an integer, so a fractional frame such as 14.9 samples
				// frame 14.
				prop = GetCurrentKeyValue(attrKind, animAttr.AnimKeys, animAttr.KeyNum, (int)(animCurFrames_[animNo_]));
				break;
			}

			// for animation interpolation.
			if(prevAnimNo_ >= 0 && prevAnimNo_ < GetAnimNum() &&
				animIntpTime_ > 0 && animIntpCount_ < animIntpTime_)
			{
				if(attrKind == SpriteAttributeKind.PosX ||
					attrKind == SpriteAttributeKind.PosY ||
					attrKind == SpriteAttributeKind.PosZ ||
					attrKind == SpriteAttributeKind.RotX ||
					attrKind == SpriteAttributeKind.RotY ||
					attrKind == SpriteAttributeKind.RotZ ||
					attrKind == SpriteAttributeKind.SclX ||
					attrKind == SpriteAttributeKind.SclY)
				{
					anim = anims_[prevAnimNo_];
					nodeNum = anim.nodeNum_;
					for(int i=0;i<nodeNum;i++)
					{
						SpriteAnimNode animNode = anim.animNodes_[i];
						if(animNode.nodeIndex_ != nodeNo)
						{
							continue;
						}
						if(attrKind == SpriteAttributeKind.Invalid)
						{
							continue;
						}
						int attrListIndex = animNode.attrKindToListIndexes_[(int)attrKind];
						if(attrListIndex < 0)
						{
							continue;
						}
						SpriteAnimAttr animAttr = animNode.animAttrs_[attrListIndex];
						// The previous animation is sampled at its own stored frame. TickAnim
						// never advances it, so it stays frozen during the blend.
						float prevProp = GetCurrentKeyValue(attrKind, animAttr.AnimKeys, animAttr.KeyNum, (int)(animCurFrames_[prevAnimNo_]));
						// The previous animation fades out linearly over animIntpTime_. For
						// example, count 3 of time 12 gives a rate of 0.25, so current 10 and
						// previous 2 give 10*0.25 + 2*0.75 = 4. Only the position, rotation and
						// scale kinds are blended; every other attribute switches at once.
						float prate = (float)(animIntpCount_)/(float)(animIntpTime_);
						prop = (prop * prate) + (prevProp * (1.0f - prate));
						break;
					}
				}
			}
		}

		return prop;
	}

	/// <summary>
	/// Evaluate the animation proper values of the key group.
	/// </summary>
	/// <param name="attrKind">Target attribute kind.</param>
	/// <param name="keys">Animation key group.</param>
	/// <param name="keyNum">Key number.</param>
	/// <param name="frame">Frame.</param>
	/// <returns>Evaluated attribute value.</returns>
	float GetCurrentKeyValue(SpriteAttributeKind attrKind, SpriteAnimKey[] keys, int keyNum, int frame)
	{
		// Find the current key.
		int nowKeyNo = -1;
		if(keyNum > 0)
		{
			for(int i=0;i<keyNum;i++)
			{
				// This assumes the keys are sorted by ascending Time. The search stops at the
				// first key later than the frame, and nowKeyNo is the last key at or before it.
				if(frame >= keys[i].Time)
				{
					nowKeyNo = i;
				}
				else
				{
					break;
				}
			}
		}

		// Interpolate the attributes.
		float prop = 0.0f;
		if(attrKind == SpriteAttributeKind.Cell)
		{
			prop = -1.0f;
		}
		else if(attrKind == SpriteAttributeKind.SclX ||
			attrKind == SpriteAttributeKind.SclY ||
			attrKind == SpriteAttributeKind.Alpha)
		{
			prop = 1.0f;
		}

		if(nowKeyNo >= 0)
		{
			int nextKeyNo = -1;
			if(nowKeyNo >= keyNum-1)
			{
			}
			else
			{
				nextKeyNo = nowKeyNo + 1;
			}

			if(nextKeyNo >= 0)
			{
				float nowProp = keys[nowKeyNo].Value.GetValueFloat();
				float nextProp = keys[nextKeyNo].Value.GetValueFloat();
				int nowTime = keys[nowKeyNo].Time;
				int nextTime = keys[nextKeyNo].Time;

				float prate = 0.0f;
				if(nextTime > nowTime)
				{
					// This is the linear position between the two keys. For example, keys at 10
					// and 20 with frame 14 give 0.4. Two keys with the same time give 0, which is
					// the earlier key's value.
					prate = (float)(frame - nowTime) / (float)(nextTime - nowTime);
				}

				if(keys[nowKeyNo].InterpType == SpriteInterpolationType.Bezier && keys[nowKeyNo].Curve != null)
				{
					// The key times are written into the key's shared curve object on each
					// evaluation, so the curve always carries the span of the pair being
					// evaluated.
					keys[nowKeyNo].Curve.StartKeyTime = nowTime;
					keys[nowKeyNo].Curve.EndKeyTime = nextTime;
				}
				
				prop = SpriteInterpolation.Interpolate(keys[nowKeyNo].InterpType,
					nowProp,
					nextProp,
					prate,
					keys[nowKeyNo].Curve);
			}
			else
			{
				// After the last key, its value is held.
				prop = keys[nowKeyNo].Value.GetValueFloat();
			}
		}
		else if(keyNum > 0 && attrKind != SpriteAttributeKind.Cell)
		{
			// Before the first key, a non-cell attribute takes the first key's value. Cell keeps
			// -1, so the node has no cell until its first key.
			prop = keys[0].Value.GetValueFloat();
		}

		return prop;
	}

	/// <summary>
	/// By evaluating the animation value, to determine the vertex color of the node.
	/// </summary>
	/// <param name="nodeNo">Node index number.</param>
	/// <param name="blendType">Blend type.</param>
	/// <param name="color">Vertex color.</param>
	/// <returns>Extraction animation value succeeded, true.</returns>
	bool GetCurrentColorValue(int nodeNo, ref SpriteBlendType blendType, ref Color color)
	{
		SpriteAttributeKind attrKind = SpriteAttributeKind.Color;
		SpriteBlendType prop = SpriteBlendType.Mix;
		Color col = Color.white;

		bool isGetAnim = false;
		if(animNo_ >= 0 && animNo_ < GetAnimNum())
		{
			SpriteAnim anim = anims_[animNo_];
			int nodeNum = anim.nodeNum_;
			for(int i=0;i<nodeNum;i++)
			{
				SpriteAnimNode animNode = anim.animNodes_[i];
				if(animNode.nodeIndex_ != nodeNo)
				{
					continue;
				}
				if(attrKind == SpriteAttributeKind.Invalid)
				{
					continue;
				}
				int attrListIndex = animNode.attrKindToListIndexes_[(int)attrKind];
				if(attrListIndex < 0)
				{
					continue;
				}
				SpriteAnimAttr animAttr = animNode.animAttrs_[attrListIndex];
				GetCurrentColorKeyValue(animAttr.AnimKeys, animAttr.KeyNum, (int)(animCurFrames_[animNo_]), ref prop, ref col);
				isGetAnim = true;
				break;
			}
		}

		// With no Color track, the caller keeps its own blend and colour, and Update uses material
		// slot 0 without touching the vertex colour. Colour is not blended between animations.
		if(isGetAnim)
		{
			blendType = prop;
			color = col;
		}
		return isGetAnim;
	}

	/// <summary>
	/// Evaluate the animation proper color values of the key group.
	/// </summary>
	/// <param name="keys">Animation key group.</param>
	/// <param name="keyNum">Key number.</param>
	/// <param name="frame">Frame.</param>
	/// <param name="blendType">Blend type.</param>
	/// <param name="color">Color.</param>
	/// <returns>Always true.</returns>
	bool GetCurrentColorKeyValue(SpriteAnimKey[] keys, int keyNum, int frame, ref SpriteBlendType blendType, ref Color color)
	{
		// Find the current key.
		int nowKeyNo = -1;
		if(keyNum > 0)
		{
			for(int i=0;i<keyNum;i++)
			{
				if(frame >= keys[i].Time)
				{
					nowKeyNo = i;
				}
				else
				{
					break;
				}
			}
		}

		// Interpolate the attributes.
		SpriteBlendType prop = SpriteBlendType.Mix;
		Color col = Color.white;
		bool isGetBlend = false;
		bool isGetColor = false;
		if(nowKeyNo >= 0)
		{
			SpriteHashElem[] hashElems = keys[nowKeyNo].Value.GetHashValue();
			if(hashElems != null)
			{
				for(int i=0;i<hashElems.Length;i++)
				{
					if(hashElems[i].Key == "blendType")
					{
						string blend = hashElems[i].Value.GetValueString();
						// An unrecognised blend string leaves Mix but still counts as a blend
						// being given.
						if(blend == "mix")
						{
							prop = SpriteBlendType.Mix;
						}
						else if(blend == "mul")
						{
							prop = SpriteBlendType.Mul;
						}
						else if(blend == "add")
						{
							prop = SpriteBlendType.Add;
						}
						else if(blend == "sub")
						{
							prop = SpriteBlendType.Sub;
						}
						isGetBlend = true;
					}
					else if(hashElems[i].Key == "color")
					{
						SpriteHashElem[] colHashElems = hashElems[i].Value.GetHashValue();
						if(colHashElems != null)
						{
							for(int j=0;j<colHashElems.Length;j++)
							{
								if(colHashElems[j].Key == "rgba")
								{
									// The string is parsed as hexadecimal with alpha in the top
									// byte, then red, green and blue. For example, "FF804020"
									// gives a 1.0, r 0.502, g 0.251, b 0.125.
									uint c = Convert.ToUInt32(colHashElems[j].Value.GetValueString(), 16);
									col.a = (float)((c >> 24) & 0xFF) / 255.0f;
									col.r = (float)((c >> 16) & 0xFF) / 255.0f;
									col.g = (float)((c >> 8) & 0xFF) / 255.0f;
									col.b = (float)((c >> 0) & 0xFF) / 255.0f;
									isGetColor = true;
								}
							}
						}
					}
				}
			}
		}
		// Only the parts present in the key's hash overwrite the caller's values.
		if(isGetBlend)
		{
			blendType = prop;
		}
		if(isGetColor)
		{
			color = col;
		}
		return true;
	}

	// Work params.
	int layer_;
	bool isByShare_;
	UnityEngine.TextAsset asset_;
	int assetDataSize_;
	string assetPath_;
	SpriteNode[] nodes_;
	SpriteCell[][] cellss_;
	UnityEngine.Material[][] materialss_;
	SpriteAnim[] anims_;
	int animNum_;
	int animNo_;
	int prevAnimNo_;
	float[] animCurFrames_;
	bool[] animIsLoops_;
	bool[] animIsEnds_;
	int animIntpTime_;
	float animIntpCount_;
	bool[] nodeIgnores_;
	AttrFlag[] nodeVariableAttrFlagss_;
	CallbackDelegate callback_;
	AttrFlag evalAttrFlags_;
	int updateCount_;
	bool isDisp_;
	Vector3 pos_;
	Vector3 posOfs_;
	float intervalPerIndex_;
	float intervalPerPrio_;
	Vector3 rot_;
	Vector3 scale_;
	bool isFlipH_;
	bool isFlipV_;
	Transform prefab_;

	/// <summary>
	/// Callback delegate.
	/// </summary>
	public delegate void CallbackDelegate(Sprite spr);

	/// <summary>
	/// Layers for the constructor: world (absolute) coordinates or the UI canvas.
	/// </summary>
	public static class CoordType
	{
		public const int AbsCoord = 8;		// GameConst.WORLD_LAYER
		public const int CanvasCoord = 0;
	}
}

} // namespace solritor
