using System;
using System.Reflection;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop; // pour Microsoft.VisualStudio.Shell.Interop.IVsShell
using com.tellenix_systemes.alsavel.codegen.Infra.Interfaces;

namespace WelvaVia
{
	public class AddinCodeDesigner
	{
		//attributs
		// Code Designer Addin progId
		private static string _codeDesignerAddinProgId  = "CodeDesigner80.Connect";
		private static string _codeDesignerAddin80ProgId = "CodeDesigner80.Connect";
		private static string _codeDesignerAddin90ProgId = "CodeDesigner90.Connect";
		// Appel de methodes de Code Designer Interne
		private static string _codeDesignerRequestLicenseCommand =
			"RequestLicense";
		private static string _codeDesignerGetAuthorizationLevelCommand =
			"GetAuthorizationLevel";
		//Customization version addin id for checking version compatibility
		private static string _mkmkAddinProgId = "Mkmk80.Connect";
		private static string _mkmkAddin80ProgId = "Mkmk80.Connect";
		private static string _mkmkAddin90ProgId = "Mkmk90.Connect";
		// Get Customization version command
		private static string _mkmkAddinVersionCommand = "GetRADEVersion";



		//methodes
		/*------------------------------------------*/
		/* Getter )                                  */
		/*------------------------------------------*/
		private static AddinCodeDesigner _instance;
		public static AddinCodeDesigner GetInstance()
		{
			// The lock makes concurrent first calls create a single instance.
			lock(typeof(AddinCodeDesigner))
			{
				if(null == _instance)
				{
					_instance = new AddinCodeDesigner();
				}
			}
			return _instance;
		}
		/**
		 * <summary>
		 * Request license of the VSD Addin.
		 * </summary>
		 * <param name="iServiceProvider">
		 * The service provider of the client add-in
		 * </param>
		 * <param name="oLicenseAuthorizationStatus">
		 * The license status of the product.
		 * </param>
		 * <returns>
		 * Status of the method execution.
		 * </returns> 
		 */
		public ExecutionStatus RequestLicense(
			IServiceProvider iServiceProvider,
			out VSDAddinLicenseStatus oLicenseAuthorizationStatus)
		{

			// Set before any early return, so every failure path reports not authorized.
			oLicenseAuthorizationStatus =
				VSDAddinLicenseStatus.LICENSE_STATUS_NOT_AUTHORIZED;

			// Connexion à l'addin de la DSA
			string codeDesignerAddinProgId = null;
			ExecutionStatus executionStatus =
				GetCodeDesignerAddinProgId(
				iServiceProvider,
				out codeDesignerAddinProgId);

			if (ExecutionStatus.Succeeded != executionStatus)
			{
				return executionStatus;
			}

			EnvDTE.IDTCommandTarget cmdTarget =
				GetCommandTarget(iServiceProvider, codeDesignerAddinProgId);

			if (null == cmdTarget)
			{
				return ExecutionStatus.CodeDesignerAddinNotFound;
			}

			// Exécution de la commande
			object pIn = null;
			object pOut = null;
			bool processed = false;

			cmdTarget.Exec(
				_codeDesignerRequestLicenseCommand,
				vsCommandExecOption.vsCommandExecOptionDoDefault,
				ref pIn,
				ref pOut,
				ref processed);

			if (false == processed)
			{
				// new method in VSD interface with previous CodeDesigner90 version
				return ExecutionStatus.CommandNotImplemented;
			}

			if (null == pOut)
			{
				// method not implemented with previous CodeDesigner80 version
				return ExecutionStatus.Failed;
			}

			Type oType = pOut.GetType();
			// Only a boxed Int16 is accepted; any other numeric type, even one holding 1, ends as
			// Failed.
			if (oType.FullName != "System.Int16")
			{
				return ExecutionStatus.Failed;
			}
			Int16 result = (Int16)pOut;
			// Any Int16 other than 1 still returns Succeeded, with the status left at not
			// authorized.
			if (1 == result)
			{
				oLicenseAuthorizationStatus =
					VSDAddinLicenseStatus.LICENSE_STATUS_AUTHORIZED;
			}
			return ExecutionStatus.Succeeded;
		}

		/**
		 * <summary>
		 * Request authorization level of the License Manager.
		 * </summary>
		 * <param name="iServiceProvider">
		 * The service provider of the client add-in
		 * </param>
		 * <param name="oAuthorizationLevel">
		 * The authorization level of the License Manager.  
		 * </param>
		 * <returns>
		 * Status of the method execution.
		 * </returns> 
		 */
		public ExecutionStatus GetAuthorizationLevel(
			IServiceProvider iServiceProvider,
			out VSDAddinAuthorizationLevel oAuthorizationLevel)
		{
			ExecutionStatus status ;

			// Defaults to network level; only a reply of 1 from the add-in, or an incompatible
			// customization add-in, turns it into local.
			oAuthorizationLevel = VSDAddinAuthorizationLevel.LICENSE_AUTHORIZATION_LEVEL_NETWORK;

			VSDAddinLicenseStatus license;
			status = RequestLicense(iServiceProvider, out license);
			if (ExecutionStatus.Succeeded != status)
			{
				return status;
			}
			if (VSDAddinLicenseStatus.LICENSE_STATUS_AUTHORIZED != license)
			{
				return(ExecutionStatus.Failed);
			}

			bool customVersionCompatible = IsCustoVersionCompatible(iServiceProvider);

			// An incompatible or absent customization add-in gives local level without asking the
			// code designer add-in, once the license check has passed.
			if (false == customVersionCompatible)
			{
				// old method with CodeDesigner80
				oAuthorizationLevel =
					VSDAddinAuthorizationLevel.LICENSE_AUTHORIZATION_LEVEL_LOCAL;
				return ExecutionStatus.Succeeded;
			}

			// Connexion à l'addin de la DSA
			string codeDesignerAddinProgId = null;
			status =
				GetCodeDesignerAddinProgId(
				iServiceProvider,
				out codeDesignerAddinProgId);

			if (ExecutionStatus.Succeeded != status)
			{
				return status;
			}

			EnvDTE.IDTCommandTarget cmdTarget =
				GetCommandTarget(iServiceProvider, codeDesignerAddinProgId);

			if (null == cmdTarget)
			{
				return ExecutionStatus.CodeDesignerAddinNotFound;
			}
			// Exécution de la commande
			object pIn = null;
			object pOut = null;
			bool processed = false;

			cmdTarget.Exec(
				_codeDesignerGetAuthorizationLevelCommand,
				vsCommandExecOption.vsCommandExecOptionDoDefault,
				ref pIn,
				ref pOut,
				ref processed);

			if (false == processed)
			{
				// new method in VSD interface with previous CodeDesigner90 version
				return ExecutionStatus.CommandNotImplemented;
			}
			if (null == pOut)
			{
				// method not implemented with previous CodeDesigner80 version
				return ExecutionStatus.Failed;
			}

			Type oType = pOut.GetType();
			if (oType.FullName != "System.Int16")
			{
				return ExecutionStatus.Failed;
			}
			Int16 result = (Int16)pOut;
			if (1 == result)
			{
				oAuthorizationLevel =
					VSDAddinAuthorizationLevel.LICENSE_AUTHORIZATION_LEVEL_LOCAL;
			}
			return ExecutionStatus.Succeeded;
		}
		/**
		 * Simulate the PLMField command
		 */
		public ExecutionStatus Simulate(
			IServiceProvider iServiceProvider,
			string iDSGenFilePath,
			VSDIDDSimulationConfig iSimulationConfig)
		{
			bool customVersionCompatible = IsCustoVersionCompatible(iServiceProvider);

			// This path runs the local simulator without any license or authorization check.
			if (false == customVersionCompatible)
			{
				return(SimulateClient(iDSGenFilePath,iSimulationConfig));
			}

			VSDAddinAuthorizationLevel authorizationLevel;
			ExecutionStatus executionStatus =
				GetAuthorizationLevel(iServiceProvider,out authorizationLevel);

			if (ExecutionStatus.Succeeded != executionStatus)
			{
				return executionStatus;
			}

			// Local level simulates in a child process; any other level sends the command to the
			// code designer add-in.
			if(VSDAddinAuthorizationLevel.LICENSE_AUTHORIZATION_LEVEL_LOCAL == authorizationLevel)
				return(SimulateClient(iDSGenFilePath,iSimulationConfig));
			else
				return(SimulateServer(iServiceProvider,iDSGenFilePath,iSimulationConfig));
		}
		/**
		 * <summary>
		 * Constructor of Addin Code Designer Interop
		 * </summary>
		 */
		private AddinCodeDesigner()
		{
		}
		/**
		 * Simulate client mode
		 */
		private ExecutionStatus SimulateClient(string iDSGenFilePath,VSDIDDSimulationConfig iSimulationConfig)
		{
			try{
				// Lancer le process AlsaVelDialogSimulator
				System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
				myProcess.StartInfo.UseShellExecute = false;
				// environment variable definition
				// DIALOGLOOK=P2 for PPR UX rendering
				if(!myProcess.StartInfo.EnvironmentVariables.ContainsKey("DIALOGLOOK"))
					myProcess.StartInfo.EnvironmentVariables.Add("DIALOGLOOK", "P2");
				// CNEXTOUTPUT=console for output in log file
				if(!myProcess.StartInfo.EnvironmentVariables.ContainsKey("CNEXTOUTPUT"))
					myProcess.StartInfo.EnvironmentVariables.Add("CNEXTOUTPUT", "console");
				// CATMsgCatalogPath=ll;ll;ll;...
				if(iSimulationConfig.MsgcatalogPath != null && !iSimulationConfig.UseVirtualNLS)
				{
					// remove first if exist
					if(myProcess.StartInfo.EnvironmentVariables.ContainsKey("CATMsgCatalogPath"))
					{
						myProcess.StartInfo.EnvironmentVariables.Remove("CATMsgCatalogPath");
					}
					myProcess.StartInfo.EnvironmentVariables.Add("CATMsgCatalogPath", iSimulationConfig.MsgcatalogPath);      			
				}
				// NLS virtual mode
				if(iSimulationConfig.UseVirtualNLS)
				{
					// remove first if exist
					if(myProcess.StartInfo.EnvironmentVariables.ContainsKey("CATNlsTest"))
					{
						myProcess.StartInfo.EnvironmentVariables.Remove("CATNlsTest");
					}
					myProcess.StartInfo.EnvironmentVariables.Add("CATNlsTest", "1");      			
				}
				// launch dialog
				myProcess.StartInfo.FileName = "AlsaVelDialogSimulator";
				string concatenate = iSimulationConfig.Concatenation;
				// Arguments containing spaces are quoted so the simulator sees each as one
				// argument. A null Concatenation throws here and is reported as Failed by the
				// catch below.
				if(concatenate.Contains(" ") == true)
				{
					concatenate = "\"" + concatenate + "\"";
				}
				string genFilePath = iDSGenFilePath;
				// A null file path becomes an empty first argument in the command line.
				if(genFilePath != null && genFilePath.Contains(" ") == true)
				{
					genFilePath = "\"" + genFilePath + "\"";
				}
				string command = genFilePath + " -I " + concatenate;
				if(iSimulationConfig.LightSimulation)
				{
					// -l option must be added
					command += " -l";
				}
				myProcess.StartInfo.Arguments = command;
				myProcess.EnableRaisingEvents = true;
				myProcess.StartInfo.RedirectStandardInput = true;
				myProcess.StartInfo.RedirectStandardOutput = true;
				// PATH before launching exe to find and load all dll (PATH + stdlib directory)
				string actualPath = Environment.GetEnvironmentVariable ("PATH");
				Assembly assembly  = Assembly.GetExecutingAssembly();
				if(null != assembly)
				{
					// Directory of this assembly: the file name is cut at the last separator. A
					// location ending in "clr" also gets its sibling "bin" put on PATH, e.g.
					// "D:\tools\clr" gives "D:\tools\bin".
					string location  = assembly.Location.Remove(assembly.Location.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
					if(location.EndsWith("clr"))
					{
						string newDirectory = location.Remove(location.LastIndexOf("clr")) + "bin";
						// PATH is modified for dialog simulation if not already done
						if(!actualPath.StartsWith(newDirectory))
						{
							string updatedPath = newDirectory + System.IO.Path.PathSeparator + actualPath;
							Environment.SetEnvironmentVariable ("PATH", updatedPath);
						}
					}
					// STDLIB directory is added to path (bin)
					// actual path is recalculated first
					actualPath = Environment.GetEnvironmentVariable ("PATH");
					if(!actualPath.StartsWith(location))
					{
						string updatedPath = location + System.IO.Path.PathSeparator + actualPath;
						Environment.SetEnvironmentVariable ("PATH", updatedPath);
					}
					// the process environment was copied at first use: it gets the updated PATH too
					myProcess.StartInfo.EnvironmentVariables["PATH"] = Environment.GetEnvironmentVariable ("PATH");
				}

				// starting the process
				if(!myProcess.Start())
				{
					return ExecutionStatus.Failed;
				}
				// redirected output is read, else the simulator blocks once the pipe is full
				myProcess.BeginOutputReadLine();
			}
			catch(Exception)
			{
				// File not found in PATH environment variable
				return ExecutionStatus.Failed;
			}
			return ExecutionStatus.Succeeded;
		}
		/**
		 * Simulate server mode
		 */
		private ExecutionStatus SimulateServer(
			IServiceProvider iServiceProvider,
			string iDSGenFilePath,
			VSDIDDSimulationConfig iSimulationConfig)
		{
			// Connexion à l'addin de la DSA
			string codeDesignerAddinProgId = null;
			ExecutionStatus executionStatus =
				GetCodeDesignerAddinProgId(
				iServiceProvider,
				out codeDesignerAddinProgId);

			if (ExecutionStatus.Succeeded != executionStatus)
			{
				return executionStatus;
			}

			EnvDTE.IDTCommandTarget cmdTarget =
				GetCommandTarget(iServiceProvider, codeDesignerAddinProgId);

			if (null == cmdTarget)
			{
				return ExecutionStatus.CodeDesignerAddinNotFound;
			}
			
			// exec command from command bar
 			string command = "AlsaVelDialogSimulator ";
 			// Unlike the client mode, the file path is not quoted here; options after it are
 			// separated by '|'.
 			command += iDSGenFilePath;
			if(iSimulationConfig.LightSimulation)
			{
				// -l option must be added
				command += " -l ";
			}
 			if(iSimulationConfig.UseVirtualNLS)
 			{
 				command += "|-vnls";
 			}
 			else
 			{
				if(iSimulationConfig.MsgcatalogPath != null)
					{
					// Only one path allowed
					string[] mscatalogArg = iSimulationConfig.MsgcatalogPath.Split(
						new Char[]{';'});
					// Only one catalog for the component
					command += "|MsgCatalogPath=" + mscatalogArg[0];
				}
			}
			object pIn = null;
			object pOut = null;
			bool processed = false;
			cmdTarget.Exec(
				command,
				vsCommandExecOption.vsCommandExecOptionDoDefault,
				ref pIn,
				ref pOut,
				ref processed);

			// The add-in's output value is ignored; only whether it handled the command matters.
			if (false == processed)
			{
				return ExecutionStatus.CommandNotImplemented;
			}

			return ExecutionStatus.Succeeded;
		}
		/**
		 * Is Custo Installed
		 */
		private bool IsCustoInstalled(
			IServiceProvider iServiceProvider)
		{
			// Connexion à l'addin mkmk
			string mkmkAddinProgId = null;
			ExecutionStatus executionStatus =
				GetMkmkAddinProgId(
				iServiceProvider,
				out mkmkAddinProgId);

			if (ExecutionStatus.Succeeded != executionStatus)
			{
				return false;
			}

			EnvDTE.IDTCommandTarget cmdTarget =
				GetCommandTarget(iServiceProvider, mkmkAddinProgId);

			if (null == cmdTarget)
			{
				return false;
			}
			return true;
		}
		/**
		 * Is Custo Compatible with VSD Addin: a version is returned
		 */
		private bool IsCustoVersionCompatible(
			IServiceProvider iServiceProvider)
		{
			// Connexion à l'addin mkmk
			string mkmkAddinProgId = null;
			ExecutionStatus executionStatus =GetMkmkAddinProgId(iServiceProvider,out mkmkAddinProgId);

			if (ExecutionStatus.Succeeded != executionStatus)
			{
				return false;
			}

			EnvDTE.IDTCommandTarget cmdTarget =
				GetCommandTarget(iServiceProvider, mkmkAddinProgId);

			if (null == cmdTarget)
			{
				return false;
			}
			// Exécution de la commande
			object pIn = null;
			object pOut = null;
			bool processed = false;

			// The command name is qualified by the ProgID, e.g. "Mkmk90.Connect.GetRADEVersion".
			string command = mkmkAddinProgId + "." + _mkmkAddinVersionCommand;

			cmdTarget.Exec(
				command,
				vsCommandExecOption.vsCommandExecOptionDoDefault,
				ref pIn,
				ref pOut,
				ref processed);
			if ((false == processed) ||
				(null == pOut) ||
				(pOut.GetType().FullName != "System.String"))
			{
				return false;
			}
			string version = (string)pOut;
			// Any non-empty version string counts as compatible; its content is never compared.
			if (0 == version.Length)
			{
				return false;
			}
			return true;
		}

		/**
		 * Retourne le code de connexion de l'addin DSx VSD en fonction de la version de Visual Studio
		 * 
		 * Pour VS2008 (vs9.0) <code>CodeDesigner90.Connect</code>
		 * Pour VS2005 (vs8.0) <code>CodeDesigner80.Connect</code> 
		 */
		private ExecutionStatus GetCodeDesignerAddinProgId(
			IServiceProvider iServiceProvider,
			out string codeDesignerAddinProgId)
		{
			codeDesignerAddinProgId = null;

			Microsoft.VisualStudio.Shell.Interop.IVsShell shell = 
				(Microsoft.VisualStudio.Shell.Interop.IVsShell)
					iServiceProvider.GetService(
						typeof(Microsoft.VisualStudio.Shell.Interop.SVsShell));
			if (null == shell)
			{
				return ExecutionStatus.Failed;
			}
			object visualStudioDir;
			shell.GetProperty(
				(int)(__VSSPROPID.VSSPROPID_VirtualRegistryRoot),
				out visualStudioDir);
			string visualStudioDirStr = (string)visualStudioDir;
			if (null == visualStudioDirStr) 
			{ 
				return ExecutionStatus.Failed;
			}

			//Get last element of the currentVS path
			int vsDirLastIndexOf = visualStudioDirStr.LastIndexOf('\\');
			
			if ( visualStudioDirStr.Substring(vsDirLastIndexOf+1).StartsWith("8.") )
			{
				codeDesignerAddinProgId    = _codeDesignerAddin80ProgId;
				return ExecutionStatus.Succeeded;
			}

			if ( visualStudioDirStr.Substring(vsDirLastIndexOf+1).StartsWith("9.") )
			{
				codeDesignerAddinProgId    = _codeDesignerAddin90ProgId;
				return ExecutionStatus.Succeeded;
			}

			return ExecutionStatus.NotSupportedVisualStudioVersion;
		}
		// Same for customization addin
		private ExecutionStatus GetMkmkAddinProgId(
			IServiceProvider iServiceProvider,
			out string mkmkAddinProgId)
		{
			mkmkAddinProgId = null;

			Microsoft.VisualStudio.Shell.Interop.IVsShell shell = 
				(Microsoft.VisualStudio.Shell.Interop.IVsShell)
					iServiceProvider.GetService(
						typeof(Microsoft.VisualStudio.Shell.Interop.SVsShell));
			if (null == shell)
			{
				return ExecutionStatus.Failed;
			}
			object visualStudioDir;
			shell.GetProperty(
				(int)(__VSSPROPID.VSSPROPID_VirtualRegistryRoot),
				out visualStudioDir);
			string visualStudioDirStr = (string)visualStudioDir;
			if (null == visualStudioDirStr) 
			{ 
				return ExecutionStatus.Failed;
			}

			//Get last element of the currentVS path
			int vsDirLastIndexOf = visualStudioDirStr.LastIndexOf('\\');
			if ( visualStudioDirStr.Substring(vsDirLastIndexOf+1).StartsWith("8.") )
			{
				mkmkAddinProgId    = _mkmkAddin80ProgId;
				return ExecutionStatus.Succeeded;
			}

			if ( visualStudioDirStr.Substring(vsDirLastIndexOf+1).StartsWith("9.") )
			{
				mkmkAddinProgId    = _mkmkAddin90ProgId;
				return ExecutionStatus.Succeeded;
			}

			return ExecutionStatus.NotSupportedVisualStudioVersion;
		}


		/**
		 * Retourne la cible de commande correspondant à l'addin recherché.
		 */
		private EnvDTE.IDTCommandTarget GetCommandTarget(
			IServiceProvider iServiceProvider,
            string iAddinProgId)
		{
			// Returns null when the DTE service is unavailable or the add-in is not loaded;
			// callers turn that into CodeDesignerAddinNotFound or false.
			EnvDTE.DTE dte = iServiceProvider.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE;
			if (null == dte)
			{
  				return null;
			}
			EnvDTE.AddIns addIns = dte.AddIns;
			EnvDTE.AddIn searchedAddIn = null;
			// Takes the first loaded add-in whose ProgID matches exactly, case included.
			foreach(EnvDTE.AddIn aAddIn in addIns)
			{
				if( aAddIn.ProgID == iAddinProgId )
				{
					searchedAddIn = aAddIn;
					break;
				}
			}
			if (null == searchedAddIn)
			{
				return null;
			}

			EnvDTE.IDTCommandTarget cmdTarget =
				(EnvDTE.IDTCommandTarget)(searchedAddIn.Object);
			return cmdTarget;
		}
	}
	public enum ExecutionStatus
	{
		//ERREUR                                     Code
		Succeeded = 0,										//0
		CAADevEnvNotFound = 1,								//1
		CAADevEnvIncompatible = 2,							//2
		CodeDesignerAddinNotFound = 3,						//3
		CommandNotImplemented = 4,							//4
		NotSupportedVisualStudioVersion = 5,				//5
		Failed = 6
	}
}
