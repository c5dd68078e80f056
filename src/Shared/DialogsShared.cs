/*
 * Looks up the spoken length in seconds of a localized dialog line, falling back to 3 seconds when
 * no length is known. Lengths come from audiolengths.csv in the audio language's folder plus an
 * optional .DEV.csv beside it. They are loaded into a per-thread cache that is rebuilt whenever
 * the audio language changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Seltalia.Client;
using Seltalia.Internal.Client;

namespace Seltalia.Shared
{
    public static class DialogsShared
    {
        // Accessed from a worker thread; don't call Unity core functions in here.
        [ThreadStatic]
        static Dictionary<string, float> cachedAudiolLength = null;

        /// <summary>
        /// ThreadStatic fields are separate per thread, so each thread loads its own copy of the
        /// files on first use.
        /// </summary>
        [ThreadStatic]
        static String cachedLanguage = null;

        public static float GetDialogLength(Loca.Entry loca)
        {
            float length = 3.0f;

            string language = LocaManager.AudioLanguage;
            string fileTemplate = "Assets\\Resources\\Localization\\Audio\\{0}\\audiolengths.csv";

            if (cachedAudiolLength == null || cachedLanguage != language)
            {
                cachedAudiolLength = new Dictionary<string, float>();
                cachedLanguage = language;

                string fileName = String.Format(fileTemplate, language);

                LoadAudioLengths(fileName, true);
                // audiolengths.DEV.csv loads second and need not exist; its entries overwrite base
                // entries with the same id after an assertion reports the duplicate.
                LoadAudioLengths(System.IO.Path.ChangeExtension(fileName, ".DEV.csv"), false);
            }

            // TryGetValue sets length to 0 on a miss, so the default is assigned again here.
            if (loca.id == null || !cachedAudiolLength.TryGetValue(loca.id, out length))
            {
                length = 3.0f;
            }

            return length;
        }

        private static void LoadAudioLengths(string fileName, bool requireExistance)
        {
            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    string[] lines = System.IO.File.ReadAllLines(fileName);

                    foreach (string line in lines)
                    {
                        if (String.IsNullOrEmpty(line))
                            continue;

                        // Each line must be exactly id,length, such as "intro_01,2.75"; a line
                        // with any other number of commas is reported and skipped.
                        string[] split = line.Split(',');

                        LoggingBase<int>.Assert(
                            split.Length == 2,
                            "Couldn't parse line in {1} (should be: string,float), line: {0}", line, fileName);
                        if (split.Length != 2)
                            continue;

                        float length = 0;
                        // The invariant culture makes a '.' decimal separator work under any
                        // system locale; an unparsable length is stored as 3 seconds.
                        if (!float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out length))
                        {
                            LoggingBase<int>.Assert(
                                false,
                                "Couldn't parse float in {1}, line: {0}", line, fileName);
                            length = 3.0f;
                        }

                        LoggingBase<int>.Assert(
                            !cachedAudiolLength.ContainsKey(split[0]),
                            "Loading '{0}', and already have '{1}' cached!", fileName, split[0]);
                        cachedAudiolLength[split[0]] = length;
                    }
                }
                else
                {
                    if (requireExistance)
                    {
                        LoggingBase<int>.Error("Missing audio lengths file '{0}'", fileName);
                    }
                }
            }
            catch(Exception e)
            {
                // Read errors are logged, and entries loaded before the error stay in the cache.
                LoggingBase<int>.Error(e);
            }
        }
    }
}
