// LoggingView.xaml.cs imports both System.Windows and mXparser and means mXparser's Expression.
global using Expression = org.mariuszgromada.math.mxparser.Expression;
