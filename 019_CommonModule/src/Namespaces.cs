// Namespaces that files of this module import but that hold no class of their own.
namespace CommonModule.Event { }

namespace CommonModule.CustomControls { }
