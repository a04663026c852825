/*
 * Plain data records that describe how to build each kind of UI control: a shared base holds name,
 * position and scale, and each subclass adds the resource path, the share name and the animation
 * or size settings its control needs. Controls such as UIObjButtonCtrl and UISpriteCtrl read these
 * fields once, during their own initialisation, and copy them into their own state. Each subclass
 * has three parts. A parameterless constructor sets empty or zero defaults, and a full constructor
 * takes every value. A Clone builds a default instance and then copies each field across, so a
 * template can be duplicated and edited without changing the original.
 */
using solritor;
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// Controls copy name_, pos_ and scale_ into their own fields and also store a hash of name_.
/// </summary>
public class UIBuildInfo
{
	public string name_;
	public Vector3 pos_;
	public Vector2 scale_;

	/// <summary>
	/// The defaults describe an unnamed control at the origin with unit scale (1, 1). Every derived
	/// default constructor runs this first, so scale_ starts at (1, 1) rather than zero.
	/// </summary>
	public UIBuildInfo()
	{
		name_  = string.Empty;
		pos_   = Vector3.zero;
		scale_ = Vector2.one;
	}

	public UIBuildInfo(string name, Vector3 pos, Vector2 scale)
	{
		name_  = name;
		pos_   = pos;
		scale_ = scale;
	}
}//public class UIBuildInfo

/// <summary>
/// Describes a sprite control. animName_ is resolved to an animation number by name when the sprite
/// loads, and shareName_ names another sprite control whose loaded sprite is reused.
/// </summary>
public class UISpriteBuildInfo : UIBuildInfo
{
	public string animName_;
	public string resPath_;
	public string shareName_;

	public UISpriteBuildInfo()
	{
		// The defaults are empty strings, not null, so a default-built record still passes the
		// null checks on resPath_ and shareName_ in the control's initialisation.
		animName_  = string.Empty;
		resPath_   = string.Empty;
		shareName_ = string.Empty;
	}

	public UISpriteBuildInfo(string name, Vector3 pos, Vector2 scale, string animName, string resPath, string shareName) : base(name, pos, scale)
	{
		animName_  = animName;
		resPath_   = resPath;
		shareName_ = shareName;
	}

	/// <summary>
	/// Strings are immutable and the Vector fields are value types, so this field-by-field copy
	/// gives a record that shares nothing changeable with the original.
	/// </summary>
	public UISpriteBuildInfo Clone()
	{
		UISpriteBuildInfo buildInfo = new UISpriteBuildInfo();
		buildInfo.name_      = name_;
		buildInfo.pos_       = pos_;
		buildInfo.scale_     = scale_;
		buildInfo.animName_  = animName_;
		buildInfo.resPath_   = resPath_;
		buildInfo.shareName_ = shareName_;
		return buildInfo;
	}
}//public class UISpriteBuildInfo : UIBuildInfo

/// <summary>
/// Describes a button drawn by a 3D object. The three numbers pick the animation shown when
/// released, when touched or decided, and when input is disabled. A negative off or on number
/// leaves the current animation untouched. A negative disable number makes a disabled button fall
/// back to its on or off animation.
/// </summary>
public class UIObjButtonBuildInfo : UIBuildInfo
{
	public int    animNoOff_;
	public int    animNoOn_;
	public int    animNoDisable_;
	public string resPath_;
	public string shareName_;

	public UIObjButtonBuildInfo()
	{
		// Zero is a usable animation number for the control, so a default record shows animation 0
		// in every state.
		animNoOff_     = 0;
		animNoOn_      = 0;
		animNoDisable_ = 0;
		resPath_       = string.Empty;
		shareName_     = string.Empty;
	}

	public UIObjButtonBuildInfo(string name, Vector3 pos, Vector2 scale, int animNoOff, int animNoOn, int animNoDisable, string resPath, string shareName) : base(name, pos, scale)
	{
		animNoOff_     = animNoOff;
		animNoOn_      = animNoOn;
		animNoDisable_ = animNoDisable;
		resPath_       = resPath;
		shareName_     = shareName;
	}

	public UIObjButtonBuildInfo Clone()
	{
		UIObjButtonBuildInfo buildInfo = new UIObjButtonBuildInfo();
		buildInfo.name_          = name_;
		buildInfo.pos_           = pos_;
		buildInfo.scale_         = scale_;
		buildInfo.animNoOff_     = animNoOff_;
		buildInfo.animNoOn_      = animNoOn_;
		buildInfo.animNoDisable_ = animNoDisable_;
		buildInfo.resPath_       = resPath_;
		buildInfo.shareName_     = shareName_;
		return buildInfo;
	}
}//public class UIObjButtonBuildInfo : UIBuildInfo

/// <summary>
/// Describes a sprite-based button whose off, on and disable animations are given by name rather
/// than by number. nodeNameInput_ is a node name carried alongside them.
/// </summary>
public class UISpriteButtonBuildInfo : UIBuildInfo
{
	public string nodeNameInput_;
	public string animNameOff_;
	public string animNameOn_;
	public string animNameDisable_;
	public string resPath_;
	public string shareName_;

	public UISpriteButtonBuildInfo()
	{
		nodeNameInput_   = string.Empty;
		animNameOff_     = string.Empty;
		animNameOn_      = string.Empty;
		animNameDisable_ = string.Empty;
		resPath_         = string.Empty;
		shareName_       = string.Empty;
	}

	public UISpriteButtonBuildInfo(string name, Vector3 pos, Vector2 scale, string nodeNameInput, string animNameOff, string animNameOn, string animNameDisable, string resPath, string shareName) : base(name, pos, scale)
	{
		nodeNameInput_   = nodeNameInput;
		animNameOff_     = animNameOff;
		animNameOn_      = animNameOn;
		animNameDisable_ = animNameDisable;
		resPath_         = resPath;
		shareName_       = shareName;
	}

	public UISpriteButtonBuildInfo Clone()
	{
		UISpriteButtonBuildInfo buildInfo = new UISpriteButtonBuildInfo();
		buildInfo.name_            = name_;
		buildInfo.pos_             = pos_;
		buildInfo.scale_           = scale_;
		buildInfo.nodeNameInput_   = nodeNameInput_;
		buildInfo.animNameOff_     = animNameOff_;
		buildInfo.animNameOn_      = animNameOn_;
		buildInfo.animNameDisable_ = animNameDisable_;
		buildInfo.resPath_         = resPath_;
		buildInfo.shareName_       = shareName_;
		return buildInfo;
	}
}//public class UISpriteButtonBuildInfo : UIBuildInfo

/// <summary>
/// Describes a window built from a size and a uvs_ array rather than from a scale. The full
/// constructor fixes scale_ at (1, 1) by passing Vector3.one, which converts implicitly to Vector2.
/// </summary>
public class UIWindowBuildInfo : UIBuildInfo
{
	public Vector2  size_;
	public float[]  uvs_;
	public bool     isFixedAspectRatio_;
	public string   resPath_;
	public string   shareName_;

	public UIWindowBuildInfo()
	{
		size_               = Vector2.zero;
		// uvs_ defaults to null, not to an empty array, so a default record carries no array at
		// all.
		uvs_                = null;
		isFixedAspectRatio_ = false;
		resPath_            = string.Empty;
		shareName_          = string.Empty;
	}

	public UIWindowBuildInfo(string name, Vector3 pos, Vector2 size, float[] uvs, bool isFixedAspectRatio, string resPath, string shareName) : base(name, pos, Vector3.one)
	{
		size_               = size;
		uvs_                = uvs;
		isFixedAspectRatio_ = isFixedAspectRatio;
		resPath_            = resPath;
		shareName_          = shareName;
	}

	public UIWindowBuildInfo Clone()
	{
		UIWindowBuildInfo buildInfo = new UIWindowBuildInfo();
		buildInfo.name_               = name_;
		buildInfo.pos_                = pos_;
		buildInfo.scale_              = scale_;
		buildInfo.size_               = size_;
		// Only the array reference is copied, not its elements. The clone and the original
		// therefore share one uvs_ array, and an edit to an element shows in both.
		buildInfo.uvs_                = uvs_;
		buildInfo.isFixedAspectRatio_ = isFixedAspectRatio_;
		buildInfo.resPath_            = resPath_;
		buildInfo.shareName_          = shareName_;
		return buildInfo;
	}
}//public class UIWindowBuildInfo : UIBuildInfo

/// <summary>
/// A window that is also a button: it has the window layout fields plus off, on and disable
/// animation numbers.
/// </summary>
public class UIWindowButtonBuildInfo : UIBuildInfo
{
	public Vector2 size_;
	public float[] uvs_;
	public bool    isFixedAspectRatio_;
	public int     animNoOff_;
	public int     animNoOn_;
	public int     animNoDisable_;
	public string  resPath_;
	public string  shareName_;

	public UIWindowButtonBuildInfo()
	{
		size_               = Vector2.zero;
		uvs_                = null;
		isFixedAspectRatio_ = false;
		animNoOff_          = 0;
		animNoOn_           = 0;
		animNoDisable_      = 0;
		resPath_            = string.Empty;
		shareName_          = string.Empty;
	}

	/// <summary>
	/// This overload has no animation numbers and sets all three to 0, the same as the default
	/// constructor.
	/// </summary>
	public UIWindowButtonBuildInfo(string name, Vector3 pos, Vector2 size, float[] uvs, bool isFixedAspectRatio, string resPath, string shareName) : base(name, pos, Vector3.one)
	{
		size_               = size;
		uvs_                = uvs;
		isFixedAspectRatio_ = isFixedAspectRatio;
		animNoOff_          = 0;
		animNoOn_           = 0;
		animNoDisable_      = 0;
		resPath_            = resPath;
		shareName_          = shareName;
	}

	/// <summary>
	/// Full overload, where shareName is optional and defaults to an empty string. A call that
	/// passes animation numbers always binds here, since the other overload takes no int arguments.
	/// </summary>
	public UIWindowButtonBuildInfo(string name, Vector3 pos, Vector2 size, float[] uvs, bool isFixedAspectRatio, int animNoOff, int animNoOn, int animNoDisable, string resPath, string shareName = "") : base(name, pos, Vector3.one)
	{
		size_               = size;
		uvs_                = uvs;
		isFixedAspectRatio_ = isFixedAspectRatio;
		animNoOff_          = animNoOff;
		animNoOn_           = animNoOn;
		animNoDisable_      = animNoDisable;
		resPath_            = resPath;
		shareName_          = shareName;
	}

	public UIWindowButtonBuildInfo Clone()
	{
		UIWindowButtonBuildInfo buildInfo = new UIWindowButtonBuildInfo();
		buildInfo.name_               = name_;
		buildInfo.pos_                = pos_;
		buildInfo.scale_              = scale_;
		buildInfo.size_               = size_;
		buildInfo.uvs_                = uvs_;
		buildInfo.isFixedAspectRatio_ = isFixedAspectRatio_;
		buildInfo.animNoOff_          = animNoOff_;
		buildInfo.animNoOn_           = animNoOn_;
		buildInfo.animNoDisable_      = animNoDisable_;
		buildInfo.resPath_            = resPath_;
		buildInfo.shareName_          = shareName_;
		return buildInfo;
	}
}//public class UIWindowButtonBuildInfo : UIBuildInfo

/// <summary>
/// A button with only a size and no resource fields; scale_ is fixed at (1, 1).
/// </summary>
public class UIEmptyButtonBuildInfo : UIBuildInfo
{
	public Vector2 size_;

	public UIEmptyButtonBuildInfo()
	{
		size_ = Vector2.zero;
	}

	public UIEmptyButtonBuildInfo(string name, Vector3 pos, Vector2 size) : base(name, pos, Vector3.one)
	{
		size_ = size;
	}

	public UIEmptyButtonBuildInfo Clone()
	{
		UIEmptyButtonBuildInfo buildInfo = new UIEmptyButtonBuildInfo();
		buildInfo.name_   = name_;
		buildInfo.pos_    = pos_;
		buildInfo.scale_  = scale_;
		buildInfo.size_   = size_;
		return buildInfo;
	}
}//public class UIEmptyButtonBuildInfo : UIBuildInfo

/// <summary>
/// Text label record; dispString_ holds the text to display.
/// </summary>
public class UIMessageBuildInfo : UIBuildInfo
{
	public string dispString_;

	public UIMessageBuildInfo()
	{
		dispString_ = string.Empty;
	}

	public UIMessageBuildInfo(string name, Vector3 pos, Vector2 scale, string dispString = "") : base(name, pos, scale)
	{
		dispString_  = dispString;
	}

	/// <summary>
	/// Resolves the text at build time: messageID and textSetID select a TextObj from TextMng, and
	/// the result of GetDispText(0) is stored. The record keeps that string, not the TextObj.
	/// </summary>
	public UIMessageBuildInfo(string name, Vector3 pos, Vector2 scale, string messageID, TextMng.TextSetID textSetID) : base(name, pos, scale)
	{
		TextObj textObj = TextMng.GetTextObj(messageID, textSetID);
		dispString_ = textObj.GetDispText(0);
	}

	public UIMessageBuildInfo Clone()
	{
		UIMessageBuildInfo buildInfo = new UIMessageBuildInfo();
		buildInfo.name_       = name_;
		buildInfo.pos_        = pos_;
		buildInfo.scale_      = scale_;
		buildInfo.dispString_ = dispString_;
		return buildInfo;
	}
}//public class UIMessageBuildInfo : UIBuildInfo
}//namespace Pelrania
