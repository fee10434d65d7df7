/*
 * Holds the editor's message texts as constants and three image properties. Each image getter
 * returns a new empty bitmap of a fixed size, so every caller receives its own object.
 */
using System.Drawing;

namespace HL7MappingApplication.Properties
{
	/// <summary>
	/// Texts of the editor's messages, and its images (blank placeholders).
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap InboundArrow { get { return new Bitmap(24, 24); } }
		internal static Bitmap OutboundArrow { get { return new Bitmap(24, 24); } }
		internal static Bitmap arrow_right { get { return new Bitmap(34, 20); } }

		/// <summary>
		/// This text and the next begin with a line break, so when they are appended after another
		/// message they start on a line of their own.
		/// </summary>
		internal const string CheckConfigurationAlert = "\r\nPlease check the configuration.";
		internal const string ConnStringDefineWarning = "\r\nThe database connection is not defined or does not work. Please define it in the configuration.";
		/// <summary>
		/// This text, DeleteWarning, DirectionChangeWarning and InboundRuleExistenceWarning are
		/// worded as questions with a Yes or No answer.
		/// </summary>
		internal const string ClosingWarning = "The mapping has changed. Do you want to save it?";
		internal const string ConnectionStringValidMessage = "The connection to the database works.";
		internal const string DBStructureNotValid = "Some tables or columns of the rules are not in the database.";
		internal const string DeleteWarning = "Do you want to delete the selected rules?";
		internal const string DirectionChangeWarning = "Do you want to stay and correct them before the direction changes?";
		internal const string EmptyInitCatalogError = "The connection names no database.";
		internal const string FieldInUseError = "This field already has a rule.";
		internal const string InboundRuleExistenceWarning = "The field * already has a rule. Do you want to replace it?";
		internal const string InvalidFileAlert = "The mapping has invalid rules and cannot be saved.";
		internal const string InvalidRules = "Some rules are not valid.";
		internal const string MsgStructureNotValid = "Some fields of the outbound rules are not in the message structure.";
		internal const string MsgStructureNotValidInbound = "Some fields of the inbound rules are not in the message structure.";
		internal const string NotValidResponse = "The response event type is not valid; choose one other than ACK.";
		internal const string RulesNotValid = "The invalid rules are marked red.";
		internal const string StartPointNotDefinedError = "The start point (table and field) of the outbound message is not defined.";
		internal const string StartPointNotValid = "The start point (table and field) is not in the database.";
		internal const string TestSuccessAlert = "The test was successful.";
	}
}
