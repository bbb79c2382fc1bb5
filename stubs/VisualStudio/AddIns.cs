// Stand-ins for the add-ins that Visual Studio loads beside the VSD add-in, which can't
// run here: each has its ProgID and its command target, which answers Exec.
using System;
using EnvDTE;

namespace VisualStudioStandIn
{
	public abstract class LoadedAddIn
	{
		protected string _progId;

		internal LoadedAddIn(string iProgId)
		{
			_progId = iProgId;
		}

		// Answers a command: true when it is processed, with its output in ioOut
		protected abstract bool Exec(string iCommand, ref object ioOut);

		internal AddIn AsAddIn()
		{
			IDTCommandTarget cmdTarget = Automation.Create<IDTCommandTarget>((member, args) =>
			{
				if ("Exec" != member)
				{
					throw new NotSupportedException(member);
				}
				args[4] = Exec((string)args[0], ref args[3]);
				return null;
			});
			// Only ProgID and Object answer here. Any other AddIn member throws, unlike Visual
			// Studio's AddIn.
			return Automation.Create<AddIn>((member, args) => member switch
			{
				"get_ProgID" => _progId,
				"get_Object" => cmdTarget,
				_ => throw new NotSupportedException(member)
			});
		}
	}

	// The Code Designer add-in (CodeDesigner80/90.Connect). It fronts the licence manager,
	// which can't be had here, so it always refuses the licence.
	public sealed class CodeDesignerAddIn : LoadedAddIn
	{
		public CodeDesignerAddIn(string iProgId) : base(iProgId)
		{
		}

		protected override bool Exec(string iCommand, ref object ioOut)
		{
			if ("RequestLicense" != iCommand)
			{
				return false;
			}
			ioOut = (short)0;
			return true;
		}
	}

	// The customization add-in (Mkmk80/90.Connect): gives the version it was built with.
	public sealed class MkmkAddIn : LoadedAddIn
	{
		private string _version;

		public MkmkAddIn(string iProgId, string iVersion) : base(iProgId)
		{
			_version = iVersion;
		}

		protected override bool Exec(string iCommand, ref object ioOut)
		{
			if (_progId + ".GetRADEVersion" != iCommand)
			{
				return false;
			}
			ioOut = _version;
			return true;
		}
	}
}
