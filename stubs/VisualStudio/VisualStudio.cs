// Stand-in for Visual Studio, the host of the add-ins, which can't run here: the service
// provider that it hands to an add-in, with its automation model (the DTE and its loaded
// add-ins) and its shell (the virtual registry root of its version).
using System;
using System.Collections.Generic;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
	public class VisualStudio : IServiceProvider
	{
		private string _registryRoot;
		private List<AddIn> _addIns = new List<AddIn>();

		// iVersion such as "8.0" or "9.0"; null for a shell that gives no registry root
		public VisualStudio(string iVersion, params LoadedAddIn[] iAddIns)
		{
			if (null != iVersion)
			{
				_registryRoot = @"Software\Microsoft\VisualStudio\" + iVersion;
			}
			foreach (LoadedAddIn addIn in iAddIns)
			{
				_addIns.Add(addIn.AsAddIn());
			}
		}

		public object GetService(Type iServiceType)
		{
			if (typeof(DTE) == iServiceType)
			{
				AddIns addIns = Automation.Create<AddIns>((member, args) => member switch
				{
					"GetEnumerator" => _addIns.GetEnumerator(),
					_ => throw new NotSupportedException(member)
				});
				return Automation.Create<DTE>((member, args) => member switch
				{
					"get_AddIns" => addIns,
					_ => throw new NotSupportedException(member)
				});
			}
			if (typeof(SVsShell) == iServiceType)
			{
				return Automation.Create<IVsShell>((member, args) =>
				{
					if ("GetProperty" != member || (int)__VSSPROPID.VSSPROPID_VirtualRegistryRoot != (int)args[0])
					{
						throw new NotSupportedException(member);
					}
					args[1] = _registryRoot;
					return 0;
				});
			}
			// Services other than DTE and SVsShell give null here, while Visual Studio provides
			// many more.
			return null;
		}
	}
}
