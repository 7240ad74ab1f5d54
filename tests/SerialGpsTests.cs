using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ECompasGPS.Tests
{
	public class SerialGpsTests
	{
		/// <summary>
		/// Fix quality 1, 08 satellites, HDOP 0.9. 03737.5678 E is 37°37.5678′, and 0.5678 × 60 =
		/// 34.068″, shown as 34.07.
		/// </summary>
		private const string GGA = "GPGGA,120000.00,5545.1234,N,03737.5678,E,1,08,0.9,150.0,M,14.0,M,,";
		/// <summary>
		/// True course 90.5, 10.0 knots and 18.5 km/h; the tests expect the km/h field as
		/// Direction.Speed.
		/// </summary>
		private const string VTG = "GPVTG,90.5,T,,M,10.0,N,18.5,K,A";

		[Fact]
		public void NmeaFromTheReceiverReachesPositionAndHeading()
		{
			using (PtyPair pty = new PtyPair())
			using (Form form = new Form())
			{
				// Reading Handle creates the form's window handle before ECGPSClass is given the
				// form.
				IntPtr handle = form.Handle;
				ECGPSClass gps = new ECGPSClass(form);
				gps.CreatePort(pty.A, 0);
				Assert.True(gps.OpenPort());

				pty.Write(GGA, VTG);
				// VTG is written after GGA, so once its course shows up, the GGA values are in
				// place too.
				Assert.True(Helpers.Pump(() => gps.Direction.Value == 90.5, 10));
				// Closed first so no further data changes what the assertions read.
				gps.ClosePort();

				Assert.Equal(GPSQualityType.GPSModePositionFixed, gps.GPSQuality);
				Assert.Equal("N55°45΄7.40˝", gps.Latitude.ToString());
				Assert.Equal("E37°37΄34.07˝", gps.Longitude.ToString());
				Assert.Equal(0.9, gps.HDOP);
				Assert.Equal(8, gps.CountActiveSatellites);
				Assert.Equal(18.5, gps.Direction.Speed);
			}
		}

		[Fact]
		public void APortThatCannotBeOpenedIsNotActive()
		{
			using (Form form = new Form())
			{
				ECGPSClass gps = new ECGPSClass(form);
				// No such device exists, so opening fails.
				gps.CreatePort("/dev/ecgps-none", 0);
				Assert.False(gps.OpenPort());
				Assert.False(gps.IsActive);
			}
		}

		[Fact]
		public void TurningGpsOffClosesThePort()
		{
			string ini = Helpers.BesideProgram("ini");
			using (PtyPair pty = new PtyPair())
			{
				ECompasGPSSettingsClass settings = new ECompasGPSSettingsClass();
				settings.GPSPortName = pty.A;
				// With AutoStartGPS saved, Form1 opens the port itself when it is shown.
				settings.AutoStartGPS = true;
				settings.SaveSettings();
				try
				{
					using (Form1 form = new Form1())
					{
						form.Show();
						// Reads the form's private GPS field to check the port state directly.
						ECGPSClass gps = (ECGPSClass)Helpers.Field(form, "GPS");
						Assert.True(gps.IsActive);

						Helpers.Press(form, "gpsActivitybtn");
						Assert.False(gps.IsActive);
						// The port is freed shortly after the button press, not necessarily at
						// once.
						Assert.True(Helpers.Pump(() => !Helpers.IsOpen(pty.A), 3));
					}
				}
				finally
				{
					File.Delete(ini);
				}
			}
		}

		[Fact]
		public void AutoSearchLetsSilentPortsGoAndSelectsThePortThatDeliversData()
		{
			// Takes the first unused ttyUSB number from 90 up, so the pair never collides with an
			// existing device.
			int n = 90;
			while (File.Exists("/dev/ttyUSB" + n)) n++;
			string spt = Helpers.BesideProgram("spt");
			// Cleared so that the final check, that no spt file remains, means something.
			File.Delete(spt);

			using (PtyPair pty = new PtyPair("/dev/ttyUSB" + n))
			using (GPSSettings form = new GPSSettings())
			{
				form.Show();
				ComboBox ports = (ComboBox)form.Controls["cbPorts"];
				Button search = (Button)form.Controls["button2"];
				System.Windows.Forms.Timer analyze = (System.Windows.Forms.Timer)Helpers.Field(form, "AnalyzeTimer");
				search.PerformClick();
				// With no data on any port, the search must finish and re-enable its button; the
				// limit grows by 4 for each listed port.
				Assert.True(Helpers.Pump(() => search.Enabled, 4 * ports.Items.Count + 10));
				// A silent port is closed again after the first search.
				Assert.True(Helpers.Pump(() => !Helpers.IsOpen(pty.A), 3));

				bool done = false;
				// Sends GGA every 200 ms so the second search finds a port that delivers data.
				Thread receiver = new Thread(() => { while (!done) { pty.Write(GGA); Thread.Sleep(200); } });
				receiver.Start();
				try
				{
					search.PerformClick();
					// the form loses focus while a port waits for its data
					Assert.True(Helpers.Pump(() => analyze.Enabled, 10));
					// OnDeactivate is protected, so reflection calls it; it raises Deactivate just
					// as a real loss of focus would.
					typeof(Form).GetMethod("OnDeactivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
					// Despite the focus loss, the search must select pty.A and leave no spt file
					// behind.
					Assert.True(Helpers.Pump(() => pty.A.Equals(ports.SelectedItem) && !File.Exists(spt), 4 * ports.Items.Count + 10));
				}
				finally
				{
					done = true;
					receiver.Join();
				}
			}
		}

		[Fact]
		public void TracingWritesTheSentencesToTheLogBesideTheProgram()
		{
			// Parsing needs no window, so no form is given.
			ECGPSClass gps = new ECGPSClass(null);
			gps.Tracing = true;
			gps.ParseSentence(Helpers.Nmea(GGA));
			gps.Tracing = false;

			// The log must hold the sentence without its first character.
			Assert.Contains(Helpers.Nmea(GGA).Substring(1), File.ReadAllText(Helpers.BesideProgram("log")));
		}

		[Fact]
		public void SentencesWithABadChecksumOrAnotherSystemsTalkerAreDropped()
		{
			ECGPSClass gps = new ECGPSClass(null);
			// Inserting a 0 before the asterisk changes the body, so the checksum no longer
			// matches.
			gps.ParseSentence(Helpers.Nmea(GGA).Replace("*", "0*"));
			gps.ParseSentence(Helpers.Nmea(GGA.Replace("GPGGA", "GLGGA")));
			// A bare sentence with no fields is dropped too.
			gps.ParseSentence("$GPGGA");
			Assert.False(gps.HaveGPSData);

			// In the GLONASS format the GP talker is dropped and only GL is taken.
			gps.DataFormat = DataFormatType.GlonasDataFormat;
			gps.ParseSentence(Helpers.Nmea(GGA));
			Assert.False(gps.HaveGPSData);
			gps.ParseSentence(Helpers.Nmea(GGA.Replace("GPGGA", "GLGGA")));
			Assert.True(gps.HaveGPSData);
			// 8 comes from the GGA satellite field.
			Assert.Equal(8, gps.CountActiveSatellites);
		}

		[Fact]
		public void GgaWithoutAFixClearsPrecisionAndSatellites()
		{
			ECGPSClass gps = new ECGPSClass(null);
			gps.ParseSentence(Helpers.Nmea(GGA));
			// Fix quality 0, empty HDOP and 00 satellites reset quality, HDOP and count to zero.
			gps.ParseSentence(Helpers.Nmea("GPGGA,120001.00,,,,,0,00,,,M,,M,,"));

			Assert.Equal(GPSQualityType.PositionNotFixed, gps.GPSQuality);
			Assert.Equal(0, gps.HDOP);
			Assert.Equal(0, gps.CountActiveSatellites);
		}

		[Fact]
		public void RmcGivesThePositionOnlyUntilAGgaComesAndItsSpeedInKmH()
		{
			ECGPSClass gps = new ECGPSClass(null);
			// 4851.0000 N is 48°51′0″ and 00221.0000 W is 2°21′; 10 knots × 1.852 gives 18.52
			// km/h.
			gps.ParseSentence(Helpers.Nmea("GPRMC,120000.00,A,4851.0000,N,00221.0000,W,10.0,45.0,141226,,,A"));
			Assert.Equal("N48°51΄0.00˝", gps.Latitude.ToString());
			Assert.Equal("W2°21΄0.00˝", gps.Longitude.ToString());
			Assert.Equal(45.0, gps.Direction.Value);
			Assert.Equal(18.52, gps.Direction.Speed, 6);

			gps.ParseSentence(Helpers.Nmea(GGA));
			// After a GGA, RMC no longer sets the position, so latitude stays at GGA's 55°45′.
			gps.ParseSentence(Helpers.Nmea("GPRMC,120001.00,A,4851.0000,N,00221.0000,W,10.0,45.0,141226,,,A"));
			Assert.Equal("N55°45΄7.40˝", gps.Latitude.ToString());
		}

		[Fact]
		public void AnEmptyOrZeroVtgCourseKeepsTheHeading()
		{
			ECGPSClass gps = new ECGPSClass(null);
			gps.ParseSentence(Helpers.Nmea(VTG));
			// A VTG with an empty course and status N is ignored, like the zero course on the next
			// line.
			gps.ParseSentence(Helpers.Nmea("GPVTG,,T,,M,0.0,N,0.0,K,N"));
			gps.ParseSentence(Helpers.Nmea("GPVTG,0,T,,M,0.0,N,0.0,K,A"));

			Assert.Equal(90.5, gps.Direction.Value);
		}

		[Fact]
		public void AveragedDirectionsAcrossNorthStayNearNorth()
		{
			ECGPSClass gps = new ECGPSClass(null);
			gps.AverageDirection = true;
			gps.ParseSentence(Helpers.Nmea("GPVTG,350.0,T,,M,10.0,N,18.5,K,A"));
			// A plain mean of 350 and 10 would be 180; the test expects 355, which is close to
			// north.
			gps.ParseSentence(Helpers.Nmea("GPVTG,10.0,T,,M,10.0,N,18.5,K,A"));

			Assert.Equal(355.0, gps.Direction.Value, 6);
		}

		[Fact]
		public void SoftwareDirectionIsTheBearingBetweenSuccessiveFixes()
		{
			ECGPSClass gps = new ECGPSClass(null);
			gps.HardwareDirection = false;
			gps.SoftwareDirection = true;
			// This VTG course of 90.5 is outside the expected range, so the result must come from
			// the fixes instead.
			gps.ParseSentence(Helpers.Nmea(VTG));
			// heading east; the averaged previous positions fill with real fixes first
			for (int minute = 10; minute < 20; minute++)
			{
				// minute supplies both the seconds (120010 is 12:00:10) and the arcminutes of
				// longitude (03710.0000 is 37°10′), one step east each time.
				gps.ParseSentence(Helpers.Nmea("GPGGA,1200" + minute + ".00,5545.0000,N,037" + minute + ".0000,E,1,08,0.9,150.0,M,14.0,M,,"));
			}

			// Along a parallel in the northern hemisphere, the great-circle bearing east is a
			// little under 90.
			Assert.InRange(gps.Direction.Value, 89.9, 90.0);
		}

		[Fact]
		public void AveragedCoordinatesCrossingTheEquatorFlipTheHemisphere()
		{
			ECGPSClass gps = new ECGPSClass(null);
			gps.AverageCoords = true;
			gps.ParseSentence(Helpers.Nmea("GPGGA,120000.00,0001.0000,N,00001.0000,E,1,08,0.9,150.0,M,14.0,M,,"));
			// 0°1′N,E and 0°1′S,W: the test expects an average that stays north and east at 0.5′,
			// which is 0.5/60 degree.
			gps.ParseSentence(Helpers.Nmea("GPGGA,120001.00,0001.0000,S,00001.0000,W,1,08,0.9,150.0,M,14.0,M,,"));

			Assert.Equal(LatitudeIndikatorType.North, gps.Latitude.Indikator);
			Assert.Equal(LongitudeIndikatorType.East, gps.Longitude.Indikator);
			Assert.Equal(0.5 / 60, gps.Latitude.Value.DegreeCoord(), 9);
		}

		[Fact]
		public void DistanceAndAzimuthBetweenKnownPoints()
		{
			ECGPSClass gps = new ECGPSClass(null);
			GPSPointClass moscow = new GPSPointClass("", null, null);
			moscow.Latitude.Value.ConvertFromString("5545.0000");
			moscow.Longitude.Value.ConvertFromString("03737.0000");
			GPSPointClass petersburg = new GPSPointClass("", null, null);
			petersburg.Latitude.Value.ConvertFromString("5956.0000");
			petersburg.Longitude.Value.ConvertFromString("03019.0000");

			// Moscow to Saint Petersburg, expected at 634333 m with an azimuth of 320.162 degrees,
			// measured clockwise from north.
			Assert.Equal(634333, gps.DistanceBetweenPoints(moscow.Latitude, moscow.Longitude, petersburg.Latitude, petersburg.Longitude));
			Assert.Equal(320.162, gps.AsimuthBetweenPoints(moscow.Latitude, moscow.Longitude, petersburg.Latitude, petersburg.Longitude), 3);

			// more than a quarter of the circumference away
			GPSPointClass origin = new GPSPointClass("", null, null);
			GPSPointClass far = new GPSPointClass("", null, null);
			far.Longitude.Value.iDegree = 120;
			// origin keeps its default coordinates, and far is 120 degrees away along the equator,
			// a third of the circumference.
			Assert.Equal(13347151, gps.DistanceBetweenPoints(origin.Latitude, origin.Longitude, far.Latitude, far.Longitude));
		}
	}
}
