namespace Flux
{
	/// <summary>A named setting of a gripper for a part (which of its cups or jaws are used, how it is fed).</summary>
	public partial class BGripConfig
	{
		public BGripConfig(string name) => Name = name;
		public string Name { get; set; }
		public override string ToString() => Name;
	}
}
