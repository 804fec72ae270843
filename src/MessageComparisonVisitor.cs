namespace torneTec.HostCoreServer.DownloadManagement
{
	using System.Collections.Generic;

	using torneTec.HostCoreServer.DeviceListProvider;
	using DLP = torneTec.HostCoreServer.DeviceListProvider;
	using Msgs = torneTec.HostCoreServer.DownloadManagement.Messages;

	using torneTec.Common.MessageHandler;
	using torneTec.Common.MessageHandler.MessageWrapper;

	/// <summary>
	/// This class is a visitor to a ITopologyComparsion. The implementation of the
	/// visitable topology comparison is responsible to iterate over its treeset.
	/// The Visitor collects all messages from the comparsion and creates a 
	/// treeset of messages.
	/// </summary>
	/// <remarks>
	/// The visitor creates the messages from the comparison. It implements the IMessageTopologyComparer
	/// that is specialized in creating messages.
	/// </remarks>
	public class MessageComparisonVisitor : IMessageTopologyComparer, ITopologyComparer
	{
		#region IMessageTopologyComparer interface
		/// <summary>
		/// Opens a matching device on the current level of the graph, so
		/// all messages will be built under this node.
		/// </summary>
		/// <param name="elementId">the element id of the device that have been checked</param>
		public void OpenMatch(string elementId)
		{
			// Opening a node makes it the current context; the matching Close must follow.
			// Otherwise later messages attach to the wrong node, and an extra Close sets the
			// context to null, so the next call throws.
			currentContext = currentContext.AddChild(elementId);
		}

		/// <summary>
		/// Closes a match
		/// </summary>
		/// <param name="elementId">the element id of the device that have been checked</param>
		public void CloseMatch(string elementId)
		{
			// elementId is ignored; closing always pops one level, whatever id is given.
			currentContext = currentContext.Parent;
		}

		/// <summary>
		/// Opens a missing device on the current level of the graph, so
		/// all messages will be built under this node.
		/// </summary>
		/// <param name="elementId">the element id of the device that have been checked</param>
		public void OpenMissing(string elementId)
		{
			currentContext = currentContext.AddChild(elementId);
		}

		/// <summary>
		/// Closes a missing device
		/// </summary>
		/// <param name="elementId">the element id of the device that have been checked</param>
		public void CloseMissing(string elementId)
		{
			currentContext = currentContext.Parent;
		}
		#endregion

		#region ITopologyComparer interface
		/// <summary>
		/// Only "Message" differences are recorded. parameters[0] must be a BaseMessage and
		/// parameters[1] a bool for lazy, and other names are silently ignored.
		/// </summary>
		public void AddDifference(string name, params object[] parameters)
		{
			switch (name)
			{
				case "Message":
					currentContext.AddMessage( (BaseMessage) parameters[0], (bool) parameters[1]);
					break;
				
				default:
					return;
			}
		}
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public MessageComparisonVisitor()
		{
		}

		/// <summary>
		/// After invocation of the visitor implementation, the collected messages
		/// are submitted via this method
		/// </summary>
		public void SubmitMessages()
		{
			// Submits from the current context, which is the root only when every Open has been
			// closed.
			currentContext.Submit();
		}

		/// <summary>
		/// The root has an empty id and no parent; it only groups the top-level entries.
		/// </summary>
		private ComparisonContext currentContext = new ComparisonContext(string.Empty, null);
	}

	/// <summary>
	/// Small helper class for building context hierarchies during the difference evaluation.
	/// </summary>
	internal class ComparisonContext
	{
		private readonly string id;
		private readonly ComparisonContext parent;
		private List<ComparisonContext> subContexts = new List<ComparisonContext>();
		private List<BaseMessage> messages = new List<BaseMessage>();
		private Dictionary<BaseMessage, bool> lazyMessageMap = new Dictionary<BaseMessage, bool>();
		private Dictionary<BaseMessage, List<ComparisonContext>> subContextOrder = new Dictionary<BaseMessage, List<ComparisonContext>>();
		private List<ComparisonContext> parentlessSubContexts = new List<ComparisonContext>();
		private MessageWrapper msgWrapper;

		internal ComparisonContext(string id, ComparisonContext parent)
		{
			this.id = id;
			this.parent = parent;
		}

		internal string Id
		{
			get
			{
				return id;
			}
		}

		internal ComparisonContext Parent
		{
			get
			{
				return parent;
			}
		}

		internal ICollection<ComparisonContext> Children
		{
			get
			{
				return subContexts.AsReadOnly();
			}
		}

		/// <summary>
		/// A child is bound to the most recent message at this level, so it is submitted nested
		/// under that message. Children added before any message are submitted first, outside any
		/// message context.
		/// </summary>
		internal ComparisonContext AddChild(string id)
		{
			ComparisonContext result = new ComparisonContext(id, this);
			this.subContexts.Add(result);
			if (this.messages.Count > 0)
			{
				BaseMessage lastMsg = this.messages[this.messages.Count - 1];
				this.subContextOrder[lastMsg].Add(result);
			}
			else
			{
				this.parentlessSubContexts.Add(result);
			}
			return result;
		}

		internal void AddMessage(BaseMessage message, bool lazy)
		{
			this.messages.Add(message);
			// Adding the same message instance twice at one level throws ArgumentException from
			// the dictionaries.
			this.lazyMessageMap.Add(message, lazy);
			this.subContextOrder.Add(message, new List<ComparisonContext>());
		}

		/// <summary>
		/// Order of submission: parentless children first, then each message in insertion order,
		/// with its bound children nested inside it. Example: message A, child X, message B, child
		/// Y gives A{X}, B{Y}.
		/// </summary>
		internal void Submit()
		{
			foreach(ComparisonContext parentlessSub in this.parentlessSubContexts)
			{
				parentlessSub.Submit();
			}
			using (this.msgWrapper = new MessageWrapper(211, 48, "DownloadManager"))
			{
				foreach (BaseMessage message in this.messages)
				{
					if (this.lazyMessageMap[message])
					{
						LazySubmit(message);
					}
					else
					{
						NonLazySubmit(message);
					}
				}
			}
		}

		private void LazySubmit(BaseMessage message)
		{
			// A lazy context is passed to MessageWrapper.CreateLazyContext instead of
			// CreateContext; any difference in when or whether it is emitted is decided there.
			using(this.msgWrapper.CreateLazyContext(message))
			{
				foreach (ComparisonContext sub in this.subContextOrder[message])
				{
					sub.Submit();
				}
			}
		}

		private void NonLazySubmit(BaseMessage message)
		{
			using(this.msgWrapper.CreateContext(message))
			{
				foreach (ComparisonContext sub in this.subContextOrder[message])
				{
					sub.Submit();
				}
			}
		}
	}
}
