namespace Flux
{
	/// <summary>The backgauge fingers the bending view shows and drags: one node a finger under the brake's backgauge
	/// (picking it selects the finger), each with its shape.</summary>
	public sealed class BGMinder
	{
		public BGMinder(BendTech tech)
		{
			var bg = tech.SimMechanism?.DeepEnumTree.FirstOrDefault(a => a.Name == BendMachine.BGName);
			if (bg != null) bg.Children.RemoveAll(a => a is BGFingerMech);
			FingerMechanisms = Enumerable.Range(0, tech.BMachine?.BGCount ?? 0).Select(n => {
				var f = new BGFingerMech(n, tech.BGSurfaces[n]) { SelectionProxy = new BGSelectProxy(tech, n) };
				bg?.Add(f);
				return f;
			}).ToArray();
		}

		/// <summary>The fingers' nodes, by finger number</summary>
		public BGFingerMech[] FingerMechanisms { get; }
	}

	/// <summary>A backgauge finger's node: its staircase of surfaces extruded along the table.</summary>
	public sealed class BGFingerMech : Mechanism
	{
		public BGFingerMech(int nbg, BGSurfDef[] surfaces) : base($"BG{nbg + 1}")
		{
			var profile = new List<Point2> { new(0, 0) };				// (Y, Z): up the front of each step, back along its top
			foreach (var s in surfaces)
			{	profile.Add(new(s.Cen.Y, s.Cen.Z + s.DZ));
				profile.Add(new(s.Cen.Y + BGSurfDef.StepDepth, s.Cen.Z + s.DZ));
			}
			profile.Add(new(profile[^1].X, 0));
			Geometry = new XExtrudedGeometry(profile, BGSurfDef.Width, new Vector3(BGSurfDef.Width / 2, 0, 0));	// the place mid-width
			Model = BendGeometry.ExtrudeX(profile, BGSurfDef.Width, -Geometry.Shift).ToModel();
		}

		public MechGeometry Geometry { get; }
		public IEnumerable<Mesh3> Meshes => [Geometry.Mesh];
	}

	/// <summary>The shape of a machine part and Shift, where its reference point lies in the shape's coordinates.</summary>
	public abstract class MechGeometry(Mesh3 mesh, Vector3 shift)
	{
		public Mesh3	Mesh	=> mesh;
		public Vector3	Shift	=> shift;
	}

	/// <summary>A shape read from a mesh file.</summary>
	public sealed class FileGeometry(string file, Mesh3 mesh, Vector3 shift) : MechGeometry(mesh, shift)
	{
		public string File => file;
	}

	/// <summary>A closed profile in the Y-Z plane extruded length along X (from X 0).</summary>
	public sealed class XExtrudedGeometry(IReadOnlyList<Point2> profile, double length, Vector3 shift)
		: MechGeometry(BendGeometry.ExtrudeX(profile, length, default), shift)
	{
		public IReadOnlyList<Point2> Profile => profile;
		public double Length => length;
	}

	/// <summary>Meshes of boxes and X extrusions, and a mesh's edges for drawing.</summary>
	public static class BendGeometry
	{
		/// <summary>The walls of the profile (Y, Z) extruded from X 0 to length, moved by ofs, and its end caps as fans
		/// from the first point</summary>
		public static Mesh3 ExtrudeX(IReadOnlyList<Point2> profile, double length, Vector3 ofs)
		{
			var pairs = profile.Append(profile[0]).SelectMany(p => new[] { new Point3(0, p.X, p.Y) + ofs, new Point3(length, p.X, p.Y) + ofs }).ToList();
			var m = Mesh3.MakeFenceWall(pairs);
			for (int i = 2; i + 3 < pairs.Count - 2; i += 2)
			{	m.Tris.AddRange([0, i + 2, i]);
				m.Tris.AddRange([1, i + 1, i + 3]);
			}
			return m;
		}

		public static Mesh3 Box(Bound3 b)
			=> ExtrudeX([new(b.YMin, b.ZMin), new(b.YMax, b.ZMin), new(b.YMax, b.ZMax), new(b.YMin, b.ZMax)], b.XMax - b.XMin, new Vector3(b.XMin, 0, 0));

		/// <summary>The triangles' edges, two points an edge</summary>
		public static IEnumerable<Point3f> GetWires(this Mesh3 m)
		{
			for (int i = 0; i + 2 < m.Tris.Count; i += 3)
				for (int k = 0; k < 3; k++)
				{	var (a, b) = (m.Pts[m.Tris[i + k]], m.Pts[m.Tris[i + (k + 1) % 3]]);
					yield return new Point3f((float)a.X, (float)a.Y, (float)a.Z);
					yield return new Point3f((float)b.X, (float)b.Y, (float)b.Z);
				}
		}
	}
}
