namespace ElroTia.ElroTiaReg
{
    partial class RegistrationControl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.m_KeyValueTextBox4 = new System.Windows.Forms.TextBox();
            this.m_KeyValueTextBox3 = new System.Windows.Forms.TextBox();
            this.m_KeyValueTextBox2 = new System.Windows.Forms.TextBox();
            this.m_KeyValueTextBox1 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_KeyNameTextBox = new System.Windows.Forms.TextBox();
            this.button4 = new System.Windows.Forms.Button();
            this.m_SubmitButton = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.m_InvalidKeyLabel = new System.Windows.Forms.Label();
            this.m_KeyValueTextBox5 = new System.Windows.Forms.TextBox();
            this.m_RegisterViaWebsiteLink = new System.Windows.Forms.LinkLabel();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_KeyValueTextBox4
            // 
            this.m_KeyValueTextBox4.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_KeyValueTextBox4.ForeColor = System.Drawing.Color.Silver;
            this.m_KeyValueTextBox4.Location = new System.Drawing.Point(226, 48);
            this.m_KeyValueTextBox4.MaxLength = 5;
            this.m_KeyValueTextBox4.Name = "m_KeyTextBox4";
            this.m_KeyValueTextBox4.Size = new System.Drawing.Size(59, 30);
            this.m_KeyValueTextBox4.TabIndex = 4;
            this.m_KeyValueTextBox4.Text = "00000";
            this.m_KeyValueTextBox4.TextChanged += new System.EventHandler(this.KeyTextBox4TextChanged);
            // 
            // m_KeyValueTextBox3
            // 
            this.m_KeyValueTextBox3.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_KeyValueTextBox3.ForeColor = System.Drawing.Color.Silver;
            this.m_KeyValueTextBox3.Location = new System.Drawing.Point(161, 48);
            this.m_KeyValueTextBox3.MaxLength = 5;
            this.m_KeyValueTextBox3.Name = "m_KeyTextBox3";
            this.m_KeyValueTextBox3.Size = new System.Drawing.Size(59, 30);
            this.m_KeyValueTextBox3.TabIndex = 3;
            this.m_KeyValueTextBox3.Text = "00000";
            this.m_KeyValueTextBox3.TextChanged += new System.EventHandler(this.KeyTextBox3TextChanged);
            // 
            // m_KeyValueTextBox2
            // 
            this.m_KeyValueTextBox2.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_KeyValueTextBox2.ForeColor = System.Drawing.Color.Silver;
            this.m_KeyValueTextBox2.Location = new System.Drawing.Point(96, 48);
            this.m_KeyValueTextBox2.MaxLength = 5;
            this.m_KeyValueTextBox2.Name = "m_KeyTextBox2";
            this.m_KeyValueTextBox2.Size = new System.Drawing.Size(59, 30);
            this.m_KeyValueTextBox2.TabIndex = 2;
            this.m_KeyValueTextBox2.Text = "00000";
            this.m_KeyValueTextBox2.TextChanged += new System.EventHandler(this.KeyTextBox2TextChanged);
            // 
            // m_KeyValueTextBox1
            // 
            this.m_KeyValueTextBox1.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_KeyValueTextBox1.ForeColor = System.Drawing.Color.Silver;
            this.m_KeyValueTextBox1.Location = new System.Drawing.Point(31, 48);
            this.m_KeyValueTextBox1.MaxLength = 5;
            this.m_KeyValueTextBox1.Name = "m_KeyTextBox1";
            this.m_KeyValueTextBox1.Size = new System.Drawing.Size(59, 30);
            this.m_KeyValueTextBox1.TabIndex = 1;
            this.m_KeyValueTextBox1.Text = "00000";
            this.m_KeyValueTextBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.KeyTextBoxMouseClick);
            this.m_KeyValueTextBox1.TextChanged += new System.EventHandler(this.KeyTextBox1TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(28, 17);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(75, 13);
            this.label5.TabIndex = 51;
            this.label5.Text = "License Name";
            // 
            // m_KeyNameTextBox
            // 
            this.m_KeyNameTextBox.Location = new System.Drawing.Point(109, 14);
            this.m_KeyNameTextBox.Name = "m_EmailTextBox";
            this.m_KeyNameTextBox.Size = new System.Drawing.Size(322, 20);
            this.m_KeyNameTextBox.TabIndex = 0;
            this.m_KeyNameTextBox.TextChanged += new System.EventHandler(this.EMailTextBoxTextChanged);
            this.m_KeyNameTextBox.Leave += new System.EventHandler(this.EmailTextBoxLeave);
            // 
            // button4
            // 
            this.button4.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button4.Location = new System.Drawing.Point(31, 84);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(59, 20);
            this.button4.TabIndex = 7;
            this.button4.Text = "Paste";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.PasteButtonClick);
            // 
            // m_SubmitButton
            // 
            this.m_SubmitButton.Enabled = false;
            this.m_SubmitButton.Location = new System.Drawing.Point(356, 48);
            this.m_SubmitButton.Name = "m_SubmitButton";
            this.m_SubmitButton.Size = new System.Drawing.Size(75, 30);
            this.m_SubmitButton.TabIndex = 6;
            this.m_SubmitButton.Text = "Submit";
            this.m_SubmitButton.UseVisualStyleBackColor = true;
            this.m_SubmitButton.Click += new System.EventHandler(this.SubmitButtonClickedEvent);
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Location = new System.Drawing.Point(49, 63);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(283, 1);
            this.panel2.TabIndex = 52;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(467, 134);
            this.panel1.TabIndex = 53;
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.BackColor = System.Drawing.SystemColors.Control;
            this.panel3.Controls.Add(this.m_RegisterViaWebsiteLink);
            this.panel3.Controls.Add(this.m_InvalidKeyLabel);
            this.panel3.Controls.Add(this.m_KeyValueTextBox5);
            this.panel3.Controls.Add(this.m_KeyValueTextBox4);
            this.panel3.Controls.Add(this.m_KeyValueTextBox3);
            this.panel3.Controls.Add(this.m_KeyValueTextBox2);
            this.panel3.Controls.Add(this.m_KeyValueTextBox1);
            this.panel3.Controls.Add(this.m_KeyNameTextBox);
            this.panel3.Controls.Add(this.m_SubmitButton);
            this.panel3.Controls.Add(this.button4);
            this.panel3.Controls.Add(this.label5);
            this.panel3.Controls.Add(this.panel2);
            this.panel3.Location = new System.Drawing.Point(6, 6);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(455, 122);
            this.panel3.TabIndex = 0;
            // 
            // m_InvalidKeyLabel
            // 
            this.m_InvalidKeyLabel.AutoSize = true;
            this.m_InvalidKeyLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_InvalidKeyLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.m_InvalidKeyLabel.Location = new System.Drawing.Point(354, 81);
            this.m_InvalidKeyLabel.Name = "m_InvalidKeyLabel";
            this.m_InvalidKeyLabel.Size = new System.Drawing.Size(75, 12);
            this.m_InvalidKeyLabel.TabIndex = 54;
            this.m_InvalidKeyLabel.Text = "Invalid key/email";
            this.m_InvalidKeyLabel.Visible = false;
            // 
            // m_KeyValueTextBox5
            // 
            this.m_KeyValueTextBox5.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_KeyValueTextBox5.ForeColor = System.Drawing.Color.Silver;
            this.m_KeyValueTextBox5.Location = new System.Drawing.Point(291, 48);
            this.m_KeyValueTextBox5.MaxLength = 5;
            this.m_KeyValueTextBox5.Name = "m_KeyTextBox5";
            this.m_KeyValueTextBox5.Size = new System.Drawing.Size(59, 30);
            this.m_KeyValueTextBox5.TabIndex = 5;
            this.m_KeyValueTextBox5.Text = "00000";
            this.m_KeyValueTextBox5.TextChanged += new System.EventHandler(this.KeyTextBox5TextChanged);
            // 
            // m_RegisterViaWebsiteLink
            // 
            this.m_RegisterViaWebsiteLink.AutoSize = true;
            this.m_RegisterViaWebsiteLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(160)))), ((int)(((byte)(185)))));
            this.m_RegisterViaWebsiteLink.Location = new System.Drawing.Point(323, 100);
            this.m_RegisterViaWebsiteLink.Name = "m_RegisterViaWebsiteLink";
            this.m_RegisterViaWebsiteLink.Size = new System.Drawing.Size(106, 13);
            this.m_RegisterViaWebsiteLink.TabIndex = 55;
            this.m_RegisterViaWebsiteLink.TabStop = true;
            this.m_RegisterViaWebsiteLink.Text = "Register Via Website";
            this.m_RegisterViaWebsiteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.RegisterViaWebsiteClicked);
            // 
            // RegistrationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "RegistrationControl";
            this.Size = new System.Drawing.Size(474, 141);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TextBox m_KeyValueTextBox4;
        private System.Windows.Forms.TextBox m_KeyValueTextBox3;
        private System.Windows.Forms.TextBox m_KeyValueTextBox2;
        private System.Windows.Forms.TextBox m_KeyValueTextBox1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox m_KeyNameTextBox;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Button m_SubmitButton;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TextBox m_KeyValueTextBox5;
        private System.Windows.Forms.Label m_InvalidKeyLabel;
        private System.Windows.Forms.LinkLabel m_RegisterViaWebsiteLink;
    }
}
