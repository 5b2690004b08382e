/*
 * Runs one script control on one form through a fixed sequence of tests, prints each failure and
 * the tally, and exits with 1 if any test failed. The tests share state and depend on their order:
 * Hosting shows the form before any script runs, and DisposeDetachesSink must come last. The error
 * and timeout events only bump counters that the tests reset and read.
 */
using System;
using System.Windows.Forms;
using AxMSScriptControl;

static class Tests
{
	static AxScriptControl control = new AxScriptControl();

	static Form form = new Form();

	static int passed, failed, errors, timeouts;

	[STAThread]
	static void Main()
	{
		form.Controls.Add(control);
		control.ErrorEvent += delegate { errors++; };
		control.TimeoutEvent += delegate { timeouts++; };
		foreach (Action test in new Action[] { Hosting, Language, Code, HostObjects, Reset, Errors, Timeout, AboutBox, DisposeDetachesSink })
		{
			try
			{
				test();
				passed++;
			}
			catch (Exception exception)
			{
				failed++;
				Console.WriteLine(test.Method.Name + ": " + exception.Message);
			}
		}
		Console.WriteLine(passed + " passed, " + failed + " failed");
		Environment.Exit(failed > 0 ? 1 : 0);
	}

	static void Check(bool condition, string reason)
	{
		if (!condition)
		{
			throw new Exception(reason);
		}
	}

	/// <summary>
	/// Returns the thrown exception's type name, or "nothing", so the checks can compare names.
	/// </summary>
	static string Thrown(Action action)
	{
		try
		{
			action();
		}
		catch (Exception exception)
		{
			return exception.GetType().Name;
		}
		return "nothing";
	}

	static void Hosting()
	{
		// The test expects calls to fail until showing the form creates the handle, and with it
		// the script object.
		Check(Thrown(() => control.Eval("1")) == "InvalidActiveXStateException", "Eval before the form is shown");
		form.Show();
		control.Language = "JScript";
		// Script numbers come back as double, so results are compared with double literals.
		Check(20.0.Equals(control.Eval("(2 + 3) * 4")), "Eval once shown");
	}

	static void Language()
	{
		control.Language = "JScript";
		Check(control.Language == "JScript", "JScript not taken");
		Check(Thrown(() => control.Language = "VBScript") == "COMException", "VBScript not refused");
	}

	static void Code()
	{
		control.AddCode("function add(a, b) { return a + b; }");
		control.ExecuteStatement("var x = 4;");
		Check(10.0.Equals(control.Eval("add(x, 6)")), "AddCode, ExecuteStatement or Eval");
		object[] parameters = { 2, 3 };
		Check(5.0.Equals(Convert.ToDouble(control.Run("add", ref parameters))), "Run");
	}

	static void HostObjects()
	{
		control.AddObject("version", new Version(1, 2));
		Check(1.0.Equals(Convert.ToDouble(control.Eval("version.Major"))), "property of an object");
		control.AddObject("other", new Version(3, 4), true);
		// With addMembers, each method name of the object is also set globally, so ToString()
		// calls it on Version 3.4.
		Check("3.4".Equals(control.Eval("ToString()")), "method by its bare name");
	}

	static void Reset()
	{
		control.AddCode("function gone() { }");
		control.Reset();
		Check(Thrown(() => control.Eval("gone()")) == "COMException", "function kept after Reset");
	}

	static void Errors()
	{
		object before = control.Error;
		errors = 0;
		Check(Thrown(() => control.AddCode("function (")) == "COMException", "syntax error not thrown");
		Check(errors == 1, "ErrorEvent raised " + errors + " times");
		// Compared by reference, because each failure stores a new Error.
		Check(control.Error != null && control.Error != before, "Error not set");
	}

	static void Timeout()
	{
		control.Timeout = 200;
		Check(Thrown(() => control.ExecuteStatement("while (true) { }")) == "COMException", "endless loop not stopped");
		Check(timeouts == 1, "TimeoutEvent raised " + timeouts + " times");
		// The engine must still evaluate after an interrupted run.
		Check(2.0.Equals(control.Eval("1 + 1")), "no Eval after the timeout");
	}

	static void AboutBox()
	{
		int opened = 0;
		Timer timer = new Timer { Interval = 200 };
		timer.Tick += delegate
		{
			// MessageBox.Show blocks, so this tick runs inside its modal loop. The test expects
			// two open forms, the test form and the dialog, and closes the last one so that
			// _AboutBox returns.
			timer.Stop();
			opened = Application.OpenForms.Count;
			Application.OpenForms[opened - 1].Close();
		};
		timer.Start();
		control._AboutBox();
		Check(opened == 2, "no dialog opened");
	}

	static void DisposeDetachesSink()
	{
		control.Dispose();
		errors = 0;
		// Once the sink is detached, a failing Eval must still throw but leave the error counter
		// at zero.
		Check(Thrown(() => control.Eval("(")) == "COMException" && errors == 0, "ErrorEvent raised after Dispose");
	}
}
