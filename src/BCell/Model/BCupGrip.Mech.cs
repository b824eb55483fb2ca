namespace Flux
{
	/// <summary>The cups of a vacuum gripper as nodes of its component's mechanism.</summary>
	public partial class BCupGrip
	{
		/// <summary>Shows a setting on the cups of a gripper's mechanism: a node "CUP:i" per cup (made when missing,
		/// picked as the cup; its cup's box, put at the cup's centre), drawn see-through when the cup is off, the cup
		/// cupNo selected</summary>
		public static void UpdateCups(CellComponent comp, Mechanism mech, BGripConfig config, int cupNo)
		{
			if (comp.Item is not BCupGrip grip) return;
			for (int i = 0; i < grip.NCups; i++)
			{
				var node = mech.FindChild($"CUP:{i}") ?? mech.Add(new Mechanism($"CUP:{i}") { SelectionProxy = new BSuctionCupProxy(comp, i) });
				var cup = grip.TypeOf(i, config as BCupGripConfig);
				node.Model = BendGeometry.Box(new Bound3(-cup.Diameter / 2, -cup.Diameter / 2, -cup.Height, cup.Diameter / 2, cup.Diameter / 2, 0)).ToModel();
				node.Xfm = Matrix3.Translation(new Vector3(grip.Cups[i].Pos.X, grip.Cups[i].Pos.Y, 0));
				node.Shading = grip.IsOn(i, config as BCupGripConfig) ? EShading.Realistic : EShading.Mask;
				node.IsSelected = i == cupNo;
			}
		}
	}
}
