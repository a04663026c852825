using System;
using System.IO;
using System.Linq;
using Pelrania;
using UnityEngine;
using Xunit;

public class CoreTests
{
	/// <summary>
	/// Starts the game with GameRun.Start, then waits with GameRun.Until until the title window
	/// WinTMSta exists, asserting that the wait succeeded before touching the title's controls. It
	/// then drives live managers and scene objects, feeding input as GameRun.Run commands such as
	/// type, key and tap. Later steps wait on a condition with GameRun.Until and assert that it
	/// came true before they check any result. The Tap helper looks up a dialog's button by its
	/// name pattern and taps it only once that button is active and takes input.
	/// </summary>
	static bool AtTitle() { return GameRun.Until(() => GameObject.Find("WinTMSta") != null); }

	[Fact]
	public void QuittingRunsGameMainsTeardownToItsEnd()
	{
		GameRun.Start();
		Assert.True(AtTitle());
		Assert.IsType<TitleSeqObj>(SequenceMng.GetInstance().GetCurrentSequence());
		EngineHost.Shutdown();
		// TextMng goes last in GameMain.Term: it is gone only when no step before it threw
		Assert.Null(SequenceMng.GetInstance());
		Assert.Null(UIMng.GetInstance());
		Assert.Null(TextMng.Instance);
		Assert.Null(GameMain.GetInstance());
	}

	[Fact]
	public void AFadeCoversTheScreenOverItsFrames()
	{
		GameRun.Start();
		Assert.True(AtTitle());
		MeshRenderer quad = GameObject.Find("FadeBg_").GetComponent<MeshRenderer>();
		Assert.False(quad.enabled);		// the title has faded in
		// The test expects the ratio to settle at the first argument, -1, with the quad shown at
		// full alpha, meaning the screen is covered.
		FadeMng.GetInstance().StartFade(-1f, 16);
		Assert.True(GameRun.Until(() => !FadeMng.GetInstance().IsFading()));
		Assert.Equal(-1f, FadeMng.GetInstance().GetFadeRatio());
		Assert.True(quad.enabled);
		Assert.Equal(1f, quad.GetComponent<MeshFilter>().mesh.colors[0].a);
	}

	[Fact]
	public void TheTitleTextIsLaidOutByTheFont()
	{
		GameRun.Start();
		Assert.True(AtTitle());
		Message msg = ((UIMessageCtrl)UIMng.GetInstance().SearchControlByName("MsgTMSta")).GetMessage();
		// The control must show the display text of the MES_Title_Start entry exactly.
		Assert.Equal(TextMng.GetTextObj("MES_Title_Start").GetDispText(), msg.GetMessageString());
		Assert.Equal(5 * 4, msg.GetFont().GetGameObject().GetComponent<MeshFilter>().mesh.vertices.Length);	// a quad a letter
	}

	[Fact]
	public void TypedTextReachesTheKeyboardOnADesktopPlayer()
	{
		GameRun.Start();
		Assert.True(AtTitle());
		UIKeyboard kb = new UIKeyboard("Ab");
		// "cdX\b" types c, d and X, and the backspace removes the X, so "Ab" becomes "Abcd".
		// Return then finishes the input without cancelling it.
		GameRun.Run("type cdX\b", "key Return");
		Assert.True(kb.done);
		Assert.False(kb.wasCanceled);
		Assert.Equal("Abcd", kb.text);
		// Terminate is called only after the asserts, so a failing assert leaves the keyboard
		// running.
		kb.Terminate();
	}

	[Fact]
	public void TheFontSizesTextByItsTags()
	{
		GameRun.Start();
		Assert.True(AtTitle());
		solritor.Font font = ((UIMessageCtrl)UIMng.GetInstance().SearchControlByName("MsgTMSta")).GetMessage().GetFont();
		Vector2 a = font.GetStringDrawSize("a"), word = font.GetStringDrawSize("Start");
		// The tagged text is as wide as "Start" plus one more "a", so size=200 doubles the width
		// of the letter inside the tag. This assumes an "a" inside a word is as wide as an "a" on
		// its own.
		Assert.Equal(word.x + a.x, font.GetStringDrawSize("St<size=200>a</size>rt").x);
		// A newline adds exactly one line height, with no extra spacing between lines.
		Assert.Equal(2 * a.y, font.GetStringDrawSize("a\na").y);
	}

	[Fact]
	public void YesNoAndChoiceDialogsAnswerTheButtonTapped()
	{
		GameRun.Start();
		Assert.True(AtTitle());
		DialogWindow yesNo = DialogWindowMng.GetInstance().CreateDialogWindow(0, "YesNo");
		yesNo.StartDialog(DialogWindow.DlgType.YesNo, "MES_Dialog_Yes");
		// Button 1 of a YesNo dialog answers Cancel.
		Tap("DialogWindow_YesNo", 1);
		Assert.True(GameRun.Until(() => yesNo.IsDialogEnd()));
		Assert.Equal(DialogWindow.DlgResult.Cancel, yesNo.GetDialogResult());
		DialogWindow choices = DialogWindowMng.GetInstance().CreateDialogWindow(0, "Choices");
		choices.StartDialog(DialogWindow.DlgType.Selector, string.Empty, null, null, null, "A B C", "Which?", 0, 0, true, false);
		// Button 1 of the selector gives choice index 1, the second of "A B C".
		Tap("DialogWindow_Choices", 1);
		Assert.True(GameRun.Until(() => choices.IsDialogEnd()));
		Assert.Equal(1, choices.GetDialogResultChoiceIndex());
	}

	[Fact]
	public void AStoredBundleThatIsNoBundleStillAnswersItsLoad()
	{
		GameRun.Start();
		Assert.True(AtTitle());
		// Downloads must finish first, and the bundle must not be loaded yet, so the answer cannot
		// come from a load that is already running or a bundle already in memory.
		Assert.True(GameRun.Until(() => !DataLoader.IsDownloading(true)));
		Assert.False(DataLoader.IsAssetBundleLoaded("accessory_Scarf"));
		Directory.CreateDirectory(Path.Combine(GameRun.Data, "assets"));
		File.WriteAllText(Path.Combine(GameRun.Data, "assets/accessory_Scarf.unity3d"), "not a bundle");
		bool answered = false;
		// The stored file holds plain text, so the test passes only if the callback still runs
		// when the bytes cannot be read as a bundle. It is given 600 in place of Until's default
		// limit.
		DataLoader.LoadAssetBundleIntoMemory("accessory_Scarf", () => answered = true);
		Assert.True(GameRun.Until(() => answered, 600));
	}

	// Taps a dialog's button (0 first) once the dialog has faded in and takes input.
	static void Tap(string dialog, int index)
	{
		// Evaluated anew on every call, so the final lookup sees the button only once it exists,
		// is active and takes input.
		Func<Transform> button = () => {
			GameObject d = GameObject.Find(dialog);
			return d == null ? null : d.transform.Cast<Transform>().FirstOrDefault(t => t.name.StartsWith("BtnDlg") && t.name.EndsWith("_" + index) && t.gameObject.activeInHierarchy
				&& UIMng.GetInstance().SearchControlByName(t.name).IsInput());
		};
		Assert.True(GameRun.Until(() => button() != null));
		// button() is called again here for the name, which the wait just before it has shown to
		// be non-null.
		GameRun.Run("tap " + button().name);
	}
}
