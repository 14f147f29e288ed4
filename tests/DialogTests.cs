/*
 * Runs Form1 and its FormInputUsername dialog end to end. Each RunningProgram starts Form1 with a
 * stub sign-in user, waits until the dialog that login opens is loaded and idle, and reads its
 * private fields by reflection. Every control access goes through Invoke on the dialog's thread.
 * The tests check translated, centred texts, the byte limit on a typed name, how a PIN and an
 * invite code are stored, and how the dialog reacts to a drive file appearing and vanishing in the
 * usb folder. Results are read from DeviceHelper's static fields, so tests share process-wide
 * state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Bunifu.UI.WinForms;
using Xunit;

namespace zalvoRio.Tests
{
    // The main window and its input dialog, made and shown on one UI thread for all the tests
    // (Mono's WinForms marshals every await back to the first UI thread a process has). The
    // main window signs in as the program starts it; the test waits until the dialog is loaded
    // and works it through its controls on that thread.
    sealed class RunningProgram : IDisposable
    {
        /// <summary>
        /// Initialized once, on first use of RunningProgram, and shared by every instance.
        /// </summary>
        private static readonly Control uiThread = StartUIThread();
        private readonly Form1 mainWindow;
        public readonly FormInputUsername Dialog;

        private static Control StartUIThread()
        {
            Control marshal = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                marshal = new Control();
                // Reading Handle creates the window handle on this thread, which BeginInvoke needs
                // to marshal calls here; ready is set only afterwards.
                IntPtr handle = marshal.Handle;
                ready.Set();
                // Application.Run with no form pumps messages indefinitely; IsBackground lets the
                // process exit anyway.
                Application.Run();
            });
            // WinForms needs a single-threaded apartment, and it must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            return marshal;
        }

        public RunningProgram(int mode)
        {
            // Makes the stub sign-in succeed. The "apple|" prefix means Form1 sets isGoogleAuth
            // false and passes the part after '|'.
            Environment.SetEnvironmentVariable("AUTH0_STANDIN_USER", "apple|001234.0a1b2c3d4e5f60718293a4b5c6d7e8f9.0123");
            Form1 main = null;
            // BeginInvoke queues the work without waiting on the UI thread; the test thread polls
            // for main below.
            uiThread.BeginInvoke(new Action(() =>
            {
                main = new Form1(mode);
                main.Show();
            }));
            WaitFor(() => main != null);
            mainWindow = main;
            FormInputUsername dialog = null;
            // Only a dialog whose handle exists counts, so a dialog not yet shown is not picked;
            // the lambda stores the match as it tests it.
            WaitFor(() => (dialog = Application.OpenForms.OfType<FormInputUsername>().FirstOrDefault(form => form.IsHandleCreated)) != null);
            Dialog = dialog;
            // Waits out the dialog's load-time state changes before any test touches it.
            WaitForIdle();
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Checks the condition before any wait, so one that already holds returns at once;
            // otherwise it polls every 50 ms and fails after 20 seconds.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public T Control<T>(string name)
        {
            // Reads a private field of the dialog by name. A wrong name makes GetField return null
            // and throw, and a wrong T throws InvalidCastException. It does not change threads, so
            // UI objects must be read inside OnUI.
            return (T)typeof(FormInputUsername).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Dialog);
        }

        public T OnUI<T>(Func<T> read)
        {
            // Invoke runs read on the dialog's thread and waits; its object result is cast back to
            // T, and an exception thrown there, including a failed assertion, reaches the caller.
            return (T)Dialog.Invoke(read);
        }

        public void OnUI(Action action)
        {
            Dialog.Invoke(action);
        }

        // The dialog's state changes are done: the toggles are set and its semaphore is free.
        public void WaitForIdle()
        {
            SemaphoreSlim semaphore = Control<SemaphoreSlim>("semaphore");
            WaitFor(() => OnUI(() => !Control<BunifuToggleSwitch2>("readOnlyToggleSwitch").Enabled && semaphore.CurrentCount == 1));
        }

        public bool TogglesOffAndDisabled()
        {
            // The generic method group becomes a Func from name to toggle; the result is true only
            // if both toggles are off and disabled.
            return OnUI(() => new[] { "readOnlyToggleSwitch", "trustCircleToggleSwitch" }
                .Select(Control<BunifuToggleSwitch2>).All(toggle => !toggle.Checked && !toggle.Enabled));
        }

        public void Type(string text)
        {
            // Setting Text from code raises TextChanged just as typing does, so the dialog reacts
            // at once.
            OnUI(() => Control<TextBox>("pinCodeTextBox").Text = text);
        }

        public void ConfirmAndExpectTheEnd()
        {
            OnUI(() => Control<PulseButton.PulseButton>("pinCodePulseButton").PerformClick());
            // The end is the main window disposing: the dialog closed, ShowDialog returned and
            // Form1 closed itself.
            WaitFor(() => mainWindow.IsDisposed);
        }

        public void Dispose()
        {
            // A confirmed test has already closed everything. Otherwise the dialog is closed and
            // the wait lets Form1 finish, so the next test's constructor finds no stale dialog
            // among the open forms.
            if (!mainWindow.IsDisposed)
            {
                OnUI(() => Dialog.Close());
                WaitFor(() => mainWindow.IsDisposed);
            }
        }
    }

    public class DialogTests
    {
        private static int CenterX(Control control)
        {
            // Rounds down, which is why the checks below allow one pixel either way.
            return control.Left + control.Width / 2;
        }

        [Fact]
        public void LoadedDialogIsTranslatedCentredAndWithoutADrive()
        {
            using (RunningProgram program = new RunningProgram(0))
            {
                Assert.Equal("Read Only", program.OnUI(() => program.Control<Label>("label6").Text));
                Assert.Equal("Trust Circle", program.OnUI(() => program.Control<Label>("label5").Text));
                Assert.Equal("Confirm", program.OnUI(() => program.Control<PulseButton.PulseButton>("pinCodePulseButton").Text));
                Assert.True(program.TogglesOffAndDisabled());

                program.OnUI(() =>
                {
                    int readOnly = CenterX(program.Control<PictureBox>("readOnlyPictureBox"));
                    Assert.InRange(CenterX(program.Control<Label>("label6")), readOnly - 1, readOnly + 1);
                    Assert.InRange(CenterX(program.Control<Control>("readOnlyToggleSwitch")), readOnly - 1, readOnly + 1);
                    int trustCircle = CenterX(program.Control<PictureBox>("trustCirclePictureBox"));
                    Assert.InRange(CenterX(program.Control<Label>("label5")), trustCircle - 1, trustCircle + 1);
                    Assert.InRange(CenterX(program.Control<Control>("trustCircleToggleSwitch")), trustCircle - 1, trustCircle + 1);
                    // The group's own centre comes from ClientSize starting at 0, because a
                    // child's Left is measured inside the group.
                    int group = program.Control<GroupBox>("pinCodeGroupBox").ClientSize.Width / 2;
                    Assert.InRange(CenterX(program.Control<TextBox>("pinCodeTextBox")), group - 1, group + 1);
                    Assert.InRange(CenterX(program.Control<Control>("pinCodePulseButton")), group - 1, group + 1);
                });
            }
        }

        [Fact]
        public void UserNameIsCutTo15BytesAndStored()
        {
            using (RunningProgram program = new RunningProgram(0))
            {
                Assert.Equal("Please enter your name", program.OnUI(() => program.Control<Label>("label8").Text));

                program.Type("abcdefghijkl中文");
                string typed = program.OnUI(() => program.Control<TextBox>("pinCodeTextBox").Text);
                // "abcdefghijkl" is 12 UTF-8 bytes and 中 is 3, giving 15; adding 文 would make 18,
                // so it is dropped whole.
                Assert.Equal("abcdefghijkl中", typed);
                Assert.Equal(15, Encoding.UTF8.GetByteCount(typed));

                program.ConfirmAndExpectTheEnd();
                Assert.Equal("abcdefghijkl中", DeviceHelper.userInputUsername);
            }
        }

        [Fact]
        public void PinIsStoredWhenSixDigitsAreTypedAndOnConfirm()
        {
            using (RunningProgram program = new RunningProgram(1))
            {
                Assert.Equal("Please enter your PIN", program.OnUI(() => program.Control<Label>("label8").Text));

                program.Type("654321");
                // Six digits are stored as soon as they are typed, before any confirm.
                Assert.Equal("654321", DeviceHelper.userPinCode);

                program.Type("1234");
                program.ConfirmAndExpectTheEnd();
                // Four digits are stored only by the confirm click.
                Assert.Equal("1234", DeviceHelper.userPinCode);
            }
        }

        [Fact]
        public void InviteCodeIsStoredOnConfirm()
        {
            using (RunningProgram program = new RunningProgram(2))
            {
                Assert.Equal("Please enter the invite code", program.OnUI(() => program.Control<Label>("label8").Text));

                program.Type("482913");
                program.ConfirmAndExpectTheEnd();
                Assert.Equal("482913", DeviceHelper.userInputCode);
            }
        }

        [Fact]
        public void DialogFollowsADriveArrivingAndLeaving()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usb");
            string drive = Path.Combine(folder, "E");
            Directory.CreateDirectory(folder);
            // Deleting a leftover file from an earlier run means the notifier no longer counts it,
            // so the write below shows up as a new drive.
            File.Delete(drive);
            try
            {
                using (RunningProgram program = new RunningProgram(0))
                {
                    // The stub notifier polls every 200 ms and reports this file as the arrival of
                    // drive E.
                    File.WriteAllText(drive, @"USB\VID_0781&PID_2372\0001");
                    RunningProgram.WaitFor(() => DeviceHelper.haveNewDrive);
                    Assert.Equal("E", DeviceHelper.currentLetter);
                    program.WaitForIdle();

                    program.OnUI(() =>
                    {
                        program.Control<BunifuToggleSwitch2>("trustCircleToggleSwitch").Enabled = true;
                        // Turns the trust toggle on first, so the check below proves that the
                        // removal switches it off.
                        program.Control<BunifuToggleSwitch2>("trustCircleToggleSwitch").Checked = true;
                    });
                    File.Delete(drive);
                    // Removing the file reports the drive's removal; the dialog must then clear
                    // hiddenData and turn off and disable both toggles.
                    RunningProgram.WaitFor(() => AppleLogin.hiddenData == null && program.TogglesOffAndDisabled());
                }

                // A closed dialog no longer follows the drives.
                DeviceHelper.haveNewDrive = false;
                File.WriteAllText(drive, @"USB\VID_0781&PID_2372\0001");
                // One second covers about five 200 ms polls of the notifier.
                Thread.Sleep(1000);
                Assert.False(DeviceHelper.haveNewDrive);
            }
            finally
            {
                File.Delete(drive);
                // Restores the shared statics, because the removal left hiddenData null and later
                // tests read these fields.
                AppleLogin.hiddenData = new byte[4096];
                DeviceHelper.currentLetter = null;
                DeviceHelper.haveNewDrive = false;
            }
        }
    }
}
