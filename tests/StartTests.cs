/*
 * xUnit tests that settings round-trip through an ini file beside the program, and that Form1
 * shows the saved target when it starts. Each test begins and ends with no such file, because the
 * constructor and Dispose both delete it. A test either fills the file through SaveSettings or
 * writes raw lines itself, then reads it back with a fresh ECompasGPSSettingsClass so nothing
 * carries over in memory.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ECompasGPS.Tests
{
	public class StartTests : IDisposable
	{
		/// <summary>
		/// Deleting this path isolates the tests only because SaveSettings and LoadSettings use the
		/// same file.
		/// </summary>
		private readonly string ini = Helpers.BesideProgram("ini");

		public StartTests()
		{
			// xUnit builds a new instance per test, so this runs before every test; File.Delete
			// does not throw when the file is absent.
			File.Delete(ini);
		}

		public void Dispose()
		{
			File.Delete(ini);
		}

		/// <summary>
		/// Only degree, minute and hemisphere are set, so the part minute stays at its default.
		/// </summary>
		private static LatitudeType Latitude(int degree, int minute, LatitudeIndikatorType indikator)
		{
			LatitudeType latitude = new LatitudeType();
			latitude.Value.iDegree = degree;
			latitude.Value.iMinute = minute;
			latitude.Indikator = indikator;
			return latitude;
		}

		[Fact]
		public void Form1StartsWithItsImagesAndTheSavedTarget()
		{
			ECompasGPSSettingsClass settings = new ECompasGPSSettingsClass();
			settings.FixedLatitude.Assign(Latitude(55, 45, LatitudeIndikatorType.South));
			settings.GPSPortName = "/dev/ecgps-none";
			settings.SaveSettings();

			using (Form1 form = new Form1())
			{
				ToolBar toolBar = null;
				// If the form has no ToolBar, toolBar stays null and the next line fails with a
				// NullReferenceException rather than an assertion.
				foreach (Control control in form.Controls)
				{
					if (control is ToolBar) toolBar = (ToolBar)control;
				}
				Assert.Equal(16, toolBar.ImageList.Images.Count);
				// The label can only match if Form1 loaded the saved settings while it was being
				// constructed.
				Assert.Equal(settings.FixedLatitude.ToString(), form.Controls["pTracking"].Controls["lLatitude"].Text);
			}
		}

		[Fact]
		public void SettingsComeBackFromTheIniBesideTheProgram()
		{
			ECompasGPSSettingsClass settings = new ECompasGPSSettingsClass();
			settings.AccessType = 1;
			settings.GPSPortName = "/dev/ttyUSB3";
			settings.AutoStartGPS = true;
			settings.VirtualKeyboard = true;
			settings.GPSFormat = false;
			settings.GlonasFormat = true;
			settings.AverageCoords = true;
			settings.AverageDirection = true;
			settings.HardwareDirection = false;
			settings.SoftwareDirection = true;
			settings.FixedLatitude.Assign(Latitude(59, 56, LatitudeIndikatorType.South));
			settings.FixedLongitude.Value.iDegree = 30;
			settings.FixedLongitude.Value.iPartMinute = 0.25;
			settings.FixedLongitude.Indikator = LongitudeIndikatorType.West;
			settings.GPSPoints.Add(new GPSPointClass("Дом", Latitude(55, 45, LatitudeIndikatorType.North), null));
			// This point has a null latitude and shares the FixedLongitude object, so one-sided
			// points must also survive the save.
			settings.GPSPoints.Add(new GPSPointClass("Дача", null, settings.FixedLongitude));
			Assert.True(settings.SaveSettings());

			ECompasGPSSettingsClass loaded = new ECompasGPSSettingsClass();
			Assert.True(loaded.LoadSettings());

			Assert.Equal(1, loaded.AccessType);
			Assert.Equal("/dev/ttyUSB3", loaded.GPSPortName);
			Assert.True(loaded.AutoStartGPS && loaded.VirtualKeyboard && !loaded.GPSFormat && loaded.GlonasFormat);
			Assert.True(loaded.AverageCoords && loaded.AverageDirection && !loaded.HardwareDirection && loaded.SoftwareDirection);
			Assert.Equal(settings.FixedLatitude.ToString(), loaded.FixedLatitude.ToString());
			Assert.Equal(settings.FixedLongitude.ToString(), loaded.FixedLongitude.ToString());
			Assert.Equal(2, loaded.GPSPoints.Count);
			GPSPointClass home = (GPSPointClass)loaded.GPSPoints[0];
			GPSPointClass dacha = (GPSPointClass)loaded.GPSPoints[1];
			Assert.Equal("Дом", home.Name);
			// The expected text shows the format: hemisphere letter, degrees, minutes, then
			// seconds with two decimals.
			Assert.Equal("N55°45΄0.00˝", home.Latitude.ToString());
			Assert.Equal("Дача", dacha.Name);
			Assert.Equal(settings.FixedLongitude.ToString(), dacha.Longitude.ToString());
		}

		[Fact]
		public void AVersion1FileLoadsItsFlagsAndFixedCoordinates()
		{
			// In version 1, a name line opens a nested block for each coordinate, and that block
			// carries its own ver line.
			File.WriteAllLines(ini, new string[] {
				"ver=1.0", "PortName=COM4:", "AutoStartGPS=True", "AverageDirection=True",
				"FixedLatitude", "ver=1.0", "Degree=48", "Minute=51", "PartMinute=0", "LatitudeType=N",
				"FixedLongitude", "ver=1.0", "Degree=2", "Minute=21", "PartMinute=0", "LongitudeType=E" });

			ECompasGPSSettingsClass loaded = new ECompasGPSSettingsClass();
			Assert.True(loaded.LoadSettings());

			Assert.Equal("COM4:", loaded.GPSPortName);
			// AverageCoords is absent from the file, so it keeps its default of false.
			Assert.True(loaded.AutoStartGPS && loaded.AverageDirection && !loaded.AverageCoords);
			Assert.Equal("N48°51΄0.00˝", loaded.FixedLatitude.ToString());
			Assert.Equal("E2°21΄0.00˝", loaded.FixedLongitude.ToString());
		}

		[Fact]
		public void ADamagedFileThrowsAndAMissingOneIsFalse()
		{
			// With no file present, LoadSettings reports false instead of throwing.
			Assert.False(new ECompasGPSSettingsClass().LoadSettings());

			// A non-numeric AccessType must raise FormatException, not a false result.
			File.WriteAllLines(ini, new string[] { "ver=4.0", "AccessType=COM" });
			Assert.Throws<FormatException>(() => new ECompasGPSSettingsClass().LoadSettings());
		}
	}
}
