/*
 * Holds one row of column values and turns incoming field values into SQL-ready strings. The
 * SetFieldValue overloads find a column by name case-insensitively, optionally convert the value
 * from XML form, reformat date columns for the rule direction, and store through either the
 * formatting inbound setter or the raw ColumnValue. InsertRow then hands the column schemas and
 * their formatted values to DBService.InsertRow, and SetNewIdentity writes a returned key back
 * into the identity column.
 */
using System;
using System.Collections.Generic;
using DAL;


namespace HL7MAPPING
{
    //===========
    public class ProceedTableRow
    {
        private List<ProceedTableColumn> _proceededClmns;
        public bool HasIdentity
        {
            get
            {
                // Scans the columns on every read and is true as soon as one is flagged as
                // identity.
                foreach (ProceedTableColumn p in _proceededClmns)
                    if (p.ColumnInfo.IsIdentity)
                        return true;
                return false;
            }
        }

        public List<ProceedTableColumn> ProceededColumns
        {
            get { return _proceededClmns; }
        }

        //-------
        public ProceedTableRow(List<TableColumn> Clmns)
        {
            _proceededClmns = new List<ProceedTableColumn>();
            foreach (TableColumn C in Clmns)
            {
                _proceededClmns.Add(new ProceedTableColumn(C));
            }
        }

        //-------
        public ProceedTableColumn FindColumnByName(string FieldName)
        {
            // Names compare case-insensitively through ToUpper; with duplicate names only the
            // first column is found, and null is returned when none match.
            foreach (ProceedTableColumn p in _proceededClmns)
                if (p.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                    return p;
            return null;
        }

        //-------
        public object InsertRow(string TableName, ref string SQLStr)
        {
            List<TableColumn> ClmnsVls = new List<TableColumn>();
            List<string> Vls = new List<string>();

            // Schemas and formatted values are built as parallel lists in the same order, so index
            // i of one list belongs to index i of the other.
            for (int i = 0; i < _proceededClmns.Count; i++)
            {
                ClmnsVls.Add(_proceededClmns[i].ColumnInfo);
                Vls.Add(_proceededClmns[i].ColumnValueForInboundMessage);
            }
            // SQLStr is passed by reference, so the caller gets back whatever DBService writes
            // there along with the returned object.
            return DBService.InsertRow(TableName, HasIdentity, ClmnsVls, Vls, ref SQLStr);
        }

        //-------
        public void SetNewIdentity(string newId)
        {
            // Only the first identity column is set, through the inbound setter, so its column
            // type decides whether the value is quoted.
            foreach (ProceedTableColumn p in _proceededClmns)
                if (p.ColumnInfo.IsIdentity)
                {
                    p.ColumnValueForInboundMessage = newId;
                    return;
                }
        }

        //-------
        public string GetFieldValue(string FieldName)
        {
            foreach (ProceedTableColumn p in _proceededClmns)
                if (p.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                    return p.ColumnValue;
            // Returns the string as stored, including any quotes the inbound setter added, and an
            // empty string when the column is missing.
            return "";
        }

        //-------
        public void SetFieldValue(string FieldName, string FieldValue)
        {
            foreach (ProceedTableColumn p in _proceededClmns)
                if (p.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                {
                    // Always converts from XML and uses the inbound setter, unlike the
                    // direction-aware overload below; an unknown name is ignored.
                    p.ColumnValueForInboundMessage = MessageExecutor.ConvertFromXMLFormat(FieldValue);
                    return;
                }
        }


        //-------
        public void SetFieldValue(string FieldName, string FieldValue, RulesDirection dir, bool DayBeforeMonth, bool ConvertXML = true)
        {
            foreach (ProceedTableColumn p in _proceededClmns)
                if (p.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                {
                    string newStr = "";
                    // Passing ConvertXML as false skips the XML conversion and keeps the value as
                    // given.
                    if (ConvertXML) newStr = MessageExecutor.ConvertFromXMLFormat(FieldValue);
                    else newStr = FieldValue;
                    // The type name is lowercased before matching, so only date-like columns are
                    // reformatted here whatever their case.
                    switch (p.ColumnInfo.ColumnType.ToLower())
                    {
                        case "datetime":
                        case "smalldatetime":
                        case "date":
                            if (dir == RulesDirection.Inbound) newStr = FormatInboundDate(newStr);
                            else newStr = FormatOutboundDate(newStr, DayBeforeMonth, p.ColumnInfo.ColumnType.ToLower());
                            break;
                    }
                    // Inbound values go through the type-formatting setter, while outbound values
                    // are stored raw in ColumnValue.
                    if (dir == RulesDirection.Inbound) p.ColumnValueForInboundMessage = newStr;
                    else p.ColumnValue = newStr;
                    return;
                }
        }

        //-------
        public void SetFieldValue(string FieldName, byte[] FieldValue)
        {
            foreach (ProceedTableColumn p in _proceededClmns)
                if (p.ColumnInfo.ColumnName.ToUpper() == FieldName.ToUpper())
                {
                    // Bytes are stored as Base64 text through the inbound setter, so binary, image
                    // and varbinary columns keep it unquoted and text columns get it quoted.
                    p.ColumnValueForInboundMessage = Convert.ToBase64String(FieldValue);
                    return;
                }

        }

        //-------
        private string FormatInboundDate(string MsgDate)
        {
            // Null or empty input gives an empty string rather than a date.
            if (MsgDate == null || MsgDate == "")
                return "";

            try
            {
                // The strict yyyyMMdd form is tried first: 20240315 yields day 15, month 3 and
                // year 2024, with hour and minute 0. Any parse failure is swallowed and the looser
                // handling below runs.
                DateTime dt = DateTime.ParseExact(MsgDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                return DBService.BuildDateToSQLFromValues(dt.Day.ToString(), dt.Month.ToString(), dt.Year.ToString(), dt.Hour.ToString(), dt.Minute.ToString(), "");
            }
            catch
            {
            }

            long lngValue = 0;
            // A value made only of digits that equals zero, such as 00000000, counts as no date.
            if (long.TryParse(MsgDate, out lngValue))
            {
                if (lngValue == 0)
                {
                    return "";
                }
            }

            // Find date/time data in format yyyyMMdd[HH][mm[ss]]
            string res = "";

            // Dashes, spaces and colons are removed, so 2024-03-15 12:30 becomes 202403151230
            // before the length checks.
            MsgDate = MsgDate.Replace("-", "");
            MsgDate = MsgDate.Replace(" ", "");
            MsgDate = MsgDate.Replace(":", "");
            if (MsgDate.Length <= 8)
            {
                // A year alone gets its first month, a month its first day, and a single-digit day
                // its zero.
                if (MsgDate.Length == 4)
                {
                    MsgDate += "01";
                }
                if (MsgDate.Length == 6)
                {
                    MsgDate += "01";
                }
                else if (MsgDate.Length == 7)
                {
                    MsgDate = MsgDate.Substring(0, 6) + "0" + MsgDate.Substring(6, 1);
                }
                // Eight characters or fewer get 0000 appended for hour and minute; 2024 becomes
                // 202401, then 20240101, and finally 202401010000.
                MsgDate += "0000";
            }
            else if (MsgDate.Length == 9)
            {
                MsgDate = MsgDate.Substring(0, 6) + "0" + MsgDate.Substring(6, 3) + "00";
            }
            else if (MsgDate.Length == 10)
            {
                // Ten characters already carry an hour, so 2024031512 gains 00 for the minutes.
                MsgDate += "00";
            }
            else if (MsgDate.Length == 11)
            {
                // Eleven characters get a zero inserted before the last three digits, so
                // 20240315930 becomes 202403150930, hour 09 and minute 30.
                MsgDate = MsgDate.Substring(0, 8) + "0" + MsgDate.Substring(8, 3);
            }
            else if (MsgDate.Length > 12)
            {
                // Anything past the minutes, such as seconds, is cut off, while exactly twelve
                // characters pass through unchanged.
                MsgDate = MsgDate.Substring(0, 12);
            }
            // Parts are read from the normalised yyyyMMddHHmm string: day at index 6, month at 4,
            // year at 0, hour at 8 and minute at 10, with an empty final argument.
            res = DBService.BuildDateToSQLFromValues(MsgDate.Substring(6, 2), MsgDate.Substring(4, 2), MsgDate.Substring(0, 4), MsgDate.Substring(8, 2), MsgDate.Substring(10, 2), "");
            return res;
        }

        //-------
        private string FormatOutboundDate(string MsgDate, bool DayBeforeMonth, string fType)
        {
            if (MsgDate == "") return "";
            string res = "";

            // Find date/time data in specific format and extract needed segments.
            DateTime FormatedDate = DateTime.MinValue;
            // Parsing uses the current culture, so whether day or month comes first in the input
            // depends on the machine's settings; input that cannot be parsed returns an empty
            // string.
            if (DateTime.TryParse(MsgDate, out FormatedDate))
            {
                // A date column gets yyyyMMdd only, while datetime and smalldatetime also carry
                // the time down to milliseconds, for example 20240315123000.000.
                if (fType == "date")
                {
                    res = FormatedDate.ToString("yyyyMMdd");
                }
                else
                {
                    res = FormatedDate.ToString("yyyyMMddHHmmss.fff");
                }
            }
            return res;
        }

    }
}
