// Stand-in for the host server's foundation interfaces: the steerer that callers of the
// download manager hand in to answer its questions.
namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
	using System.Collections;

	/// <summary>
	/// Asks the caller how to go on (Query, QueryValue) and passes it notes (Trace, Info, Error,
	/// Warning), by name with arguments.
	/// </summary>
	public interface ISteerer
	{
		object Query(string name, params object[] args);
		object QueryValue(string name, ICollection args);
		object QueryValue(ISteerer parentSteerer, string name, ICollection args);
		void Trace(ISteerer parentSteerer, string name, params object[] args);
		void Trace(string name, params object[] args);
		void Info(ISteerer parentSteerer, string name, params object[] args);
		void Info(string name, params object[] args);
		void Error(ISteerer parentSteerer, string name, params object[] args);
		void Error(string name, params object[] args);
		void Warning(ISteerer parentSteerer, string name, params object[] args);
		void Warning(string name, params object[] args);
	}
}
