/*
 * A settings page for the general options: the two transfer folders, an administration password
 * typed twice, and the logging switches. The constructor fills the level list and gives each input
 * a Tag id, which the shared hover handler turns into a help text. SetFromCfg copies configload
 * values into the controls, CheckCanSave checks the entries, and SetCfg writes them back. SetCfg
 * does not validate on its own, so CheckCanSave has to run before it if bad entries must be kept
 * out. The two password boxes compare their texts on every change and show an ok or cancel icon
 * next to each.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace JalviRia.options
{
	/// <summary>
	/// Allgemeine Konfiguration - Datei/Protokoll
	/// </summary>
	public class Allgemein : syrotor.ui.PropertyCrtl.TabPage
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cb_loglevel;
		private System.Windows.Forms.Button b_seldirE;
		private System.Windows.Forms.TextBox t_indir;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button b_seldirA;
		private System.Windows.Forms.TextBox t_outdir;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button b_seldirL;
		private System.Windows.Forms.TextBox t_logdir;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.CheckBox cb_enlog;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.TextBox t_adminpw1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox t_adminpw2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.PictureBox p_s1;
		private System.Windows.Forms.PictureBox p_s2;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.NumericUpDown n_protdel;
		private System.ComponentModel.Container components;
		
		/// <summary>
		/// InitializeComponent must run before the lines below, since the list items, handlers and
		/// Tags all target controls it creates.
		/// </summary>
		public Allgemein()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

			// --- Protokoll-Level füllen
			cb_loglevel.Items.AddRange(new object[] { "---", "Fatal", "Error", "Warn", "Info", "Verbose", "Debug" });

			// --- Event zuweisen - setzen der Infotexte
			this.MouseHover		+=new System.EventHandler(InfoText.global_MouseHover);
			// Controls is already filled here because InitializeComponent ran first; only direct
			// children get the hover handler, so a control later nested in a container shows no
			// help text.
			foreach( Control control in this.Controls)
			{
				control.MouseHover +=new System.EventHandler(InfoText.global_MouseHover);
			}
			// --- Daten einstellen
			cb_loglevel.Tag		= 1;
			// Each Tag is the id that InfoText.GetInfoText maps to a help text; a control whose
			// Tag is not a boxed int shows an empty text.
			t_indir.Tag			= 3;
			t_outdir.Tag		= 2;
			t_logdir.Tag		= 4;
			cb_enlog.Tag		= 5;
			t_adminpw1.Tag		= 6;
			t_adminpw2.Tag		= 7;
			// n_protdel also reports its help text on Enter, so keyboard focus shows it as well as
			// hovering.
			n_protdel.Enter 	+=new System.EventHandler(InfoText.global_MouseHover);
			n_protdel.Tag		= 8;
		}

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.cb_loglevel = new System.Windows.Forms.ComboBox();
            this.b_seldirE = new System.Windows.Forms.Button();
            this.t_indir = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.b_seldirA = new System.Windows.Forms.Button();
            this.t_outdir = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.b_seldirL = new System.Windows.Forms.Button();
            this.t_logdir = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cb_enlog = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.t_adminpw1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.t_adminpw2 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.p_s1 = new System.Windows.Forms.PictureBox();
            this.p_s2 = new System.Windows.Forms.PictureBox();
            this.label9 = new System.Windows.Forms.Label();
            this.n_protdel = new System.Windows.Forms.NumericUpDown();
            this.fb1 = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_s1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_s2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.n_protdel)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(16, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(180, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Allgemeine Konfiguration";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 315);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(101, 16);
            this.label5.TabIndex = 10;
            this.label5.Text = "Protokoll-Level:";
            // 
            // cb_loglevel
            // 
            this.cb_loglevel.Location = new System.Drawing.Point(8, 335);
            this.cb_loglevel.Name = "cb_loglevel";
            this.cb_loglevel.Size = new System.Drawing.Size(175, 24);
            this.cb_loglevel.TabIndex = 9;
            // 
            // b_seldirE
            // 
            this.b_seldirE.BackColor = System.Drawing.Color.White;
            this.b_seldirE.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.b_seldirE.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_seldirE.ForeColor = System.Drawing.Color.Black;
            this.b_seldirE.Location = new System.Drawing.Point(380, 60);
            this.b_seldirE.Name = "b_seldirE";
            this.b_seldirE.Size = new System.Drawing.Size(34, 23);
            this.b_seldirE.TabIndex = 14;
            this.b_seldirE.Text = "...";
            this.b_seldirE.UseVisualStyleBackColor = true;
            this.b_seldirE.Click += new System.EventHandler(this.b_seldirE_Click);
            // 
            // t_indir
            // 
            this.t_indir.BackColor = System.Drawing.Color.White;
            this.t_indir.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.t_indir.ForeColor = System.Drawing.Color.Black;
            this.t_indir.Location = new System.Drawing.Point(8, 60);
            this.t_indir.Name = "t_indir";
            this.t_indir.Size = new System.Drawing.Size(368, 22);
            this.t_indir.TabIndex = 13;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 41);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(133, 16);
            this.label4.TabIndex = 12;
            this.label4.Text = "Ausgabeverzeichnis:";
            // 
            // b_seldirA
            // 
            this.b_seldirA.BackColor = System.Drawing.Color.White;
            this.b_seldirA.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.b_seldirA.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_seldirA.ForeColor = System.Drawing.Color.Black;
            this.b_seldirA.Location = new System.Drawing.Point(380, 103);
            this.b_seldirA.Name = "b_seldirA";
            this.b_seldirA.Size = new System.Drawing.Size(34, 23);
            this.b_seldirA.TabIndex = 17;
            this.b_seldirA.Text = "...";
            this.b_seldirA.UseVisualStyleBackColor = true;
            this.b_seldirA.Click += new System.EventHandler(this.b_seldirA_Click);
            // 
            // t_outdir
            // 
            this.t_outdir.BackColor = System.Drawing.Color.White;
            this.t_outdir.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.t_outdir.ForeColor = System.Drawing.Color.Black;
            this.t_outdir.Location = new System.Drawing.Point(8, 103);
            this.t_outdir.Name = "t_outdir";
            this.t_outdir.Size = new System.Drawing.Size(368, 22);
            this.t_outdir.TabIndex = 16;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(8, 85);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(135, 16);
            this.label6.TabIndex = 15;
            this.label6.Text = "Eingangsverzeichnis:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(16, 216);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(70, 16);
            this.label7.TabIndex = 18;
            this.label7.Text = "Protokoll";
            // 
            // b_seldirL
            // 
            this.b_seldirL.BackColor = System.Drawing.Color.White;
            this.b_seldirL.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.b_seldirL.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_seldirL.ForeColor = System.Drawing.Color.Black;
            this.b_seldirL.Location = new System.Drawing.Point(380, 290);
            this.b_seldirL.Name = "b_seldirL";
            this.b_seldirL.Size = new System.Drawing.Size(34, 23);
            this.b_seldirL.TabIndex = 22;
            this.b_seldirL.Text = "...";
            this.b_seldirL.UseVisualStyleBackColor = true;
            this.b_seldirL.Click += new System.EventHandler(this.b_seldirL_Click);
            // 
            // t_logdir
            // 
            this.t_logdir.BackColor = System.Drawing.Color.White;
            this.t_logdir.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.t_logdir.ForeColor = System.Drawing.Color.Black;
            this.t_logdir.Location = new System.Drawing.Point(8, 290);
            this.t_logdir.Name = "t_logdir";
            this.t_logdir.Size = new System.Drawing.Size(368, 22);
            this.t_logdir.TabIndex = 21;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(8, 271);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(198, 16);
            this.label8.TabIndex = 20;
            this.label8.Text = "Verzeichnis für Protokolldateien:";
            // 
            // cb_enlog
            // 
            this.cb_enlog.AutoSize = true;
            this.cb_enlog.Location = new System.Drawing.Point(8, 245);
            this.cb_enlog.Name = "cb_enlog";
            this.cb_enlog.Size = new System.Drawing.Size(141, 20);
            this.cb_enlog.TabIndex = 23;
            this.cb_enlog.Text = "Protokoll aktivieren";
            this.cb_enlog.UseVisualStyleBackColor = true;
            this.cb_enlog.CheckedChanged += new System.EventHandler(this.cb_enlog_CheckedChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackColor = System.Drawing.Color.DarkOrange;
            this.pictureBox1.Location = new System.Drawing.Point(8, 32);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(544, 2);
            this.pictureBox1.TabIndex = 24;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox2.BackColor = System.Drawing.Color.DarkOrange;
            this.pictureBox2.Location = new System.Drawing.Point(8, 236);
            this.pictureBox2.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(544, 2);
            this.pictureBox2.TabIndex = 25;
            this.pictureBox2.TabStop = false;
            // 
            // t_adminpw1
            // 
            this.t_adminpw1.BackColor = System.Drawing.Color.White;
            this.t_adminpw1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.t_adminpw1.ForeColor = System.Drawing.Color.Black;
            this.t_adminpw1.Location = new System.Drawing.Point(8, 147);
            this.t_adminpw1.Name = "t_adminpw1";
            this.t_adminpw1.Size = new System.Drawing.Size(373, 22);
            this.t_adminpw1.TabIndex = 27;
            this.t_adminpw1.UseSystemPasswordChar = true;
            this.t_adminpw1.TextChanged += new System.EventHandler(this.t_adminpw1_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 128);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(156, 16);
            this.label1.TabIndex = 26;
            this.label1.Text = "Administrationspasswort:";
            // 
            // t_adminpw2
            // 
            this.t_adminpw2.BackColor = System.Drawing.Color.White;
            this.t_adminpw2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.t_adminpw2.ForeColor = System.Drawing.Color.Black;
            this.t_adminpw2.Location = new System.Drawing.Point(8, 191);
            this.t_adminpw2.Name = "t_adminpw2";
            this.t_adminpw2.Size = new System.Drawing.Size(373, 22);
            this.t_adminpw2.TabIndex = 29;
            this.t_adminpw2.UseSystemPasswordChar = true;
            this.t_adminpw2.TextChanged += new System.EventHandler(this.t_adminpw2_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 172);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(232, 16);
            this.label3.TabIndex = 28;
            this.label3.Text = "Administrationspasswort wiederholen:";
            // 
            // p_s1
            // 
            this.p_s1.Location = new System.Drawing.Point(387, 147);
            this.p_s1.Name = "p_s1";
            this.p_s1.Size = new System.Drawing.Size(22, 22);
            this.p_s1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.p_s1.TabIndex = 30;
            this.p_s1.TabStop = false;
            // 
            // p_s2
            // 
            this.p_s2.Location = new System.Drawing.Point(387, 191);
            this.p_s2.Name = "p_s2";
            this.p_s2.Size = new System.Drawing.Size(22, 22);
            this.p_s2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.p_s2.TabIndex = 31;
            this.p_s2.TabStop = false;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(186, 315);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(245, 16);
            this.label9.TabIndex = 32;
            this.label9.Text = "Protokolldateien nach X Tagen löschen:";
            // 
            // n_protdel
            // 
            this.n_protdel.BackColor = System.Drawing.Color.White;
            this.n_protdel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.n_protdel.ForeColor = System.Drawing.Color.Black;
            this.n_protdel.Location = new System.Drawing.Point(189, 336);
            this.n_protdel.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.n_protdel.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.n_protdel.Name = "n_protdel";
            this.n_protdel.Size = new System.Drawing.Size(79, 22);
            this.n_protdel.TabIndex = 33;
            this.n_protdel.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // Allgemein
            // 
            this.Controls.Add(this.n_protdel);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.p_s2);
            this.Controls.Add(this.p_s1);
            this.Controls.Add(this.t_adminpw2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.t_adminpw1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.cb_enlog);
            this.Controls.Add(this.b_seldirL);
            this.Controls.Add(this.t_logdir);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.b_seldirA);
            this.Controls.Add(this.t_outdir);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.b_seldirE);
            this.Controls.Add(this.t_indir);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cb_loglevel);
            this.Controls.Add(this.label2);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.Name = "Allgemein";
            this.Size = new System.Drawing.Size(474, 402);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_s1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_s2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.n_protdel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only when it exists and disposing is true; base.Dispose
            // runs in every case.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enables or disables every log-related input together, so the folder, level and retention
        /// controls follow the checkbox.
        /// </summary>
        private void PendingLogState(bool OnOff)
        {
            b_seldirL.Enabled   = OnOff;
            t_logdir.Enabled    = OnOff;
            cb_loglevel.Enabled = OnOff;
            n_protdel.Enabled   = OnOff;
        }

        /// <summary>
        /// Created in InitializeComponent together with the controls; all three browse buttons
        /// reuse this one instance.
        /// </summary>
        private FolderBrowserDialog fb1;
        private void cb_enlog_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on every user toggle; on load, SetFromCfg calls PendingLogState itself as well.
            PendingLogState( cb_enlog.Checked );
        }
        /// <summary>
        /// Returns false at the first broken rule without saying which one. Example: logging off,
        /// level "---" and an empty log folder still pass, because the log checks apply only while
        /// cb_enlog is checked.
        /// </summary>
        internal bool CheckCanSave()
        {
            // --- Protokoll
            if(cb_enlog.Checked)
            {
                // Index 0 is the "---" entry and -1 no entry, so logging switched on needs a real
                // level and a non-empty folder before saving.
                if( (cb_loglevel.SelectedIndex <= 0) ||
                    (t_logdir.Text == ""))
                {
                    // The password and folder checks are skipped once this fails.
                    return false;
                }
            }
            // ---> Passwörter
            if( t_adminpw1.Text != t_adminpw2.Text)
                return false;

            // Both transfer folders are required; only emptiness is checked here, not whether the
            // path exists.
            if (t_indir.Text == "" ||
                t_outdir.Text == "")
                return false;

            // Reached only when logging is off or fully set, both passwords match, and both folder
            // fields hold text.
            return true;
          
        }

        /// <summary>
        /// Daten aus der Konfiguration der GUI zuweisen
        /// </summary>
        internal void SetFromCfg()
        {
            // --- Einstellungen setzten
            cb_enlog.Checked        = configload.CFG.ENABLELOG;
            // Called directly because assigning Checked raises CheckedChanged only when the value
            // actually changes.
            PendingLogState(cb_enlog.Checked);
            // S1 goes to t_indir and S2 to t_outdir; SetCfg writes back with the same mapping, so
            // a load and save round trip leaves the values in place.
            t_indir.Text			= configload.CFG.S1;
            t_outdir.Text			= configload.CFG.S2;
            t_logdir.Text			= configload.CFG.LOGPATH;

            // Both password boxes get the same stored value, so a freshly loaded page starts with
            // matching fields.
            t_adminpw1.Text 		= configload.ADMINPWD;
            t_adminpw2.Text 		= configload.ADMINPWD;

            // --- Protokoll auf min 1 hochsetzen
            n_protdel.Value 		= (configload.CFG.MAXLOGDAYS < 1 ? 1 : configload.CFG.MAXLOGDAYS);
            // SelectedIndex throws when LOGLEVEL is below -1 or at least 7, the number of entries
            // in the list.
            cb_loglevel.SelectedIndex = configload.CFG.LOGLEVEL;

            // --- PW setzten
            if (t_adminpw1.Text == t_adminpw2.Text)
            {
                // Both icons are set here because each TextChanged handler changes only its own
                // icon on a mismatch, which could leave a stale icon on the other.
                p_s1.Image = pics.button_ok;
                p_s2.Image = pics.button_ok;
            }
            else
            {
                p_s1.Image = pics.button_cancel;
                p_s2.Image = pics.button_cancel;
            }

        }
        /// <summary>
        /// Einstellungen der GUI in die Konfiguration übernehmen
        /// </summary>
        internal void SetCfg()
        {
            // The level is stored as its list index, so 0 means "---" and 6 means "Debug";
            // reordering the list changes the meaning of stored values.
            configload.CFG.LOGLEVEL		= cb_loglevel.SelectedIndex;
            // Level, path and days are stored even while logging is off, since disabled controls
            // keep their values.
            configload.CFG.S1			= t_indir.Text;
            configload.CFG.S2			= t_outdir.Text;
            configload.CFG.LOGPATH		= t_logdir.Text;
            // Only the flag changes when the checkbox is cleared; the rest of the log settings
            // stay as entered.
            configload.CFG.ENABLELOG	= cb_enlog.Checked;

            // The cast cannot lose anything because the control keeps the value between 1 and 50.
            configload.CFG.MAXLOGDAYS	= (int)n_protdel.Value;
            // The stored password changes only when both entries match; on a mismatch the old
            // value stays.
            if (t_adminpw1.Text == t_adminpw2.Text)
            {
                // A save with matching entries resets both icons to ok, whatever the last
                // keystrokes left.
                p_s1.Image = pics.button_ok;
                p_s2.Image = pics.button_ok;
                // An empty pair also matches, so two cleared boxes store an empty password.
                configload.ADMINPWD = t_adminpw1.Text;
            }
        }

    
        private void t_adminpw1_TextChanged(object sender, EventArgs e)
		{
			// On a mismatch only this field's icon turns to cancel; the other field's icon keeps
			// its last state.
			if (t_adminpw1.Text == t_adminpw2.Text)
			{
				// Example: with "ab" in the second box, typing "ab" into the first turns both
				// icons to ok, but "abc" turns only this one to cancel.
				p_s1.Image = pics.button_ok;
				p_s2.Image = pics.button_ok;
			}
			else
				p_s1.Image = pics.button_cancel;
		}

		/// <summary>
		/// Mirror of t_adminpw1_TextChanged; on a mismatch only the second icon changes.
		/// </summary>
		private void t_adminpw2_TextChanged(object sender, EventArgs e)
		{
			if (t_adminpw1.Text == t_adminpw2.Text)
			{

				p_s1.Image = pics.button_ok;
				p_s2.Image = pics.button_ok;
			}
			else
				p_s2.Image = pics.button_cancel;
		}

		/// <summary>
		/// Fills the field at the top, t_indir.
		/// </summary>
		private void b_seldirE_Click(object sender, EventArgs e)
		{
			// --- Dialog zum Ordner auswählen
			fb1.RootFolder = System.Environment.SpecialFolder.Desktop;
			// Clearing SelectedPath stops a folder picked for one field from showing as the start
			// folder for another, since all three buttons share fb1.
			fb1.SelectedPath ="";
			// On Cancel or close, the field keeps its old text.
			if (fb1.ShowDialog() ==DialogResult.OK)
			{
				t_indir.Text = fb1.SelectedPath;
			}
		}

		/// <summary>
		/// Same flow as b_seldirE_Click, but the result goes to t_outdir.
		/// </summary>
		private void b_seldirA_Click(object sender, EventArgs e)
		{
			// --- Dialog zum Ordner auswählen
			fb1.RootFolder = System.Environment.SpecialFolder.Desktop;
			fb1.SelectedPath ="";
			if (fb1.ShowDialog() ==DialogResult.OK)
			{
				t_outdir.Text = fb1.SelectedPath;
			}
		}

		/// <summary>
		/// Same flow again, with the result going to t_logdir; the button is disabled while logging
		/// is off.
		/// </summary>
		private void b_seldirL_Click(object sender, EventArgs e)
		{
			// --- Dialog zum Ordner auswählen
			fb1.RootFolder = System.Environment.SpecialFolder.Desktop;
			fb1.SelectedPath ="";
			if (fb1.ShowDialog() ==DialogResult.OK)
			{
				t_logdir.Text = fb1.SelectedPath;
			}
		}
	}
}
