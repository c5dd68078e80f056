using System.Collections.Generic;
using System.IO;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	/// <summary>
	/// Plays the movie on the RawImage of the video overlay, with its sound, and shows its
	/// subtitles at the times a timings resource gives: a CSV text with the columns Start,
	/// Duration (seconds) and Text (a loca key).
	/// </summary>
	public class PlayMovieTexture : MonoBehaviour
	{
		struct Subtitle
		{
			public float start;
			public float duration;
			public Loca.Entry text;
		}

		readonly List<Subtitle> subtitles = new List<Subtitle>();
		int nextSubtitle;
		float startTime;
		MovieTexture movie;

		/// <summary>Reads the subtitle timings from the text resource.</summary>
		public void ReadDialogCsv(string resourceName)
		{
			subtitles.Clear();
			var asset = Resources.Load<TextAsset>(resourceName);
			if (asset == null)
				return;
			using (var csv = new CsvStream(new StreamReader(new MemoryStream(asset.bytes))))
			{
				var reader = new CsvLineReader(csv, new[] { "Start", "Duration", "Text" });
				while (reader.ReadLine())
				{
					if (reader.EmptyLine)
						continue;
					float start, duration;
					if (!float.TryParse(reader["Start"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out start) ||
						!float.TryParse(reader["Duration"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out duration))
						continue;
					subtitles.Add(new Subtitle { start = start, duration = duration, text = new Loca.Entry { id = reader["Text"] } });
				}
			}
			subtitles.Sort((a, b) => a.start.CompareTo(b.start));
		}

		public void Play()
		{
			var image = GetComponent<RawImage>();
			movie = image == null ? null : image.texture as MovieTexture;
			if (movie == null)
				return;
			var source = GetComponent<AudioSource>();
			if (source != null && movie.audioClip != null)
			{
				source.clip = movie.audioClip;
				source.Play();
			}
			movie.Play();
			startTime = Time.realtimeSinceStartup;
			nextSubtitle = 0;
		}

		void Update()
		{
			if (movie == null || !movie.isPlaying)
				return;
			var t = Time.realtimeSinceStartup - startTime;
			while (nextSubtitle < subtitles.Count && subtitles[nextSubtitle].start <= t)
			{
				if (Config.Subtitles)
					SubtitleUI.ShowSubtitle(subtitles[nextSubtitle].text, subtitles[nextSubtitle].duration);
				nextSubtitle++;
			}
		}

		void OnDestroy()
		{
			SubtitleUI.Clear();
		}
	}
}
