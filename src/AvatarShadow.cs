/*================================================================================*/
public class AvatarShadow
{
	/// <summary>
	/// Shadow sprite owned by this object; it is created in the constructor and set to null by
	/// PreDestroy, after which SetDisp and Update no longer touch it.
	/// </summary>
	private solritor.Sprite spr_;

	/// <summary>
	/// Requested visibility, applied again to the sprite on every Update, so it holds even when
	/// SetDisp is not called again.
	/// </summary>
	private bool isDisp_;

	/// <summary>
	/// Setters only store this and the values below; SetupSpriteDisp hands them to the sprite, so
	/// changes appear on the next Update.
	/// </summary>
	private UnityEngine.Vector3 dispOfs_;

	private UnityEngine.Vector3 scaleRatio_;

	/// <summary>
	/// Caller opacity, multiplied by 0.25 before it reaches the sprite.
	/// </summary>
	private float alpha_;
	/*--------------------------------------------------------------------------------------------*/
	public AvatarShadow(solritor.Sprite parentSpr)
	{
		Init(parentSpr, null, null, null);
	}
	
	/*--------------------------------------------------------------------------------------------*/
	public AvatarShadow(solritor.Sprite parentSpr, AvatarShadow shareShadow)
	{
		Init(parentSpr, null, shareShadow, null);
	}
	
	/*--------------------------------------------------------------------------------------------*/
	public AvatarShadow(solritor.Sprite parentSpr, solritor.Sprite shareSpr)
	{
		Init(parentSpr, null, null, shareSpr);
	}

	/*--------------------------------------------------------------------------------------------*/
	public AvatarShadow(UnityEngine.GameObject parentObj)
	{
		Init(null, parentObj, null, null);
	}
	
	/*--------------------------------------------------------------------------------------------*/
	public AvatarShadow(UnityEngine.GameObject parentObj, AvatarShadow shareShadow)
	{
		Init(null, parentObj, shareShadow, null);
	}
	
	/*--------------------------------------------------------------------------------------------*/
	public AvatarShadow(UnityEngine.GameObject parentObj, solritor.Sprite shareSpr)
	{
		Init(null, parentObj, null, shareSpr);
	}

	/*--------------------------------------------------------------------------------------------*/
	public void PreDestroy()
	{
		Term();
	}

	/*--------------------------------------------------------------------------------------------*/
	public void Update()
	{
		SetupDisp();
	}

	/*--------------------------------------------------------------------------------------------*/
	public void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}

	/*--------------------------------------------------------------------------------------------*/
	public void SetDisp(bool isDisp, bool isImmediately)
	{
		// Stores the flag and also applies it at once, so the isImmediately choice takes effect
		// now instead of waiting for the next Update.
		isDisp_ = isDisp;
		
		if( spr_ != null ) {
			spr_.SetDisp(isDisp_, isImmediately);
		}
	}

	/*--------------------------------------------------------------------------------------------*/
	public void SetDispOffset(UnityEngine.Vector3 dispOfs)
	{
		dispOfs_ = dispOfs;
	}

	/*--------------------------------------------------------------------------------------------*/
	public void SetScaleRatio(UnityEngine.Vector3 scaleRatio)
	{
		scaleRatio_ = scaleRatio;
	}

	/*--------------------------------------------------------------------------------------------*/
	public UnityEngine.Vector3 GetScaleRatio()
	{
		return scaleRatio_;
	}

	/*--------------------------------------------------------------------------------------------*/
	public void SetAlpha(float alpha)
	{
		alpha_ = alpha;
	}

	/*--------------------------------------------------------------------------------------------*/
	public float GetAlpha()
	{
		return alpha_;
	}
	/*--------------------------------------------------------------------------------------------*/
	private void Init(solritor.Sprite parentSpr, UnityEngine.GameObject parentObj, AvatarShadow shareShadow, solritor.Sprite shareSpr)
	{
		// Defaults are visible, no offset, unit scale and full alpha, so the drawn alpha is 0.25
		// until SetAlpha is called.
		isDisp_ = true;

		dispOfs_ = UnityEngine.Vector3.zero;
		scaleRatio_ = UnityEngine.Vector3.one;
		alpha_ = 1.0f;

		// When only a sprite parent is given, the shadow attaches to that sprite's "root" object;
		// an explicit GameObject parent takes precedence.
		if( parentObj == null && parentSpr != null ) {
			parentObj = parentSpr.FindGameObject("root");
		}

		CreateSprite(parentSpr, parentObj, shareShadow, shareSpr);
	}

	/*--------------------------------------------------------------------------------------------*/
	private void Term()
	{
		DestroySprite();
	}

	/*--------------------------------------------------------------------------------------------*/
	private void SetupDisp()
	{
		SetupSpriteDisp();
	}

	/*--------------------------------------------------------------------------------------------*/
	private void CreateSprite(solritor.Sprite parentSpr, UnityEngine.GameObject parentObj, AvatarShadow shareShadow, solritor.Sprite shareSpr)
	{
		// Layer 0 is used when there is no parent object, for example when the parent sprite has
		// no "root".
		int layer = 0;
		if( parentObj != null ) {
			layer = parentObj.layer;
		}

		string path;
		// The debug AvatarAtlas switch selects the resource folder for both the sprite file and
		// its texture name.
		if(DebugConfigService.GetConfig().AvatarAtlas ) {
			path = "avatar_base/";
		} else {
			path = "avatar/shadow/";
		}

		spr_ = new solritor.Sprite(layer);

		solritor.Debug.Assert(spr_ != null);

		spr_.LoadShare(path + "shadow_01.uss", null, path + "shadow");

		// Renaming the loaded root gives it a name distinct from the parent's "root" object it is
		// attached under.
		UnityEngine.GameObject sprParentObj = spr_.FindGameObject("root");
		if( sprParentObj != null ) {
			sprParentObj.name = "root_shadow";

			if( parentObj != null ) {
				sprParentObj.transform.parent = parentObj.transform;
			}
		}

		spr_.SetEvalAttributeFlags(solritor.Sprite.AttrFlag.None);
	}

	/*--------------------------------------------------------------------------------------------*/
	private void DestroySprite()
	{
		if( spr_ != null ) {
			// Clearing the field makes a second PreDestroy call do nothing.
			spr_.PreDestroy(false);
			spr_ = null;
		}
	}

	/*--------------------------------------------------------------------------------------------*/
	private void SetupSpriteDisp()
	{
		if( spr_ == null ) {
			return;
		}

		spr_.SetDisp(isDisp_);
		spr_.SetPos(dispOfs_);

		// Only x and y follow the scale ratio; z is pinned to 1.
		spr_.SetScale(new UnityEngine.Vector3(scaleRatio_.x, scaleRatio_.y, 1.0f));

		// The drawn alpha is a quarter of the caller's alpha: SetAlpha(1) gives 0.25 and
		// SetAlpha(0.4) gives 0.1.
		float adjAlpha = 0.25f;
		spr_.SetVertexAlpha(adjAlpha * alpha_);

		// The sprite's Update comes last so it uses the display flag, position, scale and alpha
		// set in this same pass.
		spr_.Update();
	}
}
