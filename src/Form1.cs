/*
 * The main screen of a handheld GPS compass draws a radar-style dial into an off-screen bitmap.
 * The dial shows the heading, the bearing and distance to a stored fixed point, coordinates,
 * satellite count, HDOP quality bars, battery state, a clock and a countdown. The constructor
 * loads settings, configures the GPS object, optionally opens its port and then starts a 500 ms
 * timer. Each tick rebuilds the status line, refreshes the tracking labels, swaps the status icon
 * when the state changes and redraws the dial. The shared fields image and g hold the bitmap,
 * which OnPaintBackground copies onto the form. Toolbar clicks toggle the GPS, open dialogs and
 * power the device down, and each click ends by setting FirstDraw and fully redrawing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using OpenNETCF.IO.Serial;

namespace ECompasGPS
{
	public class Form1 : Form
	{
		private System.Windows.Forms.Timer CoordTimer;
		private System.Windows.Forms.ToolBarButton gpsActivitybtn;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ToolBarButton SettingsBtn;
		private System.Windows.Forms.ToolBarButton ExitBtn;
		private System.Windows.Forms.ToolBarButton TrackingBtn;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.Panel pTracking;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.Label lLongitudeCaption;
		private System.Windows.Forms.Label lLatitude;
		private System.Windows.Forms.Label lLatitudeCaption;
		private System.Windows.Forms.Label lLongitude;
		private System.Windows.Forms.Label lDistanceCaption;
		private System.Windows.Forms.Label lDistance;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton FixCurrentCoordsBtn;
		private System.Windows.Forms.ToolBarButton SoundActivityBtn;
		internal  System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.Label label3;

		private System.Windows.Forms.ToolBarButton TraceBtn;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton AboutBtn;
		private System.Windows.Forms.ToolBarButton TimerBtn;		 
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton LockBtn;
				
		private ECompasGPSSettingsClass Settings;
		private ECGPSClass GPS;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Cached GPS icon state: -2 inactive, -1 port failed to open, 0 active without a fix, 1
		/// active with a fix. LoadBmpGPSStatus maps it to an image, and the tick reloads the icon
		/// only when GetGPSStatus differs from this value.
		/// </summary>
		private int GPSStatus = -2;
		/// <summary>
		/// True while the GPS has been switched on by autostart or the toolbar button. The GPS
		/// button handler enables or disables CoordTimer from this flag.
		/// </summary>
		private bool GPSActivity = false;
		/// <summary>
		/// Set by Resize and by every toolbar click. DrawRadar then recreates its bitmap, and
		/// OnPaintBackground erases the form background once and clears the flag.
		/// </summary>
		private bool FirstDraw = true;

		/// <summary>
		/// These three flags come only from the settings dialog and are not stored in Settings.
		/// When set, the tick prepends the GPS object's GGA, VTG or RMC text to the status line.
		/// </summary>
		private bool GGATrace = false;
		private bool VTGTrace = false;
		private bool RMCTrace = false;

		/// <summary>
		/// Deadline of the countdown shown while TimerBtn is pushed. It is set to now plus the
		/// duration picked in TimerSet.
		/// </summary>
		private DateTime CurrentTimer = System.DateTime.Now;


		/// <summary>
		/// The structure is declared as a class, so it is marshalled by reference and the native
		/// call fills the instance passed in. fUpdate true asks for fresh readings.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="GetSystemPowerStatusEx")]
		public static extern uint GetSystemPowerStatusEx(SYSTEM_POWER_STATUS_EX lpSystemPowerStatus, bool fUpdate);

		/// <summary>
		/// State flags for SetSystemPowerState. LockBtn passes POWER_STATE_OFF and a form
		/// double-click passes POWER_STATE_ON.
		/// </summary>
		public const int POWER_STATE_ON                 = 0x00010000;
		public const int POWER_STATE_OFF                = 0x00020000;
		public const int POWER_STATE_IDLE               = 0x00100000;
		public const int POWER_STATE_SUSPEND            = 0x00200000;
		public const int POWER_NAME						= 0x00000001;

		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="SetSystemPowerState")]
		public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);


		/// <summary>
		/// Sequential layout keeps the field order and sizes in step with the native structure.
		/// GetPowerStatus reads only ACLineStatus and BatteryLifePercent.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public class SYSTEM_POWER_STATUS_EX
		{
			public byte ACLineStatus;
			public byte BatteryFlag;
			public byte BatteryLifePercent;
			public byte Reserved1;
			public uint BatteryLifeTime;
			public uint BatteryFullLifeTime;
			public byte Reserved2;
			public byte BackupBatteryFlag;
			public byte BackupBatteryLifePercent;
			public byte Reserved3;
			public uint BackupBatteryLifeTime;
			public uint BackupBatteryFullLifeTime;
		}


		/// <summary>
		/// Disposes the designer container, then lets the base form release its controls.
		/// </summary>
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

		/// <summary>
		/// Designer layout. Positions and sizes here are starting values that RebuildElements
		/// overwrites. The order of imageList entries fixes what each ImageIndex means, including
		/// indices 0–3 used by LoadBmpGPSStatus. CoordTimer is configured here but only started by
		/// the constructor or OpenGPS.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.pTracking = new System.Windows.Forms.Panel();
			this.lDistance = new System.Windows.Forms.Label();
			this.lDistanceCaption = new System.Windows.Forms.Label();
			this.lLongitude = new System.Windows.Forms.Label();
			this.lLongitudeCaption = new System.Windows.Forms.Label();
			this.lLatitude = new System.Windows.Forms.Label();
			this.lLatitudeCaption = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.CoordTimer = new System.Windows.Forms.Timer();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.gpsActivitybtn = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.TrackingBtn = new System.Windows.Forms.ToolBarButton();
			this.FixCurrentCoordsBtn = new System.Windows.Forms.ToolBarButton();
			this.TraceBtn = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.SoundActivityBtn = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.SettingsBtn = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			this.ExitBtn = new System.Windows.Forms.ToolBarButton();
			this.AboutBtn = new System.Windows.Forms.ToolBarButton();
			this.imageList = new System.Windows.Forms.ImageList();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.TimerBtn = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.LockBtn = new System.Windows.Forms.ToolBarButton();
			this.pTracking.SuspendLayout();
			this.SuspendLayout();
			// 
			// pTracking
			// 
			this.pTracking.BackColor = System.Drawing.Color.Silver;
			this.pTracking.Controls.Add(this.lDistance);
			this.pTracking.Controls.Add(this.lDistanceCaption);
			this.pTracking.Controls.Add(this.lLongitude);
			this.pTracking.Controls.Add(this.lLongitudeCaption);
			this.pTracking.Controls.Add(this.lLatitude);
			this.pTracking.Controls.Add(this.lLatitudeCaption);
			this.pTracking.Controls.Add(this.label1);
			this.pTracking.Enabled = false;
			this.pTracking.Location = new System.Drawing.Point(117, 61);
			this.pTracking.Name = "pTracking";
			this.pTracking.Size = new System.Drawing.Size(170, 115);
			// 
			// lDistance
			// 
			this.lDistance.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lDistance.Location = new System.Drawing.Point(22, 91);
			this.lDistance.Name = "lDistance";
			this.lDistance.Size = new System.Drawing.Size(62, 14);
			this.lDistance.Text = "0";
			// 
			// lDistanceCaption
			// 
			this.lDistanceCaption.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lDistanceCaption.Location = new System.Drawing.Point(0, 71);
			this.lDistanceCaption.Name = "lDistanceCaption";
			this.lDistanceCaption.Size = new System.Drawing.Size(64, 14);
			this.lDistanceCaption.Text = "Дистанция";
			// 
			// lLongitude
			// 
			this.lLongitude.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lLongitude.Location = new System.Drawing.Point(10, 61);
			this.lLongitude.Name = "lLongitude";
			this.lLongitude.Size = new System.Drawing.Size(100, 14);
			this.lLongitude.Text = "W55_00_00.00_";
			// 
			// lLongitudeCaption
			// 
			this.lLongitudeCaption.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lLongitudeCaption.Location = new System.Drawing.Point(0, 40);
			this.lLongitudeCaption.Name = "lLongitudeCaption";
			this.lLongitudeCaption.Size = new System.Drawing.Size(64, 14);
			this.lLongitudeCaption.Text = "Долгота";
			// 
			// lLatitude
			// 
			this.lLatitude.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lLatitude.Location = new System.Drawing.Point(30, 31);
			this.lLatitude.Name = "lLatitude";
			this.lLatitude.Size = new System.Drawing.Size(101, 14);
			this.lLatitude.Text = "N55_00_00.00_";
			// 
			// lLatitudeCaption
			// 
			this.lLatitudeCaption.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lLatitudeCaption.Location = new System.Drawing.Point(0, 20);
			this.lLatitudeCaption.Name = "lLatitudeCaption";
			this.lLatitudeCaption.Size = new System.Drawing.Size(64, 14);
			this.lLatitudeCaption.Text = "Широта";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(170, 20);
			this.label1.Text = "Координаты места следов.";
			// 
			// CoordTimer
			// 
			this.CoordTimer.Interval = 500;
			this.CoordTimer.Tick += new System.EventHandler(this.CoordTimer_Tick);
			// 
			// toolBar
			// 
			this.toolBar.Buttons.Add(this.gpsActivitybtn);
			this.toolBar.Buttons.Add(this.toolBarButton1);
			this.toolBar.Buttons.Add(this.TrackingBtn);
			this.toolBar.Buttons.Add(this.FixCurrentCoordsBtn);
			this.toolBar.Buttons.Add(this.TraceBtn);
			this.toolBar.Buttons.Add(this.toolBarButton2);
			this.toolBar.Buttons.Add(this.SoundActivityBtn);
			this.toolBar.Buttons.Add(this.TimerBtn);
			this.toolBar.Buttons.Add(this.toolBarButton3);
			this.toolBar.Buttons.Add(this.LockBtn);
			this.toolBar.Buttons.Add(this.toolBarButton5);
			this.toolBar.Buttons.Add(this.SettingsBtn);
			this.toolBar.Buttons.Add(this.toolBarButton4);
			this.toolBar.Buttons.Add(this.ExitBtn);
			this.toolBar.Buttons.Add(this.AboutBtn);
			this.toolBar.ImageList = this.imageList;
			this.toolBar.Name = "toolBar";
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// TrackingBtn
			// 
			this.TrackingBtn.ImageIndex = 6;
			this.TrackingBtn.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// FixCurrentCoordsBtn
			// 
			this.FixCurrentCoordsBtn.ImageIndex = 7;
			// 
			// TraceBtn
			// 
			this.TraceBtn.ImageIndex = 8;
			this.TraceBtn.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.TraceBtn.Visible = false;
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// SoundActivityBtn
			// 
			this.SoundActivityBtn.ToolTipText = "S";
			this.SoundActivityBtn.Visible = false;
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// SettingsBtn
			// 
			this.SettingsBtn.ImageIndex = 4;
			// 
			// toolBarButton4
			// 
			this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// ExitBtn
			// 
			this.ExitBtn.ImageIndex = 5;
			// 
			// AboutBtn
			// 
			this.AboutBtn.ImageIndex = 9;
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(18, 18);
			this.imageList.Images.Clear();
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource1"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource2"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource3"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource4"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource5"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource6"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource7"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource8"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource9"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource10"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource11"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource12"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource13"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource14"));
			this.imageList.Images.Add((System.Drawing.Image)resources.GetObject("resource15"));
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(0, 166);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(208, 28);
			this.label2.Text = "Статус";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(0, 153);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(32, 13);
			this.label3.Text = "label3";
			this.label3.Visible = false;
			// 
			// pictureBox
			// 
			this.pictureBox.Location = new System.Drawing.Point(21, 64);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(100, 50);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox.Visible = false;
			this.pictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox_Paint);
			// 
			// TimerBtn
			// 
			this.TimerBtn.ImageIndex = 14;
			// 
			// toolBarButton5
			// 
			this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// LockBtn
			// 
			this.LockBtn.ImageIndex = 15;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Silver;
			this.ClientSize = new System.Drawing.Size(290, 196);
			this.ControlBox = false;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.pTracking);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.toolBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.Text = "ECompas GPS";
			this.DoubleClick += new System.EventHandler(this.Form1_DoubleClick);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Resize += new System.EventHandler(this.Form1_Resize);
			this.pTracking.ResumeLayout(false);
			this.ResumeLayout(false);
		}


		public Form1()
		{
			
			// Controls must exist first, because the constructor later sizes the bitmap from
			// pictureBox and RebuildElements moves the labels.
			InitializeComponent();

			WindowState = FormWindowState.Maximized;

			Settings = new ECompasGPSSettingsClass();			
		
			// A corrupt settings file only shows a message. Settings keeps whatever values its
			// constructor set, and startup continues.
			try
			{
				Settings.LoadSettings();
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show("Файл настроек поврежден. Данные не загружены.");
			}

			// The first bitmap matches the picture box's design size. DrawRadar replaces it once
			// the sizes differ or FirstDraw is set.
			image = new System.Drawing.Bitmap(pictureBox.Width, pictureBox.Height);
			g = System.Drawing.Graphics.FromImage(image);

			brush = new SolidBrush(this.BackColor);
			pen = new Pen(Color.DarkGreen);

			// GPS is still null here. RebuildElements reaches GPS.GPSQuality only if TrackingBtn
			// is pushed, and it is not yet, so && stops there. DrawRadar then returns at its GPS
			// null check.
			RebuildElements();
			
			GPS = new ECGPSClass(this);
			GPS.CreatePort(Settings.GPSPortName, Settings.AccessType);			
			// Only GPSFormat decides the data format: true selects GPS, false selects Glonas.
			// GlonasFormat is not read here.
			if(Settings.GPSFormat)
			{
				GPS.DataFormat = DataFormatType.GPSDataFormat;
			}
			else
			{
				GPS.DataFormat = DataFormatType.GlonasDataFormat;
			}

			GPS.AverageCoords = Settings.AverageCoords;
			GPS.AverageDirection = Settings.AverageDirection;
			GPS.HardwareDirection = Settings.HardwareDirection;
			GPS.SoftwareDirection = Settings.SoftwareDirection;

			// OpenGPS sets the status icon itself, both on success and on failure.
			if(Settings.AutoStartGPS)
			{
				GPSActivity = OpenGPS();
			}
			else
			{
				GPSStatus = -2;
				LoadBmpGPSStatus(GPSStatus);
			}

			RefreshTrackingCoords();
			DrawRadar(false);

			// The timer is enabled even when OpenGPS failed and disabled it. Ticks then show the
			// inactive or searching text.
			CoordTimer.Enabled = true;
		}
		
		/// <summary>
		/// Maps a status to a toolbar image: -1 to 2, 0 to 3, 1 to 0, and any other value,
		/// including -2, to 1.
		/// </summary>
		private void LoadBmpGPSStatus(int AStatus)
		{
			switch(AStatus)
			{
				case -1:
					gpsActivitybtn.ImageIndex = 2;
					break;
				case 0:
					gpsActivitybtn.ImageIndex = 3;					
					break;
				case 1:
					gpsActivitybtn.ImageIndex = 0;										
					break;
				default:
					gpsActivitybtn.ImageIndex = 1;					
					break;
			}

			pTracking.Refresh();

			
		}

		private void CoordTimer_Tick(object sender, System.EventArgs e)
		{
			// The timer is stopped for the whole body, including the 100 ms sleep, so ticks cannot
			// queue up while one is running. It is re-enabled at the end.
			CoordTimer.Enabled = false;
				
			
			if(GPS.GPSQuality != GPSQualityType.PositionNotFixed)
			{

				// Status line with a fix: optional raw traces, current latitude and longitude,
				// HDOP text, active satellites in brackets, heading, UTC time and the GPS object's
				// CurrentIndex.
				label2.Text = (GGATrace?GPS.GGA + " ":"") + (VTGTrace?GPS.VTG + " ":"") + (RMCTrace?GPS.RMC + " ":"") + "Тек:" 
					+ GPS.Latitude.ToString() + " " + GPS.Longitude.ToString() + " " + "Тчн: " + GetHDOPInfo() + " (" 
					+ Convert.ToString(GPS.CountActiveSatellites) + ")"+ Convert.ToString(GPS.Direction.Value) + " " 
					+ GPS.sUTCTime + " " + Convert.ToString(GPS.CurrentIndex);
				RefreshTrackingCoords();
			}
			else
			{
				// Without a fix, the text depends on whether the GPS object is active, and the
				// distance is reset to unknown.
				label2.Text = (GPS.IsActive?"Поиск спутников ":"GPS деактивирована") + (GGATrace?GPS.GGA:"") + (VTGTrace?GPS.VTG:"") + (RMCTrace?GPS.RMC:"");
				lDistance.Text = "Неизв";
			}

			

			if(GPSStatus != GetGPSStatus())
			{
				GPSStatus = GetGPSStatus();
				LoadBmpGPSStatus(GPSStatus);
			}

			// The tracked point is drawn only while tracking is on and a position is fixed.
			DrawRadar((TrackingBtn.Pushed && (GPS.GPSQuality != GPSQualityType.PositionNotFixed)));

			System.Threading.Thread.Sleep(100);

			CoordTimer.Enabled = true;
		}
		
		/// <summary>
		/// Returns -2 when the GPS is inactive. It returns 1 only when the GPS is active, has data
		/// and has a fixed position, and 0 otherwise. It never returns -1, which only OpenGPS sets.
		/// </summary>
		private int GetGPSStatus()
		{
			int rtnResult = -2;

			if(GPS.IsActive)
			{
				if(GPS.HaveGPSData && (GPS.GPSQuality != GPSQualityType.PositionNotFixed))
				{					
					rtnResult = 1;
				}
				else
				{
					rtnResult = 0;
				}
			}
			return rtnResult;
		}

		/// <summary>
		/// Each button is tested by its own if, so exactly the matching block runs. The
		/// unconditional FirstDraw and DrawRadar at the end then repaint after every click.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button == gpsActivitybtn)
			{
				// Switching off closes the port and disables tracking, and with it the fix-point
				// button below. Switching on enables tracking only when the port actually opened.
				if(GPSActivity)
				{
					GPSActivity = false;
					GPS.ClosePort();
					LoadBmpGPSStatus(-2);					

					TrackingBtn.Pushed = false;
					TrackingBtn.Enabled = false;
					label2.Text = "GPS деактивирована";
				}
				else
				{
					if(OpenGPS())
					{
						GPSActivity = true;													
						TrackingBtn.Enabled = true;

						LoadBmpGPSStatus(GetGPSStatus());
					}
				}

				CoordTimer.Enabled = GPSActivity;

				FixCurrentCoordsBtn.Enabled = TrackingBtn.Enabled;
			}

			if(e.Button == SettingsBtn)
			{
				// The timer stays off for the whole settings round trip. It restarts only through
				// OpenGPS, so if the GPS was inactive before, it stays off until the GPS button is
				// used.
				CoordTimer.Enabled = false;

				bool gpsactive = GPS.IsActive;
				
				GPSSettings SettingsFrm = new GPSSettings();
				SettingsFrm.AccessType = Settings.AccessType;
				SettingsFrm.PortName = Settings.GPSPortName;
				SettingsFrm.GPSFormat = Settings.GPSFormat;
				SettingsFrm.GlonasFormat = Settings.GlonasFormat;
				SettingsFrm.AutoActivate = Settings.AutoStartGPS;
				SettingsFrm.VirtualKeyboard = Settings.VirtualKeyboard;

				SettingsFrm.AverageCoords = Settings.AverageCoords;
				SettingsFrm.AverageDirection = Settings.AverageDirection;
				SettingsFrm.HardwareDirection = Settings.HardwareDirection;
				SettingsFrm.SoftwareDirection = Settings.SoftwareDirection;

				SettingsFrm.GGATrace = GGATrace;
				SettingsFrm.VTGTrace = VTGTrace;
				SettingsFrm.RMCTrace = RMCTrace;

				SettingsFrm.AveragePrev = Settings.AveragePrev;

				SettingsFrm.Owner = this;
				// The values are copied back after the dialog closes without checking how it was
				// closed. The settings are then saved and the port is recreated from them.
				SettingsFrm.ShowDialog();

				GGATrace = SettingsFrm.GGATrace;
				VTGTrace = SettingsFrm.VTGTrace;
				RMCTrace = SettingsFrm.RMCTrace;

				Settings.AccessType = SettingsFrm.AccessType;
				Settings.GPSPortName = SettingsFrm.PortName;
				Settings.GPSFormat = SettingsFrm.GPSFormat;
				Settings.GlonasFormat = SettingsFrm.GlonasFormat;
				Settings.AutoStartGPS = SettingsFrm.AutoActivate;
				Settings.VirtualKeyboard = SettingsFrm.VirtualKeyboard;

				Settings.AverageCoords = SettingsFrm.AverageCoords;
				Settings.AverageDirection = SettingsFrm.AverageDirection;
				Settings.HardwareDirection = SettingsFrm.HardwareDirection;
				Settings.SoftwareDirection = SettingsFrm.SoftwareDirection;

				Settings.AveragePrev = SettingsFrm.AveragePrev;

				Settings.SaveSettings();

				GPS.ClosePort();
				GPS.CreatePort(Settings.GPSPortName, Settings.AccessType);

				// There is a one-second pause after the port is recreated and before it is
				// reconfigured and possibly reopened.
				System.Threading.Thread.Sleep(1000);

				if(Settings.GPSFormat)
				{
					GPS.DataFormat = DataFormatType.GPSDataFormat;
				}
				else
				{
					GPS.DataFormat = DataFormatType.GlonasDataFormat;
				}

				GPS.AverageCoords = Settings.AverageCoords;
				GPS.AverageDirection = Settings.AverageDirection;
				GPS.HardwareDirection = Settings.HardwareDirection;
				GPS.SoftwareDirection = Settings.SoftwareDirection;

				GPS.AveragePrev = Settings.AveragePrev;

				// The port is reopened only if the GPS was active when the dialog opened.
				if(gpsactive)
				{
					OpenGPS();
				}
				

				SettingsFrm.Dispose();
				SettingsFrm = null;
			}
			
			if(e.Button == ExitBtn)
			{
				// The timer is stopped before Close. Form1_Closing then nulls GPS, and the
				// trailing DrawRadar call returns at its null check.
				CoordTimer.Enabled = false;
				Close();
			}

			if(e.Button == TrackingBtn)
			{
				// The panel is always shown, and its Enabled state mirrors the toggle.
				pTracking.Visible = true;
				pTracking.Enabled = TrackingBtn.Pushed;				
			}

			if(e.Button == FixCurrentCoordsBtn)
			{
				// The points dialog works on the shared Settings object and receives copies of the
				// current coordinates via Assign. Whatever it changes is saved afterwards, and
				// tracking is forced on so the chosen point is shown at once.
				PointsListFrm plist = new PointsListFrm(Settings);
				plist.Owner = this;

				plist.CurrentLatitude.Assign(GPS.Latitude);
				plist.CurrentLongitude.Assign(GPS.Longitude);
				plist.ShowDialog();

				plist.Dispose();
				plist = null;

				Settings.SaveSettings();

				if(!TrackingBtn.Pushed)
				{
					TrackingBtn.Pushed = true;
					pTracking.Visible = true;
					pTracking.Enabled = TrackingBtn.Pushed;	
				}

				RefreshTrackingCoords();
				
			}

				
			if(e.Button == SoundActivityBtn)
			{
				// Builds the same status line as a tick with a fix, but without trace text, then
				// refreshes the labels and dial on demand.
				label2.Text = "Тек:" + GPS.Latitude.ToString() + " " + GPS.Longitude.ToString() + " " + "Тчн: " + GetHDOPInfo() + " (" + Convert.ToString(GPS.CountActiveSatellites) + ")"
				+ Convert.ToString(GPS.Direction.Value) + " " + GPS.sUTCTime + " " +   Convert.ToString(GPS.CurrentIndex);
				RefreshTrackingCoords();
				DrawRadar((TrackingBtn.Pushed && (GPS.GPSQuality != GPSQualityType.PositionNotFixed)));
				
			};

			if(e.Button == TraceBtn)
			{
				// TraceBtn is a toggle, so Pushed already holds the new state when this runs.
				GPS.Tracing = TraceBtn.Pushed;  				
			}


			if(e.Button == AboutBtn)
			{
				About Afrm = new About();
				Afrm.Owner = this;
				Afrm.ShowDialog();

				Afrm.Dispose();
				Afrm = null;
			}

			if(e.Button == LockBtn)
			{				
                // Button2 makes No the default answer.
                if (System.Windows.Forms.MessageBox.Show("Деактивировать временно устройство?", "Деактивация", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)

				{
					// Options 1 forces the power state. LockBtn stays pushed, so a double-click on
					// the form turns the device back on.
					SetSystemPowerState(null, Form1.POWER_STATE_OFF, 1);
					LockBtn.Pushed = true;
				}
			}


			if(e.Button == TimerBtn)
			{
				// TimerBtn is a plain button, so Pushed is toggled by hand. Pressing it while
				// unpushed asks for a duration, and it stays unpushed if the dialog result is
				// false. Pressing it while pushed just cancels.
				if(!TimerBtn.Pushed)
				{					
					TimerSet timerfrm = new TimerSet();
					timerfrm.ShowInputPanel = Settings.VirtualKeyboard;
					timerfrm.Owner = this;
					timerfrm.ShowDialog();
					if(timerfrm.Result)
					{
						// The dialog value is read as hours, minutes and seconds. For example,
						// 01:30:15 gives 3600 + 1800 + 15 = 5415 seconds from now.
						CurrentTimer = System.DateTime.Now.AddSeconds(timerfrm.Value.Hour * 60 * 60 + timerfrm.Value.Minute * 60 + timerfrm.Value.Second);
						TimerBtn.Pushed = !TimerBtn.Pushed;
					}
					timerfrm.Dispose();
					timerfrm = null;
				}
				else
				{
					TimerBtn.Pushed = !TimerBtn.Pushed;
				}
			}

			FirstDraw = true;

			DrawRadar(true);
		}

		/// <summary>
		/// Portrait (width below height) stacks the dial above the tracking panel above the status
		/// label. Landscape puts the panel at the right edge, 25 pixels from the top, with the dial
		/// filling the left side.
		/// </summary>
		public void RebuildElements()
		{
			int WorkArea = -1;

			int div = 0;
			int labelheigth = 25;

			if(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
			{
				WorkArea = 1;
			}
			else
			{
				WorkArea = 2;
			}

			label2.Top = this.Height - label2.Height - 1;
			label2.Width = this.Width - label2.Left * 2;
			
			if(WorkArea == 1)
			{
				pTracking.Left = 1;
				pTracking.Width = this.Width - pTracking.Left - 1;

				pTracking.Top = label2.Top - pTracking.Height - 1;
			}
			else
			{
				pTracking.Left = this.Width - pTracking.Width - 1;
				pTracking.Top = 1 + labelheigth;
				pTracking.Height = this.Height - pTracking.Top - label2.Height - 2;
			}

			// Values move below their captions when caption plus value is wider than the panel.
			// With design sizes, 64 + 101 = 165 is not above 170 - 2 = 168, so in landscape they
			// share a row.
			if((lLatitudeCaption.Width + lLatitude.Width) > pTracking.Width - 2)
			{
				lLatitude.Top = lLatitudeCaption.Top + lLatitudeCaption.Height + div;
				lLatitude.Left = lLatitudeCaption.Left;

				lLongitudeCaption.Top = lLatitude.Top + lLatitude.Height + div;
				lLongitudeCaption.Left = lLatitudeCaption.Left;

				lLongitude.Top = lLongitudeCaption.Top + lLongitudeCaption.Height + div;
				lLongitude.Left = lLatitudeCaption.Left;

				lDistanceCaption.Top = lLongitude.Top + lLongitude.Height + div;				
				lDistance.Top = lDistanceCaption.Top;
				lDistance.Left = lDistanceCaption.Left + lDistanceCaption.Width + 2;
			}
			else
			{
				lLatitude.Top = lLatitudeCaption.Top;
				lLatitude.Left = lLatitudeCaption.Left + lLatitudeCaption.Width + 2;

				lLongitudeCaption.Top = lLatitude.Top + lLatitude.Height + div;
				lLongitudeCaption.Left = lLatitudeCaption.Left;

				lLongitude.Top = lLongitudeCaption.Top;
				lLongitude.Left = lLatitudeCaption.Left + lLatitudeCaption.Width + 2;

				lDistanceCaption.Top = lLongitude.Top + lLongitude.Height + div;				
				lDistance.Top = lDistanceCaption.Top;
				lDistance.Left = lDistanceCaption.Left + lDistanceCaption.Width + 2;

			}

			// The panel shrinks to end just under the distance row. In portrait it is then moved
			// again to sit directly above the status label.
			pTracking.Height = lDistance.Top + lDistance.Height + 2;

			if(WorkArea == 1)
			{
				pTracking.Top = label2.Top - pTracking.Height - 1;
			}


			// pictureBox stays invisible; its bounds only tell DrawRadar how large to draw and
			// OnPaintBackground where to place the bitmap.
			if(WorkArea == 1)
			{
				pictureBox.Top = 1;
				pictureBox.Left = 1;
				pictureBox.Width = this.Width - pictureBox.Left * 2;
				pictureBox.Height = pTracking.Top - pictureBox.Top;
			}
			else
			{
				pictureBox.Top = labelheigth;
				pictureBox.Left = 1;
				pictureBox.Width = pTracking.Left - 2;
				pictureBox.Height = label2.Top - pictureBox.Top - 2;

			}

			DrawRadar((TrackingBtn.Pushed && (GPS.GPSQuality != GPSQualityType.PositionNotFixed)));
			
		}

		private void Form1_Resize(object sender, System.EventArgs e)
		{
			// The panel width is reset to the caption label's width before relayout. This way the
			// wrap test starts from the design width and not from a width left by an earlier
			// portrait layout.
			pTracking.Width = label1.Width;

			FirstDraw = true;
			RebuildElements();
		}


		/// <summary>
		/// Returns true only when OpenPort succeeded. Success starts the timer, sets the icon and
		/// clears the GPS buffers. A false return or an exception stops the timer and shows the -1
		/// icon.
		/// </summary>
		private bool OpenGPS()
		{
			bool result = false;	

			try
			{
				if(!GPS.OpenPort())
				{
					CoordTimer.Enabled = false;
					GPSStatus = -1;
					LoadBmpGPSStatus(GPSStatus);
				}
				else
				{
					CoordTimer.Enabled = true;
					LoadBmpGPSStatus(GetGPSStatus());
					GPS.ClearBuffers();
					result = true;
				}
			}
			catch
			{
				CoordTimer.Enabled = false;
				result = false;
				GPSStatus = -1;
				LoadBmpGPSStatus(GPSStatus);
			}
			 

			return result;
		}



		private void RefreshTrackingCoords()
		{
			// The fixed-point labels are refreshed every time. The distance, in metres with two
			// decimals, is shown only while tracking with an active GPS.
			lLatitude.Text = Settings.FixedLatitude.ToString();
			lLongitude.Text = Settings.FixedLongitude.ToString();
			if(TrackingBtn.Pushed && GPS.IsActive)
			{
				lDistance.Text = string.Format("{0:f2} м", GPS.DistanceBetweenPoints(GPS.Latitude, GPS.Longitude, 
					Settings.FixedLatitude,Settings.FixedLongitude));
			}
			else
			{
				lDistance.Text = "Неизв";
			}
		}

		/// <summary>
		/// Shared by every DrawRadar call. Their colours are reassigned before each use, not
		/// restored.
		/// </summary>
		private SolidBrush brush;
		private Pen pen;

		/// <summary>
		/// Off-screen buffer and its Graphics. DrawRadar always replaces the two together, so g
		/// draws on the current image.
		/// </summary>
		private Bitmap image;
		private System.Drawing.Graphics g;
		/// <summary>
		/// Paints the whole dial into image from scratch, then calls Refresh so OnPaintBackground
		/// copies the bitmap to the screen.
		/// </summary>
		private void DrawRadar(bool SetPoint)
		{
			if(GPS == null) return;
			if(image == null) return;

			brush.Color = Color.Silver;
			pen.Color = Color.DarkGreen;

			// The bitmap is recreated when the picture box is resized or after a toolbar action or
			// resize sets FirstDraw. In the FirstDraw case the bitmap is form-sized. The old
			// Graphics and the previous bitmap are disposed before the new bitmap is made.
			if((image.Height != pictureBox.Height) || (image.Width != pictureBox.Width) || FirstDraw)
			{

				g.Dispose();
				image.Dispose();
				image = null;

				if(FirstDraw)
				{
					image = new Bitmap(this.Width,this.Height);
				}
				else
				{
					image = new Bitmap(pictureBox.Width,pictureBox.Height);
				}

				g = Graphics.FromImage(image);
			}

			g.Clear(this.BackColor);

			
			
			int DrawRange;

			// The dial is a circle in the smaller side of the picture box. For a 200x150 box,
			// DrawRange is 148 and delta is Convert.ToInt32(14.8) = 15. RadarRange is then 118,
			// div is 29, div2 is 14, compasdelta is 30 and rectwidth is 9.
			if(pictureBox.Width > pictureBox.Height)
				DrawRange = pictureBox.Height - 2;
			else 
				DrawRange = pictureBox.Width - 2;

			int delta = Convert.ToInt32(DrawRange * 0.1);

			int RadarRange = DrawRange - delta * 2;

			int div = RadarRange / 4;
			int div2 = RadarRange / 8;
			int compasdelta = Convert.ToInt32(DrawRange * 0.2);
			int rectwidth = Convert.ToInt32(DrawRange * 0.061);
			int rectheight = Convert.ToInt32(DrawRange * 0.061);

			// DpiX is a float, so the division is not integer division. With rectwidth 9 at 96
			// dpi, 18 / 96 * 72 / 2.2 ≈ 6.1 gives a 6-point font. Larger dials are capped at 12.
			int fontsize = Convert.ToInt32(rectwidth * 2 / g.DpiX * 72 / 2.2);
			if(fontsize > 12)
				fontsize = 12;

			Font f = new Font(this.Font.Name,fontsize,FontStyle.Regular);



			g.FillEllipse(brush, 1, 1, DrawRange, DrawRange); //Clear Surface;

			

			#region Compass
			
			// Four triangles form the needle, blue on the north half and red on the south. Each is
			// rotated about the dial centre by the current heading.
			brush.Color = Color.CornflowerBlue; //Compass second shadow
			Point[] dpoints1 = {new Point(DrawRange / 2 + 1, 1), 
								  new Point(DrawRange / 2 + 1, DrawRange / 2),
								  new Point(DrawRange / 2 + 1 - compasdelta, DrawRange / 2)};
			g.FillPolygon(brush, RotateToAngle(dpoints1,GPS.Direction.Value, DrawRange));

			brush.Color = Color.RoyalBlue; //Compass first shadow
			Point[] dpoints2 = {new Point(DrawRange / 2 + 1, 1), 
								  new Point(DrawRange / 2 + 1, DrawRange / 2),
								  new Point(DrawRange / 2 + 1 + compasdelta, DrawRange / 2)};
			g.FillPolygon(brush, RotateToAngle(dpoints2,GPS.Direction.Value, DrawRange));

			brush.Color = Color.Red;
			Point[] dpoints3 = {new Point(DrawRange / 2 + 1, DrawRange - 1), 
								  new Point(DrawRange / 2 + 1, DrawRange / 2),
								  new Point(DrawRange / 2 + 1 - compasdelta, DrawRange / 2)};
			g.FillPolygon(brush, RotateToAngle(dpoints3,GPS.Direction.Value, DrawRange));

			brush.Color = Color.DarkRed;
			Point[] dpoints = {new Point(DrawRange / 2 + 1, DrawRange - 1), 
								  new Point(DrawRange / 2 + 1, DrawRange / 2),
								  new Point(DrawRange / 2 + 1 + compasdelta, DrawRange / 2)};
			g.FillPolygon(brush, RotateToAngle(dpoints,GPS.Direction.Value, DrawRange));


			#endregion
			#region Cirles
			// Black radar disc with a crosshair and three inner rings, inset by div2, div and div
			// + div2.
			brush.Color = Color.Black; //Radar area

			g.FillEllipse(brush, 1  + delta , 1 + delta , RadarRange, RadarRange);
			g.DrawEllipse(pen, 1 + delta, 1 + delta, RadarRange, RadarRange);
			g.DrawLine(pen, 1 + delta, RadarRange / 2 + 1+ delta, RadarRange  + delta, RadarRange / 2 + 1+ delta);
			g.DrawLine(pen, RadarRange / 2 +1 + delta, 1+ delta, RadarRange / 2 + 1+ delta, RadarRange + delta);
			g.DrawEllipse(pen, 1 + div + delta , 1 + div + delta, RadarRange - div * 2, RadarRange - div * 2);
			g.DrawEllipse(pen, 1 + div2 + delta, 1 + div2 + delta, RadarRange - div2* 2, RadarRange - div2 * 2);
			g.DrawEllipse(pen, 1 + div + div2 + delta, 1 + div + div2 + delta, RadarRange - (div2 + div) * 2, RadarRange - (div2 + div) * 2);

			pen.Color = Color.DarkGray;
			g.DrawEllipse(pen, 1, 1, DrawRange, DrawRange);

			pen.Color = Color.LightGray;
			g.DrawEllipse(pen, 2, 2, DrawRange, DrawRange);
			#endregion

			#region Points


			if(TrackingBtn.Pushed && GPS.IsActive)
			{
				#region CalculatePoint
                double dist = GPS.DistanceBetweenPoints(GPS.Latitude, GPS.Longitude, Settings.FixedLatitude, Settings.FixedLongitude);
                // The bearing to the fixed point is made relative to the heading. Subtracting 90
                // makes a relative 0° plot straight up, because cos and sin of -90° give x 0 and y
                // -1, and screen y grows downward.
                double alpha = GPS.AsimuthBetweenPoints(GPS.Latitude, GPS.Longitude, Settings.FixedLatitude, Settings.FixedLongitude) - GPS.Direction.Value;
				alpha -= 90;

				bool outofrange = false;
				// Points 5000 m or farther are clamped to 5000, which lands them on the outer
				// ring.
				if(dist >= 5000)
				{
					outofrange = true;
					dist = 5000;
				}

				
				double scaledvalue = 5000;

				// The scale is the smallest of 50, 100, 250, 500, 1000 and 2500 that is above
				// dist, and 5000 otherwise. For example, 180 m selects 250.
				if(dist < 50)
				{
					scaledvalue = 50;
				}else if(dist < 100)
				{
					scaledvalue = 100;
				}
				else if(dist < 250)
				{
					scaledvalue = 250;
				}
				else if(dist < 500)
				{
					scaledvalue = 500;
				}
				else if(dist < 1000)
				{
					scaledvalue = 1000;
				}
				else if(dist < 2500)
				{
					scaledvalue = 2500;
				}

				brush.Color = Color.DarkGreen;
				g.DrawString(Convert.ToString(scaledvalue) + "м",f,brush,delta + 3,DrawRange / 2);

				// This turns the scale into metres per pixel of radar radius. With RadarRange 118
				// that is 250 / 58 ≈ 4.31, so 180 m plots about 42 pixels from the centre.
				scaledvalue = scaledvalue / ((RadarRange - 2) / 2.0);

				int x = (int)(System.Math.Cos(alpha / 180 * Math.PI) * dist / scaledvalue + DrawRange / 2.0) + 1;
				int y = (int)(System.Math.Sin(alpha / 180 * Math.PI) * dist / scaledvalue + DrawRange / 2.0) + 1;
				#endregion

				brush.Color = Color.Lime;
				g.FillEllipse(brush, x - 1, y - 1, 3, 3); //Draw point
			}

			#endregion
			#region PArams
			pen.Color = Color.DarkGreen;
			brush.Color = Color.Black;
						
			// Heading box centred at the top of the dial.
			g.FillRectangle(brush, DrawRange / 2 - rectwidth, 1, rectwidth * 2, rectheight);
			g.DrawRectangle(pen, DrawRange / 2 - rectwidth, 1, rectwidth * 2, rectheight);

			brush.Color = Color.DarkGreen;			
			RectangleF rectf = new RectangleF(DrawRange / 2 - rectwidth, 1, rectwidth * 2, rectheight);	
			brush.Color = Color.Lime;
			g.DrawString(" " + Convert.ToString((int)GPS.Direction.Value) + "°", f,brush,rectf);

			SizeF size = g.MeasureString(GPS.Latitude.ToString(),f);
			Rectangle r = new Rectangle(1,1,Convert.ToInt32(size.Width),Convert.ToInt32(size.Height));
			brush.Color = Color.Black;
			g.FillRectangle(brush,r);
			brush.Color = Color.DarkGreen;
			g.DrawRectangle(pen,r);
			
			brush.Color = Color.Lime;
			g.DrawString(GPS.Latitude.ToString(),f,brush,r);

			size = g.MeasureString(GPS.Longitude.ToString(),f);
			r = new Rectangle(DrawRange - (int)size.Width, 1, (int)size.Width, (int)size.Height);
			brush.Color = Color.Black;
			g.FillRectangle(brush,r);
			brush.Color = Color.DarkGreen;
			g.DrawRectangle(pen,r);
			
			brush.Color = Color.Lime;
			g.DrawString(GPS.Longitude.ToString(),f,brush,r);

			size = g.MeasureString("Спт:" + Convert.ToString(GPS.CountActiveSatellites),f);
			// The extra 24 pixels make room for seven 3-pixel-wide HDOP bars to the right of the
			// satellite text. The second rectangle is drawn 23 pixels narrower and separates text
			// from bars.
			Rectangle rect = new Rectangle(1, DrawRange - (int)size.Height, (int)size.Width + 24, (int)size.Height);
			brush.Color = Color.Black;
			g.FillRectangle(brush,rect);
			brush.Color = Color.DarkGreen;
			g.DrawRectangle(pen,rect);
			g.DrawRectangle(pen,rect.Left,rect.Top,rect.Width - 23,rect.Height);


			
				brush.Color = Color.Lime;
				g.DrawString("Спт:" + Convert.ToString(GPS.CountActiveSatellites),f,brush,rect);
		

			int HDOPStatus = GetHDOPStatus();

			

			// Bar i grows to (rect.Height - 3) * (i + 1) / 7 and is bottom aligned. Bars up to
			// HDOPStatus take that status's bright colour, and the rest take a dim colour by their
			// own index. For example, status 4 lights bars 0–4 lime and leaves 5–6 dark green.
			for(int i = 0;i <= 6; i++)
			{
				if(HDOPStatus >= i)
				{
					switch(HDOPStatus)
					{
						case 0:
							brush.Color = Color.Red;
							break;
						case 1:							
						case 2:							
						case 3:
							brush.Color = Color.Yellow;
							break;
						case 4:							
						case 5:							
						case 6:
							brush.Color = Color.Lime;
							break;
					}

					
				}
				else
				{
					switch(i)
					{
						case 0:
							brush.Color = Color.Maroon;
							break;
						case 1:							
						case 2:							
						case 3:
							brush.Color = Color.DarkGoldenrod;
							break;
						case 4:							
						case 5:							
						case 6:
							brush.Color = Color.DarkGreen;
							break;
					}
				}
				g.FillRectangle(brush, rect.Left + rect.Width - (7 - i) * 3, rect.Top + (rect.Height - (rect.Height - 3) * (i + 1) / 7) - 1, 2, (rect.Height - 3) * (i + 1) / 7);
			}

			


			// Battery icon above the satellite box, twice as wide as it is tall, with its terminal
			// nub drawn only when the icon is over 8 pixels high.
			Rectangle rectpower = new Rectangle(1, rect.Top - (int)size.Height, (int)size.Height * 2, (int)size.Height);
			brush.Color = Color.Black;
			g.FillRectangle(brush,rectpower);
			pen.Color = Color.DarkGreen;
			g.DrawRectangle(pen,rectpower);

			
				pen.Color = Color.Lime;
				brush.Color = Color.Lime;
				g.DrawRectangle(pen,rectpower.Left + 5, rectpower.Top + 2, rectpower.Width - 7, rectpower.Height - 4);
				
				if(rectpower.Height > 8)
				g.FillRectangle(brush,rectpower.Left + 2, rectpower.Top + 4, 4, rectpower.Height - 7);
			
			byte PowerStatus = GetPowerStatus();
			
			// GetPowerStatus returns 255 for unknown, above 100 for mains power, and otherwise the
			// battery percent.
			if(PowerStatus != 255)
			{
				if(PowerStatus > 100) //AC Line connected
				{
					Point[] appoints = {new Point(rectpower.Left + (rectpower.Width - 7) / 3 * 2 + 7 ,rectpower.Top + 3), 
										 new Point(rectpower.Left + rectpower.Width - 2,rectpower.Top + 3), 
										 new Point(rectpower.Left + rectpower.Width - 2,rectpower.Top + rectpower.Height - 2),
										 new Point(rectpower.Left + (rectpower.Width - 7) / 3 + 7, rectpower.Top +rectpower.Height - 2)};
					g.FillPolygon(brush, appoints);
					g.DrawLine(pen, rectpower.Left + 7, rectpower.Top + rectpower.Height / 2, rectpower.Left + rectpower.Width/ 2, rectpower.Top + rectpower.Height / 2);
					g.DrawLine(pen, rectpower.Left + rectpower.Width/ 2, rectpower.Top + rectpower.Height / 2, rectpower.Left + rectpower.Width/ 2 - 2, rectpower.Top + rectpower.Height / 2 - 2);
					g.DrawLine(pen, rectpower.Left + rectpower.Width/ 2, rectpower.Top + rectpower.Height / 2, rectpower.Left + rectpower.Width/ 2 - 2, rectpower.Top + rectpower.Height / 2 + 2);
					
				}
				else
				{
					// Battery fill is red at 5 % or less and yellow at 20 % or less. Above that it
					// keeps the lime set earlier.
					if(PowerStatus <= 5)
					{
						brush.Color = Color.Red;
					}
					else if (PowerStatus <= 20)
					{
						brush.Color = Color.Yellow;
					}

					// The fill is proportional and anchored to the right. With a 13-pixel-high
					// icon, the width is 26 and the usable span is 18, so 50 % fills 9 pixels. Any
					// nonzero percent shows at least 1 pixel.
					int RectangleW = (rectpower.Width - 8)* PowerStatus / 100;
					if((PowerStatus > 0) && (RectangleW == 0))
						RectangleW = 1;

					int RectPosition = rectpower.Left + (rectpower.Width - 8) - RectangleW + 6;

					g.FillRectangle(brush, RectPosition, rectpower.Top + 3, RectangleW, rectpower.Height - 5); //Battery
				
					// An empty battery is crossed out with a red X.
					if(PowerStatus == 0)
					{
						pen.Color = Color.Red;
						g.DrawLine(pen, rectpower.Left + rectpower.Width / 2 - (rectpower.Height - 2) / 2,
							rectpower.Top + 1, rectpower.Left + rectpower.Width / 2 + (rectpower.Height - 2) / 2, 
							rectpower.Top + rectpower.Height - 1);
						g.DrawLine(pen, rectpower.Left + rectpower.Width / 2 - (rectpower.Height - 2) / 2,
							rectpower.Top + rectpower.Height - 1, rectpower.Left + rectpower.Width / 2 + (rectpower.Height - 2) / 2, 
							rectpower.Top + 1);

					}
				}
			}
			else
			{
				brush.Color = Color.DarkGreen;
				if(rectpower.Height > 9)
					g.FillRectangle(brush, rectpower.Left + 8, rectpower.Top + 5, rectpower.Width - 12, rectpower.Height - 9); //Battery off
			}

			size = g.MeasureString(System.DateTime.Now.TimeOfDay.ToString(),f);
			Rectangle rectt = new Rectangle(DrawRange - (int)size.Width, DrawRange - (int)size.Height, (int)size.Width, (int)size.Height);
			brush.Color = Color.Black;
			pen.Color = Color.DarkGreen;
			g.FillRectangle(brush,rectt);
			brush.Color = Color.DarkGreen;
			g.DrawRectangle(pen,rectt);

			brush.Color = Color.Lime;
			g.DrawString(System.DateTime.Now.TimeOfDay.ToString(),f,brush,rectt);




			if(TimerBtn.Pushed)
			{
				string TmInterval = "00:00:00";
				// Once the deadline has passed, the countdown shows 00:00:00 rather than a
				// negative span.
				if(CurrentTimer > System.DateTime.Now)
				{
					TmInterval = Convert.ToString(CurrentTimer - System.DateTime.Now);
				}

				size = g.MeasureString(TmInterval,f);
				Rectangle rectt2 = new Rectangle(DrawRange - (int)size.Width, rectt.Top - (int)size.Height, (int)size.Width, (int)size.Height);
				brush.Color = Color.Black;
				pen.Color = Color.DarkGreen;
				g.FillRectangle(brush,rectt2);
				pen.Color = Color.DarkGreen;
				g.DrawRectangle(pen,rectt2);

				brush.Color = Color.Lime;
				g.DrawString(TmInterval,f,brush,rectt2);
			}

			#endregion
			
			// The font is built per draw from the computed size and released here. Refresh then
			// repaints the form through OnPaintBackground.
			f.Dispose();

			this.Refresh();
		}


		/// <summary>
		/// HDOP bands map to 6 (above 0 to 1), 5 (to 3), 4 (to 6), 3 (to 8), 2 (to 20) and 1 (above
		/// 20). Zero or negative HDOP gives 0. For example, 2.5 gives 5.
		/// </summary>
		private int GetHDOPStatus()
		{
			int HDOPStatus = 0;

			if((GPS.HDOP > 0) && (GPS.HDOP <= 1))
			{
				HDOPStatus = 6;
			}
			else if((GPS.HDOP > 1) && (GPS.HDOP <= 3))
			{
				HDOPStatus = 5;
			}
			else if((GPS.HDOP > 3) && (GPS.HDOP <= 6))
			{
				HDOPStatus = 4;
			}
			else if((GPS.HDOP > 6) && (GPS.HDOP <= 8))
			{
				HDOPStatus = 3;
			}
			else if((GPS.HDOP > 8) && (GPS.HDOP <= 20))
			{
				HDOPStatus = 2;
			}
			else if((GPS.HDOP > 20))
			{
				HDOPStatus = 1;
			}

			return HDOPStatus;
		}

		/// <summary>
		/// Uses the same bands as GetHDOPStatus but returns a short text. Zero or negative HDOP
		/// keeps the unknown text.
		/// </summary>
		private string GetHDOPInfo()
		{
			string HDOPInfo = "Неизв";

			if((GPS.HDOP > 0) && (GPS.HDOP <= 1))
			{
				HDOPInfo = "Идеальн+";
			}
			else if((GPS.HDOP > 1) && (GPS.HDOP <= 3))
			{
				HDOPInfo = "Отл+";
			}
			else if((GPS.HDOP > 3) && (GPS.HDOP <= 6))
			{
				HDOPInfo = "Хор+";
			}
			else if((GPS.HDOP > 6) && (GPS.HDOP <= 8))
			{
				HDOPInfo = "Средн-";
			}
			else if((GPS.HDOP > 8) && (GPS.HDOP <= 20))
			{
				HDOPInfo = "Низк-";
			}
			else if((GPS.HDOP > 20))
			{
				HDOPInfo = "Плох-";
			}


			return HDOPInfo;
		}


		private Point[] RotateToAngle(Point [] PointList, double Angle, int DrawRange)
		{
			// Rotating by 360 - heading turns the needle against the heading, so it keeps pointing
			// north. Facing 90°, north swings to the left.
			Angle = ((360 - Angle)/ 180 * Math.PI);

			int delta;

			delta = DrawRange / 2;

			// The array passed in is rotated in place and returned. Only its first three points
			// are touched.
			PointList[0] = RotatePointToAngle(PointList[0],Angle,delta);
			PointList[1] = RotatePointToAngle(PointList[1],Angle,delta);
			PointList[2] = RotatePointToAngle(PointList[2],Angle,delta);
			return PointList;
		}

		/// <summary>
		/// Rotates about (CoordDelta, CoordDelta) with screen y pointing down. For example, the top
		/// point (50, 0) around centre 50 at 90° becomes (100, 50).
		/// </summary>
		private Point RotatePointToAngle(Point point, double Angle, int CoordDelta)
		{
			double x;
			double y;

			x = point.X - CoordDelta;
			y = point.Y - CoordDelta;

			point.X = Convert.ToInt32(x * System.Math.Cos(Angle) - y * System.Math.Sin(Angle)) + CoordDelta;
			point.Y = Convert.ToInt32(x * System.Math.Sin(Angle) + y * System.Math.Cos(Angle)) + CoordDelta;
			
			return point;
		}


		private void pictureBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Copies the buffer whenever the picture box itself paints.
			if(image != null)
				e.Graphics.DrawImage(image,0,0);
		}

		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			// Only the first paint after FirstDraw is set erases the background. Later Refresh
			// calls just draw the bitmap over the previous content.
			if(FirstDraw)
			{
				base.OnPaintBackground(e);				
				FirstDraw = false;
			}

			if(image != null)
			{		
				// The bitmap is drawn where the hidden picture box lies.
				e.Graphics.DrawImage(image, pictureBox.Left, pictureBox.Top);
			}
		}

		protected void OnPaintBackgroundPictureBox(System.Windows.Forms.PaintEventArgs e)
		{
		}
		

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// GPS is nulled after the port closes. DrawRadar checks for null, so a draw that runs
			// afterwards does nothing.
			GPS.ClosePort();
			GPS = null;
		}

		

		/// <summary>
		/// Returns truevalue when b is true, otherwise falsevalue.
		/// </summary>
		private string iif(bool b, string truevalue, string falsevalue)
		{
			if(b)
			{
				return truevalue;
			}
			else
			{
				return falsevalue;
			}
		}

		protected virtual byte GetPowerStatus()
		{
			
			// 255 stays as the result when the native call throws. 200 marks mains power, which
			// DrawRadar treats as anything above 100.
			byte powerStatus = 255;

			try
			{
				SYSTEM_POWER_STATUS_EX PowerStatus = new SYSTEM_POWER_STATUS_EX();
				GetSystemPowerStatusEx(PowerStatus, true); 

				// ACLineStatus 1 means mains power is online. Otherwise the battery percent is
				// passed through, and the API itself reports 255 when that percent is unknown.
				if(PowerStatus.ACLineStatus == 1)
				{
					powerStatus = 200;
				}
				else
				{
					powerStatus = PowerStatus.BatteryLifePercent;
				}
			} 
			catch
			{
				//No power
			}

			return powerStatus;
		}

		private void Form1_DoubleClick(object sender, System.EventArgs e)
		{
			// Wakes the device only after LockBtn powered it off, and clears the lock state first.
			if(LockBtn.Pushed)
			{
				LockBtn.Pushed = false;
				SetSystemPowerState(null, Form1.POWER_STATE_ON, 1);
			}
		}
	}



}
