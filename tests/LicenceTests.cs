using System;
using System.IO;
using System.Linq;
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
        public void WithoutLicenceFileTheCheckRefuses()
        {
            var license = new License();
            Assert.False(license.LicenseFileExists);
            Assert.False(license.Check());
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void RegisterEvaluateSetsWasEvaluated()
        {
            var register = new Register(new License(), "NotRelevant");
            register.Shown += (s, e) => Find<Button>(register, "btnEvaluate").PerformClick();
            register.ShowDialog();
            Assert.True(register.WasEvaluated);
            Assert.False(register.WasActivated);
            Assert.Equal("", Find<Label>(register, "lblEvalMessage").Text);
        }

        [Fact]
        public void RegisterWrongActivationCodeLeavesWasActivatedFalse()
        {
            var register = new Register(new License(), "Your license has expired!");
            string status = null, code = null;
            register.Shown += (s, e) =>
            {
                Find<TextBox>(register, "txtSerialNo").Text = "SN-1";
                Find<TextBox>(register, "txtEMail").Text = "user@example.org";
                Find<Button>(register, "btnRegistrationCode").PerformClick();
                code = Find<TextBox>(register, "txtRegistrationCode").Text;
                Find<TextBox>(register, "txtActivationCode").Text = "0123456789AB";
                Find<Button>(register, "btnActivate").PerformClick();
                status = Find<Label>(register, "lblStatus").Text;
                register.Close();
            };
            register.ShowDialog();
            Assert.StartsWith("SN=SN-1,EMAIL=user@example.org,REGCODE=", code);
            Assert.Equal("Activation failed: INVALID_SERIAL", status);
            Assert.False(register.WasActivated);
            Assert.False(register.WasEvaluated);
            Assert.Equal("Your license has expired!", Find<Label>(register, "lblEvalMessage").Text);
            // the licence file now holds the registration, and the check still refuses
            var reread = new License();
            Assert.True(reread.LicenseFileExists);
            Assert.Equal("SN-1", reread.SerialNo);
            Assert.False(reread.Check());
        }
    }
}
