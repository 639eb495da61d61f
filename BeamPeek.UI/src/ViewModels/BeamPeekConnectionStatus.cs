namespace BeamPeek.UI.ViewModels
{
	using System.ComponentModel;

	/// <summary>
	/// Enumerates the states that the BeamPeek can enter
	/// </summary>
	public enum BeamPeekConnectionStatus
	{
		// Do not change the order of these enums!
		// Severity is important in some logic being pulled from this enum!

		[Description(@"Not connected")]
		NOT_CONNECTED = 0,

		/// <summary>
		/// Values are ordered by severity and some logic compares them, so inserting or renumbering
		/// members changes that logic.
		/// </summary>
		[Description(@"Disconnecting")]
		DISCONNECTING = 1,

		[Description(@"Connecting")]
		CONNECTING = 2,

		[Description(@"Searching")]
		SEARCHING = 3,

		[Description(@"Run loaded")]
		RUN_LOADED = 4,

		[Description(@"Connected")]
		CONNECTED = 5,

		[Description(@"Lost connection")]
		LOST_CONNECTION = 6,
	}
}
