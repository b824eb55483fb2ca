namespace Flux
{
	/// <summary>The severity a panel shows a finding with (its name is the text shown)</summary>
	public enum ES { Warning }
}
