/*
 * Holds a multicast list of handlers that take one object; raise_EventHandler calls them in the
 * order they were added and does nothing when none are registered.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;

public class CallBackEvent1
{
	public delegate void delegate1(Object obj);

	private delegate1 _CallBackEvent1;

	public CallBackEvent1()
	{
		_CallBackEvent1 = null;
	}

	public void add_EventHandler(delegate1 handler)
	{
		_CallBackEvent1 = (delegate1)Delegate.Combine(_CallBackEvent1, handler);
	}

	protected void remove_EventHandler(delegate1 handler)
	{
		// Removing a handler that was never added leaves the list unchanged.
		_CallBackEvent1 = (delegate1)Delegate.Remove(_CallBackEvent1, handler);
	}

	public void raise_EventHandler(Object obj)
	{
		if (_CallBackEvent1 != null)
		{
			_CallBackEvent1(obj);
		}
	}
}
