using UnityEngine;
using System.Diagnostics;
using System;
using System.IO;

namespace Seltalia.Server
{
/// <summary>
/// The counter arrays are indexed in the order Enum&lt;PerfCat&gt;.GetValues returns.
/// </summary>
public class PerfMon
{
    /// <summary>
    /// Put this attribute to an enum element in order to define its type
    /// </summary>
    public class CategoryTypeAttribute : Attribute
    {
        public PerfCategoryType Type;

        public CategoryTypeAttribute(PerfCategoryType type)
        {
            Type = type;
        }
    }
    
    /// <summary>
    /// Defines how the counter values of each category are reported per frame
    /// </summary>
    public enum PerfCategoryType
    {
        /// <summary>
        /// Output immediate value
        /// </summary>
        Immediate = 0,
        /// <summary>
        /// Output overwritten value per frame
        /// </summary>
        LastValuePerFrame = 1,
        /// <summary>
        /// Output accumulated counter values per frame
        /// </summary>
        AccumulatedPerFrame = 2
    };

    static PerfCategoryType[] types;

    /// <summary>
    /// Values are accessed only in main thread, no locking provided
    /// </summary>
    static int[] valuesLastFrame;

    /// <summary>
    /// Values are accessed only in main thread, no locking provided
    /// </summary>
    static int[] values;

    static StreamWriter logFile;


    
    /// <summary>
    /// Only profiler builds keep calls to this method. Elsewhere the writer stays null and Write
    /// does nothing.
    /// </summary>
    [Conditional("ENABLE_PROFILER")]
    static void Init()
    {
        var values = Enum<PerfCat>.GetValues();

        types = new PerfCategoryType[values.Length];

        PerfMon.values = new int[values.Length];
        valuesLastFrame = new int[values.Length];

        for (int i = 0; i < values.Length; ++i)
        {
            // Categories without the attribute default to Immediate.
            var typeAttribute = values[i].GetCustomAttribute<CategoryTypeAttribute>();
            if (typeAttribute != null)
            {
                types[i] = typeAttribute.Type;
            }
            else
            {
                types[i] = PerfCategoryType.Immediate;
            }
        }

        string loggingPath = Utils.GetLoggingPath();

        // The timestamped folder is only created when none is set yet, so other logs that use
        // LogTimeFolder land in the same folder.
        if (Utils.LogTimeFolder == null)
            Utils.LogTimeFolder = string.Format("{0:yyyy.MM.dd-HH}h{0:mm}m{0:ss}s", DateTime.Now);

        string absPath = System.IO.Path.Combine(loggingPath, Utils.LogTimeFolder);

        System.IO.Directory.CreateDirectory(absPath);

        string filePath = Path.Combine(absPath,"server.perfmon.csv");
        
        // FileMode.Create overwrites an earlier file. FileShare.ReadWrite lets other processes
        // read the CSV while it is being written.
        var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 4096);

        logFile = new StreamWriter(fileStream);
        logFile.WriteLine("Frame,Category,Value");
    }

	[Conditional("ENABLE_PROFILER")]
	public static void Report(PerfCat category, int value = 1)
	{
	}

    [Conditional("ENABLE_PROFILER")]
    static void Write(int timestamp, PerfCat category, int value)
    {
        if (logFile != null)
        {
            // Locking the writer itself keeps concurrent callers from interleaving lines.
            lock (logFile)
            {
                logFile.WriteLine(string.Format("{0},{1},{2}", timestamp, category, value));
            }
        }
    }

    [Conditional("ENABLE_PROFILER")]
	public static void EndOfFrame()
	{
	}
}
}
