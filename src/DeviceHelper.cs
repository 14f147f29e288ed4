/*
 * Sends SCSI commands to a drive through DriveInfo extension calls, reads key=value settings and
 * translation files from the program folder, and appends to a log there. All the drive wrappers
 * funnel into one runner, which builds a DriveInfo for the letter and hands the command status and
 * sense buffers by ref. The runner turns a non-zero status or any thrown exception into a logged
 * line and a false result. The static fields are process-wide state that the dialogs and the
 * device notifier share, and the notifier is opened as soon as the class is first initialized.
 */
using System;
using System.IO;
using LibUsbDotNet.DeviceNotify;

namespace zalvoRio
{
    /// <summary>
    /// The program's gateway to the drive (through the SCSI extensions on DriveInfo), its log,
    /// its settings and translations, and the input dialog's results.
    /// </summary>
    static class DeviceHelper
    {
        public static string currentLetter;
        public static string currentPassword;
        public static bool haveNewDrive = false;
        public static bool BreakSignal = false;

        public static string userInputUsername = "";
        public static string userPinCode = "";
        public static string userInputCode = "";

        /// <summary>
        /// Created by the static field initializer, so the notifier already exists, and handlers
        /// can subscribe to it, the first time any DeviceHelper member is touched.
        /// </summary>
        public static IDeviceNotifier UsbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();

        /// <summary>
        /// Serializes appends from threads of this process only; it does nothing against another
        /// process writing the same file.
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>
        /// An explicit delegate type is needed because the lambdas take ref parameters, which
        /// Action and Func cannot express.
        /// </summary>
        private delegate void DriveCommand(DriveInfo drive, ref byte status, ref byte[] sensekey);

        /// <summary>
        /// Runs one SCSI command on the drive; true on GOOD status. What the drive layer throws
        /// (no letter, a letter the system doesn't know, no kernel32) is logged as a failure.
        /// </summary>
        private static bool sendDriveCommand(string letter, string name, DriveCommand command)
        {
            try
            {
                // Starts at 0xFF, not 0 (GOOD), so a command that never writes the status is
                // reported as a failure.
                byte status = 0xFF;
                // The command may fill or replace this three-byte buffer; on failure it is logged
                // through BitConverter.ToString, for example bytes 1, 2 and 3 as "01-02-03".
                byte[] sensekey = new byte[3];
                command(new DriveInfo(letter), ref status, ref sensekey);
                if (status != 0)
                {
                    writeTextLog(name + " failed, status " + status + " sense " + BitConverter.ToString(sensekey));
                }
                return status == 0;
            }
            catch (Exception ex)
            {
                // Every exception, including a null or unknown letter rejected by the DriveInfo
                // constructor, becomes false; callers can only tell it from a bad status through
                // the log.
                writeTextLog(name + " error " + ex.Message);
                return false;
            }
        }

        public static bool readHidden(string letter, ref byte[] data, bool is4K)
        {
            // A lambda cannot capture a ref parameter, so the array goes through this local. Only
            // writes into that same array reach the caller, because an array the command assigns
            // to buffer never gets back into data.
            byte[] buffer = data;
            return sendDriveCommand(letter, "readHidden", (DriveInfo drive, ref byte status, ref byte[] sensekey) =>
                drive.readHidden(ref status, ref buffer, ref sensekey, is4K));
        }

        public static bool writeHidden(string letter, byte[] data, bool is4K)
        {
            // data is a value parameter, so the lambda captures it directly. Any array the command
            // puts into it stays inside this method.
            return sendDriveCommand(letter, "writeHidden", (DriveInfo drive, ref byte status, ref byte[] sensekey) =>
                drive.writeHidden(ref status, ref data, ref sensekey, is4K));
        }

        public static bool getCidData(string drive, ref byte[] data)
        {
            byte[] buffer = data;
            return sendDriveCommand(drive, "getCID", (DriveInfo info, ref byte status, ref byte[] sensekey) =>
                info.getCID(ref status, ref buffer, ref sensekey));
        }

        public static bool getAccessFWData(string letter, ref byte[] data)
        {
            byte[] buffer = data;
            return sendDriveCommand(letter, "getAccessFW", (DriveInfo drive, ref byte status, ref byte[] sensekey) =>
                drive.getAccessFW(ref status, ref buffer, ref sensekey));
        }

        /// <summary>
        /// The drive's size in sectors (last LBA + 1, from READ CAPACITY); 0 when it can't be read.
        /// </summary>
        public static long getCapacity(string letter)
        {
            // READ CAPACITY(10) answers eight bytes: the last LBA, then the block length, each
            // four bytes big-endian; only the first four are used.
            byte[] capacity = new byte[8];
            if (!sendDriveCommand(letter, "ReadCapcity", (DriveInfo drive, ref byte status, ref byte[] sensekey) =>
                drive.ReadCapcity(ref status, ref capacity, ref sensekey)))
            {
                return 0;
            }
            // The bytes are assembled big-endian in long, so a first byte of 0x80 or more cannot
            // turn the value negative. Example: 00 3B 9F FF gives 3907583.
            long lastLba = ((long)capacity[0] << 24) | ((long)capacity[1] << 16) | ((long)capacity[2] << 8) | capacity[3];
            // LBAs count from 0, so 3907583 gives 3907584 sectors; a successful read therefore
            // never returns 0, which keeps 0 free to mean failure.
            return lastLba + 1;
        }

        public static bool writeSectorData(string letter, ref byte[] buffer, long addr)
        {
            byte[] data = buffer;
            return sendDriveCommand(letter, "writeSector", (DriveInfo drive, ref byte status, ref byte[] sensekey) =>
                drive.writeSector(ref status, ref data, ref sensekey, addr));
        }

        /// <summary>
        /// Checks indices offset to offset+length-1. A length of 0 gives true, and a range past the
        /// end of the array throws IndexOutOfRangeException.
        /// </summary>
        public static bool IsAllZero(byte[] buffer, int offset, int length)
        {
            for (int i = offset; i < offset + length; ++i)
            {
                if (buffer[i] != 0)
                {
                    return false;
                }
            }
            return true;
        }

        public static void writeTextLog(string line)
        {
            try
            {
                lock (logLock)
                {
                    // Each call opens, appends one line to, and closes log.txt beside the program;
                    // a failing write only reaches the console, so logging never throws into its
                    // caller.
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), line + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("writeTextLog error " + ex.Message);
            }
        }

        /// <summary>
        /// The value of key in a key=value settings file in the program's folder; null when the
        /// file or the key is missing.
        /// </summary>
        public static string GetValueFromSettings(string fileName, string key)
        {
            return readValue(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName), key);
        }

        public static string GetLanguageFromSettings(string fileName)
        {
            string language = GetValueFromSettings(fileName, "Language");
            // A missing file, a missing key and an empty value all fall back to "en".
            return string.IsNullOrEmpty(language) ? "en" : language;
        }

        /// <summary>
        /// key's text in the language that settings.ini names, from lang\&lt;language&gt;.txt;
        /// the key itself when there is none.
        /// </summary>
        public static string gettranslations(string key)
        {
            // settings.ini is read again on every call, so a changed Language takes effect on the
            // next lookup. For example, Language=zh-TW reads lang\zh-TW.txt.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang", GetLanguageFromSettings("settings.ini") + ".txt");
            // A missing language file or key gives the key back unchanged, so "Label_unknown" is
            // shown as "Label_unknown".
            return readValue(file, key) ?? key;
        }

        private static string readValue(string path, string key)
        {
            try
            {
                if (!File.Exists(path))
                {
                    // A missing file returns null without a log line, unlike a read error.
                    return null;
                }
                // The first matching line wins; later duplicates of a key are ignored.
                foreach (string line in File.ReadAllLines(path))
                {
                    int separator = line.IndexOf('=');
                    // separator > 0 skips lines with no '=' or with an empty key. Keys are trimmed
                    // and compared case-sensitively, so " Language = zh-TW " matches "Language".
                    if (separator > 0 && line.Substring(0, separator).Trim() == key)
                    {
                        // Everything after the first '=' is the value, so a value may itself
                        // contain '='.
                        return line.Substring(separator + 1).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                // A read failure is logged and then treated like a missing key.
                writeTextLog("readValue error " + path + " " + ex.Message);
            }
            return null;
        }
    }
}
