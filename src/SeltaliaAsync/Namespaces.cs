// Namespaces of the tile library that callers import but take no names from.
namespace SeltaliaAsync.Common
{
}

namespace SeltaliaAsync.Core
{
}

namespace SeltaliaAsync.DynamicAssets
{
}

namespace SeltaliaAsync.Environment.Sky
{
}

namespace SeltaliaAsync.Evil.Fun
{
}

namespace SeltaliaCommon
{
}

namespace SeltaliaCommon.Core
{
}
