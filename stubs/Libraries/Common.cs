// Stand-in for the load-test host's Common library, which can't be had: the scenario contract and
// its name/value parameters, with only the members the scenarios use.
using System.Threading;

namespace Common
{
	/// <summary>
	/// One scenario as the host runs it: Configure (false = parameters rejected), then Run.
	/// </summary>
	public interface IRunnable
	{
		bool Configure(NameValue[] parameters);
		void Run(CancellationToken token);
	}

	public class NameValue
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
