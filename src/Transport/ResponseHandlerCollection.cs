using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Transport
{
	/// <summary>
	///
	///	Response Handler collection indexed by uints for network calls that
	///	depend on a response from the server. You must include <see cref="System.Action{TResult}"/>
	///	handler for the message handler to utilize this collection.
	///	
	///	<example>
	///	See the following example, where a MessageA calls CmdA to the server and RpcA is invoked on return from the server.
	///	<code>
	///		private ResponseHandlerCollection<string> responseCollections = new ResponseHandlerCollection<string>();
	///
	///		public void MessageA(string arg, System.Action<string> handler)
	///		{
	///			var key = responseCollections.StoreHandlerRandomKey(handler);
	///			CmdA(arg, key);
	///		}
	///
	///		[Command]
	///		private void CmdA(string arg, ushort requestKey)
	///		{
	///			MethodA(arg, requestKey);
	///		}
	///
	///		[Client]
	///		private void RpcA(string result, ushort requestKey)
	///		{
	///			responseCollections.InvokeHandler(requestKey, result);
	///		}
	///	</code>
	///	</example>
	///	
	/// </summary>
	internal class ResponseHandlerCollection<TResult> : ResponseHandlerCollection<TResult, ushort>
	{
		/// <summary>
		/// Generates a random key using UnityEngine.Random.  Will never generate a 0 value.
		/// </summary>
		private ushort GenerateRandomKey()
		{
			// Range with int arguments excludes the upper bound, so keys run from 1 to 65534 and
			// 65535 is never produced.
			return (ushort)UnityEngine.Random.Range(1, ushort.MaxValue);
		}

		/// <summary>
		/// Generates a random key that is unused in this collection.
		/// </summary>
		private ushort GenerateRandomVacantKey()
		{
			// Loops until a free key is found; with all 65534 keys in use this never ends.
			ushort randValue;
			do
			{
				randValue = GenerateRandomKey();
			} while (ContainsKey(randValue) || randValue.Equals(default(ushort)));

			return randValue;
		}

		/// <summary>
		/// Generates a random key, stores the <see cref="Action{TResult}"/> as the response handler.
		/// </summary>
		/// <see cref="StoreHandler"/>
		/// <returns>Returns the randomly generated key.</returns>
		public ushort StoreHandlerRandomKey(Action<TResult> handler)
		{
			// Special case, if a null handler is provided, return key 0, which can't ever be invoked
			if(handler == null)
			{
				return 0;
			}

			ushort key = GenerateRandomVacantKey();

			StoreHandler(key, handler);

			return key;
		}
	}

	/// <summary>
	///
	///	Response Handler collection for network calls that
	///	depend on a response from the server. You must include <see cref="System.Action{TResult}"/>
	///	handler for the message handler to utilize this collection.
	///	
	///	<example>
	///	See the following example, where a MessageA calls CmdA to the server and RpcA is invoked on return from the server.
	///	<code>
	///		private ResponseHandlerCollection<string> responseCollections = new ResponseHandlerCollection<string>();
	///
	///		public void MessageA(string arg, System.Action<string> handler)
	///		{
	///			var key = responseCollections.StoreHandlerRandomKey(handler);
	///			CmdA(arg, key);
	///		}
	///
	///		[Command]
	///		private void CmdA(string arg, ushort requestKey)
	///		{
	///			MethodA(arg, requestKey);
	///		}
	///
	///		[Client]
	///		private void RpcA(string result, ushort requestKey)
	///		{
	///			responseCollections.InvokeHandler(requestKey, result);
	///		}
	///	</code>
	///	</example>
	///	
	/// </summary>
	internal class ResponseHandlerCollection<TResult, TKey> where TKey : IEquatable<TKey>
	{
		private Dictionary<TKey, Action<TResult>> m_ResponseHandlers = new Dictionary<TKey, Action<TResult>>();

		/// <summary>
		/// Determines whether the specified requestKey is has a handler.
		/// </summary>
		public bool ContainsKey(TKey key)
		{
			return m_ResponseHandlers.ContainsKey(key);
		}
		/// <summary>
		/// Stores the response method as a handler associated with the requestKey.
		/// If handler has already been added with the same requestKey, the old handler will be invoked with the RpcResponse
		/// value first, followed by the newer handler.
		/// It is important to make sure that continuing handlers are added and an object responds to RpcResponses with its own
		/// requestKey before invoking the handler.
		/// </summary>
		/// <param name="key">The request key the handler is associated with</param>
		/// <param name="handler">The handler method that handles an RpcResponse</param>
		public void StoreHandler(TKey key, Action<TResult> handler)
		{
			// The default key is reserved as the "no handler" marker, so it can never be stored.
			if(key.Equals(default(TKey)))
			{
				throw new ArgumentException("is invalid", "key");
			}

			if(m_ResponseHandlers.ContainsKey(key))
			{
				var oldHandler = m_ResponseHandlers[key];
				// Chaining keeps both callbacks under one key: the old handler runs first, and the
				// new one is skipped if null.
				m_ResponseHandlers[key] = (result) =>
				{
					// If a null handler was stored first under this key, this call throws when the
					// chained handler runs.
					oldHandler(result);
					if(handler != null)
					{
						handler(result);
					}
				};
			}
			else
			{
				m_ResponseHandlers[key] = handler;
			}
		}

		/// <summary>
		/// Invokes the corresponding handler for a given requestKey.  If the requestKey is not known, an error will be reported.
		/// The requestKey will be removed from the collection of handlers after it is invoked.
		/// </summary>
		/// <param name="requestKey">The key that corresponds to the Action</param>
		/// <param name="result">The message sent as a response.</param>
		public void InvokeHandler(TKey requestKey, TResult result)
		{
			// Key 0 comes from a request made without a handler, so a reply to it is dropped
			// silently.
			if(requestKey.Equals(default(TKey)))
			{
				return;
			}

			if(!m_ResponseHandlers.ContainsKey(requestKey))
			{
				// Also reached when a reply arrives twice, since the key is removed after the
				// first invocation.
				Debug.LogError("Unknown object create request key: " + requestKey);
				return;
			}

			Action<TResult> responseAction = m_ResponseHandlers[requestKey];

			if(responseAction != null)
				responseAction(result);

			// Removal happens after the handler runs, so a handler that throws leaves its key
			// registered and a handler that stores a new handler under the same key has it removed
			// here.
			m_ResponseHandlers.Remove(requestKey);
		}
	}
}
