// Stand-in for GPSApiAccess, the wrapper of the handheld's GPS Intermediate Driver, with only the
// members ECGPSClass calls. On Linux gpsd does that driver's work, so this is a small gpsd client:
// it connects to gpsd on localhost:2947, asks for JSON reports and turns TPV and SKY into positions.
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace GPSApiAccess
{
	public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);
	public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangedEventArgs args);

	public class LocationChangedEventArgs : EventArgs
	{
		public readonly GpsPosition Position;

		public LocationChangedEventArgs(GpsPosition APosition)
		{
			Position = APosition;
		}
	}

	public class DeviceStateChangedEventArgs : EventArgs
	{
		public readonly GpsDeviceState DeviceState;

		public DeviceStateChangedEventArgs(GpsDeviceState ADeviceState)
		{
			DeviceState = ADeviceState;
		}
	}

	/// <summary>
	/// Empty in this stub, so DeviceStateChanged handlers get no data; the Windows Mobile GPS
	/// sample's GpsDeviceState reports device state, service state and a friendly name.
	/// </summary>
	public class GpsDeviceState
	{
	}

	public class GpsPosition
	{
		public DateTime Time;
		public bool LatitudeValid;
		public bool LongitudeValid;
		public double dblLatitude;
		public double dblLongitude;
		public bool HorizontalDilutionOfPrecisionValid;
		public double HorizontalDilutionOfPrecision;
		public bool SatelliteCountValid;
		public bool SatellitesInViewValid;
		public bool SatellitesInSolutionValid;
		public int SatelliteCount;
		public bool HeadingValid;
		public double Heading;
		/// <summary>
		/// Knots, the driver's unit
		/// </summary>
		public double Speed;
	}

	public class Gps
	{
		public event LocationChangedEventHandler LocationChanged;
		public event DeviceStateChangedEventHandler DeviceStateChanged;

		private TcpClient client;
		private bool opened = false;

		// the latest SKY report
		private bool haveSky = false;
		private bool hdopValid = false;
		private double hdop = 0;
		private int satellitesUsed = 0;

		public bool Opened
		{
			get { return opened; }
		}

		public void Open()
		{
			try
			{
				client = new TcpClient("localhost", 2947);
				byte[] watch = Encoding.ASCII.GetBytes("?WATCH={\"enable\":true,\"json\":true};\n");
				client.GetStream().Write(watch, 0, watch.Length);
			}
			catch (Exception)
			{
				return; // gpsd can't be reached: Opened stays false
			}
			opened = true;
			Thread reader = new Thread(Read);
			reader.IsBackground = true;
			reader.Start(client);
		}

		public void Close()
		{
			opened = false;
			client.Close();
		}

		private void Read(object AClient)
		{
			TcpClient self = (TcpClient)AClient;
			JavaScriptSerializer json = new JavaScriptSerializer();
			StreamReader reader = new StreamReader(self.GetStream(), Encoding.ASCII);
			while (client == self && opened)
			{
				string line;
				try
				{
					line = reader.ReadLine();
				}
				catch (Exception)
				{
					return; // closed by Close
				}
				if (line == null) return;
				try
				{
					IDictionary report = json.DeserializeObject(line) as IDictionary;
					if (report != null && client == self && opened) Report(report);
				}
				catch (Exception)
				{
					// a report its handler could not take, or the form is gone at exit: the next one goes on
				}
			}
		}

		private void Report(IDictionary report)
		{
			switch ((string)report["class"])
			{
				case "TPV":
					int mode = report.Contains("mode") ? Convert.ToInt32(report["mode"]) : 0;
					GpsPosition position = new GpsPosition();
					if (report.Contains("time"))
						position.Time = DateTime.Parse((string)report["time"], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
					position.LatitudeValid = mode >= 2 && report.Contains("lat");
					position.LongitudeValid = mode >= 2 && report.Contains("lon");
					if (position.LatitudeValid) position.dblLatitude = Convert.ToDouble(report["lat"]);
					if (position.LongitudeValid) position.dblLongitude = Convert.ToDouble(report["lon"]);
					position.HeadingValid = report.Contains("track");
					if (position.HeadingValid) position.Heading = Convert.ToDouble(report["track"]);
					if (report.Contains("speed")) position.Speed = Convert.ToDouble(report["speed"]) * 1.943844;
					position.HorizontalDilutionOfPrecisionValid = hdopValid;
					position.HorizontalDilutionOfPrecision = hdop;
					position.SatelliteCountValid = haveSky;
					position.SatellitesInViewValid = haveSky;
					position.SatellitesInSolutionValid = haveSky;
					position.SatelliteCount = satellitesUsed;
					if (LocationChanged != null) LocationChanged(this, new LocationChangedEventArgs(position));
					break;

				case "SKY":
					if (report.Contains("hdop"))
					{
						hdopValid = true;
						hdop = Convert.ToDouble(report["hdop"]);
					}
					if (report.Contains("satellites"))
					{
						haveSky = true;
						satellitesUsed = 0;
						foreach (IDictionary satellite in (IEnumerable)report["satellites"])
						{
							if (satellite.Contains("used") && (bool)satellite["used"]) satellitesUsed++;
						}
					}
					break;

				case "DEVICE":
				case "DEVICES":
					if (DeviceStateChanged != null) DeviceStateChanged(this, new DeviceStateChangedEventArgs(new GpsDeviceState()));
					break;
			}
		}
	}
}
