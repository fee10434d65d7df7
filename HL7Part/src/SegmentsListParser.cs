using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// This Class implements support for segments list file. Each non-empty line that doesn't start with a digit
/// is taken as a segment name.
/// </summary>
public class SegmentsListParser
{
    /// <summary>
    /// The path and the list are static, so every instance shares one list and the last path read
    /// wins for all of them.
    /// </summary>
    private static string _pathToRules;
    private static List<string> _segList = new List<string>();

    /// <summary>
    /// Default constructor
    /// </summary>
    public SegmentsListParser()
    {
    }

    /// <summary>
    /// Secondary constructor, if you need other path to segments list file.
    /// </summary>
    /// <param name="PathToRules"></param>
    public SegmentsListParser(string PathToRules)
    {
        // A path equal to the current one does not re-read the file; use Reload to pick up
        // changes.
        if (_pathToRules != PathToRules)
        {
            _pathToRules = PathToRules;
            if (File.Exists(_pathToRules)) //The list is read again only when the path changes
            {
                ReadSegments();
            }
            else //A new path without a file leaves no list of the old one
            {
                _segList.Clear();
            }
        }
    }

    public void Reload()
    {
        ReadSegments();           
    }
    /// <summary>
    /// Method validates if segment is included in the list.
    /// </summary>
    /// <param name="SegName"></param>
    /// <returns>true if included</returns>
    public bool IsSegmentInList(string SegName)
    {
        foreach (string s in _segList)
        {
            // Matching is exact and case-sensitive against the trimmed names from the file.
            if (s == SegName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Method reads segment list.
    /// </summary>
    private void ReadSegments()
    {
        // The list is cleared before reading, so a missing or unreadable file leaves it empty
        // rather than keeping the old entries.
        _segList.Clear();
        StreamReader sr = null;
        int i = 0;
        try
        {
            sr = new StreamReader(_pathToRules);
            string str = sr.ReadLine();
            
            while (str != null)
            {
                //Skip empty string
                if (str.Trim() == "")
                {
                    str = sr.ReadLine();
                    continue;
                }
                else //Parse segment name
                {
                    // Lines starting with a digit are skipped; a line with leading spaces is still
                    // kept, because only the first raw character is tested.
                    if (!Int32.TryParse(str.Substring(0,1), out i))//if 1st letter is not an integer (converted without exception)
                    {
                        _segList.Add(str.Trim());
                    }
                    str = sr.ReadLine();
                    continue;
                }
            }
        }
        catch (Exception) {/* Just continue */}
        finally
        {
            if (sr != null) sr.Close();
        }
    }
}
