/*
 * Reads and edits a 4096-byte hidden area on the drive chosen by DeviceHelper.currentLetter. The
 * area holds user seats, PIN codes, an invite code, a CID binding and several flag bytes at fixed
 * offsets. Every public method first loads the shared static hiddenData cache through
 * DeviceHelper.readHidden if that cache is still all zero, then reads or changes bytes in it. Some
 * methods, such as SetPin, SetAndroidLockFlag, removeUserWithIdx and WriteTrustCircleInvite, write
 * the cache back with writeHidden and then swap in a fresh zero array, so the next call reloads
 * from the device. Others change only the cache and rely on a later writing call to store their
 * edits. Seats are 48-byte scrambled records that ShuffleWithName builds and RestoreShuffleKey
 * reads back.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace zalvoRio
{
    /// <summary>
    /// All members are static, so hiddenData, currentTrustData and the flag fields form one state
    /// shared by the whole process. Results depend on call order: a writing method empties the
    /// cache, and the next method to run refills it from the device.
    /// </summary>
    class AppleLogin
    {
        /// <summary>
        /// Win32 MessageBox imported from user32.dll with Unicode strings; it returns the code of
        /// the button the user pressed.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int MessageBox(IntPtr hWnd, String text, String caption, uint type);

        /// <summary>
        /// Start of seat 0 in the single-sector layout, where slot i begins at 32 + i*48. It equals
        /// TRUST_CIRCLE_4K_INVITE_CODE_ADDR, and the two remove methods use it as the address where
        /// they zero six invite-code bytes.
        /// </summary>
        public const int PASSWORD_PROTECT_OFFSET = 32;
        /// <summary>
        /// Size of one seat record: a 7-byte, 16-byte, 15-byte and 7-byte segment plus the 3-byte
        /// flag trailer add up to 48 (see ShuffleWithName).
        /// </summary>
        public const int PASSWORD_PROTECT_KEY_LEN = 48;
        /// <summary>
        /// Number of name bytes kept per seat after GetEditedUserNameWithName trims the UTF-8 form
        /// of the name.
        /// </summary>
        public const int PASSWORD_PROTECT_KEY_NAME_LEN = 16;
        /// <summary>
        /// Seat count used by the single-sector loops, and the starting value that the 4K paths
        /// replace with the seat-count byte at offset 30.
        /// </summary>
        public const int PASSWORD_PROTECT_USER_COUNT = 16;
        /// <summary>
        /// Length of the 0x1A, flag, 0xA1 trailer. Subtracting it from 32 gives the 29 ID bytes a
        /// seat record stores when the trailer is present.
        /// </summary>
        public const int TRUST_CIRCLE_INVALID_FLAG_LEN = 3;
        /// <summary>
        /// Added to SECTOR_SIZE - TRUST_CIRCLE_INVITE_LEN, this places the single-sector invite
        /// code at 512 - 16 + 1 = 497.
        /// </summary>
        public const int TRUST_CIRCLE_INVITE_OFFSET = 1;
        /// <summary>
        /// Returns true unconditionally, so every is4K() test in this class takes the hiddenData
        /// branch.
        /// </summary>
        public static bool is4K() { return true; }

        /// <summary>
        /// One sector is 512 bytes; hiddenData and currentTrustData4K span eight sectors, or 4096
        /// bytes.
        /// </summary>
        private const int SECTOR_SIZE = 512;
        private const int TRUST_CIRCLE_INVITE_LEN = 16;
        private const int TRUST_CIRCLE_VERSION_LEN = 16;
        /// <summary>
        /// WriteHiddenBackup subtracts this from the drive capacity to find where the backup copy
        /// goes.
        /// </summary>
        private const int SM3_PRESERVE = 1024;

        private const int TRUST_CIRCLE_4K_SEAT_NUMBER_DEFAULT = 16;
        /// <summary>
        /// Field lengths of the 4K layout. Each matching _ADDR constant below equals the previous
        /// address plus the previous length, e.g. 32 + 6 = 38.
        /// </summary>
        private const int TRUST_CIRCLE_4K_SM3_LEN = 29;
        private const int TRUST_CIRCLE_4K_VERSION_LEN = 1;
        private const int TRUST_CIRCLE_4K_SEAT_NUMBER_LEN = 1;
        private const int TRUST_CIRCLE_4K_SEAT_ZONE_START_LEN = 1;
        private const int TRUST_CIRCLE_4K_INVITE_CODE_LEN = 6;
        private const int TRUST_CIRCLE_4K_PASSWORD_TYPE_LEN = 1;
        private const int TRUST_CIRCLE_4K_BACKUP_IDX_LEN = 1;
        private const int TRUST_CIRCLE_4K_PRESERVE1_LEN = 6;
        private const int TRUST_CIRCLE_4K_ANDROID_LOCK_FLAG_LEN = 1;
        private const int TRUST_CIRCLE_4K_PIN_CODE_MAXED_OUT_LEN = 1;
        private const int TRUST_CIRCLE_4K_CID_UUID_LEN = 16;
        private const int TRUST_CIRCLE_4K_PIN_LEN = 4;

        /// <summary>
        /// Byte offsets into hiddenData: 0 SM3 (29 bytes), 29 version, 30 seat count, 31 seat-zone
        /// start, 32 invite code (6 bytes), 38 password type, 39 backup index, 40 preserve1 (6
        /// bytes; bits 0 and 1 of its first byte are tested as flags), 46 lock flag, 47 PIN trial
        /// counter, 48 CID (16 bytes), and from 64 onward the PINs at 4 bytes per seat.
        /// </summary>
        private const int TRUST_CIRCLE_4K_SM3_ADDR = 0;
        private const int TRUST_CIRCLE_4K_VERSION_ADDR = 29;
        /// <summary>
        /// Seat count is a single byte, so loops that read it run 0 to 255 times.
        /// </summary>
        private const int TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR = 30;
        /// <summary>
        /// Seat-zone start is a single byte, so seat 0 can begin no later than offset 255, and seat
        /// n begins at that value plus n*48.
        /// </summary>
        private const int TRUST_CIRCLE_4K_SEAT_ZONE_START_ADDR = 31;
        private const int TRUST_CIRCLE_4K_INVITE_CODE_ADDR = 32;
        private const int TRUST_CIRCLE_4K_PASSWORD_TYPE_ADDR = 38;
        private const int TRUST_CIRCLE_4K_BACKUP_IDX_ADDR = 39;
        private const int TRUST_CIRCLE_4K_PRESERVE1_ADDR = 40;
        private const int TRUST_CIRCLE_4K_ANDROID_LOCK_FLAG_ADDR = 46;
        private const int TRUST_CIRCLE_4K_PIN_CODE_MAXED_OUT_ADDR = 47;
        private const int TRUST_CIRCLE_4K_CID_UUID_ADDR = 48;
        /// <summary>
        /// PIN of seat n sits at 64 + 4n; with 16 seats the PINs fill bytes 64 to 127.
        /// </summary>
        private const int TRUST_CIRCLE_4K_PIN_ADDR = 64;

        public static bool needToPinCodeCheck = false;
        /// <summary>
        /// -1 means no seat, the same value FindAuthorizedWithAppleLoginID returns when no seat
        /// matches.
        /// </summary>
        public static int currentLoginIdx = -1;
        public static bool PinCodeCorrect = true;

        /// <summary>
        /// 29 = 32 - 3 trailer bytes: the ID length ShuffleWithName stores and RestoreShuffleKey
        /// returns when the trailer is present.
        /// </summary>
        public const int AppleIDLen = 29;
        public static bool isGoogleAuth = false;
        /// <summary>
        /// FindAuthorizedWithAppleLoginID compares this with each restored seat ID using
        /// SequenceEqual, so it must hold exactly the 29 bytes that were stored.
        /// </summary>
        public static byte[] editedAppleid = new byte[AppleIDLen];

        /// <summary>
        /// Source of the single-sector paths, such as the non-4K invite read and the seat reads
        /// HasOwnerSet and FindAuthorizedWithAppleLoginID pass to GetUserID.
        /// </summary>
        public static byte[] currentTrustData = new byte[SECTOR_SIZE]; // single 512B sector
        public static byte[] currentTrustData4K = new byte[SECTOR_SIZE * 8]; // eight 512B sectors
        /// <summary>
        /// Cache of the hidden area. An all-zero 4096-byte array counts as not yet loaded; writing
        /// methods put it back into this state after writeHidden.
        /// </summary>
        public static byte[] hiddenData = new byte[SECTOR_SIZE * 8];

        /// <summary>
        /// Returns true when bit 0 of the password-type byte at offset 38 is clear, and false when
        /// that bit is set or the area can't be read.
        /// </summary>
        public static bool checkedBundleStorage()
        {
            // An all-zero cache is treated as unloaded and read from the device. An area that
            // really is all zero is therefore read again on every call.
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                // A new buffer goes to readHidden by ref, so readHidden can fill it or replace the
                // reference. The checks below cover a read that leaves it null or empty.
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            // Second try: if the first read left the cache null or empty, wait 10 ms and read once
            // more, then give up with false.
            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            // Example: a byte of 0x02 has bit 0 clear and gives true; 0x03 gives false.
            return (hiddenData[TRUST_CIRCLE_4K_PASSWORD_TYPE_ADDR] & 1) == 0x00;
        }

        /// <summary>
        /// Returns true when bit 1 (0x02) of the first preserve1 byte at offset 40 is clear, and
        /// false when it is set or the area can't be read.
        /// </summary>
        public static bool checkedTrustEnable()
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }
            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            // Example: a byte of 0x01 gives true here, while checkedReadOnlyEnable gives false for
            // the same byte.
            return (hiddenData[TRUST_CIRCLE_4K_PRESERVE1_ADDR] & 0x02) == 0x00;
        }

        /// <summary>
        /// Returns true when bit 0 (0x01) of the byte at offset 40 is clear; it shares that byte
        /// with checkedTrustEnable, which tests bit 1.
        /// </summary>
        public static bool checkedReadOnlyEnable()
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            return (hiddenData[TRUST_CIRCLE_4K_PRESERVE1_ADDR] & 0x01) == 0x00;
        }

        /// <summary>
        /// Fetches the 48-byte record of seat idx and unscrambles it through RestoreShuffleKey into
        /// userID, userName and invalidFlag. In the 4K layout the record comes from hiddenData at
        /// seatZone + idx*48; otherwise it comes from buf at 32 + idx*48. Returns false if the area
        /// can't be read, the slot runs past the cache, the slot is all zero (an empty seat), or
        /// the restore fails. userID is replaced with a new array rather than filled.
        /// </summary>
        public static bool GetUserID(ref byte[] userID /* returning value */, ref byte[] userName /* returning value */, ref int invalidFlag /* returning value */, int idx, ref byte[] buf, bool isTrustCircleObsolete)
        {
            byte[] userIDBuf = new byte[PASSWORD_PROTECT_KEY_LEN];
            byte[] fillUpBuf = new byte[PASSWORD_PROTECT_KEY_LEN];

            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return false;
                    }
                }
                // Example: if byte 31 holds 128 and idx is 2, the record is read from bytes 224 to
                // 271.
                int seatZone = (hiddenData[TRUST_CIRCLE_4K_SEAT_ZONE_START_ADDR] & 0xFF);
                int userIDStart = seatZone + idx * PASSWORD_PROTECT_KEY_LEN;
                // A slot that would pass the end of the 4096-byte cache returns false here instead
                // of letting Array.Copy throw.
                if (userIDStart + PASSWORD_PROTECT_KEY_LEN > hiddenData.Length)
                {
                    return false;
                }
                Array.Copy(hiddenData, userIDStart, userIDBuf, 0, PASSWORD_PROTECT_KEY_LEN);
                // An all-zero record is an empty seat; NextAvailableSpotForPasswordProtect uses
                // the same test to find free seats.
                if (fillUpBuf.SequenceEqual(userIDBuf))
                {
                    return false;
                }
            }
            else
            {
                // This path has no range check, so idx must keep 32 + idx*48 + 48 within buf. With
                // a 512-byte sector that allows idx 0 to 9, and Array.Copy throws past that.
                if (buf == null)
                {
                    return false;
                }

                int userIDStart = idx * PASSWORD_PROTECT_KEY_LEN + PASSWORD_PROTECT_OFFSET;
                Array.Copy(buf, userIDStart, userIDBuf, 0, PASSWORD_PROTECT_KEY_LEN);
                if (fillUpBuf.SequenceEqual(userIDBuf))
                {
                    return false;
                }
            }

            // isTrustCircleObsolete picks the layout: false means a 29-byte ID plus the 3-byte
            // trailer, true means a 32-byte ID with no trailer.
            if (!RestoreShuffleKey(userIDBuf, ref userName, ref userID, ref invalidFlag, isTrustCircleObsolete))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always false here, so HasOwnerSet and ShuffleWithName always use the layout with the
        /// trailer.
        /// </summary>
        private static bool IsTrustCircleObsolete()
        {
            return false;
        }

        /// <summary>
        /// Writes six random ASCII digits into code, which needs at least six bytes, and returns
        /// them as a display string.
        /// </summary>
        public static string FillUpCode(ref byte[] code)
        {
            StringBuilder sb = new StringBuilder();
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] one = new byte[1];
                for (int i = 0; i < 6; i++)
                {
                    do
                    {
                        // Rejection sampling: 250 = 25 * 10, so bytes 0 to 249 spread evenly over
                        // the ten digits. Keeping 250 to 255 would make digits 0 to 5 slightly
                        // more likely.
                        random.GetBytes(one);
                    } while (one[0] >= 250);
                    // Example: a draw of 137 gives 137 % 10 = 7, stored as the byte '7' (0x37).
                    code[i] = (byte)(one[0] % 10 + '0');
                    char str = Convert.ToChar(code[i]);
                    // The separator goes only between digits, so codes 4,0,9,1,1,2 produce "4 - 0
                    // - 9 - 1 - 1 - 2".
                    sb.Append(str + ((i != 5) ? " - " : ""));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Passing null makes WriteTrustCircleInvite zero the six invite bytes and store the area.
        /// </summary>
        public static void removeTrustCircleInvite()
        {
            WriteTrustCircleInvite(null);
        }

        /// <summary>
        /// Stores a 6-byte invite code at offset 32 and writes the whole area back; a null code
        /// clears those six bytes instead. A non-null code whose length isn't 6 is rejected before
        /// the device is touched. Returns false when the area can't be read or is4K() is false.
        /// </summary>
        public static bool WriteTrustCircleInvite(byte[] code)
        {
            bool isCancel = false;

            if (code == null)
            {
                isCancel = true;
            }

            if (!isCancel)
            {
                // param check
                if (code == null || code.Length != TRUST_CIRCLE_4K_INVITE_CODE_LEN)
                {
                    return false;
                }
            }

            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return false;
                    }
                }

                // In the cancel case this buffer stays all zero, and copying it is what clears the
                // field.
                byte[] codeBuf = new byte[TRUST_CIRCLE_4K_INVITE_CODE_LEN];

                int inviteStart = TRUST_CIRCLE_4K_INVITE_CODE_ADDR;
                DeviceHelper.writeTextLog("offset is " + inviteStart);

                if (!isCancel)
                {
                    Random random = new Random();
                    for (int i = 0; i < TRUST_CIRCLE_4K_INVITE_CODE_LEN; ++i)
                    {
                        codeBuf[i] = (byte)('0' + random.Next(10));
                    }

                    Array.Copy(code, 0, codeBuf, 0, TRUST_CIRCLE_4K_INVITE_CODE_LEN);
                }

                Array.Copy(codeBuf, 0, hiddenData, inviteStart, TRUST_CIRCLE_4K_INVITE_CODE_LEN);
                // Store the whole cache, then reset it so the next access reloads what the device
                // now holds.
                DeviceHelper.writeHidden(DeviceHelper.currentLetter, hiddenData, true);
                hiddenData = new byte[SECTOR_SIZE * 8];
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the invite code can be read and is not six zero bytes, so it reports
        /// false after removeTrustCircleInvite or after either remove method has run.
        /// </summary>
        public static bool TrustCircleInvited()
        {
            byte[] emptyBuf = new byte[TRUST_CIRCLE_4K_INVITE_CODE_LEN];
            byte[] inviteBuf = new byte[TRUST_CIRCLE_4K_INVITE_CODE_LEN];

            if (!TrustCircleInviteCode(ref inviteBuf) || inviteBuf.SequenceEqual(emptyBuf))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the six invite bytes into inviteBuf, which must hold at least six bytes. A null
        /// or empty buffer returns false; a shorter non-empty one makes the copy throw.
        /// </summary>
        public static bool TrustCircleInviteCode(ref byte[] inviteBuf)
        {
            if (inviteBuf == null || inviteBuf.Length == 0)
            {
                return false;
            }
            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return false;
                    }
                }

                int inviteStart = TRUST_CIRCLE_4K_INVITE_CODE_ADDR;
                Array.Copy(hiddenData, inviteStart, inviteBuf, 0, TRUST_CIRCLE_4K_INVITE_CODE_LEN);
                return true;
            }

            byte[] buf = currentTrustData;
            // 512 - 16 + 1 = 497, so the single-sector path reads bytes 497 to 502 of
            // currentTrustData.
            int offset = (SECTOR_SIZE - TRUST_CIRCLE_INVITE_LEN + TRUST_CIRCLE_INVITE_OFFSET);
            Buffer.BlockCopy(buf, offset, inviteBuf, 0, TRUST_CIRCLE_4K_INVITE_CODE_LEN);
            return true;
        }

        /// <summary>
        /// True when seat 0 holds a non-zero record that restores. emptyBuf only satisfies the ref
        /// parameter and is replaced by the restored ID.
        /// </summary>
        public static bool HasOwnerSet()
        {
            if (IsTrustCircleObsolete())
            {
                return false;
            }
            byte[] userName = new byte[PASSWORD_PROTECT_KEY_NAME_LEN + 1];
            byte[] emptyBuf = new byte[32];
            int flag = 0;
            return GetUserID(ref emptyBuf, ref userName, ref flag, 0, ref currentTrustData, false);
        }
        /// <summary>
        /// Sets year and month from a version string in the single-sector layout; both are left
        /// unchanged whenever parsing doesn't reach the end. In the 4K layout it returns at once.
        /// </summary>
        public static void GetTrustCircleVersionYear(ref int year, ref int month, ref byte[] sectordata)
        {
            if (is4K())
            {
                return;
            }

            byte[] buf = new byte[SECTOR_SIZE];
            Array.Copy(sectordata, buf, SECTOR_SIZE);

            byte[] encryVerionStr = new byte[TRUST_CIRCLE_VERSION_LEN];
            // 512 - 16 - 16 = 480, so the version text is bytes 480 to 495, just before the
            // 16-byte invite region.
            int offset = SECTOR_SIZE - TRUST_CIRCLE_INVITE_LEN - TRUST_CIRCLE_VERSION_LEN;
            Array.Copy(buf, offset, encryVerionStr, 0, TRUST_CIRCLE_VERSION_LEN);

            string str = System.Text.Encoding.UTF8.GetString(encryVerionStr);
            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            // The text must contain exactly one '_'. Each part then goes through int.Parse, which
            // throws FormatException rather than returning when the text isn't a number.
            string[] split = str.Split(new char[] { '_' });
            if (split.Length != 2)
            {
                return;
            }
            
            year = int.Parse(split[0]);
            month = int.Parse(split[1]);
        }

        /// <summary>
        /// Reverses ShuffleWithName. With the trailer layout, record bytes 0 to 6 are ID part two,
        /// 7 to 22 the name, 23 to 37 ID part three, 38 to 44 ID part one, and 45 to 47 the
        /// trailer. The ID is reassembled as parts one, two and three. flag is set from byte 46
        /// only when bytes 45 and 47 carry the trailer markers, and is otherwise 0.
        /// </summary>
        public static bool RestoreShuffleKey(byte[] shuffleKey, ref byte[] name, ref byte[] appleID, ref int flag, bool isTrustCircleObsolete)
        {
            if (shuffleKey == null || shuffleKey.Length == 0 || name == null || appleID == null)
            {
                return false;
            }
            int username_len = PASSWORD_PROTECT_KEY_NAME_LEN;
            // 32 - 3 = 29 ID bytes when the trailer is present, 32 without it.
            int appleid_len = 32 - (isTrustCircleObsolete ? 0 : TRUST_CIRCLE_INVALID_FLAG_LEN);

            int offset = 0;

            // Example: 29 / 3 - 2 = 7 and 29 - 14 = 15, giving parts of 7, 7 and 15 bytes. Without
            // the trailer, 32 / 3 - 2 = 8 and 32 - 16 = 16, giving 8 + 16 + 16 + 8 = 48.
            int front_len = appleid_len / 3 - 2;
            int back_len = appleid_len - front_len - front_len;
            byte[] firstAppleid = new byte[front_len];
            byte[] secondAppleid = new byte[front_len];
            byte[] thirdAppleid = new byte[back_len];

            int copy_length = front_len;
            // The record starts with the second ID part, so that part is copied out first.
            Array.Copy(shuffleKey, secondAppleid, copy_length);
            offset = copy_length;

            copy_length = username_len;
            Array.Copy(shuffleKey, offset, name, 0, copy_length);
            offset += copy_length;

            copy_length = back_len;
            Array.Copy(shuffleKey, offset, thirdAppleid, 0, copy_length);
            offset += copy_length;

            copy_length = front_len;
            Array.Copy(shuffleKey, offset, firstAppleid, 0, copy_length);

            if (!isTrustCircleObsolete)
            {
                offset += copy_length;
                flag = 0;
                // Only the outer two marker bytes are compared, because the middle byte is the
                // stored flag itself.
                byte[] flagWithoutEnabled = new byte[3] { 0x1A, 0x00, 0xA1 };
                if (shuffleKey[offset] == flagWithoutEnabled[0] &&
                    shuffleKey[offset + 2] == flagWithoutEnabled[2])
                {
                    flag = shuffleKey[offset + 1];
                }
            }

            // appleID is given a new array of 29 or 32 bytes; the array the caller passed in is
            // left untouched.
            appleID = new byte[firstAppleid.Length + secondAppleid.Length + thirdAppleid.Length];
            Array.Copy(firstAppleid, 0, appleID, 0, firstAppleid.Length);
            Array.Copy(secondAppleid, 0, appleID, firstAppleid.Length, secondAppleid.Length);
            Array.Copy(thirdAppleid, 0, appleID, firstAppleid.Length + secondAppleid.Length, thirdAppleid.Length);

            // Undoes the +3 shift from ShuffleWithName. Byte arithmetic wraps, so a stored 0x02
            // becomes 0xFF. name needs at least 16 bytes; callers pass 17, and the last byte stays
            // zero.
            for (int i = 0; i < username_len; ++i)
            {
                name[i] -= 3;
            }
            return true;
        }

        /// <summary>
        /// Returns the first seat whose restored ID equals editedAppleid byte for byte, or -1 if
        /// there is no match or the area can't be read.
        /// </summary>
        public static int FindAuthorizedWithAppleLoginID(bool isTrustCircleObsolete)
        {
            int appleid_len = 32 - (isTrustCircleObsolete ? 0 : TRUST_CIRCLE_INVALID_FLAG_LEN);
            byte[] userName = new byte[PASSWORD_PROTECT_KEY_NAME_LEN + 1];
            byte[] userID = new byte[32];
            int count = PASSWORD_PROTECT_USER_COUNT;

            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return -1;
                    }
                }
                // The seat-count byte at offset 30 replaces the default of 16, so a count of 0
                // skips the loop and returns -1.
                count = (hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF);
            }

            for (int i = 0; i < count; i++)
            {
                Array.Clear(userName, 0, PASSWORD_PROTECT_KEY_NAME_LEN);
                // Clears the first appleid_len bytes. After the first successful GetUserID, userID
                // refers to the 29-byte array RestoreShuffleKey created.
                Array.Clear(userID, 0, appleid_len);

                int flag = 0;
                // currentTrustData only matters for the single-sector path; the 4K path reads
                // seats from hiddenData.
                if (GetUserID(ref userID, ref userName, ref flag, i, ref currentTrustData, isTrustCircleObsolete))
                {
                    // SequenceEqual also compares lengths, so only a restored ID of exactly
                    // editedAppleid's 29 bytes can match.
                    if (userID.SequenceEqual(editedAppleid))
                    {
                        return i;
                    }
                }
            }
            Console.WriteLine("\n-------------------------------\n");
            return -1;
        }

        /// <summary>
        /// Returns true when the CID field at offsets 48 to 63 is unbound (all 0x00 or all 0xFF) or
        /// equals the CID the drive reports. Returns false on mismatch or when the cache is shorter
        /// than 4096 bytes; unlike most methods here, it doesn't retry the read.
        /// </summary>
        public static bool CheckCurrentCID()
        {
            DeviceHelper.writeTextLog("CheckCurrentCID");
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length < SECTOR_SIZE * 8)
            {
                return false;
            }

            byte[] tmp = new byte[TRUST_CIRCLE_4K_CID_UUID_LEN];
            Array.Clear(tmp, 0, tmp.Length);

            byte[] cidBuffer = new byte[TRUST_CIRCLE_4K_CID_UUID_LEN];
            Array.Clear(cidBuffer, 0, cidBuffer.Length);
            byte[] tmpBuffer = new byte[TRUST_CIRCLE_4K_CID_UUID_LEN];
            Array.Clear(tmpBuffer, 0, tmpBuffer.Length);
            for (int i = 0; i < tmpBuffer.Length; ++i)
            {
                tmpBuffer[i] = 0xFF;
            }

            Array.Copy(hiddenData, TRUST_CIRCLE_4K_CID_UUID_ADDR, cidBuffer, 0, TRUST_CIRCLE_4K_CID_UUID_LEN);
            // Two unbound states: all 0x00 is what the remove methods leave, and all 0xFF is what
            // SetAndroidLockFlag(0x00) writes.
            if (CompareBuffers(tmp, 0, cidBuffer, 0, tmp.Length) || // all 0x00
                CompareBuffers(cidBuffer, 0, tmpBuffer, 0, tmp.Length)) // all 0xFF
            {
                DeviceHelper.writeTextLog("compare all cid is 0xFF/0x00");
                return true;
            }

            // CID check
            DeviceHelper.getCidData(DeviceHelper.currentLetter+":", ref tmp);
            if (!CompareBuffers(tmp, 0, hiddenData, TRUST_CIRCLE_4K_CID_UUID_ADDR, tmp.Length))
            {
                DeviceHelper.writeTextLog("compare cid fail");
                DeviceHelper.writeTextLog("tf cid" + BitConverter.ToString(tmp));
                DeviceHelper.writeTextLog("compareCid cid" + BitConverter.ToString(cidBuffer));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores androidLockFlag at offset 46, changes the CID field for two flag values, then
        /// writes the area back and resets the cache.
        /// </summary>
        public static void SetAndroidLockFlag(byte androidLockFlag)
        {
            DeviceHelper.writeTextLog("set android lock flag" + androidLockFlag);
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length < SECTOR_SIZE * 8)
            {
                return;
            }

            hiddenData[TRUST_CIRCLE_4K_ANDROID_LOCK_FLAG_ADDR] = androidLockFlag;

            // For 0x15, the drive's CID is copied into bytes 48 to 63 so that CheckCurrentCID
            // later compares against it. An all-zero CID read is retried once, and the second
            // result is stored even if it is still zero.
            if (androidLockFlag == 0x15)
            {
                byte[] buffer = new byte[TRUST_CIRCLE_4K_CID_UUID_LEN];
                Array.Clear(buffer, 0, buffer.Length);

                DeviceHelper.getCidData(DeviceHelper.currentLetter + ":", ref buffer);
                if (DeviceHelper.IsAllZero(buffer, 0, buffer.Length))
                {
                    DeviceHelper.getCidData(DeviceHelper.currentLetter + ":", ref buffer);
                }

                Array.Copy(buffer, 0, hiddenData, TRUST_CIRCLE_4K_CID_UUID_ADDR, buffer.Length);
            }
            else if (androidLockFlag == 0x00)
            {
                byte[] buffer = new byte[TRUST_CIRCLE_4K_CID_UUID_LEN];
                Array.Clear(buffer, 0, buffer.Length);
                for (int i = 0; i < buffer.Length; ++i)
                {
                    buffer[i] = 0xFF;
                }

                Array.Copy(buffer, 0, hiddenData, TRUST_CIRCLE_4K_CID_UUID_ADDR, buffer.Length);
            }
            
            // Persist, then reset so the next call reloads the area from the device.
            DeviceHelper.writeHidden(DeviceHelper.currentLetter, hiddenData, true);
            hiddenData = new byte[SECTOR_SIZE * 8];
        }

        /// <summary>
        /// Returns the byte at offset 46, or 0xFF when the cache is too short or loading throws. A
        /// stored 0xFF can't be told apart from a failure.
        /// </summary>
        public static byte GetAndroidLockFlag()
        {
            try
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length < SECTOR_SIZE * 8)
                {
                    return 0xFF;
                }
            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog("GetAndroidLockFlag error " + ex.Message);
                return 0xFF;
            }

            return hiddenData[TRUST_CIRCLE_4K_ANDROID_LOCK_FLAG_ADDR];
        }

        /// <summary>
        /// In the 4K layout it zeroes every seat record, the CID field, the password-type byte, all
        /// PINs and the invite code in hiddenData, and returns true. Nothing is written to the
        /// device here; the edits stay in the cache until a later call such as SetPin or
        /// SetAndroidLockFlag writes it back.
        /// </summary>
        public static bool RemoveAllUsers()
        {
            DeviceHelper.writeTextLog("RemoveAllUsers()");
            if (is4K())
            {
                DeviceHelper.writeTextLog("remove all user === 4k");
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return false;
                    }
                }

                DeviceHelper.writeTextLog("remove all user 1");
                int seatZone = (hiddenData[TRUST_CIRCLE_4K_SEAT_ZONE_START_ADDR] & 0xFF);
                // Only the first seat is checked against the cache end; the full range cleared
                // below depends on the seat count.
                if (seatZone + PASSWORD_PROTECT_KEY_LEN > hiddenData.Length)
                {
                    return false;
                }

                DeviceHelper.writeTextLog("remove all user 2");
                int seatNumber = PASSWORD_PROTECT_USER_COUNT;
                DeviceHelper.writeTextLog("seat count " + seatNumber);
                if (is4K())
                {
                    seatNumber = (hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF);
                    DeviceHelper.writeTextLog("seat count 2 " + seatNumber);
                }

                // Example: with a seat count of 16 and a seat-zone start of 128, bytes 128 to 895
                // are zeroed.
                Array.Clear(hiddenData, seatZone, seatNumber * PASSWORD_PROTECT_KEY_LEN);
                DeviceHelper.writeTextLog("remove all user 3 " + PASSWORD_PROTECT_KEY_LEN + " aaaaaaaa " + hiddenData.Length);
                // An all-zero CID is one of the two states CheckCurrentCID accepts as unbound, and
                // IsTrustCircleEmpty requires it.
                Array.Clear(hiddenData, TRUST_CIRCLE_4K_CID_UUID_ADDR, TRUST_CIRCLE_4K_CID_UUID_LEN);
                DeviceHelper.writeTextLog("remove all user 11111");
                // Clearing the password-type byte makes checkedBundleStorage return true
                // afterwards.
                Array.Clear(hiddenData, TRUST_CIRCLE_4K_PASSWORD_TYPE_ADDR, 1);

                DeviceHelper.writeTextLog("Failed to remove bundled ID.");

                int pinNumber = PASSWORD_PROTECT_USER_COUNT;
                DeviceHelper.writeTextLog("seat number " + pinNumber);
                if (is4K())
                {
                    pinNumber = (hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF);
                    DeviceHelper.writeTextLog("seat number 2__ " + pinNumber);
                }

                // PINs take 4 bytes per seat, so 16 seats clear bytes 64 to 127.
                Array.Clear(hiddenData, TRUST_CIRCLE_4K_PIN_ADDR, TRUST_CIRCLE_4K_PIN_LEN * pinNumber);
                DeviceHelper.writeTextLog("remove all user 4");

                byte[] codeBuf = new byte[TRUST_CIRCLE_4K_INVITE_CODE_LEN];
                seatZone = PASSWORD_PROTECT_OFFSET;
                // Offset 32 is the invite-code address, so these six zero bytes make
                // TrustCircleInvited return false.
                Array.Copy(codeBuf, 0, hiddenData, seatZone, TRUST_CIRCLE_4K_INVITE_CODE_LEN);
                DeviceHelper.writeTextLog("remove all user 5");
                return true;
            }
            return true;
        }

        /// <summary>
        /// Like RemoveAllUsers, but the seat 0 record is kept. It still zeroes the CID, the
        /// password-type byte, every PIN (seat 0's included) and the invite code, and it changes
        /// only the cache.
        /// </summary>
        public static bool RemoveAllUsersButOwner()
        {
            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return false;
                    }
                }

                int offset = (hiddenData[TRUST_CIRCLE_4K_SEAT_ZONE_START_ADDR] & 0xFF) + PASSWORD_PROTECT_KEY_LEN;
                int seatNumber = PASSWORD_PROTECT_USER_COUNT;
                if (is4K())
                {
                    seatNumber = (hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF);
                }
                // Example: with 16 seats, 15 * 48 = 720 bytes after seat 0 are cleared. A seat
                // count of 0 gives a negative length, and Array.Clear throws.
                Array.Clear(hiddenData, offset, (seatNumber - 1) * PASSWORD_PROTECT_KEY_LEN);
                Array.Clear(hiddenData, TRUST_CIRCLE_4K_CID_UUID_ADDR, TRUST_CIRCLE_4K_CID_UUID_LEN);
                Array.Clear(hiddenData, TRUST_CIRCLE_4K_PASSWORD_TYPE_ADDR, 1);

                DeviceHelper.writeTextLog("Failed to remove bundled ID.");

                int pinNumber = PASSWORD_PROTECT_USER_COUNT;
                if (is4K())
                {
                    pinNumber = (hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF);
                }

                Array.Clear(hiddenData, TRUST_CIRCLE_4K_PIN_ADDR, TRUST_CIRCLE_4K_PIN_LEN * pinNumber);
                byte[] codeBuf = new byte[TRUST_CIRCLE_4K_INVITE_CODE_LEN];
                offset = PASSWORD_PROTECT_OFFSET;
                Array.Copy(codeBuf, 0, hiddenData, offset, TRUST_CIRCLE_4K_INVITE_CODE_LEN);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Zeroes seat index's record and its PIN, writes the area back and resets the cache.
        /// Returns false if the slot lies past the cache end or the index is not below the seat
        /// count.
        /// </summary>
        public static bool removeUserWithIdx(int index)
        {
            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return false;
                    }
                }

                int seatZone = (hiddenData[TRUST_CIRCLE_4K_SEAT_ZONE_START_ADDR] & 0xFF);
                int offset = seatZone + index * PASSWORD_PROTECT_KEY_LEN;
                if (offset + PASSWORD_PROTECT_KEY_LEN > hiddenData.Length)
                {
                    return false;
                }
                Array.Clear(hiddenData, offset, PASSWORD_PROTECT_KEY_LEN);

                int maxNumber = (hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF);
                // The PIN area is sized by the seat count, so an index at or past it returns false
                // before any write.
                if (index >= maxNumber)
                {
                    return false;
                }

                // Example: index 3 clears PIN bytes 76 to 79.
                offset = TRUST_CIRCLE_4K_PIN_ADDR + (index * TRUST_CIRCLE_4K_PIN_LEN);
                for (int i = offset; i < offset + TRUST_CIRCLE_4K_PIN_LEN; ++i)
                {
                    hiddenData[i] = 0;
                }
                DeviceHelper.writeHidden(DeviceHelper.currentLetter, hiddenData, true);
                hiddenData = new byte[SECTOR_SIZE * 8];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts a seat record for the given ID, name and flag into seat idx of the cache. Storing
        /// it on the device takes a later writeHidden call. Outside the 4K layout it does nothing
        /// and still returns true.
        /// </summary>
        public static bool WriteAppleLoginID(byte[] editedAppleID, string userName, int flag, int idx)
        {
            DeviceHelper.writeTextLog("WriteAppleLoginID"+ userName);
            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return false;
                    }
                }

                byte[] editedUserName;
                byte[] shuffledKey;
                // The name is cut to 16 UTF-8 bytes first. editedAppleID needs at least 29 bytes,
                // or the copies inside ShuffleWithName throw.
                if (!GetEditedUserNameWithName(userName, out editedUserName, PASSWORD_PROTECT_KEY_NAME_LEN) ||
                    !ShuffleWithName(editedUserName, editedAppleID, out shuffledKey, flag))
                {
                    return false;
                }

                int seatZone = (hiddenData[TRUST_CIRCLE_4K_SEAT_ZONE_START_ADDR] & 0xFF);
                // idx is used as given, so pick it with NextAvailableSpotForPasswordProtect to
                // avoid overwriting an existing seat.
                int destAddr = idx * PASSWORD_PROTECT_KEY_LEN + seatZone;

                Array.Copy(shuffledKey, 0, hiddenData, destAddr, PASSWORD_PROTECT_KEY_LEN);
            }
            return true;
        }

        /// <summary>
        /// Returns the lowest seat index whose 48-byte record is all zero, or -1 when every seat is
        /// taken, the seat count is 0, or the area can't be read.
        /// </summary>
        public static int NextAvailableSpotForPasswordProtect()
        {
            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }

                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return -1;
                    }
                }

                int seatZone = (hiddenData[TRUST_CIRCLE_4K_SEAT_ZONE_START_ADDR] & 0xFF);

                byte[] emptyBuf = new byte[PASSWORD_PROTECT_KEY_LEN];
                int count = (hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF);

                for (int i = 0; i < count; ++i)
                {
                    int offset = seatZone + i * PASSWORD_PROTECT_KEY_LEN;
                    if (emptyBuf.SequenceEqual(hiddenData.Skip(offset).Take(PASSWORD_PROTECT_KEY_LEN)))
                    {
                        return i;
                    }
                }

                return -1;
            }
            else
            {
                byte[] buf = currentTrustData;
                byte[] userID = new byte[PASSWORD_PROTECT_KEY_LEN];

                for (int i = 0; i < PASSWORD_PROTECT_USER_COUNT; i++)
                {
                    int offset = i * PASSWORD_PROTECT_KEY_LEN + PASSWORD_PROTECT_OFFSET;
                    // Near the end of the 512-byte sector, Skip and Take yield fewer than 48
                    // bytes. That never equals the 48-byte empty buffer, so such slots count as
                    // taken.
                    if (userID.SequenceEqual(buf.Skip(offset).Take(PASSWORD_PROTECT_KEY_LEN)))
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Returns the UTF-8 form of userName in a zero-padded buffer, cut to a prefix of whole
        /// characters that fits. The parameter shadows the class constant of the same name. An
        /// empty or null name returns false with an all-zero buffer.
        /// </summary>
        public static bool GetEditedUserNameWithName(string userName, out byte[] returnUserName, int PASSWORD_PROTECT_KEY_NAME_LEN)
        {
            returnUserName = new byte[PASSWORD_PROTECT_KEY_NAME_LEN];
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }
            byte[] name = Encoding.UTF8.GetBytes(userName);
            if (name.Length <= PASSWORD_PROTECT_KEY_NAME_LEN)
            {
                Buffer.BlockCopy(name, 0, returnUserName, 0, name.Length);
            }
            else
            {
                int i = 0;
                // Longer names: each prefix of i characters whose UTF-8 fits is copied over the
                // last one. Example: 20 ASCII letters keep the first 15, because i stops at 15.
                // Ten two-byte characters keep 8 (16 bytes), since 9 would need 18.
                while (i < PASSWORD_PROTECT_KEY_NAME_LEN && i <= userName.Length)
                {
                    string moveUname = userName.Substring(0, i);
                    byte[] moveName = Encoding.UTF8.GetBytes(moveUname);
                    if (moveName.Length <= PASSWORD_PROTECT_KEY_NAME_LEN)
                    {
                        Buffer.BlockCopy(moveName, 0, returnUserName, 0, moveName.Length);
                        i++;
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Turns userID into at most requiredLen characters of UTF-8 after removing '.' and '-'. A
        /// null or empty ID returns false with a null result.
        /// </summary>
        public static bool GetEditedAppleIDWithID(string userID, out byte[] returnAppleID, int requiredLen)
        {
            returnAppleID = null;
            if (string.IsNullOrEmpty(userID))
            {
                return false;
            }
            
            // Example: "a.b-c" becomes "abc" before the length test.
            userID = userID.Replace(".", "").Replace("-", "");
            // Shorter IDs are returned as they are, so the result can have fewer than requiredLen
            // bytes.
            if (userID.Length < requiredLen)
            {
                returnAppleID = Encoding.UTF8.GetBytes(userID);
                return true;
            }

            StringBuilder appendedString = new StringBuilder();
            int count = 0;
            // Longer IDs keep their last requiredLen characters in reverse order. Example:
            // "abcdef" with requiredLen 4 gives "fedc".
            for (int i = (userID.Length - 1); i >= 0 && count < requiredLen; ++count, i--)
            {
                char c = userID[i];
                if ((count + 1) > requiredLen)
                {
                    break;
                }
                appendedString.Append(c);
            }

            string modifiedID = appendedString.ToString();
            // The byte count equals the character count only when every kept character is ASCII.
            returnAppleID = Encoding.UTF8.GetBytes(modifiedID);
            return true;
        }

        /// <summary>
        /// Builds the 48-byte seat record that RestoreShuffleKey reverses. The ID is split into
        /// parts of 7, 7 and 15 bytes and stored as part two, the shifted 16-byte name, part three,
        /// then part one, followed by 0x1A, the flag and 0xA1. name needs at least 16 bytes and
        /// appleID at least 29, or Array.Copy throws.
        /// </summary>
        public static bool ShuffleWithName(byte[] name, byte[] appleID, out byte[] returnShuffledKey, int flag)
        {
            returnShuffledKey = null;
            if (name == null || appleID == null)
            {
                Console.WriteLine(string.Format("Failed to shuffle with User name:({0}) appleID:({1})", name, appleID));
                return false;
            }

            int username_len = PASSWORD_PROTECT_KEY_NAME_LEN;
            bool isTrustCircleObsolete = IsTrustCircleObsolete();
            int appleid_len = 32 - (isTrustCircleObsolete ? 0 : TRUST_CIRCLE_INVALID_FLAG_LEN) ;

            byte[] shiftedUserName = new byte[PASSWORD_PROTECT_KEY_NAME_LEN + 1];
            for (int i = 0; i < username_len; ++i)
            {
                // Each name byte is shifted by +3 and wraps through the byte cast, e.g. 0xFE
                // becomes 0x01.
                shiftedUserName[i] = (byte)(name[i] + 3);
            }

            int offset = 0;
            // 29 / 3 - 2 = 7, and back_len below is 29 - 14 = 15.
            int front_len = appleid_len / 3 - 2;
            byte[] firstAppleid = new byte[front_len];
            Array.Copy(appleID, firstAppleid, front_len);
            offset += front_len;
            byte[] secondAppleid = new byte[front_len];
            Array.Copy(appleID, offset, secondAppleid, 0, front_len);
            offset += front_len;
            int back_len = appleid_len - offset;
            byte[] thirdAppleid = new byte[back_len];
            Array.Copy(appleID, offset, thirdAppleid, 0, back_len);

            returnShuffledKey = new byte[PASSWORD_PROTECT_KEY_LEN];
            // Record positions: part two at 0 to 6, name at 7 to 22, part three at 23 to 37, part
            // one at 38 to 44.
            Array.Copy(secondAppleid, 0, returnShuffledKey, 0, front_len);
            Array.Copy(shiftedUserName, 0, returnShuffledKey, front_len, PASSWORD_PROTECT_KEY_NAME_LEN);
            Array.Copy(thirdAppleid, 0, returnShuffledKey, front_len + PASSWORD_PROTECT_KEY_NAME_LEN, back_len);
            Array.Copy(firstAppleid, 0, returnShuffledKey, front_len + PASSWORD_PROTECT_KEY_NAME_LEN + back_len, front_len);

            // The trailer takes bytes 45, 46 and 47, the last three of the record. The flag keeps
            // only its low byte.
            returnShuffledKey[front_len + PASSWORD_PROTECT_KEY_NAME_LEN + back_len + front_len] = 0x1A;
            returnShuffledKey[front_len + PASSWORD_PROTECT_KEY_NAME_LEN + back_len + front_len + 1] = (byte)flag;
            returnShuffledKey[front_len + PASSWORD_PROTECT_KEY_NAME_LEN + back_len + front_len + 2] = 0xA1;

            return true;
        }

        /// <summary>
        /// Removes all seats, or all but seat 0, when DeviceHelper.currentPassword is set, and
        /// passes the result to completion. When no password is set it reports false without
        /// touching the area. completion may be null. The remove methods change only the cache.
        /// </summary>
        public static void DismissTrustCircle(bool includeOwner, Action<bool> completion)
        {
            var enabledPassword = DeviceHelper.currentPassword != null;
            if (enabledPassword == true)
            {
                DeviceHelper.writeTextLog("Password disabled");
                bool successRemove;
                if (includeOwner)
                {
                    successRemove = RemoveAllUsers();
                }
                else
                {
                    successRemove = RemoveAllUsersButOwner();
                }
                var logLabelText = includeOwner ? "All trust circle users" : "All trust circle users but owner";
                if (successRemove == true)
                {
                    DeviceHelper.writeTextLog(logLabelText + " removed!");
                }
                else
                {
                    DeviceHelper.writeTextLog("Failed to remove " + logLabelText);
                }

                if (completion != null)
                {
                    completion(successRemove);
                }
            }
            else
            {
                DeviceHelper.writeTextLog("Failed to disable password!");

                if (completion != null)
                {
                    completion(false);
                }
            }
        }

        /// <summary>
        /// Shorthand that removes seat 0 as well.
        /// </summary>
        public static void DismissTrustCircle(Action<bool> completion)
        {
            // By default, will remove owner as well.
            DismissTrustCircle(true, completion);
        }

        /// <summary>
        /// Compares length bytes from two offsets. It returns false rather than throwing when
        /// either range runs past its buffer, and a length of 0 gives true.
        /// </summary>
        static bool CompareBuffers(byte[] buffer1, int offset1, byte[] buffer2, int offset2, int length)
        {
            if (buffer1.Length < offset1 + length || buffer2.Length < offset2 + length)
            {
                return false;
            }
            for (int i = 0; i < length; ++i)
            {
                if (buffer1[offset1 + i] != buffer2[offset2 + i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only in the 4K layout when the seat count is 0, the CID field is all zero, and
        /// every byte from offset 64 to the end of the cache is zero. False when any of these fails
        /// or the area can't be read.
        /// </summary>
        public static bool IsTrustCircleEmpty()
        {
            bool isEmpty = false;

            if (is4K())
            {
                if (hiddenData.Length == SECTOR_SIZE * 8 && 
                    hiddenData.All(x => x == 0))
                {
                    hiddenData = new byte[SECTOR_SIZE * 8];
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                }
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    Thread.Sleep(10);
                    DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                    
                    if (hiddenData == null || hiddenData.Length == 0)
                    {
                        return false;
                    }
                }

                // seat number
                if ((hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF) != 0)
                {
                    DeviceHelper.writeTextLog("Seat number is not zero");
                    return isEmpty;
                }

                // CID check
                byte[] tmp = new byte[TRUST_CIRCLE_4K_CID_UUID_LEN];
                Array.Clear(tmp, 0, TRUST_CIRCLE_4K_CID_UUID_LEN);
                if (!CompareBuffers(tmp, 0, hiddenData, TRUST_CIRCLE_4K_CID_UUID_ADDR, TRUST_CIRCLE_4K_CID_UUID_LEN))
                {
                    DeviceHelper.writeTextLog("Bundled with CID/UUID");
                    return isEmpty;
                }

                // 4096 - 64 = 4032 bytes, covering everything from the PIN area to the end of the
                // cache.
                int checkLen = SECTOR_SIZE * 8 - TRUST_CIRCLE_4K_PIN_ADDR;
                byte[] buffer = new byte[checkLen];
                Array.Clear(buffer, 0, checkLen);
                isEmpty = true;

                for (int index = 0; index < PASSWORD_PROTECT_USER_COUNT; ++index)
                {
                    int offset = TRUST_CIRCLE_4K_PIN_ADDR;
                    if (!CompareBuffers(buffer, 0, hiddenData, offset, checkLen))
                    {
                        DeviceHelper.writeTextLog("Trust Circle is not empty -> " + index);
                        isEmpty = false;
                        break;
                    }
                }
                if (!isEmpty)
                {
                    DeviceHelper.writeTextLog("Data area is not empty");
                    return isEmpty;
                }

                return true;
            }

            return isEmpty;
        }

        /// <summary>
        /// Returns true once the trial counter at offset 47 is 3 or more, and false below that or
        /// when the area can't be read.
        /// </summary>
        public static bool PinCodeAllowed()
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }
            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            return (hiddenData[TRUST_CIRCLE_4K_PIN_CODE_MAXED_OUT_ADDR] >= 3);
        }

        /// <summary>
        /// Zeroes the 4-byte PIN of seat idx in the cache only; an idx at or past the seat count is
        /// logged and returns false.
        /// </summary>
        public static bool RemovePin(int idx)
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            int maxNumber = (hiddenData[TRUST_CIRCLE_4K_SEAT_NUMBER_ADDR] & 0xFF);
            if (idx >= maxNumber)
            {
                Console.WriteLine(string.Format("[{0}] - idx ({1}) out of bounds ({2})", "RemovePin", idx, maxNumber));
                return false;
            }

            Array.Clear(hiddenData, TRUST_CIRCLE_4K_PIN_ADDR + TRUST_CIRCLE_4K_PIN_LEN * idx, TRUST_CIRCLE_4K_PIN_LEN);
            return true;
        }

        /// <summary>
        /// Returns the trial counter at offset 47 (0 to 255), or -1 when the area can't be read.
        /// </summary>
        public static int PinCodeTrialCount()
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }
            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return -1;
                }
            }

            var count = (int)hiddenData[TRUST_CIRCLE_4K_PIN_CODE_MAXED_OUT_ADDR];
            Console.WriteLine(string.Format("[{0}] - pin code trial count: {1}", "PinCodeTrialCount", count));
            return count;
        }

        /// <summary>
        /// Raises the trial counter by one in the cache only, so it is stored on the device only by
        /// a later writing call. The byte cast wraps 255 to 0.
        /// </summary>
        public static bool AddPinCodeTrialCount()
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            var originalCount = PinCodeTrialCount();
            Console.WriteLine(string.Format("[{0}] - setting pin maxed out ({1})", "AddPinCodeTrialCount", originalCount));
            hiddenData[TRUST_CIRCLE_4K_PIN_CODE_MAXED_OUT_ADDR] = (byte)(originalCount + 1);
            return true;
        }

        /// <summary>
        /// Sets the trial counter to 0 in the cache only; like the increment, it reaches the device
        /// only through a later writing call.
        /// </summary>
        public static bool ResetPinCodeTrialCount()
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            hiddenData[TRUST_CIRCLE_4K_PIN_CODE_MAXED_OUT_ADDR] = 0;
            return true;
        }

        /// <summary>
        /// Packs input two digits per byte, high nibble first, and compares the result with the
        /// first three PIN bytes of seat idx. Example: "1429" packs to 0x14 0x29 0x00, which must
        /// match those bytes exactly.
        /// </summary>
        public static bool VerifyPin(string input, int idx)
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }
            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            // get pin code
            byte[] pinBuffer = new byte[TRUST_CIRCLE_4K_PIN_LEN - 1]; // fit as two digit
            // The fourth byte of each 4-byte PIN slot is never compared.
            Array.Copy(hiddenData, TRUST_CIRCLE_4K_PIN_ADDR + (TRUST_CIRCLE_4K_PIN_LEN * idx), 
                pinBuffer, 0, TRUST_CIRCLE_4K_PIN_LEN - 1);

            byte[] convInput = new byte[TRUST_CIRCLE_4K_PIN_LEN - 1];

            char[] charArray = input.ToCharArray();
            // At most six digits fit; a seventh indexes past the 3-byte buffer and throws. An odd
            // count leaves the last low nibble zero, e.g. "123" gives 0x12 0x30 0x00.
            for (int i = 0; i < input.Length; ++i)
            {
                int tmp = charArray[i] - '0';
                int pinBufferIdx = i / 2;
                if (i % 2 == 0)
                {
                    convInput[pinBufferIdx] = (byte)(tmp << 4);
                }
                else
                {
                    convInput[pinBufferIdx] |= (byte)(tmp);
                }
            }

            // Doesn't touch the trial counter; callers pair this with AddPinCodeTrialCount or
            // ResetPinCodeTrialCount.
            return convInput.SequenceEqual(pinBuffer);
        }

        /// <summary>
        /// Packs pin the same way as VerifyPin, stores it in seat idx's PIN slot, writes the area
        /// back and resets the cache. The same six-digit limit applies.
        /// </summary>
        public static bool SetPin(string pin, int idx)
        {
            DeviceHelper.writeTextLog("SetPin");
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            // convert: ['1':'4', '2':'9'] --> ['1'-'4'-'2'-'9']
            byte[] convPin = new byte[TRUST_CIRCLE_4K_PIN_LEN - 1]; // fit as two digit
            char[] charArray = pin.ToCharArray();
            for (int i = 0; i < pin.Length; ++i)
            {
                int tmp = charArray[i] - '0';
                int pinBufferIdx = i / 2;
                if (i % 2 == 0)
                {
                    convPin[pinBufferIdx] = (byte)(tmp << 4);
                }
                else
                {
                    convPin[pinBufferIdx] |= (byte)(tmp);
                }
            }

            Console.WriteLine(string.Format("[{0}] - Set pin to user {1}", "SetPin", idx));
            // Only three bytes are written, so the fourth byte of the slot keeps its old value.
            Array.Copy(convPin, 0, hiddenData, TRUST_CIRCLE_4K_PIN_ADDR + (TRUST_CIRCLE_4K_PIN_LEN * idx), TRUST_CIRCLE_4K_PIN_LEN - 1);
            DeviceHelper.writeHidden(DeviceHelper.currentLetter, hiddenData, true);
            hiddenData = new byte[SECTOR_SIZE * 8];
            return true;
        }
        
        /// <summary>
        /// Always true, since it just forwards is4K().
        /// </summary>
        public static bool Is4KTrustCircle()
        {
            return is4K();
        }

        /// <summary>
        /// Writes buffer near the end of the drive at capacity minus 1024, plus 8 when the backup
        /// index byte at offset 39 is odd. Returns false for a null buffer, an unreadable area, or
        /// a failed sector write. The index byte itself is not changed here.
        /// </summary>
        public static bool WriteHiddenBackup(byte[] buffer)
        {
            if (buffer == null)
            {
                return false;
            }
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return false;
                }
            }

            bool isEvenBackupIndex = ((hiddenData[TRUST_CIRCLE_4K_BACKUP_IDX_ADDR] % 2) == 0x00);
            // Example: with capacity C, an index of 4 writes at C - 1024 and an index of 5 writes
            // at C - 1016.
            long hiddenOffsetByte = DeviceHelper.getCapacity(DeviceHelper.currentLetter) - SM3_PRESERVE + (isEvenBackupIndex ? 0 : 8);
            if (DeviceHelper.writeSectorData(DeviceHelper.currentLetter, ref buffer, hiddenOffsetByte) == false)
            {
                return false;
            }
           
            return true;
        }

        /// <summary>
        /// Returns the backup index byte at offset 39 (0 to 255), or -1 when the area can't be
        /// read; WriteHiddenBackup uses its parity.
        /// </summary>
        public static int CurrentHiddenBackupIndex()
        {
            if (hiddenData.Length == SECTOR_SIZE * 8 && 
                hiddenData.All(x => x == 0))
            {
                hiddenData = new byte[SECTOR_SIZE * 8];
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
            }

            if (hiddenData == null || hiddenData.Length == 0)
            {
                Thread.Sleep(10);
                DeviceHelper.readHidden(DeviceHelper.currentLetter, ref hiddenData, true);
                
                if (hiddenData == null || hiddenData.Length == 0)
                {
                    return -1;
                }
            }

            return hiddenData[TRUST_CIRCLE_4K_BACKUP_IDX_ADDR];
        } 

        /// <summary>
        /// Compares the first length bytes of both buffers with no range check, so a buffer shorter
        /// than length throws IndexOutOfRangeException.
        /// </summary>
        static bool CompareBuffers(byte[] buffer1, byte[] buffer2, int length)
        {
            for (int i = 0; i < length; ++i)
            {
                if (buffer1[i] != buffer2[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
