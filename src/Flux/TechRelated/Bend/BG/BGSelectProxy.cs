namespace Flux
{
	/// <summary>What is selected when a backgauge finger is picked: the bending and the finger's index (selecting it
	/// shows BGGlob). Two proxies of the same finger are the same selection.</summary>
	public sealed record BGSelectProxy(BendTech Tech, int NBG);
}
