/*
 * Helpers for license checks: one reads a license request text file, and one turns an expiration
 * date into an expired flag plus a warning built by the days-remaining helper.
 */
using System;
using IHL7;
using System.IO;
using System.Security.Cryptography;
using HL7MSG;
using System.Net.NetworkInformation;
using System.Security.Principal;


namespace HL7MSG
{
    public class EvaluationFunctions
    {
        public static string ReadDSRSVCLicenseRequest(string pathToFolder)
        {
            // Any failure to open or read the file, such as a missing file, is swallowed and the
            // empty string is returned; finally closes the reader whenever it was opened.
            string result = "";
            string fileName = pathToFolder + "\\dsrsvc_license_request.txt";
            StreamReader sr = null;
            try
            {
                sr = new System.IO.StreamReader(fileName);
                result = sr.ReadToEnd();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Check if license is exipirng
        /// </summary>
        public static string CheckExpirationDateForWarning(double RemainedDays)
        {
            string Result = "";
            int VarnigMessageForDays = 30;
            if (RemainedDays < VarnigMessageForDays)
            {
                // Warnings start below 30 remaining days, and the days are floored, so 2.7 gives
                // "in 2 days" and 0.4 gives the "today" text; 30 or more returns the empty string.
                double Days = Math.Floor(RemainedDays);
                if (Days == 0)
                {
                    Result = "Your license will expire today";
                }
                else
                {
                    Result = "Your license will expire in " + Days.ToString() + " days";
                }
            }
            return Result;
        }

        public static bool IsLicenseExpired(DateTime ExprDate, ref string EvalMessage)
        {
            // DateTime.MinValue means no expiry: the method returns false and leaves EvalMessage
            // untouched. A past date sets the expired text and returns true; otherwise EvalMessage
            // is replaced by the warning or by an empty string.
            if (ExprDate > DateTime.MinValue)
            {
                if (ExprDate != DateTime.MinValue)
                {
                    double RemainedDays = (ExprDate - DateTime.Now).TotalDays;
                    if ((ExprDate - DateTime.Now).TotalDays < 0)
                    {
                        EvalMessage = "Your license has expired!";
                        return true;
                    }
                    else
                    {
                        EvalMessage = CheckExpirationDateForWarning(RemainedDays);
                    }
                }
            }
            return false;
        }
        
    }

}
