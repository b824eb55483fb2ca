namespace Flux
{
	/// <summary>One section of an .ini file ("[Section]" then "Key=Value" lines; ';' and '#' start comments), read
	/// once; keys are compared without case.</summary>
	public class IniFile
	{
		/// <summary>Reads the section of the (virtual) file; empty if the file or the section is missing</summary>
		public IniFile(string file, string section)
		{
			using var s = BA.OpenRead(file);
			if (s != null)
				using (var r = new StreamReader(s))
					Read(r, section);
		}

		/// <summary>Reads the section from a text</summary>
		public IniFile(TextReader reader, string section) => Read(reader, section);

		/// <summary>The value of the key ("" if none)</summary>
		public string GetS(string key) => mValues.TryGetValue(key, out var v) ? v : "";

		/// <summary>The value of the key as a whole number (0 if none or not a number)</summary>
		public int GetN(string key) => int.TryParse(GetS(key), System.Globalization.NumberStyles.Integer,
													System.Globalization.CultureInfo.InvariantCulture, out int n) ? n : 0;

		/// <summary>True if the section holds the key</summary>
		public bool Has(string key) => mValues.ContainsKey(key);

		void Read(TextReader r, string section)
		{
			bool inside = false;
			for (string line; (line = r.ReadLine()) != null;)
			{
				line = line.Trim();
				if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
				if (line[0] == '[')
				{
					inside = line.TrimEnd(']')[1..].Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
					continue;
				}
				int eq = line.IndexOf('=');
				if (inside && eq > 0)
					mValues[line[..eq].Trim()] = line[(eq + 1)..].Trim();
			}
		}

		readonly Dictionary<string, string> mValues = new(StringComparer.OrdinalIgnoreCase);
	}
}
