/*
 * Owns one AvatarViewMenu: Init creates it, each Update keeps it shown and operable, and Term
 * releases it.
 */
namespace Pelrania
{
	/// <summary>
	/// アバタービューワシーン: ビューワのメニューを表示する (このシーケンスへの導線はない)
	/// </summary>
	public class AvatarViewScene
	{
		AvatarViewMenu menu_;

		public void Init()
		{
			menu_ = new AvatarViewMenu();
			menu_.Init();
		}

		public void Term()
		{
			menu_.Term();
			menu_ = null;
		}

		public void Update()
		{
			menu_.SetDisp(true);
			menu_.SetOperate(true);
			menu_.Update();
		}
	}
}
