using Bunifu.UI.WinForms;
using CodeVendor.Controls;
using Auth0.OidcClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ToggleSwitch = JCS.ToggleSwitch;
using LibUsbDotNet.DeviceNotify;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using PulseButton;
using System.Text.RegularExpressions;
using System.Text;

namespace zalvoRio
{
    public class FormInputUsername : Form
    {
        private Form1 ownerForm;

        public static string CONNECTED = "Connected";
        public static string DISCONNECTED = "Disconnected";
        static public String Data;
        static public String VID;
        static public String PID;
        static public String KeyDevice = "";
        static public String Action;
        public bool Armed = false;
        public bool TestMode = false;
        public bool Waiting = false;
        public const bool Debug = false;

        private int formMode;
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        private bool isSupportTrustCircle = true;
        private bool isSupportReadOnly = true;
        private enum OPMODE
        {
            LockUnlock = 0,
            LockLogin = 1
        }

        private enum UISTATE
        {
            Gone = 0,
            BeingReady,
            Normal,
            WP,
            Locked,
            NoLockWPass,
            Logined
        }





        private IContainer components = null;

        private Label label2;
        private Button Visit;
        private Label label1;

        private Dictionary<string, string> letterToPhy = new Dictionary<string, string>();

        private Label label3;
        private ToggleSwitch toggleSwitch1;

        private PictureBox typePictureBox;
        private ToggleSwitch toggleSwitch2;

        private Label label4;
        private Grouper driveOPGrouper;
        private PictureBox readOnlyPictureBox;
        private PictureBox trustCirclePictureBox;
        private Label label5;
        private Label label6;
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        private PictureBox progressPictureBox;
        private PictureBox crossPictureBox;

        private void setupProgress(bool display)
        {
            try
            {
                this.BeginInvoke(new System.Action(() =>
                {
                    progressPictureBox.Visible = display;

                    progressPictureBox.Refresh();
                }));
            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.StackTrace.ToString());
            }
        }

        private void Form_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                ownerForm.Location = new System.Drawing.Point(Location.X - ownerForm.Width / 2 + this.Width / 2, Location.Y - ownerForm.Height / 2 + this.Height / 2);
            }
        }

        private void setDriveOPGrouperColor(System.Drawing.Color newColor)
        {
            if (driveOPGrouper.InvokeRequired)
            {
                driveOPGrouper.Invoke(new MethodInvoker(delegate
                {
                    driveOPGrouper.BorderColor = newColor;
                }));
            }
            else
            {
                driveOPGrouper.BorderColor = newColor;
            }
        }

        private async void setUIState(int state)
        {
            DeviceHelper.writeTextLog("state" + state.ToString());
            await semaphore.WaitAsync();

            try
            {
                // Unsubscribe from the event
                readOnlyToggleSwitch.CheckedChanged -= this.readOnlyToggleSwitch_CheckedChanged;
                trustCircleToggleSwitch.CheckedChanged -= this.trustCircleToggleSwitch_CheckedChanged;

                // Set the flag to true to indicate programmatic setting
                isProgrammaticallySettingChecked = true;


                if (state == (int)UISTATE.Gone)
                {
                    await Task.Run(() =>
                {
                    readOnlyToggleSwitch.Invoke(new MethodInvoker(() =>
                    {

                        readOnlyToggleSwitch.Enabled = false;
                        readOnlyToggleSwitch.Checked = false;

                        readOnlyToggleSwitch.Refresh();
                    }));

                    trustCircleToggleSwitch.Invoke(new MethodInvoker(() =>
                    {

                        trustCircleToggleSwitch.Enabled = false;
                        trustCircleToggleSwitch.Checked = false;

                        trustCircleToggleSwitch.Refresh();
                    }));
                });

                    readOnlyPictureBox.Image = zalvoRio.Properties.Resources.btnReadOnly_dis;

                    trustCirclePictureBox.Image = zalvoRio.Properties.Resources.btnTrustCircle_dis;

                    setDriveOPGrouperColor(System.Drawing.Color.Transparent);

                }
                else if (state == (int)UISTATE.BeingReady)
                {
                    await Task.Run(() =>
                    {
                        readOnlyToggleSwitch.Invoke(new MethodInvoker(() =>
                        {

                            readOnlyToggleSwitch.Enabled = false;
                            readOnlyToggleSwitch.Checked = false;

                            readOnlyToggleSwitch.Refresh();
                        }));

                        trustCircleToggleSwitch.Invoke(new MethodInvoker(() =>
                        {

                            trustCircleToggleSwitch.Enabled = false;
                            trustCircleToggleSwitch.Checked = false;

                            trustCircleToggleSwitch.Refresh();
                        }));
                    });
                    readOnlyPictureBox.Image = zalvoRio.Properties.Resources.btnReadOnly_dis;

                    trustCirclePictureBox.Image = zalvoRio.Properties.Resources.btnTrustCircle_dis;

                    setDriveOPGrouperColor(System.Drawing.Color.Transparent);
                }
                else if (state == (int)UISTATE.Normal)
                {
                    await Task.Run(() =>
                    {

                        readOnlyToggleSwitch.Invoke(new MethodInvoker(() =>
                        {

                            readOnlyToggleSwitch.Enabled = isSupportReadOnly;
                            readOnlyToggleSwitch.Checked = false;

                            readOnlyToggleSwitch.Refresh();
                        }));

                        trustCircleToggleSwitch.Invoke(new MethodInvoker(() =>
                        {

                            trustCircleToggleSwitch.Enabled = isSupportTrustCircle;
                            trustCircleToggleSwitch.Checked = false;

                            if (AppleLogin.HasOwnerSet() == false && AppleLogin.GetAndroidLockFlag() == 0)
                            {
                                trustCircleToggleSwitch.Enabled = false;
                                trustCircleToggleSwitch.Refresh();
                            }
                            else
                            {
                                trustCircleToggleSwitch.Refresh();
                            }
                        }));
                    });

                    readOnlyPictureBox.Image = zalvoRio.Properties.Resources.btnReadOnly_0;
                    trustCirclePictureBox.Image = zalvoRio.Properties.Resources.btnTrustCircle_0;

                    setDriveOPGrouperColor(System.Drawing.Color.Transparent);
                }
                else if (state == (int)UISTATE.WP)
                {
                    await Task.Run(() =>
                    {
                        readOnlyToggleSwitch.Invoke(new MethodInvoker(() =>
                        {

                            readOnlyToggleSwitch.Checked = isSupportReadOnly;
                            readOnlyToggleSwitch.Enabled = true;

                            readOnlyToggleSwitch.Refresh();
                        }));

                        trustCircleToggleSwitch.Invoke(new MethodInvoker(() =>
                        {

                            trustCircleToggleSwitch.Enabled = false;
                            trustCircleToggleSwitch.Checked = false;

                            trustCircleToggleSwitch.Refresh();
                        }));

                        readOnlyPictureBox.Image = zalvoRio.Properties.Resources.btnReadOnly_1;

                        trustCirclePictureBox.Image = zalvoRio.Properties.Resources.btnTrustCircle_dis;

                        setDriveOPGrouperColor(System.Drawing.Color.Transparent);
                    });

                }
                else if (state == (int)UISTATE.Locked || state == (int)UISTATE.Logined)
                {
                    await Task.Run(() =>
                    {
                        readOnlyToggleSwitch.Invoke(new MethodInvoker(() =>
                        {

                            readOnlyToggleSwitch.Checked = false;

                            readOnlyToggleSwitch.Enabled = false;

                            readOnlyToggleSwitch.Refresh();
                        }));

                        trustCircleToggleSwitch.Invoke(new MethodInvoker(() =>
                        {

                            trustCircleToggleSwitch.Enabled = isSupportTrustCircle;
                            trustCircleToggleSwitch.Checked = true;

                            trustCircleToggleSwitch.Refresh();
                        }));

                        readOnlyPictureBox.Image = zalvoRio.Properties.Resources.btnReadOnly_dis;
                        trustCirclePictureBox.Image = zalvoRio.Properties.Resources.btnTrustCircle_1;

                        setDriveOPGrouperColor(System.Drawing.Color.Transparent);
                    });

                }

                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.StackTrace.ToString());
            }
            finally
            {
                // Reset the flag to false after programmatic setting is complete
                isProgrammaticallySettingChecked = false;

                readOnlyToggleSwitch.CheckedChanged += this.readOnlyToggleSwitch_CheckedChanged;
                trustCircleToggleSwitch.CheckedChanged += this.trustCircleToggleSwitch_CheckedChanged;

                semaphore.Release();
            }
        }

        private BunifuToggleSwitch2 readOnlyToggleSwitch;
        private BunifuToggleSwitch2 trustCircleToggleSwitch;
        private GroupBox pinCodeGroupBox;
        private Label label8;
        private PulseButton.PulseButton pinCodePulseButton;
        private TextBox pinCodeTextBox;
        private Label productTypeLabel;

        private void setupTextPrompt()
        {
            if (formMode == (int)OPMODE.LockUnlock)
            {
                label8.Text = DeviceHelper.gettranslations("Msg_PlzInputName");
            }
            else if (formMode == (int)OPMODE.LockLogin)
            {
                label8.Text = DeviceHelper.gettranslations("Msg_PlzInputPin");
            }
            else if (formMode == 2)
            {
                label8.Text = DeviceHelper.gettranslations("Msg_PlzInputCode");
            }
        }

        private void setSubProductType()
        {
            try
            {
                byte[] accessData = new byte[16];
                DeviceHelper.getAccessFWData(DeviceHelper.currentLetter, ref accessData);
                String accessDataName = Encoding.ASCII.GetString(accessData);

                if (accessDataName.Contains("AC") || accessDataName.Contains("AD"))
                {
                    productTypeLabel.Text = "USB-A and USB-C";
                    typePictureBox.Size = new Size(159, 35);
                    typePictureBox.Image = zalvoRio.Properties.Resources.iXflash_logo;
                }

                if (accessDataName.Contains("AL"))
                {
                    productTypeLabel.Text = "USB-A and Lightning";
                    typePictureBox.Size = new Size(159, 35);
                    typePictureBox.Image = zalvoRio.Properties.Resources.iXflash_logo;
                }

                if (accessDataName.Contains("CL"))
                {
                    productTypeLabel.Text = "USB-C and Lightning";
                    typePictureBox.Size = new Size(159, 35);
                    typePictureBox.Image = zalvoRio.Properties.Resources.iXflash_logo;
                }

                if (accessDataName.Contains("AA"))
                {
                    productTypeLabel.Text = "USB-A";
                    typePictureBox.Size = new Size(159, 35);
                    typePictureBox.Image = zalvoRio.Properties.Resources.iXCube_logo;
                }

                if (accessDataName.Contains("CC"))
                {
                    productTypeLabel.Text = "USB-C";
                    typePictureBox.Size = new Size(159, 35);
                    typePictureBox.Image = zalvoRio.Properties.Resources.iXCube_logo;
                }

                if (accessDataName.Contains("XA"))
                {
                    productTypeLabel.Text = "USB-C 65W";
                    typePictureBox.Size = new Size(159, 35);
                    typePictureBox.Image = zalvoRio.Properties.Resources.iXCharger_logo;
                }

                if (accessDataName.Contains("XB"))
                {
                    productTypeLabel.Text = "USB-C 140W";
                    typePictureBox.Size = new Size(159, 35);
                    typePictureBox.Image = zalvoRio.Properties.Resources.iXCharger_logo;
                }
            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.ToString());
            }
        }

        private void setProductTypeLogo(string pid)
        {
            if (pid.ToUpper() == "2372")
            {
                typePictureBox.Size = new Size(200, 60);
                typePictureBox.Image = zalvoRio.Properties.Resources.iXflash_logo_black_01;

            }
            else if (pid.ToUpper() == "2972")
            {
                typePictureBox.Size = new Size(200, 70);
                typePictureBox.Image = zalvoRio.Properties.Resources.iXCube_logo_only_01;
            }
            else if (pid.ToUpper() == "2A71")
            {
                typePictureBox.Size = new Size(305, 100);
                typePictureBox.Image = zalvoRio.Properties.Resources.iXCharger_logo_01;
            }


        }





        public FormInputUsername(Form1 owner, int mode)
        {
            InitializeComponent();
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(128, 128);
            this.Activated += FormInputUsername_Activated;
            ownerForm = owner;
            formMode = mode;
        }

        private void FormInputUsername_Activated(object sender, EventArgs e)
        {
            pinCodeTextBox.Focus();
        }

        public void prepareUI()
        {
            try
            {
                DeviceHelper.writeTextLog("FormPinCheck is shown");

                setupTextPrompt();
                setSubProductType();

                isSupportTrustCircle = AppleLogin.checkedTrustEnable();
                isSupportReadOnly = AppleLogin.checkedReadOnlyEnable();

            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.ToString());
            }
            pinCodeTextBox.Focus();
        }

        private void SetupFormUI()
        {
            try
            {

                label6.Text = DeviceHelper.gettranslations("Label_readonly");
                label5.Text = DeviceHelper.gettranslations("Label_trustcircle");
                pinCodePulseButton.Text = DeviceHelper.gettranslations("Label_confirmbtn");

                LanguageUI.AlignCenterX(readOnlyPictureBox, label6);
                LanguageUI.AlignCenterX(readOnlyPictureBox, readOnlyToggleSwitch);

                LanguageUI.AlignCenterX(trustCirclePictureBox, label5);
                LanguageUI.AlignCenterX(trustCirclePictureBox, trustCircleToggleSwitch);

                LanguageUI.AlignParentCenterX(pinCodeGroupBox, pinCodeTextBox);
                LanguageUI.AlignParentCenterX(pinCodeGroupBox, pinCodePulseButton);
                var fontName = LanguageUI.GetFontForLang(
                    DeviceHelper.GetLanguageFromSettings("settings.ini"));
                LanguageUI.ApplyFontSelective(label8, fontName);
                LanguageUI.ApplyFontSelective(label6, fontName);
                LanguageUI.ApplyFontSelective(label5, fontName);

            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.ToString());
            }
        }
        private void zalvoRio_Load(object sender, EventArgs e)
        {

            SetupFormUI();

            DoubleBuffered = true;

            this.MouseDown += Form_MouseDown;
            driveOPGrouper.MouseDown += Form_MouseDown;

            DeviceHelper.UsbDeviceNotifier.OnDeviceNotify += OnDeviceNotifyEvent_FormInput;
            FormClosed += (s, args) => DeviceHelper.UsbDeviceNotifier.OnDeviceNotify -= OnDeviceNotifyEvent_FormInput;

            setUIState((int)UISTATE.Gone);

            DeviceHelper.writeTextLog("end Task");


        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            pinCodeTextBox.Focus();
        }

        public string Between(string STR, string FirstString, string LastString)
        {
            int Pos1 = STR.IndexOf(FirstString) + FirstString.Length;
            int Pos2 = STR.IndexOf(LastString);
            return STR.Substring(Pos1, Pos2 - Pos1);
        }
        public string GetPID(string STR)
        {
            STR = STR.Split('&')[1];
            return Between(STR, "PID_", "#");
        }
        public string GetVID(string STR)
        {
            return Between(STR, "VID_", "&PID_");
        }

        public string GetAction(string STR)
        {
            if (STR.Contains("VID_"))
            {
                if (STR.Contains("DeviceArrival"))
                {
                    return CONNECTED;
                }
                else
                {
                    if (STR.Contains("DeviceRemoveComplete"))
                    {
                        AppleLogin.hiddenData = null;
                        setUIState((int)UISTATE.Gone);
                        return DISCONNECTED;
                    }
                }
            }
            return "Other";
        }

        void LogEvent(string STR)
        {
            DeviceHelper.writeTextLog(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + ": " + STR);
        }

        private bool isProgrammaticallySettingChecked = false;

        private void OnDeviceNotifyEvent_FormInput(object sender, DeviceNotifyEventArgs e)
        {



            Data = e.ToString();
            Action = GetAction(Data);

            if (Action == CONNECTED || Action == "Other")
            {
                if (Data.Contains("DeviceArrival"))
                {
                    if (Data.Contains("VID_"))
                    {
                        string mvid = GetVID(Data);
                        string mpid = GetPID(Data);

                        int phyID = getDriveByPIDVID(mvid, mpid);
                        if (phyID != 0 && phyID != -1)
                        {
                            DeviceHelper.writeTextLog("Add phyID from VID" + phyID);
                        }
                    }
                    else if (Data.Contains("Letter:"))
                    {
                        var driveLetter = Data.Split(new string[] { "Letter:" }, StringSplitOptions.None)[1].Split(']')[0];
                        DeviceHelper.currentLetter = driveLetter;
                        DeviceHelper.writeTextLog("Add phyID" + driveLetter);

                        DeviceHelper.haveNewDrive = true;



                        setUIState((int)UISTATE.BeingReady);

                    }
                }
            }


            LogEvent(Data);
            if ((Waiting) && (Action == DISCONNECTED))
            {
                VID = GetVID(Data);

                PID = GetPID(Data);
                KeyDevice = VID + ":" + PID;
                Waiting = false;
            }
            if (Action == DISCONNECTED)
            {
                VID = GetVID(Data);

                PID = GetPID(Data);
                string mKeyDevice = VID + ":" + PID;
                System.Console.WriteLine("Current Device: " + mKeyDevice);

            }


        }

        int getDriveByPIDVID(string mvid, string mpid)
        {
            letterToPhy.Clear();
            makeDriveLetterAssocArray();

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable)
                {
                    string wVID2 = "";
                    string wPID2 = "";

                    if ((wVID2 == mvid) && (wPID2 == mpid))
                    {
                        return int.Parse(letterToPhy[drive.Name.Split('\\')[0]]);
                    }
                }
            }
            return -1;
        }

        void makeDriveLetterAssocArray()
        {
            ManagementScope scope = new ManagementScope(@"\\" + Environment.MachineName + @"\root\CIMV2");
            SelectQuery query = new SelectQuery("SELECT * FROM Win32_DiskDrive");

            EnumerationOptions enumerationOptions = new EnumerationOptions
            {
                Timeout = ManagementOptions.InfiniteTimeout,
                Rewindable = false,
                ReturnImmediately = true
            };

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query, enumerationOptions))
            {
                letterToPhy.Clear();
                foreach (ManagementObject disk in searcher.Get())
                {
                    using (ManagementObjectSearcher diskSearcher = new ManagementObjectSearcher("Associators of {Win32_DiskDrive.DeviceID='" + disk.Properties["DeviceID"].Value.ToString() + "'}" +
                                                            "where AssocClass=Win32_DiskDriveToDiskPartition"))
                    {
                        diskSearcher.Options.Timeout = ManagementOptions.InfiniteTimeout;
                        foreach (ManagementObject partition in diskSearcher.Get())
                        {
                            string phyName = partition.Properties["DeviceID"].Value.ToString().Split(',')[0].Split('#')[1];

                            using (ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher(
                                         "Associators of {Win32_DiskPartition.DeviceID='" + partition.Properties["DeviceID"].Value.ToString() + "'} " +
                                         "where AssocClass=Win32_LogicalDiskToPartition"))
                            {
                                partitionSearcher.Options.Timeout = ManagementOptions.InfiniteTimeout;
                                foreach (ManagementObject drive in partitionSearcher.Get())
                                {
                                    DeviceHelper.writeTextLog($"logical disk{drive.Properties["DeviceID"].Value.ToString()}phy{phyName}{Environment.NewLine}");
                                    letterToPhy.Add(drive.Properties["DeviceID"].Value.ToString(), phyName);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static bool TryGetDriverIdParent(string DeviceID, out string resultDeviceID)
        {
            resultDeviceID = "";
            try
            {
                int flags = 0;
                int SUCCESS = 0;

                int devInst = 0;
                if (CM_Locate_DevNodeA(ref devInst, DeviceID, flags) != SUCCESS)
                    return false;
                uint parentInst;
                if (CM_Get_Parent(out parentInst, (uint)devInst, flags) != SUCCESS)
                    return false;
                int deviceIDLen;
                if (CM_Get_Device_ID_Size(out deviceIDLen, parentInst) != SUCCESS)
                    return false;
                var sb = new char[deviceIDLen];
                if (CM_Get_Device_ID(parentInst, sb, deviceIDLen, 0) != SUCCESS)
                    return false;
                resultDeviceID = new string(sb);
                return true;
            }
            catch (Exception ex)
            {
                ex.StackTrace.ToString();
                return false;
            }
        }
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern int CM_Locate_DevNodeA(ref int pdnDevInst, string pDeviceID, int ulFlags);
        [DllImport("setupapi.dll")]
        public static extern int CM_Get_Parent(out uint pdnDevInst, uint dnDevInst, int ulFlags);
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern int CM_Get_Device_ID_Size(out int pulLen, uint dnDevInst, int flags = 0);
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode)]
        public static extern int CM_Get_Device_ID(uint dnDevInst, [Out] char[] buffer, int bufferLen, int flags);
        public void GetPidVidFromDriveLetter(string driveLetter, ref string wVID, ref string wPID)
        {
            var phyNumber = letterToPhy[driveLetter];

            using (ManagementObjectSearcher usbWalker = new ManagementObjectSearcher(@"SELECT * FROM Win32_DiskDrive WHERE Index = " + phyNumber))
            {
                foreach (ManagementObject item in usbWalker.Get())
                {
                    string pnp = item["PNPDeviceID"].ToString();
                    Console.WriteLine("PNP" + pnp);

                    string parent;
                    bool resultParent = TryGetDriverIdParent(pnp, out parent);
                    Console.WriteLine("Parent" + parent);

                    // should return something like: USB\VID_1058&PID_25A1\575836314133363836315232

                    int i = parent.IndexOf("VID_");
                    if (i >= 0)
                    {
                        i += 4;
                        wVID = parent.Substring(i, 4);
                        i += 4;
                        i = parent.IndexOf("PID_", i);
                        if (i >= 0)
                        {
                            i += 4;
                            wPID = parent.Substring(i, 4);
                            if (resultParent)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            Console.WriteLine("No USB device found on drive letter " + driveLetter);
        }

        private void readOnlyToggleSwitch_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void Exit()
        {
            try
            {
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// log out
        /// </summary>
        /// <returns></returns>
        private async Task subFormLogout()
        {
            try
            {
                DeviceHelper.writeTextLog("logout 2");
                DeviceHelper.UsbDeviceNotifier.OnDeviceNotify -= this.OnDeviceNotifyEvent_FormInput;
                DeviceHelper.writeTextLog("logout 6");
                ownerForm.Visible = true;
                DeviceHelper.UsbDeviceNotifier.OnDeviceNotify += this.OnDeviceNotifyEvent_FormInput;
            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.ToString());
            }




        }



        private async void crossPictureBox_Click(object sender, EventArgs e)
        {
            DeviceHelper.UsbDeviceNotifier.OnDeviceNotify -= OnDeviceNotifyEvent_FormInput;
            await Task.Run(() =>
            {
                DeviceHelper.BreakSignal = false;
            });
            Exit();

        }

        private async void logoutButton_Click(object sender, EventArgs e)
        {
            try
            {
                setupProgress(true);
                DeviceHelper.writeTextLog("lock drive back");
                if (ownerForm != null)
                {
                    await ownerForm.auth0LoginProcess((int)OPMODE.LockUnlock, true, true);
                }
                DeviceHelper.writeTextLog("lock drive back start to logout");
                await subFormLogout();
                DeviceHelper.writeTextLog("lock drive back after logouut");

                setupProgress(false);
                if (ownerForm != null)
                {
                    ownerForm.setLockUI();
                }
                this.Close();
            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.ToString());
            }
        }

        private void pinCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            if (formMode == (int)OPMODE.LockUnlock)
            {
                truncateTextbox();
            }
            else if (formMode == (int)OPMODE.LockLogin)
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null && textBox.Text.Length == 6)
                {
                    // User has entered 6 characters in the pinCodeTextBox
                    DeviceHelper.userPinCode = "";
                    DeviceHelper.userPinCode += pinCodeTextBox.Text;

                    pinCodePulseButton.Focus();
                }
            }

        }

        private string TruncateToUtf8ByteLength(string input, int maxBytes)
        {
            if (Encoding.UTF8.GetBytes(input).Length <= maxBytes)
            {
                return input;
            }

            int byteCount = 0;
            int charCount = 0;

            foreach (char c in input)
            {
                int charBytes = Encoding.UTF8.GetByteCount(new char[] { c });

                if (byteCount + charBytes > maxBytes)
                {
                    break;
                }

                byteCount += charBytes;
                charCount++;
            }

            return input.Substring(0, charCount);
        }

        private void truncateTextbox()
        {
            string currentText = pinCodeTextBox.Text;
            if (Encoding.UTF8.GetBytes(currentText).Length > 15)
            {
                pinCodeTextBox.Text = TruncateToUtf8ByteLength(currentText, 15);
                pinCodeTextBox.SelectionStart = pinCodeTextBox.Text.Length;
            }
        }

        private void pinCodePulseButton_Click(object sender, EventArgs e)
        {

            if (formMode == (int)OPMODE.LockUnlock)
            {
                truncateTextbox();
                DeviceHelper.userInputUsername = "";
                DeviceHelper.userInputUsername += pinCodeTextBox.Text;
                Close();
            }
            else if (formMode == (int)OPMODE.LockLogin)
            {
                string pattern = @"^\d{4,6}$";
                if (Regex.IsMatch(pinCodeTextBox.Text, pattern) == false)
                {
                    MessageBox.Show(DeviceHelper.gettranslations("Msg_PinNotLegal"));
                    pinCodeTextBox.Focus();
                    return;
                }
                DeviceHelper.userPinCode = "";
                DeviceHelper.userPinCode += pinCodeTextBox.Text;
                Close();
            }
            if (formMode == 2)
            {
                DeviceHelper.userInputCode = "";
                DeviceHelper.userInputCode += pinCodeTextBox.Text;
                Close();
            }
        }

        private void trustCircleToggleSwitch_CheckedChanged(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label4 = new System.Windows.Forms.Label();
            this.Visit = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.driveOPGrouper = new CodeVendor.Controls.Grouper();
            this.trustCircleToggleSwitch = new Bunifu.UI.WinForms.BunifuToggleSwitch2();
            this.productTypeLabel = new System.Windows.Forms.Label();
            this.readOnlyToggleSwitch = new Bunifu.UI.WinForms.BunifuToggleSwitch2();
            this.progressPictureBox = new System.Windows.Forms.PictureBox();
            this.typePictureBox = new System.Windows.Forms.PictureBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.trustCirclePictureBox = new System.Windows.Forms.PictureBox();
            this.readOnlyPictureBox = new System.Windows.Forms.PictureBox();
            this.pinCodeGroupBox = new System.Windows.Forms.GroupBox();
            this.pinCodeTextBox = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.pinCodePulseButton = new PulseButton.PulseButton();
            this.toggleSwitch1 = new JCS.ToggleSwitch();
            this.toggleSwitch2 = new JCS.ToggleSwitch();
            this.crossPictureBox = new System.Windows.Forms.PictureBox();
            this.driveOPGrouper.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.typePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trustCirclePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.readOnlyPictureBox)).BeginInit();
            this.pinCodeGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.crossPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label4.Location = new System.Drawing.Point(59, 111);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(164, 47);
            this.label4.TabIndex = 16;
            this.label4.Text = "Trust Circle Info";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Visit
            // 
            this.Visit.BackColor = System.Drawing.SystemColors.Desktop;
            this.Visit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Visit.ForeColor = System.Drawing.Color.White;
            this.Visit.Location = new System.Drawing.Point(93, 197);
            this.Visit.Name = "Visit";
            this.Visit.Size = new System.Drawing.Size(94, 32);
            this.Visit.TabIndex = 2;
            this.Visit.Text = "Check";
            this.Visit.UseVisualStyleBackColor = false;
            this.Visit.Click += new System.EventHandler(this.Visit_Click);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label3.Location = new System.Drawing.Point(79, 111);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(121, 47);
            this.label3.TabIndex = 16;
            this.label3.Text = "Trust Circle";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(442, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 22);
            this.label2.TabIndex = 1;
            this.label2.Text = "Version: 1.0a";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label1.Location = new System.Drawing.Point(75, 114);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(121, 47);
            this.label1.TabIndex = 0;
            this.label1.Text = "Read Only";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // driveOPGrouper
            // 
            this.driveOPGrouper.BackgroundColor = System.Drawing.Color.Transparent;
            this.driveOPGrouper.BackgroundGradientColor = System.Drawing.Color.Transparent;
            this.driveOPGrouper.BackgroundGradientMode = CodeVendor.Controls.Grouper.GroupBoxGradientMode.None;
            this.driveOPGrouper.BorderColor = System.Drawing.Color.Transparent;
            this.driveOPGrouper.BorderThickness = 1F;
            this.driveOPGrouper.Controls.Add(this.trustCircleToggleSwitch);
            this.driveOPGrouper.Controls.Add(this.productTypeLabel);
            this.driveOPGrouper.Controls.Add(this.readOnlyToggleSwitch);
            this.driveOPGrouper.Controls.Add(this.progressPictureBox);
            this.driveOPGrouper.Controls.Add(this.typePictureBox);
            this.driveOPGrouper.Controls.Add(this.label6);
            this.driveOPGrouper.Controls.Add(this.label5);
            this.driveOPGrouper.Controls.Add(this.trustCirclePictureBox);
            this.driveOPGrouper.Controls.Add(this.readOnlyPictureBox);
            this.driveOPGrouper.Controls.Add(this.pinCodeGroupBox);
            this.driveOPGrouper.CustomGroupBoxColor = System.Drawing.Color.White;
            this.driveOPGrouper.GroupImage = null;
            this.driveOPGrouper.GroupTitle = "";
            this.driveOPGrouper.Location = new System.Drawing.Point(39, 125);
            this.driveOPGrouper.Name = "driveOPGrouper";
            this.driveOPGrouper.Padding = new System.Windows.Forms.Padding(20);
            this.driveOPGrouper.PaintGroupBox = false;
            this.driveOPGrouper.RoundCorners = 10;
            this.driveOPGrouper.ShadowColor = System.Drawing.Color.DarkGray;
            this.driveOPGrouper.ShadowControl = false;
            this.driveOPGrouper.ShadowThickness = 3;
            this.driveOPGrouper.Size = new System.Drawing.Size(734, 413);
            this.driveOPGrouper.TabIndex = 20;
            // 
            // trustCircleToggleSwitch
            // 
            this.trustCircleToggleSwitch.BackColor = System.Drawing.Color.Transparent;
            this.trustCircleToggleSwitch.Checked = false;
            this.trustCircleToggleSwitch.CheckedBackColor = System.Drawing.Color.DodgerBlue;
            this.trustCircleToggleSwitch.CheckedSwitchColor = System.Drawing.Color.White;
            this.trustCircleToggleSwitch.CheckedSwitchStyle = Bunifu.UI.WinForms.BunifuToggleSwitch2.SwitchStyles.Rounded;
            this.trustCircleToggleSwitch.Location = new System.Drawing.Point(92, 348);
            this.trustCircleToggleSwitch.Name = "trustCircleToggleSwitch";
            this.trustCircleToggleSwitch.OutlineThickness = 2;
            this.trustCircleToggleSwitch.Size = new System.Drawing.Size(73, 26);
            this.trustCircleToggleSwitch.TabIndex = 42;
            this.trustCircleToggleSwitch.UncheckedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(189)))), ((int)(((byte)(189)))));
            this.trustCircleToggleSwitch.UncheckedSwitchColor = System.Drawing.Color.White;
            this.trustCircleToggleSwitch.UncheckedSwitchStyle = Bunifu.UI.WinForms.BunifuToggleSwitch2.SwitchStyles.Rounded;
            this.trustCircleToggleSwitch.CheckedChanged += new System.EventHandler(this.trustCircleToggleSwitch_CheckedChanged);
            // 
            // productTypeLabel
            // 
            this.productTypeLabel.AutoSize = true;
            this.productTypeLabel.Font = new System.Drawing.Font("Segoe UI", 19F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.productTypeLabel.Location = new System.Drawing.Point(400, 56);
            this.productTypeLabel.Name = "productTypeLabel";
            this.productTypeLabel.Size = new System.Drawing.Size(196, 25);
            this.productTypeLabel.TabIndex = 28;
            this.productTypeLabel.Text = "USB C to USB Type C";
            // 
            // readOnlyToggleSwitch
            // 
            this.readOnlyToggleSwitch.BackColor = System.Drawing.Color.Transparent;
            this.readOnlyToggleSwitch.Checked = false;
            this.readOnlyToggleSwitch.CheckedBackColor = System.Drawing.Color.DodgerBlue;
            this.readOnlyToggleSwitch.CheckedSwitchColor = System.Drawing.Color.White;
            this.readOnlyToggleSwitch.CheckedSwitchStyle = Bunifu.UI.WinForms.BunifuToggleSwitch2.SwitchStyles.Rounded;
            this.readOnlyToggleSwitch.Location = new System.Drawing.Point(93, 210);
            this.readOnlyToggleSwitch.Name = "readOnlyToggleSwitch";
            this.readOnlyToggleSwitch.OutlineThickness = 2;
            this.readOnlyToggleSwitch.Size = new System.Drawing.Size(73, 26);
            this.readOnlyToggleSwitch.TabIndex = 40;
            this.readOnlyToggleSwitch.UncheckedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(189)))), ((int)(((byte)(189)))));
            this.readOnlyToggleSwitch.UncheckedSwitchColor = System.Drawing.Color.White;
            this.readOnlyToggleSwitch.UncheckedSwitchStyle = Bunifu.UI.WinForms.BunifuToggleSwitch2.SwitchStyles.Rounded;
            this.readOnlyToggleSwitch.CheckedChanged += new System.EventHandler(this.readOnlyToggleSwitch_CheckedChanged);
            // 
            // progressPictureBox
            // 
            this.progressPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.progressPictureBox.Image = zalvoRio.Properties.Resources._49dc4206ca22a6f50fd4ccca3e1c751f;
            this.progressPictureBox.Location = new System.Drawing.Point(40, 34);
            this.progressPictureBox.Name = "progressPictureBox";
            this.progressPictureBox.Size = new System.Drawing.Size(80, 73);
            this.progressPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.progressPictureBox.TabIndex = 30;
            this.progressPictureBox.TabStop = false;
            this.progressPictureBox.Visible = false;
            // 
            // typePictureBox
            // 
            this.typePictureBox.BackColor = System.Drawing.Color.Transparent;
            this.typePictureBox.Location = new System.Drawing.Point(175, 50);
            this.typePictureBox.Name = "typePictureBox";
            this.typePictureBox.Size = new System.Drawing.Size(159, 35);
            this.typePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.typePictureBox.TabIndex = 30;
            this.typePictureBox.TabStop = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.label6.Location = new System.Drawing.Point(54, 126);
            this.label6.MaximumSize = new System.Drawing.Size(150, 0);
            this.label6.MinimumSize = new System.Drawing.Size(150, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(150, 21);
            this.label6.TabIndex = 26;
            this.label6.Text = "Read Only";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.label5.Location = new System.Drawing.Point(53, 246);
            this.label5.MaximumSize = new System.Drawing.Size(150, 0);
            this.label5.MinimumSize = new System.Drawing.Size(150, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(150, 21);
            this.label5.TabIndex = 26;
            this.label5.Text = "Trust Circle";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // trustCirclePictureBox
            // 
            this.trustCirclePictureBox.Image = zalvoRio.Properties.Resources.btnTrustCircle_0;
            this.trustCirclePictureBox.Location = new System.Drawing.Point(104, 289);
            this.trustCirclePictureBox.Name = "trustCirclePictureBox";
            this.trustCirclePictureBox.Size = new System.Drawing.Size(50, 50);
            this.trustCirclePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.trustCirclePictureBox.TabIndex = 24;
            this.trustCirclePictureBox.TabStop = false;
            // 
            // readOnlyPictureBox
            // 
            this.readOnlyPictureBox.Image = zalvoRio.Properties.Resources.btnReadOnly_0;
            this.readOnlyPictureBox.Location = new System.Drawing.Point(104, 151);
            this.readOnlyPictureBox.Name = "readOnlyPictureBox";
            this.readOnlyPictureBox.Size = new System.Drawing.Size(50, 50);
            this.readOnlyPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.readOnlyPictureBox.TabIndex = 23;
            this.readOnlyPictureBox.TabStop = false;
            // 
            // pinCodeGroupBox
            // 
            this.pinCodeGroupBox.BackColor = System.Drawing.Color.Transparent;
            this.pinCodeGroupBox.Controls.Add(this.pinCodeTextBox);
            this.pinCodeGroupBox.Controls.Add(this.label8);
            this.pinCodeGroupBox.Controls.Add(this.pinCodePulseButton);
            this.pinCodeGroupBox.Location = new System.Drawing.Point(240, 120);
            this.pinCodeGroupBox.Name = "pinCodeGroupBox";
            this.pinCodeGroupBox.Size = new System.Drawing.Size(450, 230);
            this.pinCodeGroupBox.TabIndex = 36;
            this.pinCodeGroupBox.TabStop = false;
            // 
            // pinCodeTextBox
            // 
            this.pinCodeTextBox.Font = new System.Drawing.Font("Segoe UI", 32F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pinCodeTextBox.Location = new System.Drawing.Point(137, 80);
            this.pinCodeTextBox.Name = "pinCodeTextBox";
            this.pinCodeTextBox.Size = new System.Drawing.Size(160, 50);
            this.pinCodeTextBox.TabIndex = 36;
            this.pinCodeTextBox.TextChanged += new System.EventHandler(this.pinCodeTextBox_TextChanged);

            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
            ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(20, 28);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(88, 25);
            this.label8.TabIndex = 34;
            this.label8.Text = "Pin Code";
            // 
            // pinCodePulseButton
            // 
            this.pinCodePulseButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pinCodePulseButton.ButtonColorBottom = System.Drawing.Color.AliceBlue;
            this.pinCodePulseButton.ButtonColorTop = System.Drawing.Color.AliceBlue;
            this.pinCodePulseButton.FocusColor = System.Drawing.Color.AliceBlue;
            this.pinCodePulseButton.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pinCodePulseButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.pinCodePulseButton.Location = new System.Drawing.Point(197, 161);
            this.pinCodePulseButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.pinCodePulseButton.Name = "pinCodePulseButton";
            this.pinCodePulseButton.NumberOfPulses = 1;
            this.pinCodePulseButton.PulseColor = System.Drawing.Color.Transparent;
            this.pinCodePulseButton.PulseSpeed = 0.2F;
            this.pinCodePulseButton.PulseWidth = 1;
            this.pinCodePulseButton.ShapeType = PulseButton.PulseButton.Shape.Rectangle;
            this.pinCodePulseButton.Size = new System.Drawing.Size(112, 28);
            this.pinCodePulseButton.TabIndex = 33;
            this.pinCodePulseButton.Text = "Confirm";
            this.pinCodePulseButton.Click += new System.EventHandler(this.pinCodePulseButton_Click);

            // 
            // toggleSwitch1
            // 
            this.toggleSwitch1.Location = new System.Drawing.Point(102, 197);
            this.toggleSwitch1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.toggleSwitch1.Name = "toggleSwitch1";
            this.toggleSwitch1.OffFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular,
            System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toggleSwitch1.OnFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular,
            System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toggleSwitch1.Size = new System.Drawing.Size(67, 22);
            this.toggleSwitch1.Style = JCS.ToggleSwitch.ToggleSwitchStyle.IOS5;
            this.toggleSwitch1.TabIndex = 15;

            // 
            // toggleSwitch2
            // 
            this.toggleSwitch2.Location = new System.Drawing.Point(101, 210);
            this.toggleSwitch2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.toggleSwitch2.Name = "toggleSwitch2";
            this.toggleSwitch2.OffFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular,
            System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toggleSwitch2.OnFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular,
            System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toggleSwitch2.Size = new System.Drawing.Size(67, 22);
            this.toggleSwitch2.Style = JCS.ToggleSwitch.ToggleSwitchStyle.IOS5;
            this.toggleSwitch2.TabIndex = 16;

            // 
            // crossPictureBox
            // 
            this.crossPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.crossPictureBox.Image = zalvoRio.Properties.Resources.ICON_LS_72_02;
            this.crossPictureBox.Location = new System.Drawing.Point(751, 18);
            this.crossPictureBox.Name = "crossPictureBox";
            this.crossPictureBox.Size = new System.Drawing.Size(32, 32);
            this.crossPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.crossPictureBox.TabIndex = 31;
            this.crossPictureBox.TabStop = false;
            this.crossPictureBox.Click += new System.EventHandler(this.crossPictureBox_Click);
            // 
            // FormInputUsername
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackgroundImage = zalvoRio.Properties.Resources.eldemex_background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.crossPictureBox);
            this.Controls.Add(this.driveOPGrouper);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormInputUsername";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ixFlash";
            this.Load += new System.EventHandler(this.zalvoRio_Load);
            this.driveOPGrouper.ResumeLayout(false);
            this.driveOPGrouper.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.typePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trustCirclePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.readOnlyPictureBox)).EndInit();
            this.pinCodeGroupBox.ResumeLayout(false);
            this.pinCodeGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.crossPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        private void Visit_Click(object sender, EventArgs e)
        {
            Process.Start("IExplore.exe", "http://www.vendor-site.example/software.html");
        }

        private void linkLabel1_LinkClicked_1(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("IExplore.exe", "http://www.vendor-site.example/software.html");
        }
    }
}
