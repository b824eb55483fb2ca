namespace Flux;

public partial class JobEditor
{
	/// <summary>The agent of the layout shown, or null</summary>
	private LayoutAgent? mCurLayAgent;
	/// <summary>The cutting agent of the nested part shown, or null</summary>
	private CutAgent? mCurCutAgent;
}
