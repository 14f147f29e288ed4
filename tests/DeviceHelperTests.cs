/*
 * xUnit checks that the drive wrappers fail without a drive and leave the caller's buffer alone.
 * They also check that translations follow the Language line of the settings.ini shipped beside
 * the tests, which is rewritten for the test and restored in finally.
 */
using System;
using System.IO;
using Xunit;

namespace zalvoRio.Tests
{
    public class DeviceHelperTests
    {
        [Fact]
        public void DriveCallsWithoutADriveReportFailure()
        {
            DeviceHelper.currentLetter = null;
            byte[] data = { 0xAB, 0xCD };

            Assert.False(DeviceHelper.readHidden(DeviceHelper.currentLetter, ref data, true));
            // Unchanged because the null letter makes the DriveInfo constructor throw before any
            // command runs.
            Assert.Equal(new byte[] { 0xAB, 0xCD }, data);
            Assert.False(DeviceHelper.writeHidden(DeviceHelper.currentLetter, data, true));
            Assert.Equal(0, DeviceHelper.getCapacity(DeviceHelper.currentLetter));

            AppleLogin.hiddenData = new byte[4096];
            Assert.True(AppleLogin.checkedTrustEnable());
        }

        [Fact]
        public void TranslationsFollowTheLanguageSetting()
        {
            string settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini");
            string shipped = File.ReadAllText(settings);
            try
            {
                Assert.Equal("Read Only", DeviceHelper.gettranslations("Label_readonly"));
                // Relies on the shipped file containing exactly "Language=en"; otherwise nothing
                // is replaced and the next assertion fails.
                File.WriteAllText(settings, shipped.Replace("Language=en", "Language=zh-TW"));
                Assert.Equal("唯讀", DeviceHelper.gettranslations("Label_readonly"));
                Assert.Equal("Label_unknown", DeviceHelper.gettranslations("Label_unknown"));
            }
            finally
            {
                File.WriteAllText(settings, shipped);
            }
            // A settings file that does not exist falls back to "en".
            Assert.Equal("en", DeviceHelper.GetLanguageFromSettings("missing.ini"));
        }
    }
}
