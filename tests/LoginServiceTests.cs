using DallaTor.Common;
using DallaTor.Common.Forms;
using DallaTor.Common.Services;
using DallaTor.Data.Objects;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DallaTor.Tests
{
    /// <summary>
    /// Answers the dialogs LoginService opens, as a user would, from within their modal loop
    /// </summary>
    public sealed class DialogDriver : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private readonly Queue<Func<Form, bool>> steps = new Queue<Func<Form, bool>>();
        public readonly List<string> Messages = new List<string>();

        public DialogDriver()
        {
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is ObdaNiaLoginForm || form is ChooseLocationForm || form is MapClinicToConnectorForm)
                    {
                        if (steps.Count > 0 && form.Visible && steps.Peek()(form))
                            steps.Dequeue();
                    }
                    else if (form.Visible)
                    {
                        // a message box: note its title and close it
                        Messages.Add(string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text).Concat(new[] { form.Text })));
                        form.DialogResult = DialogResult.OK;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>The next dialog of type T is answered by the step</summary>
        public DialogDriver Then<T>(Action<T> step) where T : Form
        {
            steps.Enqueue(form =>
            {
                if (!(form is T))
                    return false;
                step((T)form);
                return true;
            });
            return this;
        }

        public static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        public static Action<ObdaNiaLoginForm> Login(string user, string password, List<string> passwordsSeen = null) => form =>
        {
            passwordsSeen?.Add(form.Password);
            Find<TextBox>(form, "usernameBox").Text = user;
            form.Password = password;
            Find<Button>(form, "okButton").PerformClick();
        };

        public int Pending => steps.Count;

        public void Dispose() => timer.Dispose();
    }

    public sealed class LoginServiceTests : IDisposable
    {
        private const string User = "office@maple.example", Password = "maple-pass";
        private readonly CloudApiStandIn cloud = new CloudApiStandIn("--connector MAPLE-MAIN:Maple\\ Street --connector MAPLE-WEST:West\\ Side");
        private readonly string settingsFile = Path.GetTempFileName();
        private ConfigurationLoader settings;

        public LoginServiceTests()
        {
            File.Copy(Path.Combine(TestHost.ProgramFolder, "settings.xml"), settingsFile, true);
            settings = Reopen();
        }

        /// <summary>The settings as a new process would read them</summary>
        private ConfigurationLoader Reopen()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = settingsFile };
            return settings = new ConfigurationLoader(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));
        }

        public void Dispose()
        {
            cloud.Dispose();
            File.Delete(settingsFile);
        }

        private static List<PracticeRecord> Clinics(params int[] ids) => ids.Select(i => new PracticeRecord { PracticeID = i, Name = "Clinic " + i }).ToList();

        [Fact]
        public void ClinicsMappedInTheDialogAreSavedAsClinicIds()
        {
            using (var driver = new DialogDriver()
                .Then(DialogDriver.Login(User, Password))
                .Then<MapClinicToConnectorForm>(form =>
                {
                    DialogDriver.Find<ComboBox>(form, "clinic1").SelectedIndex = 1;
                    DialogDriver.Find<ComboBox>(form, "clinic2").SelectedIndex = 0;
                    DialogDriver.Find<Button>(form, "okButton").PerformClick();
                }))
            {
                Assert.True(new LoginService(settings).MapConnectorIdsToClinics(Clinics(1, 2)));
                Assert.Equal(0, driver.Pending);
            }
            Reopen();
            Assert.Equal("MAPLE-WEST", settings.GetSetting("ClinicID1"));
            Assert.Equal("MAPLE-MAIN", settings.GetSetting("ClinicID2"));
        }

        [Fact]
        public void MoreClinicsThanIntegrationsAreRefused()
        {
            using (var driver = new DialogDriver().Then(DialogDriver.Login(User, Password)))
            {
                Assert.False(new LoginService(settings).MapConnectorIdsToClinics(Clinics(1, 2, 3)));
                Assert.Contains(driver.Messages, m => m.Contains("Missing Integration Identifiers"));
            }
            Assert.Empty(Reopen().GetSetting("ClinicID3"));
        }

        [Fact]
        public void WrongPasswordIsRefusedAndRetriedThreeTimesAtMost()
        {
            var seen = new List<string>();
            using (new DialogDriver().Then(DialogDriver.Login(User, "wrong", seen)).Then(DialogDriver.Login(User, Password, seen)))
            {
                var login = new LoginService(settings).GetNewLoginToken();
                Assert.True(login.IsSuccess);
                Assert.Equal(2, login.Result.DentrixConnectors.Count);
            }
            Assert.Equal("", seen[1]);

            using (var driver = new DialogDriver().Then(DialogDriver.Login(User, "a")).Then(DialogDriver.Login(User, "b")).Then(DialogDriver.Login(User, "c")))
            {
                Assert.False(new LoginService(settings).GetNewLoginToken().IsSuccess);
                Assert.Equal(0, driver.Pending);
                Assert.Single(driver.Messages);
            }
        }

        [Fact]
        public void TokenIsKeptWhileValidAndRenewedByALoginWhenNot()
        {
            settings.SaveSetting("Token", "expired-token");
            using (var driver = new DialogDriver().Then(DialogDriver.Login(User, Password)))
            {
                Assert.True(new LoginService(settings).ValidateLogin());
                Assert.Equal(0, driver.Pending);
            }
            var renewed = Reopen().GetSetting("Token");
            Assert.NotEqual("expired-token", renewed);

            using (var driver = new DialogDriver().Then(DialogDriver.Login(User, "never asked")))
            {
                Assert.True(new LoginService(settings).ValidateLogin());
                Assert.Equal(1, driver.Pending);
            }
            Assert.Equal(renewed, Reopen().GetSetting("Token"));
        }

        [Fact]
        public void LocationChosenInTheDialogIsSavedAsTheConnector()
        {
            using (new DialogDriver()
                .Then(DialogDriver.Login(User, Password))
                .Then<ChooseLocationForm>(form =>
                {
                    var list = DialogDriver.Find<ListBox>(form, "locationList");
                    list.SelectedIndex = list.Items.Count - 1;
                    DialogDriver.Find<Button>(form, "okButton").PerformClick();
                }))
            {
                Assert.True(new LoginService(settings).ValidateConnectorSelected());
            }
            Assert.Equal("MAPLE-WEST", Reopen().GetSetting("ConnectorId"));
        }
    }
}

namespace DallaTor.Tests
{
    public class SetUpTests
    {
        [Fact]
        public void ActivationIsRefusedOutsideAnInteractiveSession()
        {
            Assert.False(System.Environment.UserInteractive);
            Assert.Equal(1, Engine.NewRunner().ProcessArguments(new[] { "-a" }));
        }

        [Fact]
        public void UninstallEndsTheRunWithoutStartingTheService()
        {
            var processLocal = typeof(DallaTor.DallaTorService).Assembly.GetType("DallaTor.Program").GetMethod("ProcessLocalCommandArgs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var result = (System.Tuple<bool, int>)processLocal.Invoke(null, new object[] { new[] { "-u", "-a" } });
            Assert.True(result.Item1);
        }
    }
}
