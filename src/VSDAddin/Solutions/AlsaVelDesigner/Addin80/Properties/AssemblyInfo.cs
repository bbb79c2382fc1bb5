using System.Reflection;

[assembly: AssemblyVersion("418.46.1.0")]
