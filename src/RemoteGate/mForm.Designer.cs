namespace RemoteGate
{
    partial class mForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mForm));
            this.btnResetPB = new Telerik.WinControls.UI.RadButton();
            this.cboCardType = new Telerik.WinControls.UI.RadDropDownList();
            this.rlvDevices = new Telerik.WinControls.UI.RadListView();
            this.lblDevices = new Telerik.WinControls.UI.RadLabel();
            this.visualStudio2012LightTheme1 = new Telerik.WinControls.Themes.VisualStudio2012LightTheme();
            this.btnResetGroups = new Telerik.WinControls.UI.RadButton();
            this.btnPermOpenAll = new Telerik.WinControls.UI.RadButton();
            this.btnPermCloseAll = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this.btnResetPB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboCardType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rlvDevices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblDevices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnResetGroups)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnPermOpenAll)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnPermCloseAll)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // btnResetPB
            // 
            this.btnResetPB.AllowShowFocusCues = false;
            this.btnResetPB.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnResetPB.Location = new System.Drawing.Point(234, 9);
            this.btnResetPB.Name = "btnResetPB";
            this.btnResetPB.Size = new System.Drawing.Size(97, 23);
            this.btnResetPB.TabIndex = 9;
            this.btnResetPB.Text = "Reset PB";
            this.btnResetPB.Click += new System.EventHandler(this.btnResetPB_Click);
            // 
            // cboCardType
            // 
            this.cboCardType.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            this.cboCardType.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboCardType.Location = new System.Drawing.Point(337, 6);
            this.cboCardType.Name = "cboCardType";
            this.cboCardType.Size = new System.Drawing.Size(159, 27);
            this.cboCardType.TabIndex = 18;
            this.cboCardType.Text = "radDropDownList1";
            this.cboCardType.VisualListItemFormatting += new Telerik.WinControls.UI.VisualListItemFormattingEventHandler(this.cboCardType_VisualListItemFormatting);
            // 
            // rlvDevices
            // 
            this.rlvDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rlvDevices.Location = new System.Drawing.Point(12, 67);
            this.rlvDevices.Name = "rlvDevices";
            this.rlvDevices.SelectLastAddedItem = false;
            this.rlvDevices.Size = new System.Drawing.Size(712, 259);
            this.rlvDevices.TabIndex = 0;
            // 
            // lblDevices
            // 
            this.lblDevices.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDevices.Location = new System.Drawing.Point(26, 6);
            this.lblDevices.Name = "lblDevices";
            this.lblDevices.Size = new System.Drawing.Size(202, 24);
            this.lblDevices.TabIndex = 0;
            this.lblDevices.Text = "Click 'Open' for desired Gate";
            // 
            // btnResetGroups
            // 
            this.btnResetGroups.AllowShowFocusCues = false;
            this.btnResetGroups.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnResetGroups.Location = new System.Drawing.Point(502, 9);
            this.btnResetGroups.Name = "btnResetGroups";
            this.btnResetGroups.Size = new System.Drawing.Size(138, 23);
            this.btnResetGroups.TabIndex = 10;
            this.btnResetGroups.Text = "Reset Groups";
            this.btnResetGroups.Click += new System.EventHandler(this.btnResetGroups_Click);
            // 
            // btnPermOpenAll
            // 
            this.btnPermOpenAll.AllowShowFocusCues = false;
            this.btnPermOpenAll.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPermOpenAll.Location = new System.Drawing.Point(234, 39);
            this.btnPermOpenAll.Name = "btnPermOpenAll";
            this.btnPermOpenAll.Size = new System.Drawing.Size(149, 23);
            this.btnPermOpenAll.TabIndex = 11;
            this.btnPermOpenAll.Text = "Perm Open All";
            this.btnPermOpenAll.Click += new System.EventHandler(this.btnOpenAll_Click);
            // 
            // btnPermCloseAll
            // 
            this.btnPermCloseAll.AllowShowFocusCues = false;
            this.btnPermCloseAll.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPermCloseAll.Location = new System.Drawing.Point(389, 39);
            this.btnPermCloseAll.Name = "btnPermCloseAll";
            this.btnPermCloseAll.Size = new System.Drawing.Size(149, 23);
            this.btnPermCloseAll.TabIndex = 12;
            this.btnPermCloseAll.Text = "Reset Perm Open";
            this.btnPermCloseAll.Click += new System.EventHandler(this.btnPermCloseAll_Click);
            // 
            // mForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(739, 338);
            this.Controls.Add(this.btnPermCloseAll);
            this.Controls.Add(this.btnPermOpenAll);
            this.Controls.Add(this.btnResetGroups);
            this.Controls.Add(this.lblDevices);
            this.Controls.Add(this.rlvDevices);
            this.Controls.Add(this.btnResetPB);
            this.Controls.Add(this.cboCardType);
            this.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "mForm";
            // 
            // 
            // 
            this.RootElement.ApplyShapeToControl = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Remote Gate";
            this.ThemeName = "VisualStudio2012Light";
            this.Load += new System.EventHandler(this.mForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.btnResetPB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboCardType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rlvDevices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblDevices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnResetGroups)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnPermOpenAll)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnPermCloseAll)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Telerik.WinControls.UI.RadButton btnResetPB;
        private Telerik.WinControls.UI.RadDropDownList cboCardType;
        private Telerik.WinControls.UI.RadListView rlvDevices;
        private Telerik.WinControls.UI.RadLabel lblDevices;
        private Telerik.WinControls.Themes.VisualStudio2012LightTheme visualStudio2012LightTheme1;
        private Telerik.WinControls.UI.RadButton btnResetGroups;
        private Telerik.WinControls.UI.RadButton btnPermOpenAll;
        private Telerik.WinControls.UI.RadButton btnPermCloseAll;
    }
}
