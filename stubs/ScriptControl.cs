// Stand-in for the Microsoft Script Control (msscript.ocx, Windows only): runs JScript through Jint;
// no other script language is installed here.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Jint;

namespace MSScriptControl
{
	[Guid("0e59f1d5-1fbe-11d0-8ff2-00a0d10038bc")]
	public class ScriptControl : IScriptControl
	{
		private string language;

		private int timeout = 10000;

		private Error error;

		private Engine engine;

		public event Action Error;

		public event Action Timeout;

		public string Language
		{
			get
			{
				return language;
			}
			set
			{
				if (!string.Equals(value, "JScript", StringComparison.OrdinalIgnoreCase))
				{
					throw new COMException("Script engine not installed: " + value);
				}
				language = value;
				Reset();
			}
		}

		public ScriptControlStates State { get; set; }

		public int SitehWnd { get; set; }

		int IScriptControl.Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				timeout = value;
			}
		}

		/// <summary>
		/// AllowUI and UseSafeSubset are only stored in this stub, while the real control uses them
		/// to allow dialogs and to limit scripts to safe objects.
		/// </summary>
		public bool AllowUI { get; set; }

		public bool UseSafeSubset { get; set; }

		public Modules Modules { get; private set; }

		Error IScriptControl.Error
		{
			get
			{
				return error;
			}
		}

		public object CodeObject
		{
			get
			{
				return engine.Global;
			}
		}

		public Procedures Procedures { get; private set; }

		public void _AboutBox()
		{
			MessageBox.Show("Stand-in for the Microsoft Script Control: JScript through Jint.");
		}

		public void AddObject(string name, object @object, bool addMembers)
		{
			engine.SetValue(name, @object);
			if (addMembers)
			{
				foreach (MethodInfo method in @object.GetType().GetMethods())
				{
					engine.SetValue(method.Name, engine.GetValue(engine.GetValue(name), method.Name));
				}
			}
		}

		public void Reset()
		{
			engine = new Engine(options => options.Constraint(new TimeoutConstraint(this)));
			Modules = new Modules();
			Procedures = new Procedures();
		}

		public void AddCode(string code)
		{
			Call(() => engine.Execute(code));
		}

		public object Eval(string expression)
		{
			return Call(() => engine.Evaluate(expression).ToObject());
		}

		public void ExecuteStatement(string statement)
		{
			Call(() => engine.Execute(statement));
		}

		public object Run(string procedureName, ref object[] parameters)
		{
			object[] arguments = parameters;
			return Call(() => engine.Invoke(procedureName, arguments).ToObject());
		}

		private object Call(Func<object> script)
		{
			try
			{
				return script();
			}
			catch (Exception exception)
			{
				if (exception is TimeoutException)
				{
					Timeout?.Invoke();
				}
				else
				{
					// Each failure gets a new, empty Error, unlike the real control, whose Error
					// carries the number, description and line of the fault.
					error = new Error();
					Error?.Invoke();
				}
				throw new COMException(exception.Message);
			}
		}

		private class TimeoutConstraint : Constraint
		{
			private ScriptControl control;

			private int start;

			public TimeoutConstraint(ScriptControl control)
			{
				this.control = control;
			}

			public override void Reset()
			{
				start = Environment.TickCount;
			}

			public override void Check()
			{
				if (control.timeout >= 0 && Environment.TickCount - start > control.timeout)
				{
					throw new TimeoutException();
				}
			}
		}
	}
}
