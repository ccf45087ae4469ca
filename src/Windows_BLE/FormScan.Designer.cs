using System.Windows.Forms;

namespace Windows_BLE
{
    partial class FormScan
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.deviceListBox = new System.Windows.Forms.ListBox();
            this.button1 = new System.Windows.Forms.Button();
            this.picIndicator = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picIndicator)).BeginInit();
            this.SuspendLayout();
            // 
            // deviceListBox
            // 
            this.deviceListBox.FormattingEnabled = true;
            this.deviceListBox.ItemHeight = 16;
            this.deviceListBox.Location = new System.Drawing.Point(73, 73);
            this.deviceListBox.Margin = new System.Windows.Forms.Padding(4);
            this.deviceListBox.Name = "deviceListBox";
            this.deviceListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.deviceListBox.Size = new System.Drawing.Size(232, 228);
            this.deviceListBox.TabIndex = 0;
            this.deviceListBox.SelectedIndexChanged += DeviceListBox_SelectedIndexChanged;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(140, 315);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 31);
            this.button1.TabIndex = 1;
            this.button1.Text = "Connect";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += button1_Click;
            // 
            // picIndicator
            // 
            this.picIndicator.BackColor = System.Drawing.Color.Transparent;
            this.picIndicator.Image = global::Ixviro.Properties.Resources.Loader___New;
            this.picIndicator.Location = new System.Drawing.Point(163, 11);
            this.picIndicator.Margin = new System.Windows.Forms.Padding(4);
            this.picIndicator.Name = "picIndicator";
            this.picIndicator.Size = new System.Drawing.Size(53, 53);
            this.picIndicator.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picIndicator.TabIndex = 2;
            this.picIndicator.TabStop = false;
            this.picIndicator.Visible = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(57, 353);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(291, 76);
            this.label1.TabIndex = 3;
            this.label1.Text = "(The order sensors being selected here will be the order sensors being displayed" +
    " on main page)";
            // 
            // FormScan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(379, 412);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.picIndicator);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.deviceListBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormScan";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to Gage";
            this.Load += new System.EventHandler(this.DeviceListForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picIndicator)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ListBox deviceListBox;
        private Button button1;
        private PictureBox picIndicator;
        private Label label1;
        public int[] selectedIndices = new int[20];

        
    }
}
