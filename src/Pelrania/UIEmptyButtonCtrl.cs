using solritor;
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// An invisible button: only a box collider of the given size, centred on its position.
/// </summary>
public class UIEmptyButtonCtrl : UICtrl
{
	private GameObject  obj_;
	private BoxCollider collider_;
	private Vector2     size_;

	public UIEmptyButtonCtrl(UIEmptyButtonBuildInfo buildInfo)
	{
		InitBase(UICtrlType.EmptyButton, buildInfo, true);
		size_     = buildInfo.size_;

		obj_ = new GameObject(name_);
		collider_ = obj_.AddComponent<BoxCollider>();
		Update();
	}

	public override void PreDestroy()
	{
		SetFocus(false);
		if (obj_ != null)
		{
			UnityEngine.Object.Destroy(obj_);
			obj_ = null;
		}
	}

	public override void Update()
	{
		if (obj_ == null) return;
		obj_.transform.localPosition = pos_;
		// Scales given as Vector2 come with z 0; the collider needs a depth scale.
		obj_.transform.localScale    = new Vector3(scale_.x, scale_.y, 1.0f);
		collider_.size = new Vector3(size_.x, size_.y, 0.01f);
	}

	protected override bool IsHit(Vector2 screenPos)
	{
		Update();
		return IsHitCollider(collider_, screenPos);
	}

	public override void SetPos(Vector3 pos)
	{
		pos_ = pos;
		Update();
	}

	public override void SetParentGameObject(GameObject parentObj)
	{
		if (obj_ == null) return;
		obj_.transform.parent = parentObj != null ? parentObj.transform : null;
		if (parentObj != null) obj_.layer = parentObj.layer;
	}

	public void SetSize(Vector2 size)  { size_ = size; }
	public void SetLayer(int layer)    { obj_.layer = layer; }
	public GameObject GetGameObject()  { return obj_; }
}
}
