using SeltaliaAsync;
using SeltaliaCommon;

namespace Seltalia.Server
{
	/// <summary>
	/// Connect the Logger with YOUR Server backends here
	/// </summary>
	public class Logging : LoggingBase<IComponent>
	{
	}
}
