using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace DriverInstaller {
    partial class MainFrm {
        private IContainer components;
        private Label lbNote;
        private Button btnInstall;
        private ListView lvDrivers;
        private BackgroundWorker bgworkerInstaller;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrm));
            this.lbNote = new System.Windows.Forms.Label();
            this.btnInstall = new System.Windows.Forms.Button();
            this.lvDrivers = new System.Windows.Forms.ListView();
            this.bgworkerInstaller = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // lbNote
            // 
            
            this.lbNote.AutoSize = true;            
            this.lbNote.Location = new System.Drawing.Point(13, 21);
            this.lbNote.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbNote.Name = "lbNote";
            this.lbNote.Size = new System.Drawing.Size(56, 17);
            this.lbNote.TabIndex = 0;
            this.lbNote.Text = "lbNote";
            // 
            // btnInstall
            // 
            this.btnInstall.Location = new System.Drawing.Point(693, 13);
            this.btnInstall.Margin = new System.Windows.Forms.Padding(4);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(78, 33);
            this.btnInstall.TabIndex = 1;
            this.btnInstall.Text = "btnInstall";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new System.EventHandler(this.BtnInstall_Click);
            // 
            // lvDrivers
            // 
            this.lvDrivers.HideSelection = false;
            this.lvDrivers.Location = new System.Drawing.Point(12, 62);
            this.lvDrivers.Margin = new System.Windows.Forms.Padding(4);
            this.lvDrivers.Name = "lvDrivers";
            this.lvDrivers.Size = new System.Drawing.Size(760, 445);
            this.lvDrivers.TabIndex = 2;
            this.lvDrivers.UseCompatibleStateImageBehavior = false;
            // 
            // bgworkerInstaller
            // 
            this.bgworkerInstaller.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BgworkerInstaller_DoWork);
            this.bgworkerInstaller.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BgworkerInstaller_ProgressChanged);
            this.bgworkerInstaller.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BgworkerInstaller_RunWorkerCompleted);
            // 
            // MainFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 521);
            this.Controls.Add(this.lvDrivers);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.lbNote);
            this.Font = new Font("Consolas", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)resources.GetObject("$this.Icon"));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "MainFrm";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFrm_FormClosing);
            this.Shown += new System.EventHandler(this.MainFrm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
