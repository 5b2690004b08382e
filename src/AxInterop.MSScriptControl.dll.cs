/*
 * Hosts the script control ActiveX object inside a Windows Forms AxHost so scripts can be loaded,
 * evaluated and run from managed code. AxHost calls AttachInterfaces to fill the ocx field, then
 * CreateSink to hook the control's COM event source. Every property and method checks ocx first
 * and forwards to it, so none of them can be used before that attach step succeeds. COM callbacks
 * reach AxScriptControlEventMulticaster, which turns them into the wrapper's ErrorEvent and
 * TimeoutEvent.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using MSScriptControl;

namespace AxMSScriptControl
{
	/// <summary>
	/// The class id given here and passed to the base constructor selects which ActiveX object
	/// AxHost creates, so the two must match.
	/// </summary>
	[DesignTimeVisible(true)]
	[ClsidAttribute("{0e59f1d5-1fbe-11d0-8ff2-00a0d10038bc}")]
	public class AxScriptControl : AxHost
	{
		/// <summary>
		/// Stays null until AttachInterfaces casts the hosted object; if the cast fails it stays
		/// null and every member below throws InvalidActiveXStateException.
		/// </summary>
		private	IScriptControl ocx;

		/// <summary>
		/// Kept in a field so the sink object stays referenced for as long as the connection point
		/// holds it.
		/// </summary>
		private	AxScriptControlEventMulticaster eventMulticaster;

		/// <summary>
		/// Holds the event connection made in CreateSink so DetachSink can disconnect that same
		/// connection.
		/// </summary>
		private	ConnectionPointCookie cookie;

		public event EventHandler ErrorEvent;

		public event EventHandler TimeoutEvent;

		/// <summary>
		/// Registers _AboutBox with AxHost for its About box; it can only succeed once ocx is
		/// attached.
		/// </summary>
		public AxScriptControl()
			: base("0e59f1d5-1fbe-11d0-8ff2-00a0d10038bc")
		{
			SetAboutBoxDelegate(_AboutBox);
		}

		/// <summary>
		/// Each member repeats the same guard: a null ocx raises InvalidActiveXStateException,
		/// naming the member and the kind of access, and otherwise the call goes straight through
		/// to the COM object.
		/// </summary>
		[DispId(1500)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string Language
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("Language", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Language;
			}
			set
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("Language", ActiveXInvokeKind.PropertySet);
				}
				ocx.Language = value;
			}
		}

		/// <summary>
		/// Exposes the control's State property under the name CtlState.
		/// </summary>
		[DispId(1501)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public virtual ScriptControlStates CtlState
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("CtlState", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.State;
			}
			set
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("CtlState", ActiveXInvokeKind.PropertySet);
				}
				ocx.State = value;
			}
		}

		[DispId(1502)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public virtual int SitehWnd
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("SitehWnd", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.SitehWnd;
			}
			set
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("SitehWnd", ActiveXInvokeKind.PropertySet);
				}
				ocx.SitehWnd = value;
			}
		}

		[DispId(1503)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int Timeout
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("Timeout", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Timeout;
			}
			set
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("Timeout", ActiveXInvokeKind.PropertySet);
				}
				ocx.Timeout = value;
			}
		}

		[DispId(1504)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool AllowUI
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("AllowUI", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.AllowUI;
			}
			set
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("AllowUI", ActiveXInvokeKind.PropertySet);
				}
				ocx.AllowUI = value;
			}
		}

		[DispId(1505)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool UseSafeSubset
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("UseSafeSubset", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.UseSafeSubset;
			}
			set
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("UseSafeSubset", ActiveXInvokeKind.PropertySet);
				}
				ocx.UseSafeSubset = value;
			}
		}

		[DispId(1506)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public virtual Modules Modules
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("Modules", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Modules;
			}
		}

		[DispId(1507)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public virtual Error Error
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("Error", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Error;
			}
		}

		[DispId(1000)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual object CodeObject
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("CodeObject", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.CodeObject;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DispId(1001)]
		public virtual Procedures Procedures
		{
			get
			{
				if (ocx == null)
				{
					throw new InvalidActiveXStateException("Procedures", ActiveXInvokeKind.PropertyGet);
				}
				return ocx.Procedures;
			}
		}

		public virtual void _AboutBox()
		{
			if (ocx == null)
			{
				throw new InvalidActiveXStateException("_AboutBox", ActiveXInvokeKind.MethodInvoke);
			}
			ocx._AboutBox();
		}

		/// <summary>
		/// Same as the three-argument overload with addMembers set to false.
		/// </summary>
		public virtual void AddObject(string name, object @object)
		{
			if (ocx == null)
			{
				throw new InvalidActiveXStateException("AddObject", ActiveXInvokeKind.MethodInvoke);
			}
			ocx.AddObject(name, @object, false);
		}

		public virtual void AddObject(string name, object @object, bool addMembers)
		{
			if (ocx == null)
			{
				throw new InvalidActiveXStateException("AddObject", ActiveXInvokeKind.MethodInvoke);
			}
			ocx.AddObject(name, @object, addMembers);
		}

		public virtual void Reset()
		{
			if (ocx == null)
			{
				throw new InvalidActiveXStateException("Reset", ActiveXInvokeKind.MethodInvoke);
			}
			ocx.Reset();
		}

		public virtual void AddCode(string code)
		{
			if (ocx == null)
			{
				throw new InvalidActiveXStateException("AddCode", ActiveXInvokeKind.MethodInvoke);
			}
			ocx.AddCode(code);
		}

		public virtual object Eval(string expression)
		{
			if (ocx == null)
			{
				throw new InvalidActiveXStateException("Eval", ActiveXInvokeKind.MethodInvoke);
			}
			return ocx.Eval(expression);
		}

		public virtual void ExecuteStatement(string statement)
		{
			if (ocx == null)
			{
				throw new InvalidActiveXStateException("ExecuteStatement", ActiveXInvokeKind.MethodInvoke);
			}
			ocx.ExecuteStatement(statement);
		}

		/// <summary>
		/// parameters is passed by reference, so after the call the caller's variable holds the
		/// array the control hands back.
		/// </summary>
		public virtual object Run(string procedureName, ref object[] parameters)
		{
			if (ocx == null)
			{
				throw new InvalidActiveXStateException("Run", ActiveXInvokeKind.MethodInvoke);
			}
			return ocx.Run(procedureName, ref parameters);
		}

		/// <summary>
		/// Needs ocx to be set already, since the connection point is looked up on it;
		/// AttachInterfaces runs first in AxHost's sequence.
		/// </summary>
		protected override void CreateSink()
		{
			try
			{
				eventMulticaster = new AxScriptControlEventMulticaster(this);
				// Subscribes the multicaster to the control's DScriptControlSource events; the
				// cookie identifies this subscription.
				cookie = new ConnectionPointCookie(ocx, eventMulticaster, typeof(DScriptControlSource));
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Any exception from disconnecting is swallowed, so teardown carries on either way.
		/// </summary>
		protected override void DetachSink()
		{
			try
			{
				cookie.Disconnect();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// If GetOcx returns an object that does not implement IScriptControl, the exception is
		/// swallowed and ocx stays null.
		/// </summary>
		protected override void AttachInterfaces()
		{
			try
			{
				ocx = (IScriptControl)GetOcx();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// With no subscribers the event field is null and the call does nothing.
		/// </summary>
		internal void RaiseOnErrorEvent(object sender, EventArgs e)
		{
			if (this.ErrorEvent != null)
			{
				this.ErrorEvent(sender, e);
			}
		}

		internal void RaiseOnTimeoutEvent(object sender, EventArgs e)
		{
			if (this.TimeoutEvent != null)
			{
				this.TimeoutEvent(sender, e);
			}
		}
	}

	/// <summary>
	/// With ClassInterfaceType.None, COM sees only the DScriptControlSource interface this class
	/// implements, which is the interface the connection point expects.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxScriptControlEventMulticaster : DScriptControlSource
	{
		private AxScriptControl parent;

		public AxScriptControlEventMulticaster(AxScriptControl parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Raised with the wrapper as sender and empty EventArgs, so handlers read the Error
		/// property for details.
		/// </summary>
		public virtual void Error()
		{
			parent.RaiseOnErrorEvent(parent, new EventArgs());
		}

		/// <summary>
		/// Raised as TimeoutEvent on the wrapper, also with empty EventArgs.
		/// </summary>
		public virtual void Timeout()
		{
			parent.RaiseOnTimeoutEvent(parent, new EventArgs());
		}
	}
}
