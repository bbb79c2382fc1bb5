// Stand-in for Visual Studio's COM objects: a proxy of one of its interfaces that
// answers the members the add-ins call, by their names, with the given answer.
using System;
using System.Reflection;

namespace VisualStudioStandIn
{
	public class Automation : DispatchProxy
	{
		private Func<string, object[], object> _answer;

		public static T Create<T>(Func<string, object[], object> iAnswer)
		{
			T proxy = DispatchProxy.Create<T, Automation>();
			((Automation)(object)proxy)._answer = iAnswer;
			return proxy;
		}

		protected override object Invoke(MethodInfo iMethod, object[] iArgs)
		{
			return _answer(iMethod.Name, iArgs);
		}
	}
}
