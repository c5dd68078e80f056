using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Seltalia.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Internal.Client
{
	/// <summary>
	/// Translates the keys of Seltalia.Shared.Loca. Each language is a plain text file
	/// Loca/&lt;language&gt;.txt in the game folder, one entry a line, tab separated:
	/// key, text, and optionally the voice number and a comma separated tag list. Lines starting with
	/// '#' are comments; "\n" in a text stands for a line break. Parameters appear in a text as
	/// {Name}, where Name is a member of the entry's parameter enum. A key with no translation shows
	/// the key itself.
	/// </summary>
	public static class LocaManager
	{
		public const string Folder = "Loca";

		/// <summary>The folder of the language files: Loca next to the program.</summary>
		public static string FolderPath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Folder); }
		}
		const string DefaultLanguage = "en";

		struct Line
		{
			public string text;
			public int? voice;
			public string[] tags;
		}

		static Dictionary<string, Line> lines = new Dictionary<string, Line>();
		static string language;

		public static readonly string[] EmptyTags = new string[0];

		/// <summary>
		/// A loca key with the source of its parameters; the server sends it as "entityId key".
		/// </summary>
		public struct Translation : ITranslation
		{
			public string id;
			public ILocaProviderGeneric provider;
			public GameObject gameObject;

			public static Translation Null { get { return new Translation(); } }

			public bool Valid { get { return !string.IsNullOrEmpty(id); } }
			public bool IsNull { get { return !Valid; } }

			string ITranslation.Id { get { return id; } }
			ILocaProviderGeneric ITranslation.Provider { get { return provider; } }

			public static Translation Parse(string s)
			{
				if (s == null)
					return Null;
				var pos = s.IndexOf(' ');
				if (pos == -1)
					return new Translation { id = s };
				var go = NOMClient.Instance != null ? NOMClient.Instance.GetClientGameObject(int.Parse(s.Substring(0, pos))) : null;
				return new Translation
				{
					id = s.Substring(pos + 1),
					gameObject = go,
					provider = go != null ? (ILocaProviderGeneric)new GameObjectLocaProvider(go) : null,
				};
			}

			public override string ToString()
			{
				return gameObject == null ? id : UtilsClient.GetServerEntityId(gameObject) + " " + id;
			}

			public static implicit operator Translation(Loca.Entry e)
			{
				return new Translation { id = e.id };
			}

			public static implicit operator Translation(Loca.EntryV e)
			{
				return new Translation { id = e.Fixed.id };
			}
		}

		public interface ITranslation
		{
			string Id { get; }
			ILocaProviderGeneric Provider { get; }
		}

		/// <summary>The text language in use.</summary>
		public static string Language
		{
			get
			{
				if (language == null)
					InitLanguage();
				return language;
			}
		}

		/// <summary>The language of the speech: the entry _audiolocale of the text language, else the text language.</summary>
		public static string AudioLanguage
		{
			get
			{
				Line line;
				return Lines.TryGetValue(Loca._audiolocale.id, out line) ? line.text : Language;
			}
		}

		public static bool HasNativeLanguageSpeech { get { return AudioLanguage == Language; } }

		/// <summary>A font for languages the standard font cannot show; null for the others.</summary>
		public static Font NonStandardFont { get; private set; }

		/// <summary>The languages that have a file, sorted by name.</summary>
		public static string[] AvailableTextLanguages
		{
			get
			{
				if (!Directory.Exists(FolderPath))
					return new string[0];
				return Directory.GetFiles(FolderPath, "*.txt").Select(f => Path.GetFileNameWithoutExtension(f)).OrderBy(l => l, StringComparer.Ordinal).ToArray();
			}
		}

		static Dictionary<string, Line> Lines
		{
			get
			{
				if (language == null)
					InitLanguage();
				return lines;
			}
		}

		/// <summary>Picks the configured language, else the default one, and loads it.</summary>
		public static void InitLanguage()
		{
			var available = AvailableTextLanguages;
			language = !string.IsNullOrEmpty(Config.Language) && available.Contains(Config.Language) ? Config.Language : DefaultLanguage;
			Reload();
		}

		public static void SetLanguage(string newLanguage)
		{
			Config.Language = newLanguage;
			language = newLanguage;
			Reload();
		}

		/// <summary>Reads the file of the current language again.</summary>
		public static void Reload()
		{
			if (language == null)
				language = DefaultLanguage;
			var read = new Dictionary<string, Line>();
			var path = Path.Combine(FolderPath, language + ".txt");
			if (File.Exists(path))
			{
				foreach (var raw in File.ReadAllLines(path, Encoding.UTF8))
				{
					if (raw.Length == 0 || raw[0] == '#')
						continue;
					var cols = raw.Split('\t');
					if (cols.Length < 2)
						continue;
					var line = new Line { text = cols[1].Replace("\\n", "\n"), tags = EmptyTags };
					int voice;
					if (cols.Length > 2 && int.TryParse(cols[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out voice))
						line.voice = voice;
					if (cols.Length > 3 && cols[3].Length > 0)
						line.tags = cols[3].Split(',').Select(t => t.Trim()).ToArray();
					read[cols[0].Trim()] = line;
				}
			}
			lines = read;
			Config.AudioLanguage = AudioLanguage;
			NonStandardFont = Resources.Load<Font>(Folder + "/" + language);
		}

		static string Text(string id)
		{
			if (string.IsNullOrEmpty(id))
				return string.Empty;
			Line line;
			return Lines.TryGetValue(id, out line) ? line.text : id;
		}

		/// <summary>Replaces each {Name} of the text by the provider's value for Name.</summary>
		static string Format(string text, Func<string, string> param)
		{
			if (text.IndexOf('{') < 0)
				return text;
			var sb = new StringBuilder(text.Length);
			int i = 0;
			while (i < text.Length)
			{
				int open = text.IndexOf('{', i);
				int close = open < 0 ? -1 : text.IndexOf('}', open + 1);
				if (close < 0)
				{
					sb.Append(text, i, text.Length - i);
					break;
				}
				sb.Append(text, i, open - i);
				var name = text.Substring(open + 1, close - open - 1);
				var value = param(name);
				sb.Append(value ?? text.Substring(open, close - open + 1));
				i = close + 1;
			}
			return sb.ToString();
		}

		static string Get(string id, ILocaProviderGeneric provider)
		{
			var text = Text(id);
			return provider == null ? text : Format(text, provider.GetLoca);
		}

		public static string Get(Loca.Entry entry)
		{
			return Text(entry.id);
		}

		public static string Get(Loca.EntryV entry)
		{
			return Text(entry.Fixed.id);
		}

		public static string Get<T>(Loca.EntryP<T> entry) where T : struct, IConvertible
		{
			return Text(entry.id);
		}

		public static string Get<T>(Loca.EntryP<T> entry, ILocaProviderGeneric provider) where T : struct, IConvertible
		{
			return Get(entry.id, provider);
		}

		public static string Get<T>(Loca.EntryP<T> entry, GameObject provider) where T : struct, IConvertible
		{
			return Get(entry.id, provider == null ? null : (ILocaProviderGeneric)new GameObjectLocaProvider(provider));
		}

		public static string Get(Translation translation)
		{
			return Get(translation.id, translation.provider);
		}

		public static string Get(ITranslation translation)
		{
			return translation == null ? string.Empty : Get(translation.Id, translation.Provider);
		}

		/// <summary>Formats with values given as name/value pairs, e.g. "Amount", "3".</summary>
		public static string GetDirect<T>(Loca.EntryP<T> entry, params string[] nameValuePairs) where T : struct, IConvertible
		{
			return Get(entry.id, new LocaProviderDirectReplacement(nameValuePairs));
		}

		public static string GetDirect<T>(Loca.EntryP<T> entry, T param, string value) where T : struct, IConvertible
		{
			return GetDirect(entry, param.ToString(), value);
		}

		/// <summary>The value one parameter of the object's loca providers has.</summary>
		public static string GetParam(GameObject go, string param)
		{
			return new GameObjectLocaProvider(go).GetLoca(param);
		}

		/// <summary>All keys the current language translates.</summary>
		public static IEnumerable<string> _Editor_AllIds()
		{
			return Lines.Keys;
		}

		public static int? GetVoice(Loca.Entry entry)
		{
			Line line;
			return entry.id != null && Lines.TryGetValue(entry.id, out line) ? line.voice : null;
		}

		public static bool HasTag(string id, string tag)
		{
			Line line;
			return id != null && Lines.TryGetValue(id, out line) && Array.IndexOf(line.tags, tag) >= 0;
		}

		/// <summary>The spoken line of the key in the speech language; null if there is none.</summary>
		public static AudioClip LoadAudioLocalizedAsset(string id)
		{
			return Resources.Load<AudioClip>(Folder + "/" + AudioLanguage + "/" + id);
		}

		static string Pattern(Loca.Entry entry, string fallback)
		{
			Line line;
			return Lines.TryGetValue(entry.id, out line) ? line.text : fallback;
		}

		/// <summary>A value given in percent, e.g. 42.4 gives "42%".</summary>
		public static string FormatPercent(float percent)
		{
			return Mathf.RoundToInt(percent) + Pattern(Loca._format_percent, "%");
		}

		/// <summary>A factor shown in percent, e.g. 1.25 gives "125%".</summary>
		public static string FormatPercentFactor(float factor)
		{
			return FormatPercent(factor * 100f);
		}

		public static string FormatPreciseNumber(float value)
		{
			return value.ToString("0.##", CultureInfo.InvariantCulture);
		}

		public static string FormatDate(DateTime date)
		{
			return date.ToString(Pattern(Loca._format_date, "yyyy-MM-dd"), CultureInfo.InvariantCulture);
		}

		public static string FormatTime(DateTime time)
		{
			return time.ToString(Pattern(Loca._format_time, "HH:mm"), CultureInfo.InvariantCulture);
		}

		/// <summary>A duration in seconds, e.g. 75.2 gives "1:15".</summary>
		public static string FormatTime(float seconds)
		{
			int total = Mathf.CeilToInt(seconds);
			return string.Format(Pattern(Loca._format_seconds, "{0}:{1:00}"), total / 60, total % 60);
		}

		/// <summary>The key's name in the current language (entry key_&lt;KeyCode&gt;), else the KeyCode's name.</summary>
		public static string FormatKeyCode(KeyCode key)
		{
			Line line;
			return Lines.TryGetValue("key_" + key, out line) ? line.text : key.ToString();
		}

		/// <summary>As FormatKeyCode, without the Alpha prefix of digit keys; keypad keys use _format_keypad.</summary>
		public static string FormatKeyCodeShort(KeyCode key)
		{
			var name = FormatKeyCode(key);
			if (name.StartsWith("Alpha"))
				return name.Substring("Alpha".Length);
			if (name.StartsWith("Keypad"))
			{
				var rest = name.Substring("Keypad".Length);
				return Lines.ContainsKey(Loca._format_keypad.id) ? GetDirect(Loca._format_keypad, "Amount", rest) : rest;
			}
			return name;
		}
	}
}
