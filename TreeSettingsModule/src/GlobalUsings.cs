// Files that import both System.Windows and mXparser write Expression for mXparser's.
global using Expression = org.mariuszgromada.math.mxparser.Expression;
