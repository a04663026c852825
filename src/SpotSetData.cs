using Collections = System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SpotSetData
/// </summary>
public class SpotSetData
{
	/// <summary>
	/// near事前生成のために引数無しコンストラクタ
	/// </summary>
	public SpotSetData()
		: base()
	{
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
	/// マップ名
	/// </summary>
	public string MapName { set; get; }

	/// <summary>
	/// 全スポットデータ
	/// </summary>
	public SpotData[] Spots { set; get; }

	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		this.MapName = null;
		this.Spots = null;
	}

	/// <summary>
	/// 終了
	/// </summary>
	private void Term()
	{
		this.MapName = null;

		if (this.Spots != null)
		{
			for (int i = 0; i < this.Spots.Length; i++)
			{
				if (this.Spots[i] != null)
				{
					// Each spot is released before its slot is nulled, and the array is dropped
					// after the loop.
					this.Spots[i].PreDestroy();
					this.Spots[i] = null;
				}
			}
			this.Spots = null;
		}
	}
};
