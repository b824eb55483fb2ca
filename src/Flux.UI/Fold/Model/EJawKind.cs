namespace Flux
{
	/// <summary>How the upper jaw of a fold is made up: not known yet, chosen by the tooling, the ENW tool, a fixed
	/// composition of core segments, or a new core composition starting at this fold</summary>
	public enum EJawKind { Unknown, Auto, FixedENW, FixedCore, NewCore }
}
