/*
 * Reads a text list of message names, one per line, where the name is the text before the first
 * separator. ParseMessagesList must be called before the lists hold anything. It clears both
 * lists, skips blank lines and adds each name to the full list; names starting with "ACK" in any
 * case also go to the ACK list. On failure the error text is put into the name list and false is
 * returned.
 */
using System;
using System.IO;
using System.Collections;

/// <summary>
/// Summary description for MessagesListParser.
/// </summary>
public class MessagesListParser
{
    private string _pathToList; 
    private ArrayList _msgNames;
    private ArrayList _ACKmsgNames;

    public ArrayList MsgNames //All message names; holds the error text if the list can't be read.
    {
        get { return _msgNames; }
    }

    public ArrayList ACKMsgNames //all ACK messages
    {
        get { return _ACKmsgNames; }
    }
    
    /// <summary>
    /// The path stays null here; File.Exists returns false for null, so ParseMessagesList takes the
    /// missing-file branch.
    /// </summary>
    public MessagesListParser()
    {
        _msgNames = new ArrayList();
        _ACKmsgNames = new ArrayList();
    }

    public MessagesListParser(String PathToList)
    {
        _pathToList = PathToList;
        _msgNames = new ArrayList();
        _ACKmsgNames = new ArrayList();
    }

    /// <summary>
    /// The new list holds the same strings, so a caller may change it without altering the parsed
    /// names.
    /// </summary>
    public ArrayList GetCopyOfTypes()
    {
        ArrayList outList = new ArrayList();
        foreach (string message in _msgNames)
        {
            outList.Add(message);
        }
        return outList;
    }

    public bool ParseMessagesList()
    {
        bool parsed = true;
        _msgNames.Clear();
        _ACKmsgNames.Clear();
        if (!File.Exists(_pathToList))
        {
            // The error text becomes the only entry in MsgNames, so callers must check the return
            // value before using the names.
            _msgNames.Add("File " + _pathToList + " doesn't exist!");
            parsed = false;
        }
        else
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(_pathToList);
                string str = sr.ReadLine();
                while (str != null)
                {
                    //Skip empty strings
                    if (str.Trim() == "")
                    {
                        str = sr.ReadLine();
                        continue;
                    }
                    else //Parse message name
                    {
                            ParseMessageLine(str);
                            str = sr.ReadLine();
                            continue;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error goes in at index 0, ahead of any names read before the failure.
                _msgNames.Insert(0, ex.Message);
                parsed = false;
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }
        return parsed;
    }

    /// <summary>
    /// Parse message type, which is the text before the first separator.
    /// </summary>
    /// <param name="line"></param>
    private void ParseMessageLine(String line)
    {
        string MsgName = "";

        int indOfSepar = GetSeparatorPosition(line);

        // A line with no separator adds nothing. Example: "ADT_A01:text" gives "ADT_A01", while
        // ":x" gives an empty name, which is still added.
        if (indOfSepar >= 0)
        {
            MsgName = line.Substring(0, indOfSepar);
            _msgNames.Add(MsgName); //map with all messages

            // Example: "ack" and "ACK_A01" both join the ACK list, but "AC" is too short and is
            // skipped.
            if ((MsgName.Length >= 3) && (MsgName.Substring(0, 3).ToUpper() == "ACK"))
            {
                _ACKmsgNames.Add(MsgName);
            }
        }
    }

    private int GetSeparatorPosition(String MsgLine)
    {
        // A colon anywhere wins over a semicolon. Example: "A;B:C" splits at index 3 and gives
        // "A;B".
        int pos = MsgLine.IndexOf(":");
        if (pos < 0) pos = MsgLine.IndexOf(";");
        return pos;
    }

    /// <summary>
    /// Method validates if message is included in the list.
    /// </summary>
    /// <param name="MsgName"></param>
    /// <returns>true if included</returns>
    public bool IsMessageInList(string MsgName)
    {
        // Any name containing "ACK" in any case is accepted without the list, for example "xack".
        // Other names need an exact, case-sensitive match.
        if (MsgName.ToUpper().Contains("ACK")) return true;
        
        foreach (string s in _msgNames)
        {
            if (s == MsgName)
            {
                return true;
            }
        }

        return false;
    }
}
