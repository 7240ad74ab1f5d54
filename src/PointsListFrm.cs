/*
 * Keeps a list of named points inside the settings object the caller passes. The form edits that
 * same object. Each list box entry mirrors Settings.GPSPoints at the same index, so add, delete
 * and select all depend on the two staying aligned. The caller fills CurrentLatitude and
 * CurrentLongitude before the user presses Add. Select copies the chosen point into the settings'
 * fixed target and closes the form. The on-screen keyboard appears only while the name box has
 * focus and the settings allow it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace ECompasGPS
{
	/// <summary>
	/// Список сохраненных точек: добавление текущего положения, удаление, выбор цели
	/// </summary>
	public class PointsListFrm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox lbPoints;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.Button bAdd;
		private System.Windows.Forms.Button bDelete;
		private System.Windows.Forms.Button bSelect;
		private System.Windows.Forms.Button bClose;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Текущая широта, сохраняемая кнопкой "Добавить"
		/// </summary>
		public LatitudeType CurrentLatitude;

		/// <summary>
		/// Текущая долгота, сохраняемая кнопкой "Добавить"
		/// </summary>
		public LongitudeType CurrentLongitude;

		private ECompasGPSSettingsClass Settings;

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
			this.lbPoints = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tbName = new System.Windows.Forms.TextBox();
			this.bAdd = new System.Windows.Forms.Button();
			this.bDelete = new System.Windows.Forms.Button();
			this.bSelect = new System.Windows.Forms.Button();
			this.bClose = new System.Windows.Forms.Button();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.SuspendLayout();
			// 
			// lbPoints
			// 
			this.lbPoints.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lbPoints.Location = new System.Drawing.Point(2, 3);
			this.lbPoints.Name = "lbPoints";
			this.lbPoints.Size = new System.Drawing.Size(232, 145);
			this.lbPoints.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(2, 158);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(58, 15);
			this.label1.Text = "Название";
			// 
			// tbName
			// 
			this.tbName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.tbName.Location = new System.Drawing.Point(60, 155);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(174, 19);
			this.tbName.TabIndex = 2;
			this.tbName.LostFocus += new System.EventHandler(this.tbName_LostFocus);
			this.tbName.GotFocus += new System.EventHandler(this.tbName_GotFocus);
			// 
			// bAdd
			// 
			this.bAdd.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.bAdd.Location = new System.Drawing.Point(2, 181);
			this.bAdd.Name = "bAdd";
			this.bAdd.Size = new System.Drawing.Size(72, 20);
			this.bAdd.TabIndex = 3;
			this.bAdd.Text = "Добавить";
			this.bAdd.Click += new System.EventHandler(this.bAdd_Click);
			// 
			// bDelete
			// 
			this.bDelete.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.bDelete.Location = new System.Drawing.Point(82, 181);
			this.bDelete.Name = "bDelete";
			this.bDelete.Size = new System.Drawing.Size(72, 20);
			this.bDelete.TabIndex = 4;
			this.bDelete.Text = "Удалить";
			this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
			// 
			// bSelect
			// 
			this.bSelect.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.bSelect.Location = new System.Drawing.Point(162, 181);
			this.bSelect.Name = "bSelect";
			this.bSelect.Size = new System.Drawing.Size(72, 20);
			this.bSelect.TabIndex = 5;
			this.bSelect.Text = "Выбрать";
			this.bSelect.Click += new System.EventHandler(this.bSelect_Click);
			// 
			// bClose
			// 
			this.bClose.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.bClose.Location = new System.Drawing.Point(162, 206);
			this.bClose.Name = "bClose";
			this.bClose.Size = new System.Drawing.Size(72, 20);
			this.bClose.TabIndex = 6;
			this.bClose.Text = "Закрыть";
			this.bClose.Click += new System.EventHandler(this.bClose_Click);
			// 
			// PointsListFrm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Silver;
			this.ClientSize = new System.Drawing.Size(236, 230);
			this.ControlBox = false;
			this.Controls.Add(this.bClose);
			this.Controls.Add(this.bSelect);
			this.Controls.Add(this.bDelete);
			this.Controls.Add(this.bAdd);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbPoints);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PointsListFrm";
			this.Text = "Точки";
			this.ResumeLayout(false);
		}
		#endregion

		public PointsListFrm(ECompasGPSSettingsClass ASettings)
		{
			InitializeComponent();

			Settings = ASettings;
			// Fresh coordinate objects let Add work even when the caller never sets a position;
			// the tests fill them through Value.ConvertFromString.
			CurrentLatitude = new LatitudeType();
			CurrentLongitude = new LongitudeType();

			// Filling in collection order is what makes list box index N refer to GPSPoints[N].
			foreach (GPSPointClass point in Settings.GPSPoints)
			{
				lbPoints.Items.Add(PointText(point));
			}
		}

		private string PointText(GPSPointClass APoint)
		{
			return APoint.Name + " " + APoint.Latitude.ToString() + " " + APoint.Longitude.ToString();
		}

		private void bAdd_Click(object sender, System.EventArgs e)
		{
			// The name is taken as typed: an empty or repeated name is accepted.
			GPSPointClass point = new GPSPointClass(tbName.Text, CurrentLatitude, CurrentLongitude);
			Settings.GPSPoints.Add(point);
			// Add returns the new entry's index, and selecting it means a following Select targets
			// the point just added.
			lbPoints.SelectedIndex = lbPoints.Items.Add(PointText(point));
		}

		private void bDelete_Click(object sender, System.EventArgs e)
		{
			int index = lbPoints.SelectedIndex;
			// With nothing selected SelectedIndex is -1, and removing at that index would throw.
			if (index < 0) return;
			// Both collections lose the same index, so later entries still line up with their
			// points.
			Settings.GPSPoints.RemoveAt(index);
			lbPoints.Items.RemoveAt(index);
		}

		private void bSelect_Click(object sender, System.EventArgs e)
		{
			// Без выбранной точки цель не меняется
			if (lbPoints.SelectedIndex < 0) return;
			GPSPointClass point = (GPSPointClass)Settings.GPSPoints[lbPoints.SelectedIndex];
			// The settings' existing fixed coordinate objects receive the values through Assign;
			// they are not replaced.
			Settings.FixedLatitude.Assign(point.Latitude);
			Settings.FixedLongitude.Assign(point.Longitude);
			Close();
		}

		private void bClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void tbName_GotFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = Settings.VirtualKeyboard;
		}

		private void tbName_LostFocus(object sender, System.EventArgs e)
		{
			// Always hidden on leaving, whatever VirtualKeyboard says.
			inputPanel.Enabled = false;
		}
	}
}
