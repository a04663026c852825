/*
 * A backdrop that shows the common wall image stretched to fill, and releases it again in
 * PreDestroy.
 */
namespace Pelrania
{
	/*
	 * 隠れ家ショップの背景 (共通背景の画像)
	 */
	public class HidingShopBg : BackdropBg
	{
		public HidingShopBg() { CreateBg( "common/common_wall" , FIT_TYPE.FULL ); }

		public override void PreDestroy() { DestroyBg(); }
	};
}
