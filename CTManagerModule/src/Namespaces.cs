// Namespaces that LoggingView.xaml.cs imports but that hold no class the program uses (they are
// namespaces of other versions of the program).
namespace CTManagerModule.EDSControl { }

namespace CTManagerModule.CalibrationControl { }

namespace BindingHelper { }

namespace CommonModule.Requests { }
