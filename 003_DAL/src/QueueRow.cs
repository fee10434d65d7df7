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
        public long Id { get; set; }
        public MessageStatus Status { get; set; }
        public DateTime Creation_date { get; set; }
        public DateTime Update_date { get; set; }
        public string Event_type { get; set; }
        public string Start_table { get; set; }
        public string Start_field { get; set; }
        public long Start_value { get; set; }
        public string Data_type { get; set; }
        public int Retry_count { get; set; }
        public int Last_error_code { get; set; }
        public string Last_error_message { get; set; }
        public string Application_name { get; set; }
        public string Application_facility { get; set; }

        public int CompareTo(QueueRow other)
        {
            int res = string.Compare(Application_name, other.Application_name, StringComparison.Ordinal);
            return res != 0 ? res : Creation_date.CompareTo(other.Creation_date);
        }
    }

    /// <summary>Queue status names of the SQL Server backend (values of IHL7.MessageStatus).</summary>
    public static class QueueTable
    {
        public enum Status
        {
            Waiting = (int)MessageStatus.Waiting,
            Error_General = (int)MessageStatus.SendingFailed
        }
    }

    /// <summary>Queue status names of the MySQL backend (values of IHL7.MessageStatus).</summary>
    public enum QueueStatus
    {
        Initial = (int)MessageStatus.Waiting,
        ErrorRetry = (int)MessageStatus.SendingFailed
    }
}
