using Collections = System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スポットのデータ
/// </summary>
public class SpotData
{
	/// <summary>
	/// near事前生成のために引数無しコンストラクタ
	/// </summary>
	public SpotData()
		: base()
	{
		// Init leaves a spot unnamed, unsealed, with a zero-size rect, until a loader fills the
		// properties in.
		Init();
	}

	/// <summary>
	/// データ破棄処理
	/// </summary>
	public void PreDestroy()
	{
		Term();
	}

	/// <summary>
	/// スポットの種類
	/// </summary>
	public SpotType SpotType { set; get; }

	/// <summary>
	/// スポットの名前
	/// </summary>
	public string SpotName { set; get; }

	/// <summary>
	/// 矩形
	/// </summary>
	public Rect Rect { set; get; }

	/// <summary>
	/// シール済みフラグ
	/// </summary>
	public bool IsSealed { set; get; }

	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		this.SpotType = SpotType.None;
		this.SpotName = null;
		// An empty rect at the origin, so Width and Height read 0 until real bounds are assigned.
		this.Rect = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
		this.IsSealed = false;
	}

	/// <summary>
	/// 終了
	/// </summary>
	private void Term()
	{
	}
};
