namespace com.tellenix_systemes.alsavel.codegen.Infra.Interfaces
{
	/**
	 * <summary>
	 * License status of the VSD Addin, given by the Code Designer Addin.
	 * </summary>
	 */
	public enum VSDAddinLicenseStatus
	{
		/// <summary>
		/// This is listed first, so it is 0 and the default value of the enum.
		/// </summary>
		LICENSE_STATUS_NOT_AUTHORIZED,
		LICENSE_STATUS_AUTHORIZED
	}
	/**
	 * <summary>
	 * Authorization level of the License Manager.
	 * </summary>
	 */
	public enum VSDAddinAuthorizationLevel
	{
		/// <summary>
		/// This is 0 and so the default value of the enum.
		/// </summary>
		LICENSE_AUTHORIZATION_LEVEL_NETWORK,
		LICENSE_AUTHORIZATION_LEVEL_LOCAL
	}
	/**
	 * <summary>
	 * Dialog simulation options, filled by the caller of Simulate.
	 * </summary>
	 */
	public class VSDIDDSimulationConfig
	{
		// CATMsgCatalogPath=ll;ll;ll;...
		public string MsgcatalogPath { get; set; }
		// NLS virtual mode
		public bool UseVirtualNLS { get; set; }
		// -I option of the dialog simulator
		public string Concatenation { get; set; }
		// -l option of the dialog simulator
		public bool LightSimulation { get; set; }
	}
}
