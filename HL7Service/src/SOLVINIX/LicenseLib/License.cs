/*
 * Keeps a machine-bound license in a ".Lic" file beside the executable. The constructor reads it:
 * line one is "SN=…,EMAIL=…,REGCODE=<hex>", where REGCODE decodes to product and machine fields
 * plus an optional expiry, and an optional line two holds the activation code. EncodeCSV(serial,
 * email) builds and saves line one. Activate checks a code against a SHA-1 digest of product,
 * serial, email, machine data and expiry, and saves it if it matches. Check repeats that
 * comparison for the stored code and also rejects an expiry that has passed.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace SOLVINIX.LicenseLib
{
    /// <summary>
    /// In this class Activate returns only ACTIVATED or INVALID_SERIAL; no other value is produced
    /// here.
    /// </summary>
    public enum ACTIVATION_ERROR_CODES
    {
        ACTIVATED,
        SERIAL_NOT_RECOGNISED,
        TRIAL_LICENSE_BUY,
        EXPIRED_LICENSE_BUY,
        TOO_MANY_VALIDATIONS,
        INVALID_SERIAL,
        NEED_MANUAL_VALIDATION,
        RUN_COUNT_INCREMENTED,
        RUN_COUNT_NOT_INCREMENTED,
    };
    public enum LICENSE_TYPE
    {
        /// <summary>
        /// Numbered from 100, so the values run 100 to 105, while TRIAL_TYPE starts at 200.
        /// </summary>
        LICENSE_TYPE_PERMANENT = 100,
        LICENSE_TYPE_TRIAL,
        LICENSE_TYPE_EXPIRED,
        LICENSE_TYPE_CORRUPTED,
        LICENSE_TYPE_MISSING,
        LICENSE_TYPE_UNKNOWN
    };
    public enum TRIAL_TYPE
    {
        TRIAL_TYPE_TIME = 200,
        TRIAL_TYPE_RUNS
    }

    public enum PathToLicense
    {
        UserData,
        EXEFolder,
        ProgramData
    }

    public sealed class License
    {
        public const string LICENSE_TYPE_ACTIVATED = "ACTIVATED";
        public const string LICENSE_TYPE_TRIAL = "TRIAL";
        public const string LICENSE_TYPE_EXPIRED = "EXPIRED";
        public const string TRIAL_EVALUATE = "EVALUATE";
        public const string TRIAL_ACTIVATE = "ACTIVATE";
        public const string DAYS_REMAINING = "You may continue to evaluate this software without activation. Your evaluation period will continue for {0} days.";
        public const string RUNS_REMAINING = "You may continue to evaluate this software without activation. Your evaluation period will continue for {0} runs.";

        string _product = "RZHL7Kit2017";
        string _serial;
        string _email;
        /// <summary>
        /// Machine data is read through WMI once per instance. _nic keeps its literal default
        /// unless a loaded REGCODE supplies a NIC field.
        /// </summary>
        string _harddisk = MachineInfo.GetVolumeSerial("C");
        string _nic = "MACAddress";
        string _processor = MachineInfo.GetCPUId();
        string _csv = null, _ack = null;
        /// <summary>
        /// MinValue means no expiry: HashSN then leaves the date out of the hash (while _hb is
        /// true), and Check skips the date test.
        /// </summary>
        DateTime _expDate = DateTime.MinValue;

        //Machine key and license key so we can send information to the user to validate manually if hardware changes
        public string _PCHash;
        public string _LicHash;

        // test to fix changing hardware (some want to keep this set to false)
        private bool _hb = true;

        /// <summary>
        /// Set by GetReg only from File.Exists, so it stays true even if reading the file then
        /// fails.
        /// </summary>
        public bool LicenseFileExists = false;

        public License()
        {
            GetReg();
        }

        public string SerialNo
        {
            get { return _serial; }
        }

        public string EMailAddress
        {
            get { return _email; }
        }

        public string RegistrationCode
        {
            get { return _csv; }
        }

        public string ActivationCode
        {
            get { return _ack; }
        }

        public DateTime ExpirationDate
        {
            get { return _expDate; }
        }

        /// <summary>
        /// The registry path is never opened; only its last segment names the file. Splitting on
        /// "\" with empty entries removed leaves "HL7KitPro" last, so the file is BaseDirectory +
        /// "HL7KitPro.Lic". The file is overwritten, and any write error is caught, so callers get
        /// no sign that a save failed.
        /// </summary>
        public void SetReg()
        {
            string localDir = "";

            string hkey = @"HKEY_LOCAL_MACHINE\SOFTWARE\SOLVINIX\HL7KitPro\";
            string[] keys = hkey.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);

            localDir = AppDomain.CurrentDomain.BaseDirectory;
            localDir += keys[keys.Length - 1] + ".Lic";

            try
            {
                TextWriter tw = new StreamWriter(localDir);
                tw.WriteLine(_csv);
                if (_ack != null)
                    tw.WriteLine(_ack);
                tw.Close();
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Reads the same file that SetReg writes. Line one goes to _csv and is decoded; line two
        /// goes to _ack only if characters remain. Read or decode errors go to the "RZHL7Pro" event
        /// log and leave whatever fields were already set.
        /// </summary>
        void GetReg()
        {
            string localDir = "";
            string hkey = @"HKEY_LOCAL_MACHINE\SOFTWARE\SOLVINIX\HL7KitPro\";

            string[] keys = hkey.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);

            localDir = AppDomain.CurrentDomain.BaseDirectory + keys[keys.Length - 1];
            localDir += ".Lic";
            if (!File.Exists(localDir))
            {
                LicenseFileExists = false;
                return;
            }
            try
            {
                LicenseFileExists = true;
                TextReader tr = new StreamReader(localDir);
                _csv = tr.ReadLine();
                if (_csv != null)
                    DecodeCSV(_csv);
                if (tr.Peek() != (Int32)(-1))
                    _ack = tr.ReadLine();
                tr.Close();
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("RZHL7Pro", e.Message, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Code layout is HASH[:binaryDate[:A]]. _expDate and _hb are set from the extra parts
        /// before HashSN runs, because both feed the hash. Int64.Parse throws on a non-numeric
        /// second part. The first part is kept as _LicHash and the recomputed hash as _PCHash, even
        /// when the comparison fails. The result is exact string equality with the rebuilt code.
        /// </summary>
        bool ValidateHash(string aHash)
        {
            if (aHash != null)
            {
                char[] seperator = { ':' };
                string[] key = aHash.Split(seperator);
                if (key.Length > 1)
                    _expDate = DateTime.FromBinary(Int64.Parse(key[1]));

                if (key.Length > 2) _hb = false;

                _LicHash = key[0];
                string retHash = "";
                HashSN(ref retHash);
                string[] key2 = retHash.Split(seperator);
                _PCHash = key2[0];
                return retHash == aHash;
            }
            return false;
        }
        void HashSN(ref string aRetHash)
        {
            string hashValue;
            string rgbHash = "";

            // With _hb true and no expiry, the input is product+serial+email+disk+NIC+CPU. An
            // expiry adds its ToBinary value, formatted with the pattern shown.
            string format = _product + _serial + _email + (_hb ? _harddisk + _nic + _processor : "") + (_expDate > DateTime.MinValue ? _expDate.ToBinary().ToString("+{0:X}") : "");



            byte[] rgb = ASCIIEncoding.ASCII.GetBytes(format);
            byte[] hash;
            SHA1Managed sha1 = new SHA1Managed();
            hash = sha1.ComputeHash(rgb);

            for (int i = 0; i < hash.Length; i++)
                rgbHash += String.Format("{0:x2}", hash[i]);

            // Keeps the first 12 of the 40 SHA-1 hex characters, uppercased. With _hb true the
            // result is that hash, plus ":"+binary date when an expiry is set. With _hb false it
            // is always hash+":"+date+":A", even for MinValue.
            hashValue = rgbHash.Substring(0, 12);
            aRetHash = _hb ? hashValue.ToUpper() + (_expDate > DateTime.MinValue ? ":" + _expDate.ToBinary().ToString() : "") : hashValue.ToUpper() + ":" + _expDate.ToBinary().ToString() + ":A";
        }


        /// <summary>
        /// Each field is the text between "KEY=" and the next comma, so SN and EMAIL must each be
        /// followed by a comma and REGCODE must come last. A missing key or comma makes Substring
        /// throw or read the wrong span, and GetReg catches that.
        /// </summary>
        void DecodeCSV(string strCSVin)
        {
            _serial = strCSVin.Substring(strCSVin.IndexOf("SN=") + 3, strCSVin.IndexOf(",", strCSVin.IndexOf("SN=")) - (strCSVin.IndexOf("SN=") + 3));
            _email = strCSVin.Substring(strCSVin.IndexOf("EMAIL=") + 6, strCSVin.IndexOf(",", strCSVin.IndexOf("EMAIL=")) - (strCSVin.IndexOf("EMAIL=") + 6));
            string regCode;
            regCode = strCSVin.Substring(strCSVin.IndexOf("REGCODE=") + 8);
            // Hex pairs become bytes, for example "4142" gives 0x41, 0x42, which decodes as "AB".
            // With an odd length the last character is ignored.
            byte[] b = new byte[regCode.Length / 2];
            for (int hexCounter = 0; hexCounter < regCode.Length - 1; hexCounter += 2)
            {
                b[hexCounter / 2] = Byte.Parse(regCode.Substring(hexCounter, 2),
                                              System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            string decodedStr = new string(ASCIIEncoding.ASCII.GetChars(b));
            /*
             * Product=,HDSN=,NIC=,CPUID=,EXP=..,MSVERIFY=SOLVINIX 
             */

            //Product
            string productName;
            productName = decodedStr.Substring(decodedStr.IndexOf("PRODUCT=") + 8, decodedStr.IndexOf(",", decodedStr.IndexOf("PRODUCT=")) - (decodedStr.IndexOf("PRODUCT=") + 8));

            //HDSN
            string hdsn = decodedStr.Substring(decodedStr.IndexOf("HDSN=") + 5, decodedStr.IndexOf(",", decodedStr.IndexOf("HDSN=")) - (decodedStr.IndexOf("HDSN=") + 5));

            //NIC
            string nic;
            nic = decodedStr.Substring(decodedStr.IndexOf("NIC=") + 4, decodedStr.IndexOf(",", decodedStr.IndexOf("NIC=")) - (decodedStr.IndexOf("NIC=") + 4));
            // The decoded NIC text replaces _nic's default, so HashSN hashes the value carried in
            // the registration code.
            _nic = nic;
            //CPUID
            string cpuid = decodedStr.Substring(decodedStr.IndexOf("CPUID=") + 6, decodedStr.IndexOf(",", decodedStr.IndexOf("CPUID=")) - (decodedStr.IndexOf("CPUID=") + 6));

            string expDate;
            DateTime now = DateTime.Now;

            // EXP is optional and must be followed by a comma. It is parsed with DateTime.TryParse
            // using the current culture; an empty or unparsable value leaves _expDate unchanged.
            // ValidateHash can later overwrite _expDate from the activation code.
            int i = decodedStr.IndexOf("EXP="); // EXP=  allows us to have older licenses without those
            if (i >= 0)
            {
                expDate = decodedStr.Substring(decodedStr.IndexOf("EXP=") + 4, decodedStr.IndexOf(",", decodedStr.IndexOf("EXP=")) - (decodedStr.IndexOf("EXP=") + 4));
                bool success = false;

                if (expDate.Length > 0)
                    success = DateTime.TryParse(expDate, out now);

                if (success)
                {
                    _expDate = now;
                }
            }

            //MSVERIFY
            string msverify = decodedStr.Substring(decodedStr.IndexOf("MSVERIFY=") + 9);
        }
        /// <summary>
        /// Builds the request payload without an EXP field, as uppercase hex of its ASCII bytes.
        /// For example, 'P' (0x50) becomes "50".
        /// </summary>
        string EncodeCSV()
        {
            //Encoding the string "PRODUCT=,HDSN=,NIC=,CPUID=,MSVERIFY=SOLVINIX"
            string encText;
            string encCSV = string.Format("PRODUCT={0},HDSN={1},NIC={2},CPUID={3},MSVERIFY={4}", new object[] { _product, _harddisk, _nic, _processor, "SOLVINIX" });
            byte[] byteCSV = ASCIIEncoding.ASCII.GetBytes(encCSV);
            encText = String.Empty;
            for (int i = 0; i < byteCSV.Length; i++)
                encText += String.Format("{0:x2}", byteCSV[i]);

            return encText.ToUpper();
        }

        #region Public Methods
        /// <summary>
        /// Sets serial and email, which HashSN uses later, then writes the new line one to the
        /// file. If an activation code is already loaded, it is written back as line two.
        /// </summary>
        public string EncodeCSV(string serialNo, string eMailAddr)
        {
            _serial = serialNo;
            _email = eMailAddr;
            _csv = string.Format("SN={0},EMAIL={1},REGCODE={2}", serialNo, eMailAddr, EncodeCSV());
            SetReg();
            return _csv;
        }
        /// <summary>
        /// The code is uppercased only for validation and stored as given. ValidateHash changes
        /// _expDate, _hb and both hash fields even when activation fails.
        /// </summary>
        public ACTIVATION_ERROR_CODES Activate(string phActvnCode)
        {
            if (ValidateHash(phActvnCode.ToUpper()))
            {
                _ack = phActvnCode;
                SetReg();
                return ACTIVATION_ERROR_CODES.ACTIVATED;
            }
            return ACTIVATION_ERROR_CODES.INVALID_SERIAL;
        }

        public bool Check()
        {
            // A null _ack fails. An expiry must be later than the current local time.
            return ValidateHash(_ack) &&
            (_expDate == DateTime.MinValue || _expDate > DateTime.Now);
        }
        #endregion

        #region HASH funcs
        /// <summary>
        /// Builds the product number, then name, then pass if it is exactly five characters or a
        /// fixed word otherwise, then features if positive. When tm &gt; 0, it adds X if tm is
        /// later than the current Unix seconds, else Y, then eight spaces, then tm's low 8 hex
        /// digits with leading zeros turned into spaces. Example: tm=0x1234 gives "00001234" and
        /// then "    1234".
        /// </summary>
        private static string CreateKeyPrefix(int product, string name, int features, long tm, string pass="")
        {
            //EN Encode the text
            string ret = product.ToString() + name + (pass.Length==5 ? pass : "Android");

            if (features > 0)
                ret = ret + features.ToString();

            if (tm > 0)
            {
                long unixTime = Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);

                if (tm > unixTime) ret = ret + "X";  // Not Expired
                else ret = ret + "Y";  // Expired

                ret = ret + "        ";
                ret = ret + Regex.Replace(tm.ToString("x16").Substring(8, 8), @"\b0+", m => "".PadLeft(m.Value.Length, ' '));
            }
            return ret;
        }

        /// <summary>
        /// Removes CRLF and LF first, so line-ending differences do not change the result. Returns
        /// the MD5 of the UTF-8 bytes as 32 lowercase hex characters.
        /// </summary>
        private static string HashKey(string text)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                md5Hash.Initialize();

                byte[] hashbytes = md5Hash.ComputeHash(UTF8Encoding.UTF8.GetBytes(text.Replace("\r\n", "").Replace("\n", "")));
                var sb = new StringBuilder();

                for (int i = 0; i < hashbytes.Length; i++)
                {
                    sb.Append(hashbytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
        #endregion
    }//End of Class
}
