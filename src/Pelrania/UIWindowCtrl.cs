using solritor;
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// A window drawn as a 9-slice quad mesh from the texture at resPath. uvs_ (GameConst.Common*Uvs)
/// is { x, left border, width, right border, y, top border, height, bottom border } in texture
/// ratios from the top-left. The middle cell stretches; the border cells keep their pixel size
/// (shrunk when the window is smaller than its borders). The window is centred on its position
/// and scaled by its scale. It takes no input.
/// </summary>
public class UIWindowCtrl : UICtrl
{
	private GameObject   obj_;
	private Mesh         mesh_;
	private MeshRenderer renderer_;
	private BoxCollider  collider_;
	private Texture      tex_;
	private string       resPath_;
	private float[]      uvs_;
	private bool         isFixedAspectRatio_;
	private Vector2      size_;
	private Color        color_    = Color.white;
	private Color        vtxColor_ = Color.white;
	// Corner colours (left-top, left-bottom, right-top, right-bottom) blended across the window.
	private Color[]      cornerColors_;
	// The source rect is moved down by this many rect heights (the button's state images).
	protected int        animNo_;

	private static readonly int[] g_quadIndex = { 0, 1, 5, 0, 5, 4 };

	public UIWindowCtrl(UIWindowBuildInfo buildInfo)
	{
		Init(UICtrlType.Window, buildInfo, buildInfo.size_, false);
		Load(buildInfo.uvs_, buildInfo.isFixedAspectRatio_, buildInfo.resPath_, buildInfo.shareName_);
	}

	protected UIWindowCtrl() { }

	protected void Init(UICtrlType ctrlType, UIBuildInfo buildInfo, Vector2 size, bool isInput)
	{
		InitBase(ctrlType, buildInfo, isInput);
		size_     = size;

		obj_ = new GameObject(name_);
		mesh_ = new Mesh();
		obj_.AddComponent<MeshFilter>().mesh = mesh_;
		renderer_ = obj_.AddComponent<MeshRenderer>();
		collider_ = obj_.AddComponent<BoxCollider>();
	}

	// Takes the texture of the window control named shareName when there is one, else loads it.
	protected void Load(float[] uvs, bool isFixedAspectRatio, string resPath, string shareName)
	{
		uvs_ = uvs;
		isFixedAspectRatio_ = isFixedAspectRatio;
		resPath_ = resPath;

		UIWindowCtrl share = UIMng.GetInstance().SearchControlByName(shareName) as UIWindowCtrl;
		if (share != null && share != this) tex_ = share.tex_;
		else tex_ = string.IsNullOrEmpty(resPath) ? null : DataLoader.GetAsset<Texture2D>(resPath);
		if (renderer_.sharedMaterial == null) renderer_.sharedMaterial = new Material(Shader.Find("Custom/TransTex_VtxColor"));
		renderer_.sharedMaterial.mainTexture = tex_;
	}

	public override void PreDestroy()
	{
		SetFocus(false);
		if (obj_ != null)
		{
			UnityEngine.Object.Destroy(renderer_.sharedMaterial);
			UnityEngine.Object.Destroy(mesh_);
			UnityEngine.Object.Destroy(obj_);
			obj_ = null;
		}
	}

	public override void Update()
	{
		if (obj_ == null) return;
		obj_.SetActive(IsDisp());
		if (!IsDisp()) return;
		ApplyTransform();
		BuildMesh();
	}

	private void ApplyTransform()
	{
		obj_.transform.localPosition = pos_;
		// Scales given as Vector2 come with z 0; the collider needs a depth scale.
		obj_.transform.localScale    = new Vector3(scale_.x, scale_.y, 1.0f);
		collider_.size = new Vector3(size_.x, size_.y, 0.01f);
	}

	private void BuildMesh()
	{
		float[] u = uvs_ ?? new float[] { 0, 0, 1, 0, 0, 0, 1, 0 };
		float texW = tex_ != null ? tex_.width : 0.0f;
		float texH = tex_ != null ? tex_.height : 0.0f;
		float l = u[1] * texW, r = u[3] * texW;
		float t = u[5] * texH, b = u[7] * texH;
		// Borders larger than the window shrink to fit; with a fixed aspect ratio both ways alike.
		float rx = (l + r > size_.x && l + r > 0.0f) ? size_.x / (l + r) : 1.0f;
		float ry = (t + b > size_.y && t + b > 0.0f) ? size_.y / (t + b) : 1.0f;
		if (isFixedAspectRatio_) rx = ry = Mathf.Min(rx, ry);
		float hw = size_.x * 0.5f, hh = size_.y * 0.5f;
		float[] xs = { -hw, -hw + l * rx, hw - r * rx, hw };
		float[] ys = { hh, hh - t * ry, -hh + b * ry, -hh };
		// Texture edges; the state images lie one height apart downward.
		float[] us = { u[0], u[0] + u[1], u[0] + u[2] - u[3], u[0] + u[2] };
		float y0 = u[4] + animNo_ * u[6];
		float[] vs = { y0, y0 + u[5], y0 + u[6] - u[7], y0 + u[6] };

		Vector3[] vertices = new Vector3[16];
		Vector2[] uv       = new Vector2[16];
		Color[]   colors   = new Color[16];
		int[]     tris     = new int[54];
		for (int j = 0; j < 4; ++j)
		{
			for (int i = 0; i < 4; ++i)
			{
				vertices[j * 4 + i] = new Vector3(xs[i], ys[j], 0.0f);
				uv[j * 4 + i]       = new Vector2(us[i], 1.0f - vs[j]);
				colors[j * 4 + i]   = GetColorAt((xs[i] + hw) / Mathf.Max(size_.x, 1e-6f), (hh - ys[j]) / Mathf.Max(size_.y, 1e-6f)) * vtxColor_;
			}
		}
		for (int q = 0; q < 9; ++q)
		{
			int v = (q / 3) * 4 + (q % 3);
			for (int k = 0; k < 6; ++k) tris[q * 6 + k] = v + g_quadIndex[k];
		}
		mesh_.Clear();
		mesh_.vertices  = vertices;
		mesh_.uv        = uv;
		mesh_.colors    = colors;
		mesh_.triangles = tris;
		mesh_.RecalculateBounds();
	}

	private Color GetColorAt(float tx, float ty)
	{
		if (cornerColors_ == null) return color_;
		Color[] c = cornerColors_;
		return Lerp(Lerp(c[0], c[1], ty), Lerp(c[2], c[3], ty), tx);
	}

	private static Color Lerp(Color a, Color b, float t)
	{
		t = Mathf.Clamp01(t);
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}

	protected override bool IsHit(Vector2 screenPos)
	{
		// Input runs before Update in a frame, so this frame's position and size are applied first.
		if (obj_ != null) ApplyTransform();
		return IsHitCollider(collider_, screenPos);
	}

	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if (isImmediately && obj_ != null) obj_.SetActive(IsDisp());
	}

	public override void SetParentGameObject(GameObject parentObj)
	{
		if (obj_ == null) return;
		obj_.transform.parent = parentObj != null ? parentObj.transform : null;
		if (parentObj != null) obj_.layer = parentObj.layer;
	}

	public void SetSize(Vector2 size)        { size_ = size; }
	public void SetColor(Color color)        { color_ = color; cornerColors_ = null; }
	public void SetColor(Color[] colors)     { cornerColors_ = colors; }
	public void SetVertexColor(Color color)  { vtxColor_ = color; }
	public string GetResourcePath()          { return resPath_; }
	public GameObject GetGameObject()        { return obj_; }

	/// <summary>Pixel size of the texture (zero without one).</summary>
	public Vector2 GetTextureSize()
	{
		return tex_ != null ? new Vector2(tex_.width, tex_.height) : Vector2.zero;
	}
}

/// <summary>
/// A window that works as a button. Its look follows the state through the animation numbers
/// (AnimTableNo): disabled while input is off, on while pressed or decided, off otherwise.
/// </summary>
public class UIWindowButtonCtrl : UIWindowCtrl
{
	public enum AnimTableNo
	{
		None,	// the rect as given
		V_1X,	// the rect one height further down
	}

	private int animNoOff_;
	private int animNoOn_;
	private int animNoDisable_;

	public UIWindowButtonCtrl(UIWindowButtonBuildInfo buildInfo)
	{
		Init(UICtrlType.WindowButton, buildInfo, buildInfo.size_, true);
		Reload(buildInfo);
	}

	/// <summary>Takes the look (texture, uvs, animations) of buildInfo; name, position, size and state stay.</summary>
	public void Reload(UIWindowButtonBuildInfo buildInfo)
	{
		animNoOff_     = buildInfo.animNoOff_;
		animNoOn_      = buildInfo.animNoOn_;
		animNoDisable_ = buildInfo.animNoDisable_;
		Load(buildInfo.uvs_, buildInfo.isFixedAspectRatio_, buildInfo.resPath_, buildInfo.shareName_);
	}

	public override void Update()
	{
		// A negative disable number falls back to the on/off choice.
		if      (!IsInput() && animNoDisable_ >= 0) animNo_ = animNoDisable_;
		else if (IsPressed())                       animNo_ = animNoOn_;
		else                                        animNo_ = animNoOff_;
		base.Update();
	}

	public void SetOffAnimNo(int animNo)     { animNoOff_ = animNo; }
	public void SetOnAnimNo(int animNo)      { animNoOn_ = animNo; }
	public void SetDisableAnimNo(int animNo) { animNoDisable_ = animNo; }
}
}
