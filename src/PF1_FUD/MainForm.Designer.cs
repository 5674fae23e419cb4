namespace PF1_FUD
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.BackgroundWorker Thread1;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel main_tlp;
        private StatusLog status_log;
        private PF1Port pf1_port;
        private Task_Manager task_mgr;
        private Custom_BackgroundWorker tasks_thread;
        private System.Windows.Forms.Label user_msg_label;
        private System.Windows.Forms.Button update_pf1_button;
        private System.Windows.Forms.Button find_pf1_button;
        private System.Windows.Forms.Button details_button;
        private System.Windows.Forms.Timer gui_timer;
        private System.Windows.Forms.PictureBox logo_pictureBox;
        private System.Windows.Forms.ToolTip toolTip;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Destructor();

                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        public void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Thread1 = new System.ComponentModel.BackgroundWorker();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.main_tlp = new System.Windows.Forms.TableLayoutPanel();
            this.details_button = new System.Windows.Forms.Button();
            this.find_pf1_button = new System.Windows.Forms.Button();
            this.user_msg_label = new System.Windows.Forms.Label();
            this.update_pf1_button = new System.Windows.Forms.Button();
            this.logo_pictureBox = new System.Windows.Forms.PictureBox();
            this.gui_timer = new System.Windows.Forms.Timer(this.components);
            this.main_tlp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logo_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // main_tlp
            // 
            this.main_tlp.AutoSize = true;
            this.main_tlp.ColumnCount = 16;
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.main_tlp.Controls.Add(this.details_button, 10, 2);
            this.main_tlp.Controls.Add(this.find_pf1_button, 0, 2);
            this.main_tlp.Controls.Add(this.user_msg_label, 0, 1);
            this.main_tlp.Controls.Add(this.update_pf1_button, 4, 2);
            this.main_tlp.Controls.Add(this.logo_pictureBox, 3, 0);
            this.main_tlp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.main_tlp.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.main_tlp.Location = new System.Drawing.Point(0, 6);
            this.main_tlp.Margin = new System.Windows.Forms.Padding(6);
            this.main_tlp.Name = "main_tlp";
            this.main_tlp.RowCount = 4;
            this.main_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.main_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 160F));
            this.main_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.main_tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.main_tlp.Size = new System.Drawing.Size(391, 251);
            this.main_tlp.TabIndex = 0;
            // 
            // details_button
            // 
            this.details_button.AutoSize = true;
            this.main_tlp.SetColumnSpan(this.details_button, 3);
            this.details_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.details_button.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.details_button.Location = new System.Drawing.Point(306, 216);
            this.details_button.Margin = new System.Windows.Forms.Padding(6);
            this.details_button.Name = "details_button";
            this.details_button.Size = new System.Drawing.Size(78, 28);
            this.details_button.TabIndex = 3;
            this.details_button.Text = "Details...";
            this.details_button.UseVisualStyleBackColor = true;
            this.details_button.Click += new System.EventHandler(this.Any_Button_Click);
            // 
            // find_pf1_button
            // 
            this.find_pf1_button.AutoSize = true;
            this.main_tlp.SetColumnSpan(this.find_pf1_button, 3);
            this.find_pf1_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.find_pf1_button.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.find_pf1_button.Location = new System.Drawing.Point(6, 216);
            this.find_pf1_button.Margin = new System.Windows.Forms.Padding(6);
            this.find_pf1_button.Name = "find_pf1_button";
            this.find_pf1_button.Size = new System.Drawing.Size(78, 28);
            this.find_pf1_button.TabIndex = 1;
            this.find_pf1_button.Text = "Find PF1";
            this.find_pf1_button.UseVisualStyleBackColor = true;
            this.find_pf1_button.Click += new System.EventHandler(this.Any_Button_Click);
            // 
            // user_msg_label
            // 
            this.user_msg_label.AutoSize = true;
            this.main_tlp.SetColumnSpan(this.user_msg_label, 13);
            this.user_msg_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.user_msg_label.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.user_msg_label.Location = new System.Drawing.Point(6, 56);
            this.user_msg_label.Margin = new System.Windows.Forms.Padding(6);
            this.user_msg_label.Name = "user_msg_label";
            this.user_msg_label.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.user_msg_label.Size = new System.Drawing.Size(378, 148);
            this.user_msg_label.TabIndex = 0;
            this.user_msg_label.Text = "...";
            this.user_msg_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // update_pf1_button
            // 
            this.update_pf1_button.AutoSize = true;
            this.main_tlp.SetColumnSpan(this.update_pf1_button, 5);
            this.update_pf1_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.update_pf1_button.Enabled = false;
            this.update_pf1_button.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.update_pf1_button.Location = new System.Drawing.Point(126, 216);
            this.update_pf1_button.Margin = new System.Windows.Forms.Padding(6);
            this.update_pf1_button.Name = "update_pf1_button";
            this.update_pf1_button.Size = new System.Drawing.Size(138, 28);
            this.update_pf1_button.TabIndex = 2;
            this.update_pf1_button.Text = "Update PF1 Firmware";
            this.update_pf1_button.UseVisualStyleBackColor = true;
            this.update_pf1_button.Click += new System.EventHandler(this.Any_Button_Click);
            // 
            // logo_pictureBox
            // 
            this.main_tlp.SetColumnSpan(this.logo_pictureBox, 7);
            this.logo_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logo_pictureBox.Location = new System.Drawing.Point(93, 3);
            this.logo_pictureBox.Name = "logo_pictureBox";
            this.logo_pictureBox.Size = new System.Drawing.Size(204, 44);
            this.logo_pictureBox.TabIndex = 4;
            this.logo_pictureBox.TabStop = false;
            this.logo_pictureBox.WaitOnLoad = true;
            // 
            // gui_timer
            // 
            this.gui_timer.Enabled = true;
            this.gui_timer.Interval = 250;
            this.gui_timer.Tick += new System.EventHandler(this.gui_timer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(391, 257);
            this.Controls.Add(this.main_tlp);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(0, 6, 0, 6);
            this.MaximumSize = new System.Drawing.Size(407, 296);
            this.MinimumSize = new System.Drawing.Size(407, 296);
            this.Name = "MainForm";
            this.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PF1 - Firmware Updater v1";
            this.main_tlp.ResumeLayout(false);
            this.main_tlp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logo_pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
