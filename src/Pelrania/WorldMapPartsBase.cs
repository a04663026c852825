/*
 * Holds a display flag for world map parts; one-argument SetDisp passes isImmediately false.
 */
namespace Pelrania
{
	/// <summary>
	/// ワールドマップ部品の基底.
	/// </summary>
	public class WorldMapPartsBase
	{
		protected bool isDisp_;

		public virtual void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public virtual void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
		}
	}
}
