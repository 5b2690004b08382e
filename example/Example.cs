/*
 * Prints each command-line argument evaluated as JScript, or its error message. The work runs once
 * the form is shown, and closing the form ends Application.Run.
 */
using System;
using System.Windows.Forms;
using AxMSScriptControl;

static class Example
{
	[STAThread]
	static void Main(string[] arguments)
	{
		AxScriptControl control = new AxScriptControl();
		Form form = new Form();
		form.Controls.Add(control);
		string expression = null;
		// The handler reads the captured variable, so its prefix names the argument being
		// evaluated when the error fires.
		control.ErrorEvent += delegate { Console.Write(expression + ": script error: "); };
		form.Shown += delegate
		{
			control.Language = "JScript";
			foreach (string argument in arguments)
			{
				expression = argument;
				try
				{
					Console.WriteLine(expression + " = " + control.Eval(expression));
				}
				catch (Exception exception)
				{
					Console.WriteLine(exception.Message);
				}
			}
			form.Close();
		};
		Application.Run(form);
	}
}
