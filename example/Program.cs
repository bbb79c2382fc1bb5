// Plays the calling add-in and Visual Studio: builds the stand-in Visual Studio of the given
// version, with the Code Designer add-in built for it (and the customization add-in with -mkmk),
// then calls the three jobs of AddinCodeDesigner and prints what each gives.
using System;
using System.Collections.Generic;
using com.tellenix_systemes.alsavel.codegen.Infra.Interfaces;
using VisualStudioStandIn;
using WelvaVia;

if (args.Length < 3)
{
	Console.WriteLine("usage: example <Visual Studio version> <DSGen file> <concatenation> [-l] [-vnls] [-msg <message catalog path>] [-mkmk <customization version>]");
	return 1;
}
// The version loses its dots, so "9.0" gives the ProgIDs CodeDesigner90.Connect and
// Mkmk90.Connect.
string suffix = args[0].Replace(".", "") + ".Connect";
List<LoadedAddIn> addIns = new List<LoadedAddIn>();
addIns.Add(new CodeDesignerAddIn("CodeDesigner" + suffix));
VSDIDDSimulationConfig config = new VSDIDDSimulationConfig();
config.Concatenation = args[2];
// Options after the three positional arguments may come in any order. Unknown ones are skipped.
for (int i = 3; i < args.Length; i++)
{
	switch (args[i])
	{
		case "-l": config.LightSimulation = true; break;
		case "-vnls": config.UseVirtualNLS = true; break;
		// This takes the next argument as its value, so -msg or -mkmk given last throws
		// IndexOutOfRangeException.
		case "-msg": config.MsgcatalogPath = args[++i]; break;
		case "-mkmk": addIns.Add(new MkmkAddIn("Mkmk" + suffix, args[++i])); break;
	}
}
IServiceProvider visualStudio = new VisualStudio(args[0], addIns.ToArray());
AddinCodeDesigner addin = AddinCodeDesigner.GetInstance();

VSDAddinLicenseStatus license;
ExecutionStatus status = addin.RequestLicense(visualStudio, out license);
Console.WriteLine("RequestLicense " + status + " " + license);
VSDAddinAuthorizationLevel level;
status = addin.GetAuthorizationLevel(visualStudio, out level);
Console.WriteLine("GetAuthorizationLevel " + status + " " + level);
status = addin.Simulate(visualStudio, args[1], config);
Console.WriteLine("Simulate " + status);
// The exit code is 0 whatever the jobs return, because their statuses are only printed.
return 0;
