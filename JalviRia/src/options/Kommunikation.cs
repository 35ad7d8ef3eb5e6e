/*
 * Options tab page that edits login data, the data-format handler and send timing, loading them
 * from configload in SetFromCfg and writing them back in SetCfg. Pressing the check button
 * validates the inputs and logs in asynchronously through the poauth Client. The login callback
 * then requests extended user data, and that callback fetches the file-manager config, whose
 * available handlers fill the format combo box. KeyfileOrKeyValid, VerifiedFWKeys, bindFwList and
 * mFwList are shared across these steps. The flag gates CheckCanSave and SetCfg and is cleared
 * whenever credentials or the chosen handler stop counting as verified.
 */
using syrotor.api.poauth;
using syrotor.api.poauth.defination;
using Client = syrotor.api.poauth.Client;
using syrotor.reader.config;
using JalviRia.options;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace JalviRia.options
{
    /// <summary>
    /// Settings tab; SetFromCfg fills the combo box data source and SelectedFw, which CheckCanSave,
    /// SetCfg and the selection handler read.
    /// </summary>
    public class Kommunikation : syrotor.ui.PropertyCrtl.TabPage
    {
        public Kommunikation()
        {
            InitializeComponent();

            // Hover help is wired to the page and to its direct children only; every control here
            // is added directly to the page, so the loop reaches all of them.
            MouseHover += new System.EventHandler(InfoText.global_MouseHover);
            foreach (Control c in Controls)
                c.MouseHover += new System.EventHandler(InfoText.global_MouseHover);

            t_key.Tag = 9;
            t_clfile.Tag = 10;
            // The two numeric fields also route Enter to the same handler, so reaching them by
            // keyboard triggers it just as hovering does.
            n_msend.Enter += new System.EventHandler(InfoText.global_MouseHover);
            n_msend.Tag = 11;
            m_xolder.Enter += new System.EventHandler(InfoText.global_MouseHover);
            m_xolder.Tag = 12;
        }

        /// <summary>
        /// Raw bytes of the key file picked in b_seldirC_Click; empty until a file is read.
        /// </summary>
        byte[] KeyFileContent = new byte[0];
        /// <summary>
        /// Set from a complete stored configuration in SetFromCfg or by a successful check;
        /// CheckCanSave and SetCfg refuse to proceed while it is false.
        /// </summary>
        bool KeyfileOrKeyValid = false;

        /// <summary>
        /// Leaves the combo box empty and disabled; cb_fm_SelectedIndexChanged ignores events while
        /// cb_fm is disabled, so rebinding cannot overwrite SelectedFw or the flag.
        /// </summary>
        private void ResetC(ComboBox c)
        {
            c.Enabled = false;
            c.SelectedItem = null;
            c.SelectedText = "";
            c.SelectedIndex = -1;
            c.ResetText();
            // The data source is detached before Items.Clear, because Items cannot be changed
            // while a DataSource is bound.
            c.DataSource = null;
            c.Items.Clear();
        }

        /// <summary>
        /// Handler keys returned by the last successful check, emptied when a check fails;
        /// cb_fm_SelectedIndexChanged uses it to decide whether a picked handler is still verified.
        /// </summary>
        private List<string> VerifiedFWKeys = new List<string>();

        /// <summary>
        /// The DataSourceListNamed(true) entry is put only here, never into mFwList, and handlers
        /// are added to and removed from both together, so Count &gt; 1 means at least one handler
        /// key is listed.
        /// </summary>
        private BindingList<DataSourceListNamed> bindFwList = new BindingList<DataSourceListNamed>();
        private Dictionary<string, string> mFwList = new Dictionary<string, string>();

        /// <summary>
        /// Extended user data from the last successful check; replaced by a new empty instance on
        /// failure.
        /// </summary>
        InternalDataResponse authapiuser = new InternalDataResponse();
        #region Designer
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button b_seldirC;
        private System.Windows.Forms.TextBox t_clfile;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox t_key;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox p_s1;
        private System.Windows.Forms.PictureBox p_s2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown n_msend;
        private System.Windows.Forms.Button b_checkKey;
        private System.Windows.Forms.NumericUpDown m_xolder;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.OpenFileDialog of1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox opt_pwd2;
        private System.Windows.Forms.TextBox opt_pwd1;
        private System.Windows.Forms.TextBox opt_usr;
        private System.Windows.Forms.TextBox opt_mno;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox cb_fm;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label lcuruser;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Designer layout; b_seldirC, t_clfile, label4, t_key and label6 are created with Visible
        /// set to false.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.b_seldirC = new System.Windows.Forms.Button();
            this.t_clfile = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.t_key = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.p_s1 = new System.Windows.Forms.PictureBox();
            this.p_s2 = new System.Windows.Forms.PictureBox();
            this.label9 = new System.Windows.Forms.Label();
            this.n_msend = new System.Windows.Forms.NumericUpDown();
            this.b_checkKey = new System.Windows.Forms.Button();
            this.m_xolder = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.of1 = new System.Windows.Forms.OpenFileDialog();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.opt_pwd2 = new System.Windows.Forms.TextBox();
            this.opt_pwd1 = new System.Windows.Forms.TextBox();
            this.opt_usr = new System.Windows.Forms.TextBox();
            this.opt_mno = new System.Windows.Forms.TextBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cb_fm = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.lcuruser = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_s1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_s2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.n_msend)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_xolder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(16, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Anmeldung";
            // 
            // b_seldirC
            // 
            this.b_seldirC.Location = new System.Drawing.Point(407, 330);
            this.b_seldirC.Name = "b_seldirC";
            this.b_seldirC.Size = new System.Drawing.Size(51, 23);
            this.b_seldirC.TabIndex = 14;
            this.b_seldirC.Text = "...";
            this.b_seldirC.UseVisualStyleBackColor = true;
            this.b_seldirC.Visible = false;
            this.b_seldirC.Click += new System.EventHandler(this.b_seldirC_Click);
            // 
            // t_clfile
            // 
            this.t_clfile.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.t_clfile.Location = new System.Drawing.Point(264, 359);
            this.t_clfile.Name = "t_clfile";
            this.t_clfile.Size = new System.Drawing.Size(151, 22);
            this.t_clfile.TabIndex = 13;
            this.t_clfile.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(264, 343);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(173, 16);
            this.label4.TabIndex = 12;
            this.label4.Text = "Schlüsseldatei: (client.login)";
            this.label4.Visible = false;
            // 
            // t_key
            // 
            this.t_key.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.t_key.Location = new System.Drawing.Point(264, 401);
            this.t_key.Name = "t_key";
            this.t_key.Size = new System.Drawing.Size(151, 22);
            this.t_key.TabIndex = 16;
            this.t_key.UseSystemPasswordChar = true;
            this.t_key.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(264, 385);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 16);
            this.label6.TabIndex = 15;
            this.label6.Text = "oder Schlüssel:";
            this.label6.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(16, 245);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(121, 16);
            this.label7.TabIndex = 18;
            this.label7.Text = "Feinabstimmung";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.pictureBox1.BackColor = System.Drawing.Color.DarkOrange;
            this.pictureBox1.Location = new System.Drawing.Point(8, 32);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(596, 2);
            this.pictureBox1.TabIndex = 24;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.pictureBox2.BackColor = System.Drawing.Color.DarkOrange;
            this.pictureBox2.Location = new System.Drawing.Point(8, 265);
            this.pictureBox2.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(596, 2);
            this.pictureBox2.TabIndex = 25;
            this.pictureBox2.TabStop = false;
            // 
            // p_s1
            // 
            this.p_s1.Location = new System.Drawing.Point(7, 132);
            this.p_s1.Name = "p_s1";
            this.p_s1.Size = new System.Drawing.Size(28, 28);
            this.p_s1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.p_s1.TabIndex = 30;
            this.p_s1.TabStop = false;
            // 
            // p_s2
            // 
            this.p_s2.Location = new System.Drawing.Point(389, 132);
            this.p_s2.Name = "p_s2";
            this.p_s2.Size = new System.Drawing.Size(28, 28);
            this.p_s2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.p_s2.TabIndex = 31;
            this.p_s2.TabStop = false;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(8, 273);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(191, 16);
            this.label9.TabIndex = 32;
            this.label9.Text = "Dateien alle X Minuten senden:";
            // 
            // n_msend
            // 
            this.n_msend.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.n_msend.Location = new System.Drawing.Point(8, 292);
            this.n_msend.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.n_msend.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.n_msend.Name = "n_msend";
            this.n_msend.Size = new System.Drawing.Size(79, 22);
            this.n_msend.TabIndex = 33;
            this.n_msend.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // b_checkKey
            // 
            this.b_checkKey.BackColor = System.Drawing.Color.White;
            this.b_checkKey.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.b_checkKey.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_checkKey.ForeColor = System.Drawing.Color.Black;
            this.b_checkKey.Location = new System.Drawing.Point(41, 132);
            this.b_checkKey.Name = "b_checkKey";
            this.b_checkKey.Size = new System.Drawing.Size(342, 28);
            this.b_checkKey.TabIndex = 34;
            this.b_checkKey.Text = "Überprüfen";
            this.b_checkKey.UseVisualStyleBackColor = true;
            this.b_checkKey.Click += new System.EventHandler(this.b_checkKey_Click);
            // 
            // m_xolder
            // 
            this.m_xolder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_xolder.Location = new System.Drawing.Point(211, 292);
            this.m_xolder.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.m_xolder.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.m_xolder.Name = "m_xolder";
            this.m_xolder.Size = new System.Drawing.Size(79, 22);
            this.m_xolder.TabIndex = 36;
            this.m_xolder.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(212, 273);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(305, 16);
            this.label1.TabIndex = 35;
            this.label1.Text = "Nur Dateien senden die älter als X Sekunden sind:";
            // 
            // of1
            // 
            this.of1.DefaultExt = "login";
            this.of1.FileName = "client.login";
            this.of1.Filter = "Logindatei|*.login";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(218, 85);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(190, 16);
            this.label5.TabIndex = 44;
            this.label5.Text = "Neues Passwort (wiederholen)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 85);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(106, 16);
            this.label3.TabIndex = 43;
            this.label3.Text = "Neues Passwort";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(93, 41);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(94, 16);
            this.label8.TabIndex = 42;
            this.label8.Text = "Benutzername";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(9, 41);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(60, 16);
            this.label10.TabIndex = 41;
            this.label10.Text = "Mandant";
            // 
            // opt_pwd2
            // 
            this.opt_pwd2.BackColor = System.Drawing.Color.White;
            this.opt_pwd2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.opt_pwd2.ForeColor = System.Drawing.Color.Black;
            this.opt_pwd2.Location = new System.Drawing.Point(215, 104);
            this.opt_pwd2.Name = "opt_pwd2";
            this.opt_pwd2.Size = new System.Drawing.Size(200, 22);
            this.opt_pwd2.TabIndex = 40;
            this.opt_pwd2.UseSystemPasswordChar = true;
            // 
            // opt_pwd1
            // 
            this.opt_pwd1.BackColor = System.Drawing.Color.White;
            this.opt_pwd1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.opt_pwd1.ForeColor = System.Drawing.Color.Black;
            this.opt_pwd1.Location = new System.Drawing.Point(9, 104);
            this.opt_pwd1.Name = "opt_pwd1";
            this.opt_pwd1.Size = new System.Drawing.Size(200, 22);
            this.opt_pwd1.TabIndex = 39;
            this.opt_pwd1.UseSystemPasswordChar = true;
            // 
            // opt_usr
            // 
            this.opt_usr.BackColor = System.Drawing.Color.White;
            this.opt_usr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.opt_usr.ForeColor = System.Drawing.Color.Black;
            this.opt_usr.Location = new System.Drawing.Point(92, 60);
            this.opt_usr.Name = "opt_usr";
            this.opt_usr.Size = new System.Drawing.Size(324, 22);
            this.opt_usr.TabIndex = 38;
            // 
            // opt_mno
            // 
            this.opt_mno.BackColor = System.Drawing.Color.White;
            this.opt_mno.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.opt_mno.ForeColor = System.Drawing.Color.Black;
            this.opt_mno.Location = new System.Drawing.Point(8, 60);
            this.opt_mno.Name = "opt_mno";
            this.opt_mno.Size = new System.Drawing.Size(79, 22);
            this.opt_mno.TabIndex = 37;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.pictureBox3.BackColor = System.Drawing.Color.DarkOrange;
            this.pictureBox3.Location = new System.Drawing.Point(8, 186);
            this.pictureBox3.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(596, 2);
            this.pictureBox3.TabIndex = 46;
            this.pictureBox3.TabStop = false;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(16, 166);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(88, 16);
            this.label11.TabIndex = 45;
            this.label11.Text = "Dateiformat";
            // 
            // cb_fm
            // 
            this.cb_fm.BackColor = System.Drawing.Color.White;
            this.cb_fm.ForeColor = System.Drawing.Color.Black;
            this.cb_fm.Location = new System.Drawing.Point(8, 212);
            this.cb_fm.Name = "cb_fm";
            this.cb_fm.Size = new System.Drawing.Size(408, 24);
            this.cb_fm.TabIndex = 47;
            this.cb_fm.SelectedIndexChanged += new System.EventHandler(this.cb_fm_SelectedIndexChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(9, 192);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(439, 16);
            this.label12.TabIndex = 48;
            this.label12.Text = "Dateiformat (änderung nur nach Überprüfung der Anmeldedaten möglich)";
            // 
            // lcuruser
            // 
            this.lcuruser.AutoSize = true;
            this.lcuruser.Location = new System.Drawing.Point(126, 16);
            this.lcuruser.Name = "lcuruser";
            this.lcuruser.Size = new System.Drawing.Size(0, 16);
            this.lcuruser.TabIndex = 49;
            // 
            // Kommunikation
            // 
            this.Controls.Add(this.lcuruser);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.cb_fm);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.opt_pwd2);
            this.Controls.Add(this.opt_pwd1);
            this.Controls.Add(this.opt_usr);
            this.Controls.Add(this.opt_mno);
            this.Controls.Add(this.m_xolder);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.b_checkKey);
            this.Controls.Add(this.n_msend);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.p_s2);
            this.Controls.Add(this.p_s1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.t_key);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.b_seldirC);
            this.Controls.Add(this.t_clfile);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.Name = "Kommunikation";
            this.Size = new System.Drawing.Size(526, 503);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_s1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_s2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.n_msend)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_xolder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #endregion Designer

        /// <summary>
        /// Saving needs the flag plus a non-null selected handler whose Use is true.
        /// </summary>
        internal bool CheckCanSave()
        {
            if (!KeyfileOrKeyValid)
                return false;
            if (SelectedFw == null || !SelectedFw.Use)
                return false;
            return true;
        }
        /// <summary>
        /// The stored handler is listed first so it becomes the initial selection. Example: blank
        /// opt_fw gives Count 1 and a disabled combo; a stored handler gives Count 2 and an enabled
        /// one.
        /// </summary>
        internal void SetFromCfg()
        {
            KeyfileOrKeyValid = false;
            bindFwList = new BindingList<DataSourceListNamed>();
            // mFwList tracks the entries of bindFwList, so a check adds each handler once.
            mFwList = new Dictionary<string, string>();

            if (!String.IsNullOrWhiteSpace(configload.opt_fw))
            {
                bindFwList.Add(new DataSourceListNamed(configload.opt_fwn, configload.opt_fw));
                mFwList[configload.opt_fw] = configload.opt_fwn;
            }

            bindFwList.Add(new DataSourceListNamed(true));

            // ResetC disables cb_fm, so SelectedIndexChanged events raised by the rebinding below
            // are ignored; that is why SelectedFw is assigned by hand.
            ResetC(cb_fm);

            cb_fm.DisplayMember = "UniqueName";
            cb_fm.ValueMember = "UniqueName";
            cb_fm.DataSource = bindFwList;
            cb_fm.SelectedText = "";
            cb_fm.ResetText();
            cb_fm.SelectedItem = bindFwList[0];
            SelectedFw = bindFwList[0];
            cb_fm.Enabled = bindFwList.Count > 1;


            opt_usr.Text = String.IsNullOrWhiteSpace(configload.opt_usr) ? "" : configload.opt_usr;
            opt_mno.Text = String.IsNullOrWhiteSpace(configload.opt_mno) ? "" : configload.opt_mno;

            // Stored settings count as verified without a server check only when password,
            // handler, user and mandant number are all present.
            if (!String.IsNullOrWhiteSpace(configload.opt_pwd) && !String.IsNullOrWhiteSpace(configload.opt_fw)
                && this.opt_usr.Text != "" && this.opt_mno.Text != "")
                this.KeyfileOrKeyValid = true;


            this.SetValidPics();

            // Values below the minimums are raised to 1 and 10. No upper bound of 120 is applied
            // here, and NumericUpDown.Value throws ArgumentOutOfRangeException above Maximum.
            n_msend.Value = configload.CFG.INTERVALL < 1 ? 1 : configload.CFG.INTERVALL;
            m_xolder.Value = configload.CFG.I1 < 10 ? 10 : configload.CFG.I1;
        }
        /// <summary>
        /// Sets the flag and shows it on both icons; the parameterless overload only displays the
        /// current flag.
        /// </summary>
        private void SetValidPics(bool state)
        {
            this.KeyfileOrKeyValid = state;
            if (this.KeyfileOrKeyValid)
            {
                p_s1.Image = options.pics.button_ok;
                p_s2.Image = options.pics.button_ok;
            }
            else
            {
                p_s1.Image = options.pics.button_cancel;
                p_s2.Image = options.pics.button_cancel;
            }
        }
        private void SetValidPics()
        {
            if (this.KeyfileOrKeyValid)
            {
                p_s1.Image = options.pics.button_ok;
                p_s2.Image = options.pics.button_ok;
            }
            else
            {
                p_s1.Image = options.pics.button_cancel;
                p_s2.Image = options.pics.button_cancel;
            }
        }
        /// <summary>
        /// Nothing is written unless the page is verified and the selected handler's Use is true.
        /// </summary>
        internal void SetCfg()
        {
            if (this.KeyfileOrKeyValid && SelectedFw.Use)
            {
                configload.opt_usr = this.opt_usr.Text;
                configload.opt_mno = this.opt_mno.Text;

                // The password is replaced only when a new one was typed. Input that Validater.MD5
                // accepts is stored lowercased; anything else is hashed first.
                if (opt_pwd1.Text != "")
                    configload.opt_pwd = Validater.MD5(opt_pwd1.Text) ? opt_pwd1.Text.ToLower() : Validater.CalculateMD5Hash(opt_pwd1.Text).ToLower();

                configload.opt_fwn = SelectedFw.Name;
                configload.opt_fw = SelectedFw.Key;

                configload.CFG.INTERVALL = (int)n_msend.Value;
                configload.CFG.I1 = (int)m_xolder.Value;
            }

        }

        /// <summary>
        /// Reads the chosen file into KeyFileContent and clears the typed key, so only the file
        /// applies, and marks the page unverified.
        /// </summary>
        private void b_seldirC_Click(object sender, EventArgs e)
        {
            if (of1.ShowDialog() == DialogResult.OK)
            {
                if (System.IO.File.Exists(of1.FileName))
                {
                    KeyfileOrKeyValid = false;
                    t_clfile.Text = of1.FileName;
                    t_key.Text = "";
                    KeyFileContent = System.IO.File.ReadAllBytes(of1.FileName);
                }
                else
                    MessageBox.Show("Die angegebene Datei kann leider nicht gefunden werden.");
            }
        }

        /// <summary>
        /// Stops at the first problem with a message. A password must exist in configload or in the
        /// first field; if either field is filled, the two must match; mandant and user must both
        /// be filled.
        /// </summary>
        private bool CheckCanSaveSettings()
        {
            if (configload.opt_pwd == "" && opt_pwd1.Text == "")
            {
                MessageBox.Show("Bitte geben Sie Ihr Benutzerkennwort ein.", "Speichern nicht möglich");
                return false;
            }
            if (opt_pwd1.Text != "" || opt_pwd2.Text != "")
            {
                if (opt_pwd1.Text != opt_pwd2.Text)
                {
                    MessageBox.Show("Kennwörter stimmen nicht überein.", "Speichern nicht möglich");
                    return false;
                }
            }

            if (opt_mno.Text == "" || opt_usr.Text == "")
            {
                if (opt_mno.Text != "")
                    TryGetNumber(opt_mno.Text);

                MessageBox.Show("Bitte Mandantennummer und Benutzer angeben.", "Speichern nicht möglich");
                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns the number only if it is above zero; 0 comes back for blank input, input
        /// Validater.Numbers rejects, values too large for uint such as 5000000000, and 0 itself.
        /// </summary>
        private uint TryGetNumber(string test)
        {
            if (!String.IsNullOrWhiteSpace(test))
                if (Validater.Numbers(test))
                {
                    uint _test = 0;
                    if (uint.TryParse(test, out _test))
                    {
                        if (_test > 0)
                            return _test;
                    }
                }
            return 0;
        }

        /// <summary>
        /// Input stays locked while a check runs and is unlocked again when either callback
        /// finishes it.
        /// </summary>
        private void SetLoginEnabled(bool p)
        {
            opt_usr.Enabled = p;
            opt_mno.Enabled = p;
            opt_pwd1.Enabled = p;
            opt_pwd2.Enabled = p;
        }

        /// <summary>
        /// Uses the newly typed password or else the stored one, reduced to lowercase MD5 hex as in
        /// SetCfg, so a stored hash passes unchanged. The client and its event subscriptions are
        /// created once, so repeated checks don't stack handlers. The result arrives in
        /// Authclient_LoginEvent.
        /// </summary>
        private bool CheckInitTestApiClient()
        {
            string _apiuser = opt_usr.Text;
            uint _apimno = Internal.TryGetNumber(opt_mno.Text);
            string _apipass = opt_pwd1.Text == "" ? configload.opt_pwd : opt_pwd1.Text;
            _apipass = Validater.MD5(_apipass) ? _apipass.ToLower() : Validater.CalculateMD5Hash(_apipass).ToLower();

            if (authclient == null)
            {
                authclient = new Client(Internal.OAUTHENDPOINT, null, null, false);
                authclient.LoginEvent += Authclient_LoginEvent;
                authclient.GetExtendUserdataEvent += Authclient_GetExtendUserdataEvent;

                authclient.LoginAsync(_apiuser, _apipass, _apimno, 0, false);
            }
            else
                authclient.LoginAsync(_apiuser, _apipass, _apimno, 0, false);

            return true;
        }

        Client authclient = null;
        /// <summary>
        /// Created on the first successful user-data callback and reused afterwards.
        /// </summary>
        private syrotor.api.filemanager.Client fmclient = null;
        bool mCanConnectToServer = false;

        /// <summary>
        /// Last stage of a check: it re-enters on the UI thread, then on success syncs the handler
        /// list with the server config fetched using the token saved by Authclient_LoginEvent.
        /// </summary>
        private void Authclient_GetExtendUserdataEvent(Client.ExtendDataResponse o)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Client.AsyncGetExtendUserdataHandler(Authclient_GetExtendUserdataEvent), new object[] { o });
                return;
            }
            if (o.State == HttpStatusCode.OK)
            {
                authapiuser = o.Data;

                if (fmclient == null)
                    fmclient = new syrotor.api.filemanager.Client(Internal.SOCKETENDPOINT);

                // A non-OK result leaves the handler dictionary empty; the steps below then remove
                // every listed handler, so the check ends invalid.
                var checkconfig = fmclient.GetConfig(_lastLogin.access_token);

                Dictionary<string, string> _fwhandler = new Dictionary<string, string>();
                List<syrotor.api.filemanager.defination.ConfigVehicle> _fwvehicle = new List<syrotor.api.filemanager.defination.ConfigVehicle>();

                if (checkconfig.State == HttpStatusCode.OK)
                {
                    if (checkconfig.Data.availablehandler != null)
                        _fwhandler = checkconfig.Data.availablehandler;

                    if (checkconfig.Data.availablevehicle != null)
                        _fwvehicle = checkconfig.Data.availablevehicle;
                }

                VerifiedFWKeys = new List<string>();

                foreach (var hand in _fwhandler.Keys)
                {
                    VerifiedFWKeys.Add(hand);
                    if (!mFwList.ContainsKey(hand))
                    {
                        bindFwList.Add(new DataSourceListNamed(_fwhandler[hand], hand));
                        mFwList[hand] = _fwhandler[hand];
                    }
                }

                // Keys are collected first because mFwList cannot be modified while its keys are
                // being enumerated.
                List<string> _tmpRemove = new List<string>();
                foreach (var hand in mFwList.Keys)
                {
                    if (!_fwhandler.ContainsKey(hand))
                    {
                        _tmpRemove.Add(hand);
                    }
                }

                foreach (var hand in _tmpRemove)
                {
                    bindFwList.Remove(bindFwList.FirstOrDefault(f => f.Key == hand));
                    mFwList.Remove(hand);
                }

                // Validity follows the list size. Two handlers from the server give Count 3, an
                // enabled combo and a true flag; none give Count 1 and false.
                cb_fm.Enabled = bindFwList.Count > 1;

                SetValidPics(cb_fm.Enabled);
                b_checkKey.Enabled = true;
                SetLoginEnabled(true);

                // The label shows surname, given name and company, plus the mail in parentheses;
                // each part is left out when null.
                string _Username = "";
                if (authapiuser.name != null)
                    _Username = authapiuser.name.surname + ", " + authapiuser.name.givenname + " - " + authapiuser.name.company;

                lcuruser.Text = _Username + (authapiuser.mail != null ? " (" + authapiuser.mail + ")" : "");
            }
            else
            {
                VerifiedFWKeys = new List<string>();
                authapiuser = new InternalDataResponse();
                SetValidPics(false);
                SetLoginEnabled(true);
                lcuruser.Text = "Fehler: " + o.State + " " + o.ExceptionMessage;
                b_checkKey.Enabled = true;
            }


        }
        /// <summary>
        /// Token response of the last successful login; the user-data callback reads its
        /// access_token.
        /// </summary>
        private LoginResponse _lastLogin = null;
        /// <summary>
        /// First callback of a check: success keeps the token and chains the user-data request;
        /// failure clears all verified state and shows the error.
        /// </summary>
        private void Authclient_LoginEvent(Client.LoginResponse o)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Client.AsyncLoginHandler(Authclient_LoginEvent), new object[] { o });
                return;
            }
            if (o.State == HttpStatusCode.OK)
            {
                _lastLogin = o.Data;
                authclient.GetExtendUserdataAsync(o.Data.access_token);
            }
            else
            {
                _lastLogin = null;
                VerifiedFWKeys = new List<string>();
                authapiuser = new InternalDataResponse();
                SetValidPics(false);
                SetLoginEnabled(true);
                lcuruser.Text = "Fehler: " + o.State + " " + o.ExceptionMessage;
                b_checkKey.Enabled = true;
            }
        }

        /// <summary>
        /// Assigned in SetFromCfg and on user selection while cb_fm is enabled.
        /// </summary>
        DataSourceListNamed SelectedFw { get; set; }

        /// <summary>
        /// The flag is cleared first, so a failed or still-running check keeps saving blocked.
        /// </summary>
        private void b_checkKey_Click(object sender, EventArgs e)
        {
            this.KeyfileOrKeyValid = false;
            if (this.CheckCanSaveSettings())
            {
                SetLoginEnabled(false);
                b_checkKey.Enabled = false;
                CheckInitTestApiClient();

            }
        }

        /// <summary>
        /// Picking a handler whose Use is true but which the last check did not return clears the
        /// flag. Entries whose Use is false leave the flag alone, but CheckCanSave still refuses
        /// them.
        /// </summary>
        private void cb_fm_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cb_fm.Enabled)
            {
                SelectedFw = (DataSourceListNamed)cb_fm.SelectedItem;
                if (SelectedFw.Use)
                {
                    if (!VerifiedFWKeys.Contains(SelectedFw.Key))
                    {
                        KeyfileOrKeyValid = false;
                    }
                }
            }
        }
    }
}
