using System.IO;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Flux
{
	/// <summary>The program's texts (XL = translate): looks entries up in the text table, the embedded
	/// resource texts.txt (src/Data/texts.txt). An entry is found by its number (5.XL(), "XL5".XL()), by a
	/// named key ("Bend.1.BAHead", "EStr.Attachments"), by an enum value ("EGTag.Width") or by a type name;
	/// text that is no key passes through unchanged, so translating a text twice leaves it as it is.</summary>
	public static partial class MiscExtensions
	{
		/// <summary>The text of an entry number, a key, an enum value, a type or a member, formatted with args
		/// ({0}, {1}...) when there are any. A missing entry number n gives "XLn".</summary>
		public static string XL(this object value, params object[] args)
		{
			string text = value switch
			{
				null => "",
				int id => ById(id),
				string s => ByKey(s),
				XString xs => ById((int)xs),
				Enum e => ByEnum(e),
				Type t => ByName(t.Name, t.Name),
				MemberInfo mi => ByName($"{mi.DeclaringType?.Name}.{mi.Name}", mi.Name),
				_ => ByKey(value.ToString() ?? "")
			};
			return args == null || args.Length == 0 ? text : Format(text, args);
		}

		/// <summary>The text of an entry split into labels at its commas, each label translated in turn
		/// (so "Key1,Key2".XLSplit() gives the texts of both keys). Entry 0 and empty text give no labels.</summary>
		public static string[] XLSplit(this object value)
		{
			string text = value.XL();
			if (text.Length == 0)
				return [];
			return text.Split(',').Select(a => a.Trim().XL()).ToArray();
		}

		/// <summary>The text of a key ("XL2589"), formatted with args</summary>
		public static string XLFormat(this string key, params object[] args) => key.XL(args);

		/// <summary>The tooltip of an enum value: the entry "EnumType.Member.TT", or null when it has none</summary>
		public static string TT(this Enum value) =>
			Table.ByKey.TryGetValue($"{value.GetType().Name}.{value}.TT", out var text) ? text : null;

		/// <summary>The first count labels of an entry</summary>
		public static string[] XLSplit(this int id, int count) => id.XLSplit().Take(count).ToArray();

		// The same lookups as plain static methods, for callers that write XL(id) after 'using static Flux.MiscExtensions'
		// (C# imports extension methods only as extensions).

		/// <summary>The text of entry id, formatted with args</summary>
		public static string XL(int id, params object[] args) => XL((object)id, args);

		/// <summary>The name shown for a type</summary>
		public static string XL(Type type) => XL((object)type);

		/// <summary>The labels of entry id</summary>
		public static string[] XLSplit(int id) => XLSplit((object)id);

		/// <summary>XL under its older name</summary>
		public static string xl(this object value, params object[] args) => value.XL(args);

		/// <summary>The English text of a key, or null when the table has no entry for it</summary>
		public static string EnglishName(this string key) => Table.ByKey.GetValueOrDefault(key);

		/// <summary>The texts of a key (or of an English text) in each language the table holds; null if none</summary>
		public static Dictionary<ELanguage, string> AllTranslations(this string seed)
		{
			var text = seed == null ? null : Table.ByKey.GetValueOrDefault(seed) ?? (Table.ByKey.ContainsValue(seed) || Table.ById.ContainsValue(seed) ? seed : null);
			return text == null ? null : new() { [ELanguage.English] = text };
		}

		/// <summary>Readable form of a code name: "SelectSimilar" gives "Select similar", "KB40Part" gives "KB40 part",
		/// "UI_Hold" gives "UI hold"</summary>
		static string Readable(string name)
		{
			var words = new List<string>();
			var word = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (c == '_' || c == ' ')
				{
					Flush();
					continue;
				}
				bool upper = char.IsUpper(c);
				if (word.Length > 0 && upper)
				{
					char prev = word[^1];
					bool nextLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
					// a capital starts a word after a small letter or a digit, or when it ends an acronym ("BCDeposit")
					if (char.IsLower(prev) || char.IsDigit(prev) || char.IsUpper(prev) && nextLower)
						Flush();
				}
				word.Append(c);
			}
			Flush();
			for (int i = 1; i < words.Count; i++)
				if (!IsAcronym(words[i]))
					words[i] = words[i].ToLowerInvariant();
			return string.Join(" ", words);

			void Flush()
			{
				if (word.Length > 0)
					words.Add(word.ToString());
				word.Clear();
			}
		}

		static bool IsAcronym(string word) => word.Count(char.IsUpper) > 1 || word.Length > 1 && word.All(char.IsUpper);

		static string ById(int id)
		{
			if (id == 0)
				return "";
			return Table.ById.TryGetValue(id, out var text) ? text : "XL" + id;
		}

		static string ByKey(string key)
		{
			if (key.Length > 2 && key.StartsWith("XL") && key.Skip(2).All(char.IsAsciiDigit))
				return ById(int.Parse(key.AsSpan(2), CultureInfo.InvariantCulture));
			return Table.ByKey.TryGetValue(key, out var text) ? text : key;
		}

		static string ByEnum(Enum value)
		{
			string name = value.ToString();
			if (!Enum.IsDefined(value.GetType(), value))
				return name;
			// a value with several names is shown by the one declared first (ToString picks any of them)
			name = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).First(f => value.Equals(f.GetValue(null))).Name;
			return ByName($"{value.GetType().Name}.{name}", name);
		}

		static string ByName(string key, string name) =>
			Table.ByKey.TryGetValue(key, out var text) ? text : Readable(name);

		static string Format(string text, object[] args)
		{
			try
			{
				return string.Format(CultureInfo.CurrentCulture, text, args);
			}
			catch (FormatException)
			{
				return text;
			}
		}

		/// <summary>The text table, read once from the embedded resource texts.txt: one entry a line,
		/// "number TAB text" or "key TAB text"; blank lines and lines starting with # are skipped;
		/// "\n" in a text stands for a line break.</summary>
		static class Table
		{
			public static readonly Dictionary<int, string> ById = [];
			public static readonly Dictionary<string, string> ByKey = [];

			static Table()
			{
				using var stream = typeof(MiscExtensions).Assembly.GetManifestResourceStream("texts.txt")
					?? throw new InvalidOperationException("The text table texts.txt is not embedded in the program");
				using var reader = new StreamReader(stream, Encoding.UTF8);
				int lineNo = 0;
				for (string line; (line = reader.ReadLine()) != null;)
				{
					lineNo++;
					if (line.Length == 0 || line[0] == '#')
						continue;
					int tab = line.IndexOf('\t');
					if (tab <= 0)
						throw new FormatException($"texts.txt line {lineNo}: no key and tab");
					string key = line[..tab], text = line[(tab + 1)..].Replace("\\n", "\n");
					if (int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out int id))
						ById[id] = text;
					else
						ByKey[key] = text;
				}
			}
		}
	}
}
