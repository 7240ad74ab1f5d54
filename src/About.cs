/*
 * Shows a fixed dialog with the program title and the running assembly's version; its one button
 * closes it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ECompasGPS
{
	/// <summary>
	/// О программе: название и версия
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lVersion;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.IContainer components = null;

		#region DISPOSE
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region DESIGNER

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.lVersion = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(2, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 15);
			this.label1.Text = "ECompas GPS";
			// 
			// lVersion
			// 
			this.lVersion.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lVersion.Location = new System.Drawing.Point(2, 28);
			this.lVersion.Name = "lVersion";
			this.lVersion.Size = new System.Drawing.Size(232, 15);
			this.lVersion.Text = "Версия";
			// 
			// button1
			// 
			this.button1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.button1.Location = new System.Drawing.Point(162, 52);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(72, 20);
			this.button1.TabIndex = 1;
			this.button1.Text = "Закрыть";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// About
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.Silver;
			this.ClientSize = new System.Drawing.Size(236, 78);
			this.ControlBox = false;
			this.Controls.Add(this.button1);
			this.Controls.Add(this.lVersion);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.Text = "О программе";
			this.ResumeLayout(false);
		}
		#endregion

		public About()
		{
			InitializeComponent();
			// Replaces the designer's placeholder text; Version.ToString() joins all four parts
			// with dots (major.minor.build.revision).
			lVersion.Text = "Версия " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
