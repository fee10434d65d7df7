using System;
using System.IO;
using System.Windows.Forms;
using SOLVINIX.LicenseLib;
using Xunit;

namespace HL7Engine.Tests
{
    // The licence file is read and written at BaseDirectory + "HL7KitPro.Lic" (the test host's
    // BaseDirectory has no trailing slash), so tests that write it run one at a time and remove it.
    [Collection("Licence file")]
    public class LicenceTests : IDisposable
    {
        static readonly string LicenceFile = AppDomain.CurrentDomain.BaseDirectory + "HL7KitPro.Lic";

        public LicenceTests() { File.Delete(LicenceFile); }
        public void Dispose() { File.Delete(LicenceFile); }

        [Fact]
        public void RegisterWrongActivationCodeLeavesWasActivatedFalse()
        {
            var register = new Register(new License(), "Your license has expired!");
            string status = null, code = null;
            register.Shown += (s, e) =>
            {
                EditorTests.Named<TextBox>(register, "txtSerialNo").Text = "SN-1";
                EditorTests.Named<TextBox>(register, "txtEMail").Text = "user@example.org";
                EditorTests.Named<Button>(register, "btnRegistrationCode").PerformClick();
                code = EditorTests.Named<TextBox>(register, "txtRegistrationCode").Text;
                EditorTests.Named<TextBox>(register, "txtActivationCode").Text = "0123456789AB";
                EditorTests.Named<Button>(register, "btnActivate").PerformClick();
                status = EditorTests.Named<Label>(register, "lblStatus").Text;
                register.Close();
            };
            register.ShowDialog();
            Assert.StartsWith("SN=SN-1,EMAIL=user@example.org,REGCODE=", code);
            Assert.Equal("Activation failed: INVALID_SERIAL", status);
            Assert.False(register.WasActivated);
            Assert.False(register.WasEvaluated);
            Assert.Equal("Your license has expired!", EditorTests.Named<Label>(register, "lblEvalMessage").Text);
            // the licence file now holds the registration, and the check still refuses
            var reread = new License();
            Assert.True(reread.LicenseFileExists);
            Assert.Equal("SN-1", reread.SerialNo);
            Assert.False(reread.Check());
        }
    }
}
