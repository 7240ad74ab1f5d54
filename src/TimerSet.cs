/*
 * Asks for a countdown length with a time-only picker and reports it through Result and Value
 * after the form closes. OK stores the picker value and sets Result to true. Cancel, or closing
 * any other way, leaves Result false. Value then stays default(DateTime). Only the time part of
 * Value carries the length.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace ECompasGPS
{
	/// <summary>
	/// Установка таймера обратного отсчета: часы, минуты и секунды
	/// </summary>
	public class TimerSet : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.DateTimePicker dtpTimer;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Показывать виртуальную клавиатуру при вводе времени
		/// </summary>
		public bool ShowInputPanel = false;

		/// <summary>
		/// Starts false, so a caller reading Result after any close other than OK sees no result.
		/// </summary>
		private bool fResult = false;
		private DateTime fValue;

		/// <summary>
		/// True, если время задано кнопкой "OK"
		/// </summary>
		public bool Result
		{
			get
			{
				return fResult;
			}
		}

		/// <summary>
		/// Заданное время: Hour, Minute и Second - длительность отсчета
		/// </summary>
		public DateTime Value
		{
			get
			{
				return fValue;
			}
		}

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
			this.dtpTimer = new System.Windows.Forms.DateTimePicker();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(2, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 15);
			this.label1.Text = "Время отсчета (час:мин:сек)";
			// 
			// dtpTimer
			// 
			this.dtpTimer.CustomFormat = "HH:mm:ss";
			this.dtpTimer.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.dtpTimer.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpTimer.Location = new System.Drawing.Point(2, 28);
			this.dtpTimer.Name = "dtpTimer";
			this.dtpTimer.ShowUpDown = true;
			this.dtpTimer.Size = new System.Drawing.Size(100, 20);
			this.dtpTimer.TabIndex = 1;
			this.dtpTimer.Value = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
			this.dtpTimer.LostFocus += new System.EventHandler(this.dtpTimer_LostFocus);
			this.dtpTimer.GotFocus += new System.EventHandler(this.dtpTimer_GotFocus);
			// 
			// bOK
			// 
			this.bOK.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.bOK.Location = new System.Drawing.Point(2, 60);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(72, 20);
			this.bOK.TabIndex = 2;
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bCancel
			// 
			this.bCancel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.bCancel.Location = new System.Drawing.Point(162, 60);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(72, 20);
			this.bCancel.TabIndex = 3;
			this.bCancel.Text = "Отмена";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// TimerSet
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.Silver;
			this.ClientSize = new System.Drawing.Size(236, 86);
			this.ControlBox = false;
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.dtpTimer);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TimerSet";
			this.Text = "Таймер";
			this.ResumeLayout(false);
		}
		#endregion

		public TimerSet()
		{
			InitializeComponent();
		}

		private void bOK_Click(object sender, System.EventArgs e)
		{
			// The date part is the picker's, 2000-01-01 from the designer; for 01:30:15,
			// Value.TimeOfDay is 1:30:15.
			fValue = dtpTimer.Value;
			fResult = true;
			Close();
		}

		private void bCancel_Click(object sender, System.EventArgs e)
		{
			fResult = false;
			Close();
		}

		private void dtpTimer_GotFocus(object sender, System.EventArgs e)
		{
			// The caller must set ShowInputPanel before the picker gets focus for the keyboard to
			// appear.
			inputPanel.Enabled = ShowInputPanel;
		}

		private void dtpTimer_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = false;
		}
	}
}
