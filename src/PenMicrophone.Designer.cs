namespace PenMicrophone
{
    partial class PenMicrophone
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PenMicrophone));
            this.UartConfig_groupBox = new System.Windows.Forms.GroupBox();
            this.Baud_textBox = new System.Windows.Forms.TextBox();
            this.UartOnOff_button = new System.Windows.Forms.Button();
            this.Baud_label = new System.Windows.Forms.Label();
            this.CommSel_comboBox = new System.Windows.Forms.ComboBox();
            this.CommSel_label = new System.Windows.Forms.Label();
            this.Device_groupBox = new System.Windows.Forms.GroupBox();
            this.Write_button = new System.Windows.Forms.Button();
            this.Read_button = new System.Windows.Forms.Button();
            this.Name_textBox = new System.Windows.Forms.TextBox();
            this.Name_label = new System.Windows.Forms.Label();
            this.UartConfig_groupBox.SuspendLayout();
            this.Device_groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // UartConfig_groupBox
            // 
            this.UartConfig_groupBox.Controls.Add(this.Baud_textBox);
            this.UartConfig_groupBox.Controls.Add(this.UartOnOff_button);
            this.UartConfig_groupBox.Controls.Add(this.Baud_label);
            this.UartConfig_groupBox.Controls.Add(this.CommSel_comboBox);
            this.UartConfig_groupBox.Controls.Add(this.CommSel_label);
            this.UartConfig_groupBox.Location = new System.Drawing.Point(17, 12);
            this.UartConfig_groupBox.Name = "UartConfig_groupBox";
            this.UartConfig_groupBox.Size = new System.Drawing.Size(206, 143);
            this.UartConfig_groupBox.TabIndex = 7;
            this.UartConfig_groupBox.TabStop = false;
            this.UartConfig_groupBox.Text = "串口配置";
            // 
            // Baud_textBox
            // 
            this.Baud_textBox.Location = new System.Drawing.Point(83, 73);
            this.Baud_textBox.Name = "Baud_textBox";
            this.Baud_textBox.ReadOnly = true;
            this.Baud_textBox.Size = new System.Drawing.Size(100, 21);
            this.Baud_textBox.TabIndex = 8;
            this.Baud_textBox.Text = "115200";
            this.Baud_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Baud_textBox.Click += new System.EventHandler(this.UartOnOff_button_Click);
            // 
            // UartOnOff_button
            // 
            this.UartOnOff_button.Location = new System.Drawing.Point(96, 114);
            this.UartOnOff_button.Name = "UartOnOff_button";
            this.UartOnOff_button.Size = new System.Drawing.Size(75, 23);
            this.UartOnOff_button.TabIndex = 6;
            this.UartOnOff_button.Text = "串口开启";
            this.UartOnOff_button.UseVisualStyleBackColor = true;
            this.UartOnOff_button.Click += new System.EventHandler(this.UartOnOff_button_Click);
            // 
            // Baud_label
            // 
            this.Baud_label.AutoSize = true;
            this.Baud_label.Location = new System.Drawing.Point(6, 77);
            this.Baud_label.Name = "Baud_label";
            this.Baud_label.Size = new System.Drawing.Size(41, 12);
            this.Baud_label.TabIndex = 3;
            this.Baud_label.Text = "波特率";
            // 
            // CommSel_comboBox
            // 
            this.CommSel_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CommSel_comboBox.FormattingEnabled = true;
            this.CommSel_comboBox.Location = new System.Drawing.Point(6, 41);
            this.CommSel_comboBox.Name = "CommSel_comboBox";
            this.CommSel_comboBox.Size = new System.Drawing.Size(177, 20);
            this.CommSel_comboBox.TabIndex = 6;
            this.CommSel_comboBox.SelectedIndexChanged += new System.EventHandler(this.UartSel_comboBox_SelectedIndexChanged);
            // 
            // CommSel_label
            // 
            this.CommSel_label.AutoSize = true;
            this.CommSel_label.Location = new System.Drawing.Point(6, 21);
            this.CommSel_label.Name = "CommSel_label";
            this.CommSel_label.Size = new System.Drawing.Size(53, 12);
            this.CommSel_label.TabIndex = 3;
            this.CommSel_label.Text = "串口选择";
            // 
            // Device_groupBox
            // 
            this.Device_groupBox.Controls.Add(this.Write_button);
            this.Device_groupBox.Controls.Add(this.Read_button);
            this.Device_groupBox.Controls.Add(this.Name_textBox);
            this.Device_groupBox.Controls.Add(this.Name_label);
            this.Device_groupBox.Location = new System.Drawing.Point(17, 161);
            this.Device_groupBox.Name = "Device_groupBox";
            this.Device_groupBox.Size = new System.Drawing.Size(206, 137);
            this.Device_groupBox.TabIndex = 8;
            this.Device_groupBox.TabStop = false;
            this.Device_groupBox.Text = "设备操作";
            // 
            // Write_button
            // 
            this.Write_button.Location = new System.Drawing.Point(108, 85);
            this.Write_button.Name = "Write_button";
            this.Write_button.Size = new System.Drawing.Size(77, 34);
            this.Write_button.TabIndex = 2;
            this.Write_button.Text = "写入";
            this.Write_button.UseVisualStyleBackColor = true;
            this.Write_button.Click += new System.EventHandler(this.Write_button_Click);
            // 
            // Read_button
            // 
            this.Read_button.Location = new System.Drawing.Point(8, 85);
            this.Read_button.Name = "Read_button";
            this.Read_button.Size = new System.Drawing.Size(77, 34);
            this.Read_button.TabIndex = 2;
            this.Read_button.Text = "读取";
            this.Read_button.UseVisualStyleBackColor = true;
            this.Read_button.Click += new System.EventHandler(this.Read_button_Click);
            // 
            // Name_textBox
            // 
            this.Name_textBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.Name_textBox.Location = new System.Drawing.Point(83, 40);
            this.Name_textBox.Name = "Name_textBox";
            this.Name_textBox.Size = new System.Drawing.Size(100, 21);
            this.Name_textBox.TabIndex = 1;
            this.Name_textBox.Text = "12354";
            this.Name_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // Name_label
            // 
            this.Name_label.AutoSize = true;
            this.Name_label.Location = new System.Drawing.Point(6, 43);
            this.Name_label.Name = "Name_label";
            this.Name_label.Size = new System.Drawing.Size(53, 12);
            this.Name_label.TabIndex = 0;
            this.Name_label.Text = "使用者：";
            // 
            // PenMicrophone
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(237, 307);
            this.Controls.Add(this.Device_groupBox);
            this.Controls.Add(this.UartConfig_groupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "PenMicrophone";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SP-16H 改名软件";
            this.UartConfig_groupBox.ResumeLayout(false);
            this.UartConfig_groupBox.PerformLayout();
            this.Device_groupBox.ResumeLayout(false);
            this.Device_groupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.GroupBox UartConfig_groupBox;
        private System.Windows.Forms.TextBox Baud_textBox;
        private System.Windows.Forms.Button UartOnOff_button;
        private System.Windows.Forms.Label Baud_label;
        private System.Windows.Forms.ComboBox CommSel_comboBox;
        private System.Windows.Forms.Label CommSel_label;

        //User Device
        private System.Windows.Forms.GroupBox Device_groupBox;
        //Write Button
        private System.Windows.Forms.Button Write_button;
        //Read Button
        private System.Windows.Forms.Button Read_button;
        //Name TextBox and Label
        private System.Windows.Forms.TextBox Name_textBox;
        private System.Windows.Forms.Label Name_label;

    }
}
