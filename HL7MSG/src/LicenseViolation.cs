/*
 * Exception that the inbound worker loop catches in order to stop the inbound thread.
 */
using System;

namespace HL7MSG
{
    public class LicenseViolation : System.Exception
    {
        public LicenseViolation(string message)
            : base(message)
        { }
    }
}
