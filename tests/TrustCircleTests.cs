using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zalvoRio.Tests
{
    // AppleLogin works on AppleLogin.hiddenData; a function that writes hands that array to the
    // drive and drops it, so each test keeps the image it set and sets it again where needed.
    public class TrustCircleTests : IDisposable
    {
        private const string LoginID = "001234.0a1b2c3d4e5f60718293a4b5c6d7e8f9.0123";

        /// <summary>
        /// Byte 30 holds the seat count. A seat index must be below it, so three seats allow
        /// indexes 0 to 2.
        /// </summary>
        private static byte[] NewArea(int seats)
        {
            byte[] area = new byte[4096];
            area[30] = (byte)seats;
            area[31] = 128;
            AppleLogin.hiddenData = area;
            return area;
        }

        private static byte[] EditedID(string userID)
        {
            byte[] id;
            Assert.True(AppleLogin.GetEditedAppleIDWithID(userID, out id, AppleLogin.AppleIDLen));
            return id;
        }

        private static bool Zero(byte[] area, int offset, int length)
        {
            return area.Skip(offset).Take(length).All(b => b == 0);
        }

        /// <summary>
        /// Static state is shared across tests, which is why parallel runs are off; each test
        /// starts from a blank 4096-byte area and no password.
        /// </summary>
        public void Dispose()
        {
            AppleLogin.hiddenData = new byte[4096];
            DeviceHelper.currentPassword = null;
        }

        [Fact]
        public void MemberWrittenToASeatIsReadBackAndFound()
        {
            byte[] area = NewArea(3);
            byte[] appleID = EditedID(LoginID);
            Assert.False(AppleLogin.HasOwnerSet());
            Assert.Equal(0, AppleLogin.NextAvailableSpotForPasswordProtect());

            // Writing flag 1 into seat 0 sets the owner and moves the next free spot from 0 to 1.
            Assert.True(AppleLogin.WriteAppleLoginID(appleID, "Owner", 1, 0));

            Assert.True(AppleLogin.HasOwnerSet());
            Assert.Equal(1, AppleLogin.NextAvailableSpotForPasswordProtect());
            byte[] userID = new byte[32];
            byte[] userName = new byte[17];
            int flag = 0;
            // The name buffer is 17 bytes but only the first 16 are compared, with trailing zeros
            // trimmed.
            Assert.True(AppleLogin.GetUserID(ref userID, ref userName, ref flag, 0, ref AppleLogin.currentTrustData, false));
            Assert.Equal(appleID, userID);
            Assert.Equal("Owner", Encoding.UTF8.GetString(userName, 0, 16).TrimEnd('\0'));
            Assert.Equal(1, flag);

            AppleLogin.editedAppleid = appleID;
            // The lookup returns the matching seat index, or -1 when no seat holds that ID.
            Assert.Equal(0, AppleLogin.FindAuthorizedWithAppleLoginID(false));
            // Swapping digits yields a different edited ID, which must not match the owner.
            AppleLogin.editedAppleid = EditedID(LoginID.Replace('1', '9'));
            Assert.Equal(-1, AppleLogin.FindAuthorizedWithAppleLoginID(false));
        }

        [Fact]
        public void ShuffledKeyRestoresAndCarriesItsFlagOnlyBehindTheMarker()
        {
            byte[] name;
            Assert.True(AppleLogin.GetEditedUserNameWithName("Ann", out name, 16));
            byte[] appleID = EditedID(LoginID);
            byte[] key;
            Assert.True(AppleLogin.ShuffleWithName(name, appleID, out key, 7));

            byte[] restoredName = new byte[17];
            byte[] restoredID = new byte[32];
            int flag = 0;
            Assert.True(AppleLogin.RestoreShuffleKey(key, ref restoredName, ref restoredID, ref flag, false));
            Assert.Equal(appleID, restoredID);
            Assert.Equal(name, restoredName.Take(16).ToArray());
            Assert.Equal(7, flag);

            // Clearing byte 45 removes the marker, so the flag restores as 0 while the ID and name
            // still restore.
            key[45] = 0;
            Assert.True(AppleLogin.RestoreShuffleKey(key, ref restoredName, ref restoredID, ref flag, false));
            Assert.Equal(0, flag);
        }

        [Fact]
        public void NamesAndLoginIDsAreCutToTheirFields()
        {
            byte[] name;
            // 14 ASCII bytes plus a 3-byte UTF-8 character would need 17 of the 16 bytes. The
            // character is dropped whole and the rest is zero-padded.
            Assert.True(AppleLogin.GetEditedUserNameWithName("ABCDEFGHIJKLMN中文", out name, 16));
            Assert.Equal(Encoding.UTF8.GetBytes("ABCDEFGHIJKLMN").Concat(new byte[2]), name);
            Assert.False(AppleLogin.GetEditedUserNameWithName("", out name, 16));

            // The first ID is longer than the field, so it comes out cut. The second shows '.' and
            // '-' dropped.
            Assert.Equal(Encoding.UTF8.GetBytes("srqponmlkjihgfedcba9876543210"), EditedID("x.0123456789-abcdefghijklmnopqrs"));
            Assert.Equal(Encoding.UTF8.GetBytes("ab12"), EditedID("a.b-12"));
        }

        [Fact]
        public void RemovingAMemberClearsItsSeatAndPin()
        {
            byte[] area = NewArea(3);
            Assert.True(AppleLogin.WriteAppleLoginID(EditedID(LoginID), "Member", 0, 1));
            // Seat 1's PIN occupies 4 bytes at 64 + 4 × 1. Seat 1 itself is at 128 + 48 × 1, 48
            // bytes long.
            area[64 + 4] = 0x12;

            Assert.True(AppleLogin.removeUserWithIdx(1));
            Assert.True(Zero(area, 128 + 48, 48));
            Assert.True(Zero(area, 64 + 4, 4));

            // The remove call wrote and dropped the array, so it is set again before the next
            // call.
            AppleLogin.hiddenData = area;
            Assert.False(AppleLogin.removeUserWithIdx(3));
        }

        [Fact]
        public void RemovingAllMembersKeepsTheOwnerOnlyWhenAsked()
        {
            byte[] area = NewArea(2);
            Assert.True(AppleLogin.WriteAppleLoginID(EditedID(LoginID), "Owner", 0, 0));
            Assert.True(AppleLogin.WriteAppleLoginID(EditedID(LoginID.Replace('1', '9')), "Member", 0, 1));
            // Bytes outside the seats are filled so the asserts can show that both removals clear
            // 32–37, 48–63 and 64–71.
            area[32] = (byte)'1';
            area[48] = 0xAB;
            area[64] = 0x12;
            area[68] = 0x34;
            byte[] full = (byte[])area.Clone();

            Assert.True(AppleLogin.RemoveAllUsersButOwner());
            // The owner seat at 128–175 survives unchanged, while seat 1 is zeroed.
            Assert.Equal(full.Skip(128).Take(48), area.Skip(128).Take(48));
            Assert.True(Zero(area, 128 + 48, 48));
            Assert.True(Zero(area, 32, 6) && Zero(area, 48, 16) && Zero(area, 64, 8));

            AppleLogin.hiddenData = area = full;
            Assert.True(AppleLogin.RemoveAllUsers());
            Assert.True(Zero(area, 128, 96));
            Assert.True(Zero(area, 32, 6) && Zero(area, 48, 16) && Zero(area, 64, 8));
        }

        [Fact]
        public void DismissingTheTrustCircleNeedsAPassword()
        {
            byte[] area = NewArea(1);
            Assert.True(AppleLogin.WriteAppleLoginID(EditedID(LoginID), "Owner", 0, 0));
            bool? result = null;

            // With no password the callback reports false and the owner seat stays written.
            AppleLogin.DismissTrustCircle(done => result = done);
            Assert.False(result);
            Assert.False(Zero(area, 128, 48));

            DeviceHelper.currentPassword = "secret";
            AppleLogin.DismissTrustCircle(done => result = done);
            Assert.True(result);
            Assert.True(Zero(area, 128, 48));
        }

        [Fact]
        public void PinIsSetVerifiedAndRemoved()
        {
            byte[] area = NewArea(3);
            Assert.True(AppleLogin.SetPin("123456", 2));
            // "123456" is stored two digits per byte at seat 2's PIN slot, 64 + 4 × 2 = 72.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, area.Skip(64 + 8).Take(3));

            AppleLogin.hiddenData = area;
            Assert.True(AppleLogin.VerifyPin("123456", 2));
            Assert.False(AppleLogin.VerifyPin("123465", 2));
            // A PIN is checked only against its own seat, so the right digits on seat 1 fail.
            Assert.False(AppleLogin.VerifyPin("123456", 1));

            Assert.True(AppleLogin.RemovePin(2));
            Assert.False(AppleLogin.VerifyPin("123456", 2));
            // Index 3 is outside the three seats.
            Assert.False(AppleLogin.RemovePin(3));
        }

        [Fact]
        public void PinTrialsCountUpToTheLimitAndReset()
        {
            NewArea(1);
            Assert.Equal(0, AppleLogin.PinCodeTrialCount());
            Assert.True(AppleLogin.AddPinCodeTrialCount());
            Assert.True(AppleLogin.AddPinCodeTrialCount());
            Assert.False(AppleLogin.PinCodeAllowed());
            Assert.True(AppleLogin.AddPinCodeTrialCount());
            Assert.Equal(3, AppleLogin.PinCodeTrialCount());
            Assert.True(AppleLogin.PinCodeAllowed());

            Assert.True(AppleLogin.ResetPinCodeTrialCount());
            Assert.Equal(0, AppleLogin.PinCodeTrialCount());
        }

        [Fact]
        public void InviteCodeIsWrittenReadAndRemoved()
        {
            byte[] code = new byte[6];
            string text = AppleLogin.FillUpCode(ref code);
            // Six digits come back joined by " - ", and the raw code holds the same digits as
            // ASCII.
            Assert.Matches(new Regex(@"^\d - \d - \d - \d - \d - \d$"), text);
            Assert.Equal(Encoding.ASCII.GetString(code), text.Replace(" - ", ""));

            byte[] area = NewArea(1);
            Assert.False(AppleLogin.TrustCircleInvited());
            Assert.True(AppleLogin.WriteTrustCircleInvite(code));
            AppleLogin.hiddenData = area;
            byte[] invite = new byte[16];
            Assert.True(AppleLogin.TrustCircleInviteCode(ref invite));
            Assert.Equal(code, invite.Take(6));
            Assert.True(AppleLogin.TrustCircleInvited());

            AppleLogin.removeTrustCircleInvite();
            AppleLogin.hiddenData = area;
            Assert.False(AppleLogin.TrustCircleInvited());
            // An invite code must be 6 bytes. A 5-byte code is refused.
            Assert.False(AppleLogin.WriteTrustCircleInvite(new byte[5]));
        }

        [Fact]
        public void FlagsAreReadFromTheirBits()
        {
            byte[] area = NewArea(1);
            // With the flag bytes all zero, every check reports true.
            Assert.True(AppleLogin.checkedTrustEnable());
            Assert.True(AppleLogin.checkedReadOnlyEnable());
            Assert.True(AppleLogin.checkedBundleStorage());

            area[40] = 0x02;
            area[38] = 0x01;
            Assert.False(AppleLogin.checkedTrustEnable());
            Assert.True(AppleLogin.checkedReadOnlyEnable());
            Assert.False(AppleLogin.checkedBundleStorage());
            area[40] = 0x01;
            Assert.True(AppleLogin.checkedTrustEnable());
            Assert.False(AppleLogin.checkedReadOnlyEnable());
        }

        [Fact]
        public void AndroidLockFlagZeroUnbindsTheCid()
        {
            byte[] area = NewArea(1);
            area[46] = 0x15;
            area[48] = 0x5A;
            Assert.False(AppleLogin.CheckCurrentCID());

            // Flag 0 clears byte 46 and fills the 16 CID bytes at 48 with 0xFF, after which the
            // CID check passes.
            AppleLogin.SetAndroidLockFlag(0x00);
            Assert.Equal(0, area[46]);
            Assert.True(area.Skip(48).Take(16).All(b => b == 0xFF));

            AppleLogin.hiddenData = area;
            Assert.Equal(0, AppleLogin.GetAndroidLockFlag());
            Assert.True(AppleLogin.CheckCurrentCID());
        }

        [Fact]
        public void TrustCircleIsEmptyOnlyWithNoSeatsNoCidAndNoData()
        {
            // The circle counts as empty only with zero seats, zero PIN bytes and zero CID bytes.
            byte[] area = NewArea(0);
            Assert.True(AppleLogin.IsTrustCircleEmpty());
            area[64] = 0x12;
            Assert.False(AppleLogin.IsTrustCircleEmpty());
            area[64] = 0;
            area[48] = 0x5A;
            Assert.False(AppleLogin.IsTrustCircleEmpty());
            area[48] = 0;
            area[30] = 1;
            Assert.False(AppleLogin.IsTrustCircleEmpty());
        }

        [Fact]
        public void HiddenBackupFailsWithoutADrive()
        {
            NewArea(1);
            // Without a drive letter the backup write fails.
            DeviceHelper.currentLetter = null;
            Assert.False(AppleLogin.WriteHiddenBackup(new byte[4096]));
        }
    }
}
