// Stand-in for the Facebook SDK's FBResult: the text and the error of an SDK call.
public class FBResult
{
	public FBResult(string text, string error = null) { Text = text; Error = error; }
	public string Text { get; private set; }
	public string Error { get; private set; }
}
