namespace Flux
{
	/// <summary>A cup gripper whose arms are set per part: the settings of its component (BCComponent.Args) place the
	/// arms' cups.</summary>
	public abstract class BFlexiGripper(string name, Vector3 size, IEnumerable<BCupGrip.CupPos> cups) : BCupGrip(name, size, cups)
	{
		/// <summary>What is selected to edit the arms of a flexible gripper: its component in the cell</summary>
		public sealed record Proxy(BCComponent Comp);

		/// <summary>The prefixes the names of its saved configurations must start with (none: any name)</summary>
		public string[] Prefixes { get; set; } = [];

		/// <summary>The gripper's arms as a mechanism with its joints at zero: the arms' names and their travel limits</summary>
		public Mechanism ProtoMech => mProtoMech ??= MakeMech();
		Mechanism mProtoMech;
		protected abstract Mechanism MakeMech();

		/// <summary>The cups where the arm settings (a component's Args) put them</summary>
		public abstract IEnumerable<CupPos> CupsAt(double[] args);

		/// <summary>A joint node of the arms' mechanism</summary>
		protected static Mechanism Joint(string name, Mechanism.EJoint joint, Vector3 axis, double min, double max)
			=> new(name) { Joint = joint, JAxis = axis, JMin = min, JMax = max };
	}
}
