/*
 * Holds one outbound queue row in plain get and set properties. Rows sort by application name,
 * then by creation date, so a sorted list keeps each application's rows together, oldest first.
 * Two enums give backend-specific names to the same MessageStatus numbers.
 */
using System;
using IHL7;

namespace DAL
{
    /// <summary>
    /// One row of the queue table (que_* columns): an outbound message waiting to be built from
    /// Start_table.Start_field = Start_value and sent. Sorted by application name, then creation date.
    /// </summary>
    public class QueueRow : IComparable<QueueRow>
    {
        private long _id;
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private MessageStatus _status;
        public MessageStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private DateTime _creation_date;
        public DateTime Creation_date
        {
            get { return _creation_date; }
            set { _creation_date = value; }
        }

        private DateTime _update_date;
        public DateTime Update_date
        {
            get { return _update_date; }
            set { _update_date = value; }
        }

        private string _event_type;
        public string Event_type
        {
            get { return _event_type; }
            set { _event_type = value; }
        }

        private string _start_table;
        public string Start_table
        {
            get { return _start_table; }
            set { _start_table = value; }
        }

        private string _start_field;
        public string Start_field
        {
            get { return _start_field; }
            set { _start_field = value; }
        }

        /// <summary>
        /// A long, so the start value can only hold an integer key.
        /// </summary>
        private long _start_value;
        public long Start_value
        {
            get { return _start_value; }
            set { _start_value = value; }
        }

        private string _data_type;
        public string Data_type
        {
            get { return _data_type; }
            set { _data_type = value; }
        }

        private int _retry_count;
        public int Retry_count
        {
            get { return _retry_count; }
            set { _retry_count = value; }
        }

        private int _last_error_code;
        public int Last_error_code
        {
            get { return _last_error_code; }
            set { _last_error_code = value; }
        }

        private string _last_error_message;
        public string Last_error_message
        {
            get { return _last_error_message; }
            set { _last_error_message = value; }
        }

        private string _application_name;
        public string Application_name
        {
            get { return _application_name; }
            set { _application_name = value; }
        }

        private string _application_facility;
        public string Application_facility
        {
            get { return _application_facility; }
            set { _application_facility = value; }
        }

        /// <summary>
        /// The ordinal comparison is case-sensitive: "ACME" sorts before "acme" because 'A' (65) is
        /// less than 'a' (97). string.Compare sorts a null name before any non-null one. Two rows
        /// with the same name and the same Creation_date compare as 0.
        /// </summary>
        public int CompareTo(QueueRow other)
        {
            int res = string.Compare(Application_name, other.Application_name, StringComparison.Ordinal);
            return res != 0 ? res : Creation_date.CompareTo(other.Creation_date);
        }
    }

    /// <summary>Queue status names of the SQL Server backend (values of IHL7.MessageStatus).</summary>
    public static class QueueTable
    {
        /// <summary>
        /// Each member takes its number from MessageStatus, so casting either enum to int gives the
        /// MessageStatus value. Error_General is SendingFailed under another name.
        /// </summary>
        public enum Status
        {
            Waiting = (int)MessageStatus.Waiting,
            Error_General = (int)MessageStatus.SendingFailed
        }
    }

    /// <summary>Queue status names of the MySQL backend (values of IHL7.MessageStatus).</summary>
    public enum QueueStatus
    {
        /// <summary>
        /// The same two MessageStatus values as QueueTable.Status, so a status cast through int
        /// keeps its meaning between the two enums.
        /// </summary>
        Initial = (int)MessageStatus.Waiting,
        ErrorRetry = (int)MessageStatus.SendingFailed
    }
}
