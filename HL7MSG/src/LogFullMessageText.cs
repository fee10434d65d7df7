using IHL7;

namespace HL7MSG
{
	#region LogFullMessageText
	/// <summary>
	/// Logs the full text of a message and its acknowledgement under an event type. ack may be
	/// absent.
	/// </summary>
	public delegate void LogFullMessageText(IMessage msg, string eventType, IMessage ack);
	#endregion

	/// <summary>
	/// Interface that defines what each transport driver needs to have to allow 
	/// the engine to control the incoming hot-folders threads
	/// </summary>
	internal interface IThreadInterface
	{
		/// <summary>
		/// Starting and stopping are paired, and pausing and resuming are paired.
		/// </summary>
		void Start();
		void Stop();
		void Pause();
		void Resume();
	}
}
