using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Shell.Composition
{
	/// <summary>
	/// Fake trunk to be used in a default state, or when we have no trunk, or when something breaks :)
	/// </summary>
	class NoOpTrunk : ICoreLogicTrunk
	{
		public object GetInterfaceX(string interfaceX)
		{
			return null;
		}

		public void AddInterfaceX(string interfaceX, object o)
		{
		}

		/// <summary>
		/// Always refuses registration and never stores the callback, so callers must not expect
		/// change events from this trunk.
		/// </summary>
		public bool AddCallback(IServerChange callback)
		{
			return false;
		}

		/// <summary>
		/// Reports success even though nothing was ever registered, so removal never looks like a
		/// failure.
		/// </summary>
		public bool RemoveCallback(IServerChange callback)
		{
			return true;
		}

		public void EventRefresh(IServerChange callback)
		{
		}
	}
}
