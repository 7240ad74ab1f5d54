/*
 * Settings dialog for a GPS receiver that also scans serial ports for one. Each time the form is
 * activated, the public fields are copied into the controls, and button1 copies the controls back
 * into the fields before closing. button2 starts a scan driven by two one-shot timers: CreateTimer
 * opens the port at CheckPosition, and AnalyzeTimer, one second later, checks whether data
 * arrived. A miss advances CheckPosition and re-arms CreateTimer. The name of the port under test
 * is written to a file next to the executable, so an interrupted scan can resume after that port.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.WindowsCE.Forms;

namespace ECompasGPS
{
	/// <summary>
	/// Summary description for GPSSettings.
	/// </summary>
	public class GPSSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.CheckBox cbAutoActivate;
		private System.Windows.Forms.ComboBox cbPorts;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox cbVirtualBox;
		private System.Windows.Forms.Timer CreateTimer;
		private System.Windows.Forms.Timer AnalyzeTimer;
		private System.Windows.Forms.Panel pSignalType;
		private System.Windows.Forms.RadioButton rgGlonas;
		private System.Windows.Forms.RadioButton rgGPS;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox cbAverageCoords;
		private System.Windows.Forms.CheckBox cbAverageDirection;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.RadioButton rgSoftwareDirection;
		private System.Windows.Forms.RadioButton rgHardwareDirection;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox cbGGA;
		private System.Windows.Forms.CheckBox cbVTG;
		private System.Windows.Forms.CheckBox cbRMC;
		private System.Windows.Forms.CheckBox cbAveragePrev;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.Panel pAccessType;
		private System.Windows.Forms.RadioButton rbAPI;
		private System.Windows.Forms.RadioButton rbCOM;
		private System.Windows.Forms.Label label5;
		private System.ComponentModel.IContainer components = null;

		
		public string PortName="";
		public bool AutoActivate = false;
		public bool VirtualKeyboard = false;
		public bool GPSFormat = false;
		public bool GlonasFormat = false;
		public bool AverageCoords = true;
		public bool AverageDirection = true;
		public bool HardwareDirection = false;
		public bool SoftwareDirection = false; //разность координат

		/// <summary>
		/// Index into cbPorts.Items of the port the scan is trying; it goes up by one after every
		/// failed port.
		/// </summary>
		int CheckPosition = 0;
		/// <summary>
		/// Set by AnalyzeTimer_Tick when data arrives, which makes the next CreateTimer tick end
		/// the scan instead of trying another port.
		/// </summary>
		bool PortFound = false;

		/// <summary>
		/// Port object for the current scan step; a new one is created on every CreateTimer tick
		/// that tries a port.
		/// </summary>
		ECGPSClass GPSPort;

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

        private void InitializeComponent() {
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.cbAutoActivate = new System.Windows.Forms.CheckBox();
            this.cbPorts = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.CreateTimer = new System.Windows.Forms.Timer();
            this.AnalyzeTimer = new System.Windows.Forms.Timer();
            this.cbVirtualBox = new System.Windows.Forms.CheckBox();
            this.pSignalType = new System.Windows.Forms.Panel();
            this.rgGlonas = new System.Windows.Forms.RadioButton();
            this.rgGPS = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.cbAverageCoords = new System.Windows.Forms.CheckBox();
            this.cbAverageDirection = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rgSoftwareDirection = new System.Windows.Forms.RadioButton();
            this.rgHardwareDirection = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.cbGGA = new System.Windows.Forms.CheckBox();
            this.cbVTG = new System.Windows.Forms.CheckBox();
            this.cbRMC = new System.Windows.Forms.CheckBox();
            this.cbAveragePrev = new System.Windows.Forms.CheckBox();
            this.pAccessType = new System.Windows.Forms.Panel();
            this.rbAPI = new System.Windows.Forms.RadioButton();
            this.rbCOM = new System.Windows.Forms.RadioButton();
            this.label5 = new System.Windows.Forms.Label();
            this.pSignalType.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pAccessType.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.button1.Location = new System.Drawing.Point(149, 206);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(72, 20);
            this.button1.TabIndex = 13;
            this.button1.Text = "Закрыть";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label1.Location = new System.Drawing.Point(2, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 15);
            this.label1.Text = "GPS port";
            // 
            // button2
            // 
            this.button2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.button2.Location = new System.Drawing.Point(149, 58);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(72, 20);
            this.button2.TabIndex = 5;
            this.button2.Text = "Автопоиск";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // cbAutoActivate
            // 
            this.cbAutoActivate.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.cbAutoActivate.Location = new System.Drawing.Point(0, 39);
            this.cbAutoActivate.Name = "cbAutoActivate";
            this.cbAutoActivate.Size = new System.Drawing.Size(203, 15);
            this.cbAutoActivate.TabIndex = 3;
            this.cbAutoActivate.Text = "Активировать при запуске";
            // 
            // cbPorts
            // 
            this.cbPorts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.cbPorts.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.cbPorts.Location = new System.Drawing.Point(60, 58);
            this.cbPorts.Name = "cbPorts";
            this.cbPorts.Size = new System.Drawing.Size(84, 19);
            this.cbPorts.TabIndex = 4;
            this.cbPorts.LostFocus += new System.EventHandler(this.cbPorts_LostFocus);
            this.cbPorts.GotFocus += new System.EventHandler(this.cbPorts_GotFocus);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(2, 208);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(146, 15);
            this.label2.Text = "Статус";
            // 
            // CreateTimer
            // 
            this.CreateTimer.Tick += new System.EventHandler(this.CreateTimer_Tick);
            // 
            // AnalyzeTimer
            // 
            this.AnalyzeTimer.Interval = 1000;
            this.AnalyzeTimer.Tick += new System.EventHandler(this.AnalyzeTimer_Tick);
            // 
            // cbVirtualBox
            // 
            this.cbVirtualBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.cbVirtualBox.Location = new System.Drawing.Point(0, 190);
            this.cbVirtualBox.Name = "cbVirtualBox";
            this.cbVirtualBox.Size = new System.Drawing.Size(228, 15);
            this.cbVirtualBox.TabIndex = 12;
            this.cbVirtualBox.Text = "Использовать виртуальную клавиатуру";
            // 
            // pSignalType
            // 
            this.pSignalType.BackColor = System.Drawing.Color.Silver;
            this.pSignalType.Controls.Add(this.rgGlonas);
            this.pSignalType.Controls.Add(this.rgGPS);
            this.pSignalType.Controls.Add(this.label3);
            this.pSignalType.Location = new System.Drawing.Point(4, 84);
            this.pSignalType.Name = "pSignalType";
            this.pSignalType.Size = new System.Drawing.Size(211, 30);
            // 
            // rgGlonas
            // 
            this.rgGlonas.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.rgGlonas.Location = new System.Drawing.Point(96, 15);
            this.rgGlonas.Name = "rgGlonas";
            this.rgGlonas.Size = new System.Drawing.Size(100, 15);
            this.rgGlonas.TabIndex = 7;
            this.rgGlonas.Text = "Глонас";
            // 
            // rgGPS
            // 
            this.rgGPS.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.rgGPS.Location = new System.Drawing.Point(3, 15);
            this.rgGPS.Name = "rgGPS";
            this.rgGPS.Size = new System.Drawing.Size(59, 15);
            this.rgGPS.TabIndex = 6;
            this.rgGPS.TabStop = false;
            this.rgGPS.Text = "GPS";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
            this.label3.Location = new System.Drawing.Point(3, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 15);
            this.label3.Text = "Тип сигнала";
            // 
            // cbAverageCoords
            // 
            this.cbAverageCoords.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.cbAverageCoords.Location = new System.Drawing.Point(0, 120);
            this.cbAverageCoords.Name = "cbAverageCoords";
            this.cbAverageCoords.Size = new System.Drawing.Size(224, 15);
            this.cbAverageCoords.TabIndex = 8;
            this.cbAverageCoords.Text = "Сглаживание (усреднение) координат";
            this.cbAverageCoords.CheckStateChanged += new System.EventHandler(this.cbAverageCoords_CheckStateChanged);
            // 
            // cbAverageDirection
            // 
            this.cbAverageDirection.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.cbAverageDirection.Location = new System.Drawing.Point(0, 136);
            this.cbAverageDirection.Name = "cbAverageDirection";
            this.cbAverageDirection.Size = new System.Drawing.Size(234, 15);
            this.cbAverageDirection.TabIndex = 9;
            this.cbAverageDirection.Text = "Сглаживание (усреднение) направления";
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Silver;
            this.panel2.Controls.Add(this.rgSoftwareDirection);
            this.panel2.Controls.Add(this.rgHardwareDirection);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Location = new System.Drawing.Point(4, 154);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(227, 30);
            // 
            // rgSoftwareDirection
            // 
            this.rgSoftwareDirection.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.rgSoftwareDirection.Location = new System.Drawing.Point(83, 15);
            this.rgSoftwareDirection.Name = "rgSoftwareDirection";
            this.rgSoftwareDirection.Size = new System.Drawing.Size(148, 15);
            this.rgSoftwareDirection.TabIndex = 11;
            this.rgSoftwareDirection.Text = "По разности координат";
            // 
            // rgHardwareDirection
            // 
            this.rgHardwareDirection.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.rgHardwareDirection.Location = new System.Drawing.Point(0, 15);
            this.rgHardwareDirection.Name = "rgHardwareDirection";
            this.rgHardwareDirection.Size = new System.Drawing.Size(107, 15);
            this.rgHardwareDirection.TabIndex = 10;
            this.rgHardwareDirection.Text = "Аппаратный";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(208, 15);
            this.label4.Text = "Метод расчета направления";
            // 
            // cbGGA
            // 
            this.cbGGA.Location = new System.Drawing.Point(11, 217);
            this.cbGGA.Name = "cbGGA";
            this.cbGGA.Size = new System.Drawing.Size(59, 20);
            this.cbGGA.TabIndex = 16;
            this.cbGGA.Text = "GGA";
            this.cbGGA.Visible = false;
            // 
            // cbVTG
            // 
            this.cbVTG.Location = new System.Drawing.Point(80, 218);
            this.cbVTG.Name = "cbVTG";
            this.cbVTG.Size = new System.Drawing.Size(55, 20);
            this.cbVTG.TabIndex = 17;
            this.cbVTG.Text = "VTG";
            this.cbVTG.Visible = false;
            // 
            // cbRMC
            // 
            this.cbRMC.Location = new System.Drawing.Point(140, 229);
            this.cbRMC.Name = "cbRMC";
            this.cbRMC.Size = new System.Drawing.Size(81, 20);
            this.cbRMC.TabIndex = 18;
            this.cbRMC.Text = "RMC";
            this.cbRMC.Visible = false;
            // 
            // cbAveragePrev
            // 
            this.cbAveragePrev.Location = new System.Drawing.Point(2, 229);
            this.cbAveragePrev.Name = "cbAveragePrev";
            this.cbAveragePrev.Size = new System.Drawing.Size(134, 20);
            this.cbAveragePrev.TabIndex = 23;
            this.cbAveragePrev.Text = "Усреднять предыд";
            this.cbAveragePrev.Visible = false;
            // 
            // pAccessType
            // 
            this.pAccessType.BackColor = System.Drawing.Color.Silver;
            this.pAccessType.Controls.Add(this.rbAPI);
            this.pAccessType.Controls.Add(this.rbCOM);
            this.pAccessType.Controls.Add(this.label5);
            this.pAccessType.Location = new System.Drawing.Point(4, 3);
            this.pAccessType.Name = "pAccessType";
            this.pAccessType.Size = new System.Drawing.Size(211, 30);
            // 
            // rbAPI
            // 
            this.rbAPI.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.rbAPI.Location = new System.Drawing.Point(96, 15);
            this.rbAPI.Name = "rbAPI";
            this.rbAPI.Size = new System.Drawing.Size(100, 15);
            this.rbAPI.TabIndex = 2;
            this.rbAPI.Text = "API (прогр.)";
            this.rbAPI.CheckedChanged += new System.EventHandler(this.rbAPI_CheckedChanged);
            // 
            // rbCOM
            // 
            this.rbCOM.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.rbCOM.Location = new System.Drawing.Point(3, 15);
            this.rbCOM.Name = "rbCOM";
            this.rbCOM.Size = new System.Drawing.Size(97, 15);
            this.rbCOM.TabIndex = 1;
            this.rbCOM.TabStop = false;
            this.rbCOM.Text = "Прямой (COM)";
            this.rbCOM.CheckedChanged += new System.EventHandler(this.rbCOM_CheckedChanged);
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
            this.label5.Location = new System.Drawing.Point(3, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(145, 15);
            this.label5.Text = "Доступ к GPS-приемнику";
            // 
            // GPSSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(236, 251);
            this.ControlBox = false;
            this.Controls.Add(this.pAccessType);
            this.Controls.Add(this.cbAveragePrev);
            this.Controls.Add(this.cbRMC);
            this.Controls.Add(this.cbVTG);
            this.Controls.Add(this.cbGGA);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.cbAverageDirection);
            this.Controls.Add(this.cbAverageCoords);
            this.Controls.Add(this.pSignalType);
            this.Controls.Add(this.cbVirtualBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbPorts);
            this.Controls.Add(this.cbAutoActivate);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GPSSettings";
            this.Text = "Настройки";
            this.Deactivate += new System.EventHandler(this.GPSSettings_Deactivate);
            this.Activated += new System.EventHandler(this.GPSSettings_Activated);
            this.pSignalType.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.pAccessType.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
     
		/// <summary>
		/// Returns 0 for COM and 1 for API, and 0 when neither button is checked. The setter
		/// ignores values other than 0 and 1.
		/// </summary>
		public int AccessType
		{
			get	{
				int retTmp=0;
				if(rbCOM.Checked) retTmp=0;
				if(rbAPI.Checked) retTmp=1;
				return retTmp;
							}
			set	{
				switch(value)
				{
					case 0: //COM
						rbCOM.Checked = true;
						break;
					case 1: //API
						rbAPI.Checked = true;
						break;
				}
				}
		}



		/// <summary>
		/// This and the three trace properties below read and write hidden checkboxes directly, so
		/// SaveValues and ReInitializeControls never touch them.
		/// </summary>
		public bool AveragePrev
        {
			get { return cbAveragePrev.Checked; }
			set	{ cbAveragePrev.Checked = value; }
		}
		public bool GGATrace
		{
			get { return cbGGA.Checked; }
			set	{ cbGGA.Checked = value; }
		}

		public bool VTGTrace
		{
			get { return cbVTG.Checked; }
			set	{ cbVTG.Checked = value; }
		}
		public bool RMCTrace
		{
			get { return cbRMC.Checked; }
			set	{ cbRMC.Checked = value; }
		}

		public GPSSettings()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The list is filled once, so the indices held in CheckPosition refer to the same
			// items for the form's lifetime.
			FillPortNames();
		}

		private void GPSSettings_Activated(object sender, System.EventArgs e)
		{
			// Reloads the controls from the fields on every activation, so control edits not saved
			// through button1 are replaced.
			ReInitializeControls();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			SaveValues();
			Close();
		}


		private void FillPortNames()
		{
			string[] ports = System.IO.Ports.SerialPort.GetPortNames();
			foreach (string port in ports)
			{
				cbPorts.Items.Add(port);
			}
		}

		public void ReInitializeControls()
		{
			// Assigned as text because the DropDown style accepts a port name that is not in the
			// list.
			cbPorts.Text = PortName;
			cbAutoActivate.Checked = AutoActivate;
			cbVirtualBox.Checked = VirtualKeyboard;
			rgGPS.Checked = GPSFormat;
			rgGlonas.Checked = GlonasFormat;
			cbAverageCoords.Checked = AverageCoords;
			cbAverageDirection.Checked = AverageDirection;
			rgSoftwareDirection.Checked = SoftwareDirection;
			rgHardwareDirection.Checked = HardwareDirection;
		}

		public void SaveValues()
		{
			PortName = cbPorts.Text;
			AutoActivate = cbAutoActivate.Checked;
			VirtualKeyboard = cbVirtualBox.Checked;
			GPSFormat = rgGPS.Checked;
			GlonasFormat = rgGlonas.Checked;
			AverageCoords = cbAverageCoords.Checked;
			AverageDirection = cbAverageDirection.Checked;
			HardwareDirection = rgHardwareDirection.Checked;
			SoftwareDirection = rgSoftwareDirection.Checked;
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// Disabled so that a second scan cannot start while timers are still running.
			button2.Enabled = false;
			CheckPosition = 0;
			PortFound = false;

			string filename = GetPrtFileName();
			FileInfo fi = new FileInfo(filename);
			if(fi.Exists) 
			{
				if(MessageBox.Show("Продолжить сканирование портов после прерывания?","Сканирование портов",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					StreamReader sr = File.OpenText(filename);
					string s = sr.ReadLine();
					sr.Close();
					int cnt = 0;
					// Linear search for the saved port name. If it is found at index 2,
					// CheckPosition becomes 3, so the port that was under test when the scan
					// stopped is skipped. If it is not found, the scan starts from 0.
					for(cnt=0;cnt<cbPorts.Items.Count&&cbPorts.Items[cnt].ToString() != s;cnt++);
					if(cnt<cbPorts.Items.Count)
						CheckPosition = cnt+1;
				}
				// The file is deleted whether or not the user resumes.
				fi.Delete();
			}

			CreateTimer.Enabled = true;
		}

		private void cbPorts_GotFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = cbVirtualBox.Checked;
		}

		private void cbPorts_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = false;
		}

		private void CreateTimer_Tick(object sender, System.EventArgs e)
		{
			// Each tick disarms itself; the scan continues only when a handler re-enables the
			// timer.
			CreateTimer.Enabled = false;
			if(pAccessType.Enabled) pAccessType.Enabled = false;
			if(CheckPosition<cbPorts.Items.Count && !PortFound)
			{
				GPSPort = new ECGPSClass(this);
				string name = cbPorts.Items[CheckPosition].ToString();
				label2.Text = "Checking "+name+"...";
				//запись фала с текущим портом
				StreamWriter sw = File.CreateText(GetPrtFileName());
				sw.WriteLine(name);
				sw.Close();
				try 
				{
				GPSPort.CreatePort(name,0);
				// A successful open hands over to AnalyzeTimer, which waits 1000 ms for data.
				if(GPSPort.OpenPort())
					AnalyzeTimer.Enabled = true;
				else
				{
					CheckPosition++;
					CreateTimer.Enabled = true;	//пытаемся создать следующий порт
				}
				}
				catch(Exception ex)
				{
					// A port that throws is skipped just like one that fails to open.
					CheckPosition++;
					label2.Text = "Error "+name+": "+ex.Message;
					CreateTimer.Enabled = true;	//пытаемся создать следующий порт
				}
			}
			else
			{
				// End of the scan, reached when every port has been tried or one was found: the
				// resume file is removed and the controls are unlocked.
				button2.Enabled = true;
				string lfilename = GetPrtFileName();
				FileInfo lfi = new FileInfo(lfilename);
				if(lfi.Exists) lfi.Delete();
				pAccessType.Enabled = true;
			}

		}

		private void AnalyzeTimer_Tick(object sender, System.EventArgs e)
		{
			AnalyzeTimer.Enabled = false;
			// Checked one interval after the port was opened.
			if(GPSPort.HaveGPSData)
			{
				label2.Text = "GPS on port "+GPSPort.PortName+" is detected";
				PortFound = true;
				// CheckPosition is still the found port's index, because the list is not changed
				// during the scan. The port is left open here.
				cbPorts.SelectedIndex = CheckPosition;
				button2.Enabled = true;
				CreateTimer.Enabled = true;	//завершаем сканирование
			}
			else
			{
				label2.Text = "GPS on port "+GPSPort.PortName+" is NOT found";
				// Closed before moving on, so each scan step holds only one open port.
				GPSPort.ClosePort();
				CheckPosition++;
				CreateTimer.Enabled = true;	//пытаемся создать следующий порт
			}
		}

		private string GetPrtFileName()
		{
			// The executable path with its extension replaced, so App.exe gives App.spt in the
			// same folder.
			string filename = System.Reflection.Assembly.GetExecutingAssembly().Location;
			filename = System.IO.Path.ChangeExtension(filename , "spt");
			return filename;
		}

		private void GPSSettings_Deactivate(object sender, System.EventArgs e)
		{
			// Closes any port left open by a scan when the form loses focus. A port still waiting
			// for AnalyzeTimer is left to the scan.
			if(GPSPort!=null && !AnalyzeTimer.Enabled)
			{
				if(GPSPort.IsActive)
				{
					GPSPort.ClosePort();
				}
				GPSPort = null;
			}
		}

		private void cbAverageCoords_CheckStateChanged(object sender, System.EventArgs e)
		{
		}

		private void rbCOM_CheckedChanged(object sender, System.EventArgs e)
		{
			// The same rule is applied from both radio buttons, because a change of selection can
			// raise either handler.
			cbPorts.Enabled = rbCOM.Checked;
			button2.Enabled = rbCOM.Checked;
			pSignalType.Enabled = rbCOM.Checked;
		}

		private void rbAPI_CheckedChanged(object sender, System.EventArgs e)
		{
			cbPorts.Enabled = rbCOM.Checked;
			button2.Enabled = rbCOM.Checked;
			pSignalType.Enabled = rbCOM.Checked;
		}
	}
}
