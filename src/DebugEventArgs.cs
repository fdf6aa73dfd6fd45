using System;
using System.Runtime;
using System.Xml.Serialization;

namespace ECMServer
{
	/// <summary>
	/// The DebugEvent can be raised at any time by any object in the Server. 
	/// The ECMServer subscribes on this event to log these messages 
	/// to file or one of the connected clients.
	/// </summary>
	public class DebugEventArgs : System.EventArgs
	{
		/// <summary>
		/// The description for the debug event. 
		/// </summary>
		public String Message;

		/// <summary>
		/// The time when the event occurd.
		/// </summary>
		public DateTime Time;

		/// <summary>
		/// The severity of the event.
		/// </summary>
		public DebugLevel Level;

		/// <summary>
		/// Creates a new DebugEvent
		/// </summary>
		/// <param name="DebugMessage">The description for the debug event. </param>
		/// <param name="MessageLevel">The severity of the event. </param>
		public DebugEventArgs(String DebugMessage, DebugLevel MessageLevel)
		{
			// Time is taken here, when the args are built, and not when a subscriber handles them.
			Message = DebugMessage;
			Level = MessageLevel;
			Time = DateTime.Now;
		}
	}
	
}
