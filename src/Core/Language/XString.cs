namespace Flux
{
	/// <summary>A text entry number with a type of its own: ((object)(XString)6441).XL() gives the text of entry 6441</summary>
	public enum XString
	{
	}
}
