using System.IO;
using common;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        [Theory]
        [InlineData("1.3.0", VersionUpdateChecker.e_update)]
        [InlineData("1.2.111", VersionUpdateChecker.e_noUpdate)]
        [InlineData("1.2.110", VersionUpdateChecker.e_noUpdate)]
        [InlineData("1.two.3", VersionUpdateChecker.e_noUpdate)]
        [InlineData("", VersionUpdateChecker.e_error)]
        public void CheckForUpdateComparesTheServerVersionWithTheInstalledOne(string served, int expected)
        {
            using (VersionServer server = new VersionServer(served))
            {
                Assert.Equal(expected, VersionUpdateChecker.checkForUpdate(server.Url));
            }
        }

        [Fact]
        public void CheckForUpdateWithoutAServerIsAnError()
        {
            string url;
            using (VersionServer server = new VersionServer("1.3.0")) url = server.Url;
            Assert.Equal(VersionUpdateChecker.e_error, VersionUpdateChecker.checkForUpdate(url));
        }

        [Fact]
        public void AScheduledCheckIsDueOnlyOnceItsTimeHasPassed()
        {
            VersionUpdateChecker.scheduleNextCheck(VersionUpdateChecker.c_nextCheckOnUpdate);
            Assert.False(VersionUpdateChecker.checkScheduledUpdate());
            VersionUpdateChecker.scheduleNextCheck(-1);
            Assert.True(VersionUpdateChecker.checkScheduledUpdate());
        }

        [Fact]
        public void AUserActivationKeyMustHaveTheFormAndIsKeptInTheKeyFile()
        {
            string keyFile = Path.Combine(GeneralData.m_installDirectory, "user_act_key.txt");
            File.Delete(keyFile);
            LicenseCheck license = new LicenseCheck(new LicenseGeneralInfo("", 1), true);

            Assert.False(license.setUserActivationKey("1234-5678"));
            Assert.False(license.setUserActivationKey("-234-5678-9abc-def0-1234"));
            Assert.False(license.setUserActivationKey("12345-678-9abc-def0-1234"));
            Assert.False(File.Exists(keyFile));

            Assert.True(license.setUserActivationKey("1234-5678-9abc-def0-1234"));
            Assert.Equal("1234-5678-9abc-def0-1234", license.getUserActivationKey());
            Assert.Equal("1234-5678-9abc-def0-1234", File.ReadAllText(keyFile).Trim());

            File.Delete(keyFile);
            Assert.True(new LicenseCheck(new LicenseGeneralInfo("", 1), false).setUserActivationKey("abcd-5678-9abc-def0-1234"));
            Assert.False(File.Exists(keyFile));
        }

        [Fact]
        public void TheLicenceIsDisabledBeforeInit()
        {
            LicenseCheck license = new LicenseCheck(new LicenseGeneralInfo("", 1), true);
            Assert.Equal(LicensedProgram.LICENSE_STATUS.DISABLED, license.getLicenseStatus());
            Assert.Equal(LicensedProgram.LICENSE_STATUS.DISABLED, license.activateLicense());
        }
    }
}
