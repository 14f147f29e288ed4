/*
 * A borderless window that, once shown, signs in with Auth0 using the domain and client id from
 * settings.ini. It derives the Apple login state from the user's "sub" claim, then hides and opens
 * the input dialog modally in the mode it was given. When the dialog returns, it closes itself. A
 * login error is logged, shown and closes the window; any other exception is only logged.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Auth0.OidcClient;

namespace zalvoRio
{
    /// <summary>
    /// The main window: signs the user in, then hands over to the input dialog.
    /// </summary>
    public class Form1 : Form
    {
        public Form1(int mode)
        {
            BackgroundImage = Properties.Resources.eldemex_background;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(800, 600);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            // Login runs from Shown rather than the constructor, so the window is on screen before
            // the await. The async lambda returns void, so failures must be caught inside
            // auth0LoginProcess.
            Shown += async (sender, e) => await auth0LoginProcess(mode, false, false);
        }

        public async Task auth0LoginProcess(int mode, bool isLogout, bool isLockBack)
        {
            try
            {
                Auth0Client client = new Auth0Client(new Auth0ClientOptions
                {
                    Domain = DeviceHelper.GetValueFromSettings("settings.ini", "Auth0Domain"),
                    ClientId = DeviceHelper.GetValueFromSettings("settings.ini", "Auth0ClientId")
                });
                var loginResult = await client.LoginAsync();
                if (loginResult.IsError)
                {
                    DeviceHelper.writeTextLog("login error " + loginResult.Error);
                    MessageBox.Show(loginResult.Error);
                    Close();
                    return;
                }

                // A missing "sub" claim makes FindFirst return null and throws here, which ends in
                // the catch below.
                string userID = loginResult.User.FindFirst("sub").Value;
                // For example, "google-oauth2|123" sets isGoogleAuth and passes "123"; an id
                // without '|' has IndexOf -1 and is passed whole.
                AppleLogin.isGoogleAuth = userID.StartsWith("google-oauth2|");
                AppleLogin.GetEditedAppleIDWithID(userID.Substring(userID.IndexOf('|') + 1), out AppleLogin.editedAppleid, AppleLogin.AppleIDLen);
                AppleLogin.currentLoginIdx = AppleLogin.FindAuthorizedWithAppleLoginID(false);

                FormInputUsername inputForm = new FormInputUsername(this, mode);
                inputForm.prepareUI();
                Hide();
                // ShowDialog blocks until the dialog closes. Close then ends the window, and with
                // it Application.Run when this is the form Main runs.
                inputForm.ShowDialog();
                Close();
            }
            catch (Exception ex)
            {
                DeviceHelper.writeTextLog(ex.ToString());
            }
        }

        public void setLockUI()
        {
            AppleLogin.currentLoginIdx = -1;
            Show();
        }
    }
}
