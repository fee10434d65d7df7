/*
 * Wraps text already read from a hot-folder file as a one-shot connection, so the file can be
 * handled through IServerConnection. The constructor stores the file name, text and XML parser and
 * marks the connection live. ReadRequest turns the text into a message, trying XML first and then
 * plain HL7. It also clears the connected flag, so IsConnected reports false after one read. The
 * send methods do nothing or throw, because a file has nobody to reply to.
 */
using System;
using System.Net.Sockets; 
using IHL7;
using DAL;

namespace HL7MSG
{
	public class FileServerConnection : IServerConnection
	{
		string _filename = null;
		bool _Connected = false;
		string _messtext = "";
		XMessage _xMess = null;

		public FileServerConnection(string filename, string messtext, XMessage xMess)
		{
			_filename = filename;
			_messtext = messtext;
			_xMess = xMess;
			_Connected = true;
		}

		#region Public Methods
		public bool IsConnected()
		{
			return _Connected;
		}

		/// <summary>
		/// Reads the whole dropped file as one message. The XML form is tried first, then plain HL7
		/// text. On any failure it logs and returns null with the file's text in msgStr.
		/// </summary>
		public IMessage ReadRequest(ConfigurationHandler config, byte[] envelopStart, byte[] envelopEnd, out string SendAppName, out string SendAppFacility, out bool XMLArrived,out string msgStr)
		{
			msgStr = "";
			SendAppName = string .Empty ;
			SendAppFacility = string .Empty;
			XMLArrived = false;
			IMessage inMessage = null;
			// Cleared before any parsing, so the flag is false after the first call whatever its
			// outcome.
			_Connected = false;

			
			try	
			{														
				if (_xMess != null)
				{
					try
					{
						inMessage = _xMess.XMLV2HL7(_messtext, false);
						if (inMessage != null)
						{
							// On the XML path, sending application and facility are parsed from
							// the message's ToString text, not from the raw XML.
							config.ParseSendingApplicationData(inMessage.ToString(), out SendAppName, out SendAppFacility);
							XMLArrived = true;
							return inMessage;
						}
					}
					catch (Exception ex)
					{
						// An XML failure is only logged. Control then falls through to the plain
						// HL7 attempt below, as it also does when the XML parse returns null.
						Logger.Error(_messtext, ex, (int)EventIDs.FailedToParseXMLV2);
					}
				}
				else
				{
					Logger.Error("XMessage is null", null, (int)EventIDs.FailedToCreateXMLV2Parser);
				}

				// Version and separator are written to static members of ConfigurationHandler
				// before CreateMessage. That makes them process-wide rather than per connection.
				ConfigurationHandler.MsgVersion = config.ParseSendingApplicationData(_messtext, out SendAppName, out SendAppFacility);
				ConfigurationHandler.StaticSegmentSeparator = config.SegmentSeparator;
				inMessage = ConfigurationHandler.flv.CreateMessage();
				// CRLF pairs become CR, so a file saved with Windows line endings still leaves
				// bare CR between segments.
				inMessage.Read(_messtext.Replace("\r\n", "\r"));
			}

			catch (Exception e)
			{
				string exceptionMessage = e.Message.ToString();
				Logger.Error("Incoming hot-folder error: " + System.Environment.NewLine + exceptionMessage.Replace("|", "") + System.Environment.NewLine + System.Environment.NewLine +
						"Source file name:" + System.Environment.NewLine + _filename + System.Environment.NewLine + System.Environment.NewLine +
						"Source file content:" + System.Environment.NewLine + this._messtext, null, (int)EventIDs.IncomingHotFolderError);
				// A message object that the text failed to fill is not handed on as a read message.
				inMessage = null;
			}
			
			// msgStr is filled only on the plain-text path, including its failure case. A
			// successful XML return above leaves it as the empty string.
			msgStr = _messtext;
			return inMessage;
		}
		public void SendResponse(IMessage msg, byte[] envelopStart, byte[] envelopEnd, int MaxMessageLength, bool SendAsXML)
		{
			// function not suitable for FileServerConnection.
		}

		public void SendResponse(byte[] respBuffer, byte[] envelopStart, byte[] envelopEnd, int MaxMessageLength)
		{
			throw new System.Exception ("SendResponse function is not implemented in FileServerConnection");
		}

		#endregion
		
		#region Public Properties
		public int Available
		{
			// A constant, regardless of how long the file text is.
			get { return 9999; }
		}

		public Socket SocketInfo
		{
			// No socket stands behind a file connection.
			get { return null; }
		}
		#endregion
 

		#region Private Properties

		void IDisposable.Dispose()
		{
			
		}
		#endregion
	}
}
