/*
 * Drives the setup form through its controls, as a user would. Each test starts from a new
 * ServiceSetup and deletes its app config, then loads the settings and shows a new SetupForm;
 * Dispose releases both. Check fills in the sign-in fields and clicks the check button, then runs
 * the message loop until the user label shows an answer. The tests read and write static
 * configload fields, which every test shares.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JalviRia;
using JalviRia.options;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so no two tests change the static
    /// configload fields or open forms at the same time.
    /// </summary>
    [Collection("program")]
    public class SetupFormTests : IDisposable
    {
        readonly ServiceSetup setup;
        readonly SetupForm form;

        public SetupFormTests()
        {
            setup = new ServiceSetup();
            // Removes any config that an earlier Save left behind, such as the one from
            // SaveWritesAnAppConfigThatLoadsBack, before the settings are loaded.
            File.Delete(setup.AppConfig);
            SetupForm.LoadSettings();
            form = new SetupForm();
            // Shows the form so its controls are visible, because Button.PerformClick only clicks
            // a button that can be selected.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            setup.Dispose();
        }

        /// <summary>
        /// Searches every nested control and takes the first match; an unknown name throws, which
        /// fails the test.
        /// </summary>
        static T Find<T>(Control page, string name) where T : Control => (T)page.Controls.Find(name, true)[0];

        /// <summary>
        /// Polls up to 200 times with a 50 ms sleep, about 10 seconds, calling DoEvents so that
        /// work posted back to the UI thread can finish. The final assert makes a timeout fail the
        /// test.
        /// </summary>
        static void Pump(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        void FillAllgemein()
        {
            // The -new suffix gives paths that SaveWritesAnAppConfigThatLoadsBack reads back as
            // CFG.S1 and CFG.S2.
            Find<TextBox>(form.allgemein, "t_indir").Text = setup.Out + "-new";
            Find<TextBox>(form.allgemein, "t_outdir").Text = setup.In + "-new";
        }

        /// <summary>Fills the sign-in and clicks Überprüfen; waits for the stand-in's answer.</summary>
        void Check(string password)
        {
            Find<TextBox>(form.kommunikation, "opt_usr").Text = "demo";
            Find<TextBox>(form.kommunikation, "opt_mno").Text = "1001";
            Find<TextBox>(form.kommunikation, "opt_pwd1").Text = password;
            Find<TextBox>(form.kommunikation, "opt_pwd2").Text = password;
            var user = Find<Label>(form.kommunikation, "lcuruser");
            // Without clearing the label, the text from an earlier Check would end the wait at
            // once.
            user.Text = "";
            ((TabControl)form.kommunikation.Parent.Parent).SelectedTab = (TabPage)form.kommunikation.Parent;
            Find<Button>(form.kommunikation, "b_checkKey").PerformClick();
            Pump(() => user.Text != "");
        }

        [Fact]
        public void CheckListsTheHandlersOfTheStandIn()
        {
            var handlers = Find<ComboBox>(form.kommunikation, "cb_fm");
            Check("falsch");
            Assert.StartsWith("Fehler: Unauthorized", Find<Label>(form.kommunikation, "lcuruser").Text);
            // After a failed sign-in, the handler list stays disabled.
            Assert.False(handlers.Enabled);

            Check("demo");
            Assert.True(handlers.Enabled);
            Assert.Contains(handlers.Items.Cast<DataSourceListNamed>(), h => h.Key == "csv" && h.Name == "CSV-Austausch");
            Assert.Contains("Muster, Max", Find<Label>(form.kommunikation, "lcuruser").Text);

            // Calls the hover handler directly, with no real mouse event.
            InfoText.global_MouseHover(Find<TextBox>(form.allgemein, "t_adminpw1"), EventArgs.Empty);
            Assert.Contains("Administration", form.infoText.Text);
        }

        [Fact]
        public void CheckAfterReloadListsEachOfferedHandlerOnce()
        {
            var handlers = Find<ComboBox>(form.kommunikation, "cb_fm");
            // With a handler already set from the config, the check must merge it with the offered
            // list without listing csv twice.
            configload.opt_fw = "csv";
            configload.opt_fwn = "CSV-Austausch";
            form.kommunikation.SetFromCfg();
            Check("demo");
            Assert.Single(handlers.Items.Cast<DataSourceListNamed>(), h => h.Key == "csv");

            // Reloaded with a handler that the server no longer offers.
            configload.opt_fw = "old";
            configload.opt_fwn = "Alt";
            form.kommunikation.SetFromCfg();
            Check("demo");
            // The stale handler is dropped once the offered list arrives, and the list stays
            // enabled.
            Assert.True(handlers.Enabled);
            Assert.Single(handlers.Items.Cast<DataSourceListNamed>(), h => h.Key == "csv");
            Assert.DoesNotContain(handlers.Items.Cast<DataSourceListNamed>(), h => h.Key == "old");
        }

        [Fact]
        public void SaveWritesAnAppConfigThatLoadsBack()
        {
            FillAllgemein();
            // Save refuses before a successful check.
            Assert.False(form.Save());
            Check("demo");
            var handlers = Find<ComboBox>(form.kommunikation, "cb_fm");
            handlers.SelectedItem = handlers.Items.Cast<DataSourceListNamed>().First(h => h.Key == "csv");
            Assert.True(form.Save());

            // Rereads the saved file, so the values below come from disk and not from the form.
            Assert.True(configload.getappCFG());
            Assert.Equal(setup.Out + "-new", configload.CFG.S1);
            Assert.Equal(setup.In + "-new", configload.CFG.S2);
            Assert.True(Directory.Exists(configload.CFG.S2));
            Assert.Equal("demo", configload.opt_usr);
            Assert.Equal("1001", configload.opt_mno);
            // The password is saved in a converted form and compared to a fixed value, not to the
            // entered text.
            Assert.Equal("fe01ce2a7fbac8fafaed7c982a04e229", configload.opt_pwd);
            Assert.Equal("csv", configload.opt_fw);
            Assert.Equal("CSV-Austausch", configload.opt_fwn);
        }

        [Fact]
        public void AllgemeinRefusesIncompleteSettings()
        {
            FillAllgemein();
            Assert.True(form.allgemein.CheckCanSave());

            // A single admin password field without its repeat blocks saving until both match.
            Find<TextBox>(form.allgemein, "t_adminpw1").Text = "a";
            Assert.False(form.allgemein.CheckCanSave());
            Find<TextBox>(form.allgemein, "t_adminpw2").Text = "a";
            Assert.True(form.allgemein.CheckCanSave());

            // With logging on, saving needs both a log folder and a chosen level.
            Find<CheckBox>(form.allgemein, "cb_enlog").Checked = true;
            Find<TextBox>(form.allgemein, "t_logdir").Text = setup.Logs;
            Assert.False(form.allgemein.CheckCanSave());
            Find<ComboBox>(form.allgemein, "cb_loglevel").SelectedIndex = 4;
            Assert.True(form.allgemein.CheckCanSave());
            Find<TextBox>(form.allgemein, "t_logdir").Text = "";
            Assert.False(form.allgemein.CheckCanSave());
            Find<CheckBox>(form.allgemein, "cb_enlog").Checked = false;

            Find<TextBox>(form.allgemein, "t_outdir").Text = "";
            Assert.False(form.allgemein.CheckCanSave());
        }

        [Fact]
        public void AdministrationPasswordGate()
        {
            configload.ADMINPWD = "";
            // Called without the dialog helper, so an empty ADMINPWD must unlock without asking
            // for input.
            Assert.True(SetupForm.Unlock());
            configload.ADMINPWD = "geheim";
            Assert.False(Unlock("falsch"));
            Assert.True(Unlock("geheim"));
        }

        static bool Unlock(string entered)
        {
            // The modal dialog keeps the message loop running, so this Forms timer ticks on the UI
            // thread. That lets it type the password and press AcceptButton.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Administration");
                // Early ticks may come before the dialog opens, and returning keeps the timer
                // running.
                if (dialog == null) return;
                // Stops first, so a later tick cannot fill the dialog a second time.
                timer.Stop();
                dialog.Controls.OfType<TextBox>().First().Text = entered;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            try { return SetupForm.Unlock(); }
            finally { timer.Dispose(); }
        }
    }
}
