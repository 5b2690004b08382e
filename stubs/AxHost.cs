// Stand-in for the ActiveX hosting of System.Windows.Forms.AxHost, which Mono leaves unimplemented:
// the class whose GUID is the CLSID stands in for the registered COM class, and its .NET events for connection points.
using System.Linq;
using System.Reflection;

namespace System.Windows.Forms
{
	public abstract class AxHost : Control
	{
		private Guid clsid;

		private object ocx;

		protected AxHost(string clsid)
		{
			this.clsid = new Guid(clsid);
		}

		protected delegate void AboutBoxDelegate();

		/// <summary>
		/// The real AxHost keeps this delegate for ShowAboutBox, but this stub ignores it.
		/// </summary>
		protected void SetAboutBoxDelegate(AboutBoxDelegate d)
		{
		}

		protected virtual void AttachInterfaces()
		{
		}

		protected virtual void CreateSink()
		{
		}

		protected virtual void DetachSink()
		{
		}

		protected object GetOcx()
		{
			return ocx;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			if (ocx == null)
			{
				Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes()).First(candidate => candidate.GUID == clsid);
				ocx = Activator.CreateInstance(type);
				AttachInterfaces();
				CreateSink();
			}
			base.OnHandleCreated(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DetachSink();
			}
			base.Dispose(disposing);
		}

		public enum ActiveXInvokeKind
		{
			MethodInvoke,
			PropertyGet,
			PropertySet
		}

		public class InvalidActiveXStateException : Exception
		{
			public InvalidActiveXStateException(string name, ActiveXInvokeKind kind)
				: base(name + " " + kind)
			{
			}
		}

		public class ClsidAttribute : Attribute
		{
			/// <summary>
			/// The real attribute exposes the CLSID as Value, but here the argument is dropped.
			/// </summary>
			public ClsidAttribute(string clsid)
			{
			}
		}

		public class ConnectionPointCookie
		{
			private object source;

			private Delegate[] handlers;

			private EventInfo[] events;

			public ConnectionPointCookie(object source, object sink, Type eventInterface)
			{
				this.source = source;
				events = eventInterface.GetMethods().Select(method => source.GetType().GetEvent(method.Name)).ToArray();
				handlers = events.Select(each => Delegate.CreateDelegate(each.EventHandlerType, sink, each.Name)).ToArray();
				for (int i = 0; i < events.Length; i++)
				{
					events[i].AddEventHandler(source, handlers[i]);
				}
			}

			public void Disconnect()
			{
				for (int i = 0; i < events.Length; i++)
				{
					events[i].RemoveEventHandler(source, handlers[i]);
				}
			}
		}
	}
}
