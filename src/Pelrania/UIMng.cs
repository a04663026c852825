using System.Collections.Generic;
using System.Linq;
using solritor;
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// Input priorities given to controls. Lower values take input first.
/// </summary>
public enum UIInputPriority
{
	// The edit dolls come after the common UI (0); AvatarAtari adds 1 per 0.01 of depth.
	AVATAR_EDIT_DOLL       = 1000,
	AVATAR_EDIT_DOLL_ATARI = 1000,
}

/// <summary>
/// Owns every UI control, updates them once a frame and lets one control at a time hold focus.
/// </summary>
public class UIMng
{
	private static UIMng instance_;
	private List<UICtrl> ctrls_ = new List<UICtrl>();
	private UICtrl focusCtrl_;

	public static UIMng Create()
	{
		if (instance_ != null)
		{
			solritor.Debug.Error("シングルトンオブジェクトUIMngを多重生成");
			return instance_;
		}
		instance_ = new UIMng();
		return instance_;
	}

	public static void Destroy()
	{
		if (instance_ == null) return;
		foreach (UICtrl ctrl in instance_.ctrls_.ToArray())
		{
			instance_.DeleteControl(ctrl);
		}
		instance_ = null;
	}

	public static UIMng GetInstance()
	{
		return instance_;
	}

	public void Update()
	{
		// Input goes in priority order; within a priority the control nearest the camera goes first
		// (then the newest), and the first one hit takes focus.
		UICtrl[] ctrls = ctrls_.ToArray();
		foreach (UICtrl ctrl in ctrls.Reverse().OrderBy(c => c.inputPriority_).ThenBy(c => c.GetPos().z))
		{
			if (ctrl.IsDisp() && ctrl.IsInput())
			{
				ctrl.UpdateInput();
			}
			else if (ctrl.IsFocus())
			{
				// A control that stops taking input mid-touch gives its focus back.
				ctrl.Reset();
			}
		}
		foreach (UICtrl ctrl in ctrls)
		{
			ctrl.Update();
		}
	}

	public void AddSprite(UISpriteBuildInfo buildInfo)             { ctrls_.Add(new UISpriteCtrl(buildInfo)); }
	public void AddSpriteButton(UISpriteButtonBuildInfo buildInfo) { ctrls_.Add(new UISpriteButtonCtrl(buildInfo)); }
	public void AddWindow(UIWindowBuildInfo buildInfo)             { ctrls_.Add(new UIWindowCtrl(buildInfo)); }
	public void AddWindowButton(UIWindowButtonBuildInfo buildInfo) { ctrls_.Add(new UIWindowButtonCtrl(buildInfo)); }
	public void AddEmptyButton(UIEmptyButtonBuildInfo buildInfo)   { ctrls_.Add(new UIEmptyButtonCtrl(buildInfo)); }
	public void AddMessage(UIMessageBuildInfo buildInfo)           { ctrls_.Add(new UIMessageCtrl(buildInfo)); }

	public void AddSpriteList(IEnumerable<UISpriteBuildInfo> list)             { foreach (var b in list) if (b != null) AddSprite(b); }	// a list may hold unused (null) slots
	public void AddSpriteButtonList(IEnumerable<UISpriteButtonBuildInfo> list) { foreach (var b in list) AddSpriteButton(b); }
	public void AddWindowButtonList(IEnumerable<UIWindowButtonBuildInfo> list) { foreach (var b in list) AddWindowButton(b); }
	public void AddMessageList(IEnumerable<UIMessageBuildInfo> list)           { foreach (var b in list) AddMessage(b); }

	// The list forms delete the controls named in the same descriptors they were added with.
	public void DeleteSpriteList(IEnumerable<UISpriteBuildInfo> list)             { DeleteByName(list); }
	public void DeleteSpriteButtonList(IEnumerable<UISpriteButtonBuildInfo> list) { DeleteByName(list); }
	public void DeleteWindowButtonList(IEnumerable<UIWindowButtonBuildInfo> list) { DeleteByName(list); }
	public void DeleteMessageList(IEnumerable<UIMessageBuildInfo> list)           { DeleteByName(list); }

	private void DeleteByName(IEnumerable<UIBuildInfo> list)
	{
		foreach (UIBuildInfo b in list)
		{
			if (b != null) DeleteControl(SearchControlByName(b.name_));
		}
	}

	public void DeleteControl(UICtrl ctrl)
	{
		if (ctrl == null || !ctrls_.Remove(ctrl)) return;
		if (focusCtrl_ == ctrl) focusCtrl_ = null;
		ctrl.PreDestroy();
	}

	/// <summary>The newest control of that name, or null.</summary>
	public UICtrl SearchControlByName(string name)
	{
		if (name == null) return null;
		int hash = Util.GetStrHash(name);
		for (int i = ctrls_.Count - 1; i >= 0; --i)
		{
			if (ctrls_[i].nameHash_ == hash && ctrls_[i].name_ == name) return ctrls_[i];
		}
		return null;
	}

	public UICtrl GetFocusControl()
	{
		return focusCtrl_;
	}

	// Taking focus is refused while another control holds it.
	internal void SetFocus(UICtrl ctrl, bool isFocus)
	{
		if (isFocus)
		{
			if (focusCtrl_ == null) focusCtrl_ = ctrl;
		}
		else if (focusCtrl_ == ctrl)
		{
			focusCtrl_ = null;
		}
	}
}
}
