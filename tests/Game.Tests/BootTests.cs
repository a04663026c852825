using Pelrania;
using Xunit;

public class BootTests
{
	[Fact]
	public void TheTitleSequenceStartsAndShowsItsMenu()
	{
		GameRun.Start();
		Assert.True(GameRun.Until(() => UnityEngine.GameObject.Find("WinTMSta") != null));
		Assert.IsType<TitleSeqObj>(SequenceMng.GetInstance().GetCurrentSequence());
	}
}
