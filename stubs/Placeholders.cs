// Stand-ins for namespaces that the game imports with `using` but takes nothing from
// (Mopsicus.Plugins, ES2Types): one empty internal type each, so the imports compile.
namespace Mopsicus.Plugins
{
    internal static class Placeholder
    {
    }
}

namespace ES2Types
{
    internal static class Placeholder
    {
    }
}
