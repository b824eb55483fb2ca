using System.Globalization;

namespace Flux
{
	/// <summary>The saved gripper settings: a file per setting in Dir ("name.fxbgripcfg": lines "key=value" giving the
	/// gripper, a flexible gripper's args and a cup gripper's cup states and types).</summary>
	public partial class BGripConfig
	{
		/// <summary>The gripper the setting was saved for</summary>
		public string GripperName { get; set; }
		/// <summary>A flexible gripper's arm settings saved with it (null: none)</summary>
		public double[] GripperArgs { get; set; }

		/// <summary>The folder of the saved settings</summary>
		public const string Dir = "bgrip:Configs";
		const string Ext = ".fxbgripcfg";

		/// <summary>Every saved setting (read afresh)</summary>
		public static List<BGripConfig> All => [.. BA.EnumFiles(Dir, Ext).Select(Read).Where(a => a != null)];

		/// <summary>The saved setting of a name (any case); null if none</summary>
		public static BGripConfig Get(string name) => All.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));

		/// <summary>Saves the setting under a name for a gripper, with a flexible gripper's args (null: none)</summary>
		public void Save(string name, string gripperName, double[] args)
		{
			Name = name;
			GripperName = gripperName;
			GripperArgs = args;
			var lines = new List<string> { $"gripper={gripperName}" };
			if (args != null) lines.Add("args=" + string.Join(",", args.Select(a => a.ToString(CultureInfo.InvariantCulture))));
			if (this is BCupGripConfig c)
			{
				lines.Add("state=" + string.Join(",", c.CupState));
				lines.Add("type=" + string.Join(",", c.CupType));
			}
			using var w = new StreamWriter(BA.OpenWrite($"{Dir}/{name}{Ext}"));
			lines.ForEach(w.WriteLine);
		}

		/// <summary>A saved setting read from its file (a cup gripper's when it has cup states); null if unreadable</summary>
		static BGripConfig Read(string file)
		{
			using var s = BA.OpenRead(file);
			if (s == null) return null;
			using var r = new StreamReader(s);
			var map = new Dictionary<string, string>();
			for (string line; (line = r.ReadLine()) != null;)
				if (line.IndexOf('=') is > 0 and var eq) map[line[..eq].Trim()] = line[(eq + 1)..].Trim();
			string[] List(string key) => map.TryGetValue(key, out var v) && v.Length > 0 ? v.Split(',') : [];
			string name = Path.GetFileNameWithoutExtension(file);
			try
			{
				BGripConfig cfg = map.ContainsKey("state")
					? new BCupGripConfig(name, [.. List("state").Select(int.Parse)], List("type"))
					: new BGripConfig(name);
				cfg.GripperName = map.GetValueOrDefault("gripper");
				if (map.ContainsKey("args")) cfg.GripperArgs = [.. List("args").Select(a => double.Parse(a, CultureInfo.InvariantCulture))];
				return cfg;
			}
			catch (FormatException) { return null; }
		}
	}
}
