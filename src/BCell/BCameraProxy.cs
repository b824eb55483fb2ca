namespace Flux
{
	/// <summary>What is selected to edit the camera's pictures of the blank.</summary>
	public sealed record BCameraProxy;
}
