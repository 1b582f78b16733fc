/*
 * Lets protocol layers plug into a STUN controller through virtual hooks whose defaults decline,
 * returning false or null, except the two Allow hooks. ExtensionList keeps the extensions sorted
 * by descending priority and offers four dispatch helpers that differ only in when they stop and
 * what they return. Adding an extension builds a new array and swaps it in, so reads need no lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DraraNor.Stun {
	// A protocol layer on a STUN controller; each hook's default leaves the message to the others.
	public abstract class IStunExtension : IDisposable {
		public Controller stunController;

		// Extensions run in descending priority; the plain STUN fallback has the lowest (0).
		public virtual int GetExtensionPriority() { return 0; }
		public virtual bool HandleReceive(byte[] buffer, int index, int count, IPEndPoint source, IPEndPoint receivedAt) { return false; }
		public virtual MessageMethod CreateMessageMethod(byte[] buffer, int index) { return null; }
		public virtual MessageClass CreateMessageClass(byte[] buffer, int index) { return null; }
		public virtual Attribute CreateAttribute(byte[] buffer, int bufferIndex) { return null; }
		public virtual bool HandleRequest(Message request, IPEndPoint source, IPEndPoint receivedAt) { return false; }
		public virtual bool HandleIndication(Message message, IPEndPoint source, IPEndPoint receivedAt) { return false; }
		public virtual bool HandleResponse(Transaction<Message> transaction, Message response, IPEndPoint source, IPEndPoint receivedAt) { return false; }
		public virtual bool HandleErrorResponse(Transaction<Message> transaction, Message response, IPEndPoint source, ref bool completed) { return false; }
		public virtual Credentials FindLocalCredentials(Message request) { return null; }
		public virtual bool Send(Message message, IPEndPoint overrideTarget) { return false; }
		/// <summary>
		/// Defaults to true, unlike the other hooks, so an extension that doesn't override it never
		/// vetoes a send when checked through ForEachUntilFalse.
		/// </summary>
		public virtual bool AllowMessageSend(Message message, IPEndPoint target) { return true; }
		public virtual bool AllowSocketSend(byte[] data, int offset, int count, IPEndPoint destination) { return true; }
		public virtual void Dispose() { }
	}

	// Thread-safe: readers iterate a snapshot that AddExtension replaces.
	public class ExtensionList : IDisposable {
		IStunExtension[] extensions = new IStunExtension[0];
		readonly object writeLock = new object();

		public void AddExtension(IStunExtension extension, Controller controller) {
			// Set before the extension is published, so any reader that sees it also sees its
			// controller.
			extension.stunController = controller;
			// OrderByDescending is a stable sort, so equal priorities keep insertion order; adding
			// priority 5 to [10, 0] yields [10, 5, 0], while earlier readers keep their old array.
			lock (writeLock)
				extensions = extensions.Append(extension).OrderByDescending(e => e.GetExtensionPriority()).ToArray();
		}

		public T GetExtension<T>() where T : IStunExtension {
			// First match in priority order, or null when none.
			return extensions.OfType<T>().FirstOrDefault();
		}

		// True unless one returns false; stops there.
		public bool ForEachUntilFalse(Func<IStunExtension, bool> f) {
			// An empty list yields true.
			return extensions.All(f);
		}

		// True once one returns true; stops there.
		public bool ForEachUntilTrue(Func<IStunExtension, bool> f) {
			// An empty list yields false.
			return extensions.Any(f);
		}

		// Calls every extension; true if any returned true.
		public bool ForEachAny(Func<IStunExtension, bool> f) {
			bool any = false;
			foreach (var e in extensions)
				any |= f(e);
			return any;
		}

		public T ForEachUntilNotNull<T>(Func<IStunExtension, T> f) {
			foreach (var e in extensions) {
				T result = f(e);
				if (result != null)
					return result;
			}
			return default(T);
		}

		public void Dispose() {
			IStunExtension[] old;
			// New readers get an empty list, and the old extensions are disposed outside the lock.
			lock (writeLock) {
				old = extensions;
				extensions = new IStunExtension[0];
			}
			foreach (var e in old)
				e.Dispose();
		}
	}
}
