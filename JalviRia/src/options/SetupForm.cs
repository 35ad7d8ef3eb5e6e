/*
 * Runs the setup window. Run first loads the endpoints, the data folder and the app config, then
 * asks for the administration password when one is set, and only then builds the form. The form
 * puts the Allgemein and Kommunikation pages in tabs and calls SetFromCfg on both once configload
 * is filled. It shows help texts sent through the static InfoText.SetInfoTxt event. On Speichern
 * it lets both pages check and store their values before it makes the folders and writes the
 * config.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using syrotor.reader.ini;

namespace JalviRia.options
{
    /// <summary>
    /// The setup (JalviRia.exe -config): shows the option pages Allgemein and Kommunikation and saves
    /// the app config.
    /// </summary>
    public class SetupForm : Form
    {
        internal readonly Allgemein allgemein = new Allgemein();
        internal readonly Kommunikation kommunikation = new Kommunikation();
        internal readonly Label infoText = new Label();

        public SetupForm()
        {
            Text = Program.APPNAME + " - Einstellungen";
            ClientSize = new Size(560, 640);
            var tabs = new TabControl { Dock = DockStyle.Fill };
            // Each tab takes its title from the page's Name, so a page whose Name is empty gives a
            // tab with no label.
            foreach (UserControl page in new UserControl[] { allgemein, kommunikation })
            {
                var tab = new System.Windows.Forms.TabPage(page.Name);
                page.Dock = DockStyle.Fill;
                tab.Controls.Add(page);
                tabs.TabPages.Add(tab);
            }
            infoText.Dock = DockStyle.Bottom;
            infoText.Height = 60;
            infoText.Padding = new Padding(8);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            var save = new Button { Text = "Speichern" };
            // When Save returns false the form stays open with the values as entered, and nothing
            // is written to the config.
            save.Click += (sender, e) =>
            {
                if (Save())
                    Close();
                else
                    MessageBox.Show("Die Einstellungen können noch nicht gespeichert werden. Bitte prüfen Sie die Verzeichnisse, die Passwörter und die Anmeldung (Überprüfen, Dateiformat).", "Speichern nicht möglich");
            };
            // With RightToLeft the first control added sits rightmost, so Abbrechen is at the
            // right edge and Speichern is to its left.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(save);
            CancelButton = cancel;
            Controls.Add(tabs);
            Controls.Add(infoText);
            Controls.Add(buttons);

            // The event is static, so Dispose must unsubscribe this handler. Otherwise the event
            // keeps the closed form reachable and goes on calling ShowInfoText on its disposed
            // label.
            InfoText.SetInfoTxt += ShowInfoText;
            allgemein.SetFromCfg();
            kommunikation.SetFromCfg();
        }

        void ShowInfoText(string txt)
        {
            infoText.Text = txt;
        }

        /// <summary>Takes both pages into the app config and writes it, when both pages allow it.</summary>
        internal bool Save()
        {
            // Through the short-circuit, kommunikation is only checked after allgemein passes.
            // Neither page's values reach the config unless both checks pass.
            if (!allgemein.CheckCanSave() || !kommunikation.CheckCanSave())
                return false;
            allgemein.SetCfg();
            kommunikation.SetCfg();
            // The help texts of the folders promise that a missing folder is made on saving.
            Directory.CreateDirectory(configload.CFG.S1);
            // CreateDirectory leaves an existing folder as it is. An empty or invalid S1 or S2
            // throws here, before setappConfig runs, so the file keeps its old values.
            Directory.CreateDirectory(configload.CFG.S2);
            // The log folder is made only while logging is on, so an empty LOGPATH does not matter
            // when logging is off.
            if (configload.CFG.ENABLELOG)
                Directory.CreateDirectory(configload.CFG.LOGPATH);
            return configload.setappConfig();
        }

        protected override void Dispose(bool disposing)
        {
            InfoText.SetInfoTxt -= ShowInfoText;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads the endpoints and the data folder from the same ini as OnStart, then the app config.
        /// </summary>
        internal static void LoadSettings()
        {
            // The configurator's defaults are set first. Each value under SERVICE in the ini
            // replaces one of them only when that value is not blank.
            Internal.OAUTHENDPOINT = Internal.SConfigurator.DefaultAuthApiBaseAdr;
            Internal.SOCKETENDPOINT = Internal.SConfigurator.DefaultApiBaseAdr;
            // The default ends with the separator, so "config" and configload's paths can be
            // appended directly, giving CommonApplicationData/Norvezo/<exe name>/config. An
            // APPDATAPATH from the ini is used exactly as written, so it needs its own trailing
            // separator.
            Program.APPDATAPATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Program.DirectorySeparatorChar + "Norvezo" + Program.DirectorySeparatorChar + Program.EXENAME + Program.DirectorySeparatorChar;
            if (File.Exists(Internal.SConfigurator.inifile))
            {
                INIREADER ini = new INIREADER(Internal.SConfigurator.inifile);
                if (!string.IsNullOrWhiteSpace(ini.getValue("SERVICE", "OAUTHENDPOINT", false)))
                    Internal.OAUTHENDPOINT = ini.getValue("SERVICE", "OAUTHENDPOINT", false);
                if (!string.IsNullOrWhiteSpace(ini.getValue("SERVICE", "SOCKETENDPOINT", false)))
                    Internal.SOCKETENDPOINT = ini.getValue("SERVICE", "SOCKETENDPOINT", false);
                if (!string.IsNullOrWhiteSpace(ini.getValue("SERVICE", "APPDATAPATH", false)))
                    Program.APPDATAPATH = ini.getValue("SERVICE", "APPDATAPATH", false);
            }
            // The config folder exists before the load, so a later save has a folder to write
            // into. The result of getappCFG is not checked, so on a first run the setup opens with
            // the field defaults.
            Directory.CreateDirectory(Program.APPDATAPATH + "config");
            configload.getappCFG();
        }

        /// <summary>True when no administration password is set, or when the one entered matches it.</summary>
        internal static bool Unlock()
        {
            // An empty or missing ADMINPWD opens the setup with no prompt.
            if (string.IsNullOrEmpty(configload.ADMINPWD))
                return true;
            using (var ask = new Form { Text = "Administration", ClientSize = new Size(320, 90), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var label = new Label { Text = "Administrationspasswort:", Location = new Point(10, 10), AutoSize = true };
                var password = new TextBox { Location = new Point(10, 30), Width = 300, UseSystemPasswordChar = true };
                var ok = new Button { Text = "OK", Location = new Point(235, 58), DialogResult = DialogResult.OK };
                ask.Controls.AddRange(new Control[] { label, password, ok });
                ask.AcceptButton = ok;
                // Closing the dialog without OK gives false. The entry is compared as typed,
                // case-sensitively and unhashed, with the stored ADMINPWD.
                return ask.ShowDialog() == DialogResult.OK && password.Text == configload.ADMINPWD;
            }
        }

        /// <summary>Opens the setup; with an administration password only after it was entered.</summary>
        internal static void Run()
        {
            // LoadSettings must run first because Unlock reads ADMINPWD from the loaded config.
            LoadSettings();
            if (!Unlock())
            {
                MessageBox.Show("Das Administrationspasswort ist falsch.", Program.APPNAME);
                return;
            }
            // Application.Run blocks until the form closes, either by Speichern after a successful
            // save or by Abbrechen.
            Application.Run(new SetupForm());
        }
    }
}
