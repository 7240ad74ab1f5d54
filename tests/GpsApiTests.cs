using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ECompasGPS.Tests
{
	/// <summary>
	/// Runs a real gpsd on one end of a pseudo-terminal pair, feeds it NMEA, and checks that
	/// ECGPSClass gets gpsd's reports through the Gps client.
	/// </summary>
	public class GpsApiTests
	{
		[Fact]
		public void GpsdReportsReachPositionSatellitesAndHeading()
		{
			using (PtyPair pty = new PtyPair())
			using (Form form = new Form())
			{
				// gpsd options: -N stays in the foreground, -n polls the device without waiting
				// for a client, -b opens it read-only, -s sets 9600 baud, -S listens on port 2947.
				Process gpsd = Helpers.Start("gpsd", "-N -n -b -s 9600 -S 2947 " + pty.A);
				bool done = false;
				// Writes fresh sentences every 500 ms with the current UTC time, so gpsd keeps
				// seeing a live fix.
				Thread receiver = new Thread(() =>
				{
					while (!done)
					{
						string time = DateTime.UtcNow.ToString("HHmmss") + ".00";
						// GSA lists seven used satellites (01 to 07) and HDOP 0.9. RMC gives 10.0
						// knots on course 90.5.
						pty.Write("GPGGA," + time + ",5545.1234,N,03737.5678,E,1,08,0.9,150.0,M,14.0,M,,",
							"GPRMC," + time + ",A,5545.1234,N,03737.5678,E,10.0,90.5," + DateTime.UtcNow.ToString("ddMMyy") + ",,,A",
							"GPGSA,A,3,01,02,03,04,05,06,07,,,,,,1.5,0.9,1.2",
							"GPGSV,2,1,08,01,40,083,46,02,17,308,41,03,07,344,39,04,22,228,45",
							"GPGSV,2,2,08,05,40,083,46,06,17,308,41,07,07,344,39,08,22,228,45");
						Thread.Sleep(500);
					}
				});
				receiver.Start();
				try
				{
					// Waits until gpsd accepts a TCP connection, so OpenPort does not race its
					// start-up.
					Assert.True(Helpers.Pump(() => { try { new TcpClient("localhost", 2947).Close(); return true; } catch (SocketException) { return false; } }, 10));
					// Reading Handle creates the form's window handle before ECGPSClass is given
					// the form.
					IntPtr handle = form.Handle;
					ECGPSClass gps = new ECGPSClass(form);
					gps.CreatePort("", 1);
					Assert.True(gps.OpenPort());

					// The count of 7 comes from gpsd's SKY report of used satellites, not from
					// GGA's 08.
					Assert.True(Helpers.Pump(() => gps.Direction.Value == 90.5 && gps.CountActiveSatellites == 7, 20));
					// Closing before the checks keeps later reports from changing the values being
					// compared.
					gps.ClosePort();

					Assert.Equal(GPSQualityType.GPSModePositionFixed, gps.GPSQuality);
					Assert.Equal("N55°45΄7.40˝", gps.Latitude.ToString());
					Assert.Equal("E37°37΄34.07˝", gps.Longitude.ToString());
					Assert.Equal(0.9, gps.HDOP, 6);
					Assert.Equal(10.0, gps.Direction.Speed, 2);
				}
				finally
				{
					// Stops the writer and waits for it before gpsd is ended.
					done = true;
					receiver.Join();
					Helpers.End(gpsd);
				}
			}
		}

		[Fact]
		public void WithoutGpsdTheApiDoesNotOpen()
		{
			using (Form form = new Form())
			{
				ECGPSClass gps = new ECGPSClass(form);
				gps.CreatePort("", 1);
				// Nothing listens on 2947 here, and the client's Open leaves Opened false when the
				// connection fails.
				Assert.False(gps.OpenPort());
			}
		}
	}
}
