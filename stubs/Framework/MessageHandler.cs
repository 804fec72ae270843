// Stand-in for the host server's message handler: messages, contexts that nest them, and their
// delivery to standard output.
namespace torneTec.Common.MessageHandler
{
	using System;
	using System.Collections.Generic;

	#region enums
	public enum Severity
	{
		TRACE,
		WARNING,
		ERROR
	}

	public enum DialogFormat
	{
		STANDARD_DIALOG,
		EXTENDED_DIALOG
	}
	#endregion

	#region interfaces
	/// <summary>
	/// A message with the messages submitted beneath it.
	/// </summary>
	public interface IMessage
	{
		Severity Severity { get; }
		int MessageCode { get; }

		/// <summary>
		/// One line: severity, main/sub module number, module name, message code, the message
		/// class's name and the parameters.
		/// </summary>
		string Text { get; }

		IList<IMessage> Children { get; }
	}

	/// <summary>
	/// An open context: what is submitted until it is disposed becomes a child of its message.
	/// </summary>
	public interface IContext : IDisposable
	{
		IMessage ContextMessage { get; }
	}
	#endregion

	/// <summary>
	/// Base of every message; the derived class sets its module identity, code and parameters.
	/// </summary>
	public abstract class BaseMessage : IMessage
	{
		private readonly List<object> parameters = new List<object>();
		internal readonly List<IMessage> children = new List<IMessage>();

		protected BaseMessage(Severity severity)
		{
			Severity = severity;
		}

		public Severity Severity { get; private set; }
		public string ModuleName { get; set; }
		public int MainModuleNumber { get; set; }
		public int SubModuleNumber { get; set; }
		public int MessageCode { get; set; }
		public DialogFormat DialogFormat { get; set; }

		public IList<IMessage> Children
		{
			get { return children.AsReadOnly(); }
		}

		public string Text
		{
			get
			{
				string text = string.Format("{0} {1}/{2} {3} {4} {5}", Severity, MainModuleNumber, SubModuleNumber, ModuleName, MessageCode, GetType().Name);
				return parameters.Count == 0 ? text : text + ": " + string.Join(", ", parameters);
			}
		}

		public void AddParameter(object parameter)
		{
			parameters.Add(parameter);
		}
	}
}

namespace torneTec.Common.MessageHandler.MessageWrapper
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Submits messages and opens contexts. The open contexts form one stack per thread, shared
	/// by every wrapper: a message or context that has no open context above it is delivered
	/// when it is done, written to standard output with its children indented beneath it.
	/// </summary>
	public class MessageWrapper : IDisposable
	{
		[ThreadStatic]
		private static Stack<Context> openContexts;

		private static readonly object outputLock = new object();

		/// <summary>
		/// Messages carry their own module identity, so the wrapper's is not needed here.
		/// </summary>
		public MessageWrapper(int mainModuleNr, int subModuleNr, string moduleName)
		{
		}

		private static Stack<Context> OpenContexts
		{
			get { return openContexts ?? (openContexts = new Stack<Context>()); }
		}

		public void Submit(BaseMessage message)
		{
			message.children.Clear();
			Attach(message, OpenContexts.Count > 0 ? OpenContexts.Peek() : null);
		}

		public IContext CreateContext(BaseMessage message)
		{
			return Open(message, false);
		}

		/// <summary>
		/// The message of a lazy context is kept only if something was submitted into it.
		/// </summary>
		public IContext CreateLazyContext(BaseMessage message)
		{
			return Open(message, true);
		}

		public void Dispose()
		{
		}

		private static IContext Open(BaseMessage message, bool lazy)
		{
			message.children.Clear();
			Context context = new Context(message, OpenContexts.Count > 0 ? OpenContexts.Peek() : null, lazy);
			if (!lazy && null != context.Parent)
			{
				context.Parent.Message.children.Add(message);
			}
			OpenContexts.Push(context);
			return context;
		}

		private static void Attach(BaseMessage message, Context parent)
		{
			if (null == parent)
			{
				lock (outputLock)
				{
					Deliver(message, string.Empty);
				}
			}
			else
			{
				parent.Message.children.Add(message);
			}
		}

		private static void Deliver(IMessage message, string indent)
		{
			Console.Out.WriteLine(indent + message.Text);
			foreach (IMessage child in message.Children)
			{
				Deliver(child, indent + "  ");
			}
		}

		private class Context : IContext
		{
			internal readonly BaseMessage Message;
			internal readonly Context Parent;
			private readonly bool lazy;
			private bool disposed;

			internal Context(BaseMessage message, Context parent, bool lazy)
			{
				Message = message;
				Parent = parent;
				this.lazy = lazy;
			}

			public IMessage ContextMessage
			{
				get { return Message; }
			}

			public void Dispose()
			{
				if (disposed)
				{
					return;
				}
				disposed = true;
				if (OpenContexts.Count > 0 && OpenContexts.Peek() == this)
				{
					OpenContexts.Pop();
				}
				if (lazy && Message.children.Count == 0)
				{
					return;
				}
				if (lazy || null == Parent)
				{
					Attach(Message, Parent);
				}
			}
		}
	}
}

namespace torneTec.Common.MessageHandler.ComAdapter
{
	using System.Collections;

	/// <summary>
	/// A COM-friendly copy of a message and its children, taken when it is made.
	/// </summary>
	public class ComMessage
	{
		public ComMessage(IMessage message)
		{
			Severity = message.Severity;
			MessageCode = message.MessageCode;
			Text = message.Text;
			Children = new ArrayList();
			foreach (IMessage child in message.Children)
			{
				Children.Add(new ComMessage(child));
			}
		}

		public Severity Severity { get; private set; }
		public int MessageCode { get; private set; }
		public string Text { get; private set; }
		public IList Children { get; private set; }
	}
}
