// Namespaces that files of this part import but take no names from.
namespace Assets.Code.Common
{
}

namespace Biped.Animation
{
}

namespace Biped.Shared
{
}

namespace Seltalia.Common
{
}

namespace Seltalia.SharedTypes
{
}

namespace Seltalia.Shared.NET
{
}

namespace Seltalia.Shared.Types
{
}
