/*
 * Numeric event identifiers that are cast to int and passed to Logger.Error, plus a two-value
 * acknowledge flag.
 */
using System.Runtime.CompilerServices;

namespace HL7MSG
{
	#region EventIDs
	/// <summary>
	/// Values are explicit and run from 1 to 43 with no gaps, and the logged number is the cast
	/// value. Renumbering a member therefore changes the number written for that event.
	/// </summary>
	public enum EventIDs
	{
		InvalidLicense=1,
		FailedToStartIncomingHotFolderMonitor=2,
		IncomingHotFolderError = 3,
		FailedToDeleteFile = 4,
		FullLogEntry = 5,
		MessageReceived = 6,
		BasicSecurityTestFailed = 7,
		MessageWasNotSaved = 8,
		FailedToCreateXMLV2Parser=9,
		FailedToParseXMLV2=10,
		FailedToFindEnvelopeStart=11,
		EnvelopStartIsNotZero=12,
		FailedToFindEnvelopeEnd=13,
		EmptyEnvelope = 14,
		ACKNotReceived = 15,
		InvalidResponseType = 16,
		MSASegmentNotFoundInACK = 17,
		AlternativeResponseFailedToProcess = 18,
		ThreadStopped = 19,
		ThreadPaused = 20,
		ThreadResumed = 21,
		ThreadAborting = 22,
		ThreadStarted = 23,
		ServiceNotStarted = 24,
		ServiceStarting = 25,
		ServiceStopping = 26,
		ServiceStarted = 27,
		ServiceStopped = 28,
		ServicePaused = 29,
		ServiceResumed = 30,
		ServiceCustomCommandReceived = 31,
		ServiceCustomCommandExecuted = 32,
		ServiceWorkerMethodError = 33,
		ServiceRequestError = 34,
		FolderCreationFailed = 35,
		InvalidInputStoreFailed = 36,
		InvalidInputStored = 37,
		DICOMMapperStarted = 38,
		DICOMMapperFinished = 39,
		DICOMMapperError = 40,
		DICOMMappingFailed = 41,
		DICOMMappingNotExists = 42,
		ACKSent = 43
	}
	#endregion

	#region Acknowledge

	/// <summary>
	/// NoAcknowledge is 0, so a default-initialized Acknowledge value reads as no acknowledgment.
	/// </summary>
	public enum Acknowledge
	{
		NoAcknowledge = 0, 
		Acknowledge = 1
	}

	#endregion
}
