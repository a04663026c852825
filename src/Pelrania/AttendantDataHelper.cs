/*
 * Maps an attendant model animation type to its clip name and loop flag, using a fixed two-entry
 * table that is searched in order.
 */
namespace Pelrania
{
public class AttendantDataHelper
{
	public struct ModelAnimInfo{
		public AttendantModel.AnimType animType;
		public string animName;
		public bool isLoop;
		public ModelAnimInfo(AttendantModel.AnimType _animType, string _animName, bool _isLoop){
			animType = _animType; animName = _animName; isLoop = _isLoop;
		}
	}
	private static ModelAnimInfo[] g_modelAnimInfoList = new AttendantDataHelper.ModelAnimInfo[] {
		new ModelAnimInfo(AttendantModel.AnimType.Wait, "wait_001", true),
		new ModelAnimInfo(AttendantModel.AnimType.Run, "run_001", true),
	};

	public static ModelAnimInfo SearchModelAnimInfoByAnimType(AttendantModel.AnimType animType)
	{
		for (int i = 0; i < g_modelAnimInfoList.Length; ++i) {
			if(g_modelAnimInfoList[i].animType == animType){
				return g_modelAnimInfoList[i];
			}
		}

		// An animType with no entry in the table falls back to the first entry, the looping
		// "wait_001" clip, instead of failing.
		return g_modelAnimInfoList [0];
	}
	
}
}
