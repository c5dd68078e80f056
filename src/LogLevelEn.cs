/// <summary>
/// Ordered by rising severity; Nothing sits above Error to turn logging off.
/// </summary>
public enum LogLevelEn : byte
{
	Debug = 0,
	Info = 1,
	Warn = 2,
	Error = 3,
	Nothing = 4,
	/// <summary>Same level as Warn (default of the client setting).</summary>
	Warn1 = Warn
}
