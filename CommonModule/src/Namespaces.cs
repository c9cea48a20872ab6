// Namespaces that files of this module import but that hold no class of their own.
namespace CommonModule.Event { }

namespace CommonModule.CustomControls { }

// Other projects import these two (TreeSettingsModule TreeSettingsModel.RadiosAndLookups.cs): a namespace exists in an assembly
// only through a type in it.
namespace CommonModule.ModelClasses { internal static class NamespaceAnchor { } }

namespace CommonModule.ViewModelClasses { internal static class NamespaceAnchor { } }
