namespace Flux
{
	/// <summary>Anything else standing in the cell (a fence, a cabinet...): only an obstacle, imported from a CAD file.</summary>
	public class BFurniture : BCellItem
	{
		public BFurniture(string name, Vector3 size, Model3 model = null, EFlags flags = 0) : base(name, size, flags) => Model = model;

		public Model3 Model { get; }

		/// <summary>Imports a 3D file as furniture of the library (its bounding box its size), named after the file;
		/// null when the CAD kernel cannot read it</summary>
		public static BFurniture Import(string file)
		{
			var model = new HoopsReader(file, []).LoadAsync(CancellationToken.None).GetAwaiter().GetResult();
			if (model == null) return null;
			var b = model.Bound;
			var f = new BFurniture(Path.GetFileNameWithoutExtension(file), new(b.XMax - b.XMin, b.YMax - b.YMin, b.ZMax - b.ZMin), model, EFlags.UserImported);
			All.RemoveAll(a => a.Name.Equals(f.Name, StringComparison.OrdinalIgnoreCase));
			All.Add(f);
			return f;
		}

		public void DeleteFromLib() { if (IsUserImported) All.Remove(this); }

		public static List<BFurniture> All { get; } = [new("Safety fence 2000", new(2000, 50, 2000))];
	}
}
