// The firmware upgrader library's namespace, which BackEnd's Stm32cli.cs imports; nothing of it is
// used, so it holds only this anchor, which makes the namespace exist for other assemblies.
namespace nbObvevoLibFirmwareUpgrader
{
    internal static class NamespaceAnchor
    {
    }
}
