// TrackpadModel.cs and TrackpadView.xaml.cs write XMLErrorMessages.XMLValidator, a namespace that
// `using CommonModule;` does not bring into scope.
global using XMLErrorMessages = CommonModule.XMLErrorMessages;
