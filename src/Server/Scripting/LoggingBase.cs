/// <summary>
/// Logger of the scripting variables; their context is the script they belong to.
/// </summary>
public class LoggingBase : LoggingBase<Seltalia.Server.Scripting.ScriptContainer>
{
}
