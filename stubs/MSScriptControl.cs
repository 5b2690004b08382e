// Stand-in for the type library of the Microsoft Script Control (msscript.ocx, Windows only):
// just the types and members that AxScriptControl uses.
namespace MSScriptControl
{
	public enum ScriptControlStates
	{
		Initialized = 0,
		Connected = 1
	}

	/// <summary>
	/// Empty here; the Script Control's Error carries Number, Description, Line and more.
	/// </summary>
	public class Modules
	{
	}

	public class Error
	{
	}

	public class Procedures
	{
	}

	public interface DScriptControlSource
	{
		void Error();

		void Timeout();
	}

	public interface IScriptControl
	{
		string Language { get; set; }

		ScriptControlStates State { get; set; }

		int SitehWnd { get; set; }

		int Timeout { get; set; }

		bool AllowUI { get; set; }

		bool UseSafeSubset { get; set; }

		Modules Modules { get; }

		Error Error { get; }

		object CodeObject { get; }

		Procedures Procedures { get; }

		void _AboutBox();

		void AddObject(string name, object @object, bool addMembers);

		void Reset();

		void AddCode(string code);

		object Eval(string expression);

		void ExecuteStatement(string statement);

		object Run(string procedureName, ref object[] parameters);
	}
}
