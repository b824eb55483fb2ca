namespace Flux
{
	/// <summary>The languages the user interface can be shown in</summary>
	public enum ELanguage
	{
		English,
		German,
		Russian,
		Korean,
		Arabic,
	}
}
