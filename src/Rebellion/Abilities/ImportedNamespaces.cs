// Namespaces that the ability and unit files import; they hold no types of their own.
namespace Rebellion.TD
{
}

namespace Rebellion.Inconsistent
{
}

namespace Rebellion.World.ResultData
{
}

namespace Rebellion.UI.Processor
{
}

namespace Bullet
{
}
