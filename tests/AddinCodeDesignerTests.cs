using System;
using com.tellenix_systemes.alsavel.codegen.Infra.Interfaces;
using VisualStudioStandIn;
using WelvaVia;
using Xunit;

public class AddinCodeDesignerTests
{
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

	[Fact]
	public void RequestLicenseIsRefusedByTheCodeDesignerAddin()
	{
		VSDAddinLicenseStatus license;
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
		Assert.Equal(ExecutionStatus.NotSupportedVisualStudioVersion, _addin.RequestLicense(
			new VisualStudio("10.0", new CodeDesignerAddIn("CodeDesigner90.Connect")), out license));
		Assert.Equal(ExecutionStatus.CodeDesignerAddinNotFound, _addin.RequestLicense(
			new VisualStudio("8.0", new CodeDesignerAddIn("CodeDesigner90.Connect")), out license));
		Assert.Equal(ExecutionStatus.Failed, _addin.RequestLicense(new NoServices(), out license));
		Assert.Equal(ExecutionStatus.Failed, _addin.RequestLicense(
			new VisualStudio(null, new CodeDesignerAddIn("CodeDesigner90.Connect")), out license));
	}
}
