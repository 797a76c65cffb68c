/*
 * Routes requests to open and close UI windows through the authoritative side. On the
 * authoritative side, a request either invokes the open or close handler set by SetHandlers
 * directly, or is queued until those handlers exist. Non-authoritative callers send a command
 * instead, and the command handlers rebroadcast it as a reliable, sequenced RPC. The RPC handlers
 * then invoke the local handlers, which do nothing while none are set.
 */
using BrandNewUI;
using KeyValueStorage;
using NetObjects;
using System;
using System.Collections.Generic;
using Transport;
using NewNetMsg;

public class PlayerWindows : NetBehaviourWithoutData
{
	private Queue<OpenWindowCmd> m_CmdOpenQueue = new Queue<OpenWindowCmd>();

	private Queue<CloseWindowCmd> m_CmdCloseQueue = new Queue<CloseWindowCmd>();

	private Action<WindowType, UID> m_OpenWindow;

	private Action<WindowType, UID> m_CloseWindow;

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		base.Identity.RegisterCommandHandler(delegate(OpenWindowCmd cmd)
		{
			SendRpc(new OpenWindowRpc
			{
				WindowOwner = cmd.WindowOwner,
				WindowType = cmd.WindowType
			}, true, Channel.ReliableSequenced, true);
		});
		base.Identity.RegisterCommandHandler(delegate(CloseWindowCmd cmd)
		{
			SendRpc(new CloseWindowRpc
			{
				WindowOwner = cmd.WindowOwner,
				WindowType = cmd.WindowType
			}, true, Channel.ReliableSequenced, true);
		});
		base.Identity.RegisterRPCHandler(delegate(OpenWindowRpc rpc)
		{
			OpenWindow(rpc.WindowType, rpc.WindowOwner);
		});
		base.Identity.RegisterRPCHandler(delegate(CloseWindowRpc rpc)
		{
			CloseWindow(rpc.WindowType, rpc.WindowOwner);
		});
	}

	/// <summary>
	/// Queued opens are all sent before queued closes, as commands that come back as RPCs, so the
	/// order between an open and a close made before the handlers existed is not kept.
	/// </summary>
	public void SetHandlers(Action<WindowType, UID> openWindow, Action<WindowType, UID> closeWindow)
	{
		m_OpenWindow = openWindow;
		m_CloseWindow = closeWindow;
		while (m_CmdOpenQueue.Count > 0)
		{
			SendCommand(m_CmdOpenQueue.Dequeue());
		}
		while (m_CmdCloseQueue.Count > 0)
		{
			SendCommand(m_CmdCloseQueue.Dequeue());
		}
	}

	/// <summary>
	/// After this, requests made with authority are neither queued nor shown, because m_OpenWindow
	/// is null only until the queue branch is taken again.
	/// </summary>
	public void ClearHandlers()
	{
		m_OpenWindow = (m_CloseWindow = null);
	}

	public void OpenOrQueueWindow(WindowType windowType, UID owner)
	{
		OpenWindowCmd openWindowCmd = new OpenWindowCmd
		{
			WindowType = windowType,
			WindowOwner = owner
		};
		if (HasAuthority)
		{
			if (m_OpenWindow != null)
			{
				OpenWindow(windowType, owner);
			}
			else
			{
				m_CmdOpenQueue.Enqueue(openWindowCmd);
			}
		}
		else
		{
			SendCommand(openWindowCmd);
		}
	}

	public void OpenOrQueueWindow(WindowType windowType)
	{
		OpenOrQueueWindow(windowType, UID);
	}

	public void CloseOrQueueWindow(WindowType windowType)
	{
		CloseWindowCmd closeWindowCmd = new CloseWindowCmd
		{
			WindowType = windowType,
			WindowOwner = UID
		};
		if (HasAuthority)
		{
			// Both branches test the open handler, and SetHandlers always sets it together with
			// the close handler.
			if (m_OpenWindow != null)
			{
				CloseWindow(windowType, UID);
			}
			else
			{
				m_CmdCloseQueue.Enqueue(closeWindowCmd);
			}
		}
		else
		{
			SendCommand(closeWindowCmd);
		}
	}

	private void OpenWindow(WindowType windowType, UID owner)
	{
		m_OpenWindow?.Invoke(windowType, owner);
	}

	private void CloseWindow(WindowType windowType, UID owner)
	{
		m_CloseWindow?.Invoke(windowType, owner);
	}
}
