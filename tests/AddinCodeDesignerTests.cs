using System;
using System.IO;
using System.Linq;
using System.Threading;
using com.tellenix_systemes.alsavel.codegen.Infra.Interfaces;
using VisualStudioStandIn;
using WelvaVia;
using Xunit;

public class AddinCodeDesignerTests
{
	/// <summary>
	/// All tests share this one instance.
	/// </summary>
	private AddinCodeDesigner _addin = AddinCodeDesigner.GetInstance();
	private VisualStudio _visualStudio9 = new VisualStudio("9.0", new CodeDesignerAddIn("CodeDesigner90.Connect"));

	// A host that gives no service at all
	private class NoServices : IServiceProvider
	{
		public object GetService(Type iServiceType)
		{
			return null;
		}
	}

	// Waits for the line that the dialog simulator stand-in logs for the DSGen file, a few seconds at most
	private static string SimulatorLogLine(string iDSGenFile)
	{
		// 50 tries 100 ms apart make about 5 seconds.
		for (int i = 0; i < 50; i++)
		{
			string line = File.Exists("AlsaVelDialogSimulator.log") ? File.ReadLines("AlsaVelDialogSimulator.log")
				.FirstOrDefault(l => l.StartsWith("[" + iDSGenFile + "]")) : null;
			if (null != line)
			{
				return line;
			}
			Thread.Sleep(100);
		}
		return null;
	}

	[Fact]
	public void RequestLicenseIsRefusedByTheCodeDesignerAddin()
	{
		VSDAddinLicenseStatus license;
		// The call succeeds even though the Code Designer add-in refuses the licence.
		Assert.Equal(ExecutionStatus.Succeeded, _addin.RequestLicense(_visualStudio9, out license));
		Assert.Equal(VSDAddinLicenseStatus.LICENSE_STATUS_NOT_AUTHORIZED, license);
	}

	[Fact]
	public void GetAuthorizationLevelFailsWithoutLicense()
	{
		VSDAddinAuthorizationLevel level;
		Assert.Equal(ExecutionStatus.Failed, _addin.GetAuthorizationLevel(_visualStudio9, out level));
	}

	[Fact]
	public void SimulateWithCustomizationFailsWithoutLicense()
	{
		VisualStudio visualStudio = new VisualStudio("9.0",
			new CodeDesignerAddIn("CodeDesigner90.Connect"), new MkmkAddIn("Mkmk90.Connect", "R418"));
		Assert.Equal(ExecutionStatus.Failed, _addin.Simulate(visualStudio, "dialog.DSGen", new VSDIDDSimulationConfig()));
	}

	[Fact]
	public void AddinLookupStatuses()
	{
		VSDAddinLicenseStatus license;
		// A 10.0 host gives NotSupportedVisualStudioVersion, and an 8.0 host gives
		// CodeDesignerAddinNotFound for a 90 add-in, since the ProgID must match the host version.
		Assert.Equal(ExecutionStatus.NotSupportedVisualStudioVersion, _addin.RequestLicense(
			new VisualStudio("10.0", new CodeDesignerAddIn("CodeDesigner90.Connect")), out license));
		Assert.Equal(ExecutionStatus.CodeDesignerAddinNotFound, _addin.RequestLicense(
			new VisualStudio("8.0", new CodeDesignerAddIn("CodeDesigner90.Connect")), out license));
		// No DTE, or no registry root from a null version, gives Failed.
		Assert.Equal(ExecutionStatus.Failed, _addin.RequestLicense(new NoServices(), out license));
		Assert.Equal(ExecutionStatus.Failed, _addin.RequestLicense(
			new VisualStudio(null, new CodeDesignerAddIn("CodeDesigner90.Connect")), out license));
	}

	[Fact]
	public void SimulateOnClientStartsDialogSimulator()
	{
		VSDIDDSimulationConfig config = new VSDIDDSimulationConfig();
		config.Concatenation = "conc";
		config.LightSimulation = true;
		config.MsgcatalogPath = "msg";
		// A fresh name keeps lines from earlier runs in the shared log from matching.
		string dsGen = Guid.NewGuid() + ".DSGen";
		// the simulator gets the PATH that the add-in sets, with the add-in's folder first
		string path = " PATH=" + Path.GetDirectoryName(typeof(AddinCodeDesigner).Assembly.Location);
		Assert.Equal(ExecutionStatus.Succeeded, _addin.Simulate(_visualStudio9, dsGen, config));
		Assert.Equal("[" + dsGen + "] [-I] [conc] [-l] DIALOGLOOK=P2 CNEXTOUTPUT=console CATMsgCatalogPath=msg CATNlsTest=" + path,
			SimulatorLogLine(dsGen));

		// a path with a space is one argument; virtual NLS takes no catalog path from the config
		config.LightSimulation = false;
		config.UseVirtualNLS = true;
		dsGen = "my " + dsGen;
		Assert.Equal(ExecutionStatus.Succeeded, _addin.Simulate(_visualStudio9, dsGen, config));
		// With virtual NLS the catalog path is empty and CATNlsTest is 1.
		Assert.Equal("[" + dsGen + "] [-I] [conc] DIALOGLOOK=P2 CNEXTOUTPUT=console CATMsgCatalogPath= CATNlsTest=1" + path,
			SimulatorLogLine(dsGen));

		// the simulator's console output, here a dialog file larger than a pipe holds, doesn't stop it
		dsGen = Guid.NewGuid() + ".DSGen";
		// 5000 lines of about 36 bytes make roughly 180 KB.
		File.WriteAllLines(dsGen, Enumerable.Repeat("Dialog line of the simulated dialog", 5000));
		Assert.Equal(ExecutionStatus.Succeeded, _addin.Simulate(_visualStudio9, dsGen, config));
		Assert.NotNull(SimulatorLogLine(dsGen));
	}
}
