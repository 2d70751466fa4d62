using System;
using System.Windows.Threading;

namespace SolbeZo.WPF
{
	public static class DispatcherObjectExtensions
	{
		/// <summary>
		/// Runs the action at once on the object's own thread, otherwise through its Dispatcher,
		/// waiting for it.
		/// </summary>
		public static void InvokeIfRequired(this DispatcherObject dispatcherObject, Action action)
		{
			InvokeIfRequired(dispatcherObject, action, DispatcherPriority.Send);
		}

		public static void InvokeIfRequired(this DispatcherObject dispatcherObject, Action action, DispatcherPriority priority)
		{
			if (dispatcherObject.Dispatcher.CheckAccess())
				action();
			else
				dispatcherObject.Dispatcher.Invoke(action, priority);
		}
	}
}
