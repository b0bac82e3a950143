using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using System.Linq;

namespace Localization
{
	public abstract class Localizer
	{
		public readonly string SystemDirectory;
		public readonly string ImportDirectory;
		public readonly string SearchPattern;

		public abstract string Extension { get; }
		public abstract string FilterFormat { get; }

		private List<string> imports = new List<string>();
		private Dictionary<string, string> paths = new Dictionary<string, string>();
		protected Dictionary<string, string> valuesByKey = new Dictionary<string, string>();
		protected Dictionary<string, List<string>> keysByContext = new Dictionary<string, List<string>>();
		protected Dictionary<string, string> defaultsByKey = new Dictionary<string, string>();

		private string language;
		public string Context = string.Empty;

		protected Localizer(string systemDirectory, string importDirectory, string searchPattern)
		{
			SystemDirectory = systemDirectory;
			ImportDirectory = importDirectory;
			SearchPattern = searchPattern;
			// Both directories must exist, or Scan throws.
			Scan();
		}

		private void Scan()
		{
			paths.Clear();
			imports.Clear();

			foreach (FileInfo info in new DirectoryInfo(SystemDirectory).GetFiles(SearchPattern))
				paths[info.Name.Substring(0, info.Name.LastIndexOf('.'))] = info.FullName;

			foreach (FileInfo info in new DirectoryInfo(ImportDirectory).GetFiles(SearchPattern))
			{
				paths[info.Name.Substring(0, info.Name.LastIndexOf('.'))] = info.FullName;
				imports.Add(info.Name.Substring(0, info.Name.LastIndexOf('.')));
			}

			// Drops the current language if its file has gone.
			if (!string.IsNullOrEmpty(Language) && !paths.ContainsKey(Language))
				Language = null;
		}

		public string Language
		{
			get
			{
				return language;
			}
			// An unknown name throws KeyNotFoundException. Recorded keys, defaults and Context are
			// cleared even when the same language is set again.
			set
			{
				language = value;
				valuesByKey.Clear();
				if (!string.IsNullOrEmpty(Language))
					Load(paths[Language]);
				keysByContext.Clear();
				defaultsByKey.Clear();
				this.Context = string.Empty;
			}
		}

		public IEnumerable<string> Imports
		{
			get
			{
				return imports;
			}
		}

		public IEnumerable<string> All
		{
			get
			{
				return paths.Keys;
			}
		}

		protected abstract void Load(string path);

		public void Import(string path)
		{
			File.Copy(path, Path.Combine(ImportDirectory, new FileInfo(path).Name), true);
			Scan();
		}

		public void Remove(string name)
		{
			// Deletes whichever file the name maps to, an import or a system file.
			File.Delete(paths[name]);
			Scan();
		}

		/// <summary>
		/// Records the key under the current Context for Export; a default is kept only for keys
		/// with no loaded value.
		/// </summary>
		public string GetText(string key, string defaultValue)
		{
			string result;
			if (!valuesByKey.TryGetValue(key, out result))
				defaultsByKey[key] = result = defaultValue;

			List<string> keys;
			if (!keysByContext.TryGetValue(Context, out keys))
				keysByContext[Context] = keys = new List<string>();
			if (!keys.Contains(key))
				keys.Add(key);

			return result;
		}

		public void SetText(string key, ref string text)
		{
			text = GetText(key, text);
		}

		/// <summary>
		/// Unlike GetText, records nothing, so the key never reaches Export.
		/// </summary>
		public string JustGetText(string key, string text)
		{
			string result;
			if(!valuesByKey.TryGetValue(key, out result))
				result = text;

			return result;
		}

		public void SetControlText(string key, Control c)
		{
			c.Text = GetText(key, c.Text);
		}

		public abstract void Export(string path);
	}

	public class LngLocalizer : Localizer
	{
		public override string Extension { get { return ".lng"; } }
		public override string FilterFormat { get { return "{0} (*.lng)|*.lng"; } }

		public LngLocalizer(string systemDirectory, string importDirectory)
			: base(systemDirectory, importDirectory, "*.lng")
		{
		}

		protected override void Load(string path)
		{
			using (TextReader reader = File.OpenText(path))
			{
				string line = reader.ReadLine();
				while (line != null)
				{
					// The value match is greedy, so it runs to the last closing brace on the line.
					Match match = Regex.Match(line, "" +
					"	^\\s*					# Start of string followed by some white space \n" +
					"	\\[([^\\[\\]]*)\\]		# The key, basically anything inbetween [ and ] \n" +
					"	\\s*					# Some white space \n" +
					"	=						# An equals sign \n" +
					"	\\s*					# Some more white space \n" +
					"	{((.|\\n)*)}			# The value, anything between { and } that may contain new lines\n" +
					"	.*						# And allow anything to follow\n" +
					"	", RegexOptions.IgnorePatternWhitespace);

					if (match.Success)
					{
						string key = match.Groups[1].Captures[0].Value;
						string value = match.Groups[2].Captures[0].Value;
						// A key repeated in one file throws ArgumentException.
						if(valuesByKey.TryGetValue(key, out value))
							throw new ArgumentException("Key exists: " + key);
						valuesByKey.Add(match.Groups[1].Captures[0].Value, match.Groups[2].Captures[0].Value);
					}

					string nextline = reader.ReadLine();
					// A line starting with "[" that does not match yet gets the next line
					// appended, so a value can span lines; comments, blank lines and other lines
					// are skipped.
					if (match.Success || line.StartsWith("//") || line.Trim() == string.Empty || nextline == null || !line.StartsWith("["))
						line = nextline;
					else
						line += Environment.NewLine + nextline;
				}
			}
		}

		public override void Export(string path)
		{
			using (TextWriter writer = File.CreateText(path))
			{
				foreach (KeyValuePair<string, List<string>> kvp in keysByContext)
				{
					writer.WriteLine();
					writer.WriteLine("// {0}", kvp.Key);
					foreach (string key in kvp.Value)
					{
						string value;
						if (!valuesByKey.TryGetValue(key, out value))
							writer.WriteLine("[{0}]\t=\t{{{1}}}\t// TODO", key, defaultsByKey[key]);
						else
							writer.WriteLine("[{0}]\t=\t{{{1}}}", key, value);
					}
				}
			}
		}
	}
}
