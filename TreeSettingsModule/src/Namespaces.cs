// Namespaces that files of this module import but that hold no class of their own.
namespace TreeSettingsModule.XmlAssignments { }
