/// <summary>
/// ダンジョンの規模
/// </summary>
public struct DungeonSizeData
{
	/// <summary>
	/// 全何階層か
	/// </summary>
	public int NumFloors;
	
	/// <summary>
	/// 次の階へ行くまでの時間
	/// </summary>
	public float FloorTime;
	
	/// <summary>
	/// ドロップ率向上
	/// </summary>
	public float DropRateMultiplier;
	
	/// <summary>
	/// 経験値効率
	/// </summary>
	public float ExpMultiplier;
	
	/// <summary>
	/// Fields are stored exactly as given; 0 for either multiplier is accepted.
	/// </summary>
	public DungeonSizeData( int numFloors, float floorTime, float dropRateMultiplier, float expMultiplier)
	{
		NumFloors = numFloors;
		FloorTime = floorTime;
		DropRateMultiplier = dropRateMultiplier;
		ExpMultiplier = expMultiplier;
	}
}
