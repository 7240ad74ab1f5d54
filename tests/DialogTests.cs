using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ECompasGPS.Tests
{
	/// <summary>
	/// Each test starts and ends with no ini file beside the program, so saved settings from one
	/// test never reach another.
	/// </summary>
	public class DialogTests : IDisposable
	{
		public DialogTests()
		{
			File.Delete(Helpers.BesideProgram("ini"));
		}

		public void Dispose()
		{
			File.Delete(Helpers.BesideProgram("ini"));
		}

		/// <summary>
		/// Finds the button by its Name and clicks it; PerformClick raises Click only when the
		/// button can be selected, which is why each test shows its form first.
		/// </summary>
		private static void Click(Form form, string button)
		{
			((Button)form.Controls[button]).PerformClick();
		}

		[Fact]
		public void APointAddedAtTheCurrentPositionBecomesTheTargetAndIsSaved()
		{
			ECompasGPSSettingsClass settings = new ECompasGPSSettingsClass();
			// An existing point takes index 0, so the point added below lands at index 1.
			settings.GPSPoints.Add(new GPSPointClass("Дача", null, null));
			using (PointsListFrm points = new PointsListFrm(settings))
			{
				// Expected result: 55°45.1234′ gives 0.1234 × 60 = 7.404″, shown as N55°45΄7.40˝.
				points.CurrentLatitude.Value.ConvertFromString("5545.1234");
				points.CurrentLongitude.Value.ConvertFromString("03737.5678");
				// Setting West here shows the hemisphere carries through to the target and the
				// saved file.
				points.CurrentLongitude.Indikator = LongitudeIndikatorType.West;
				points.Show();
				points.Controls["tbName"].Text = "Дом";
				Click(points, "bAdd");
				Click(points, "bSelect");
				// bSelect closes the form only after setting the target, so an invisible form
				// means the selection went through.
				Assert.False(points.Visible);
			}

			Assert.Equal(2, settings.GPSPoints.Count);
			Assert.Equal("N55°45΄7.40˝", settings.FixedLatitude.ToString());
			Assert.Equal("W37°37΄34.07˝", settings.FixedLongitude.ToString());

			settings.SaveSettings();
			ECompasGPSSettingsClass loaded = new ECompasGPSSettingsClass();
			loaded.LoadSettings();
			GPSPointClass home = (GPSPointClass)loaded.GPSPoints[1];
			Assert.Equal("Дом", home.Name);
			Assert.Equal("W37°37΄34.07˝", home.Longitude.ToString());
			// Reloading shows that the added point and the fixed target are both saved.
			Assert.Equal("W37°37΄34.07˝", loaded.FixedLongitude.ToString());
		}

		[Fact]
		public void ChoosingWithNoPointSelectedChangesNothing()
		{
			ECompasGPSSettingsClass settings = new ECompasGPSSettingsClass();
			GPSPointClass point = new GPSPointClass("Дача", null, null);
			point.Latitude.Value.iDegree = 10;
			settings.GPSPoints.Add(point);
			using (PointsListFrm points = new PointsListFrm(settings))
			{
				points.Show();
				// Nothing is selected, so bSelect returns early and the point's latitude of 10
				// degrees never reaches the target.
				Click(points, "bSelect");
				Assert.True(points.Visible);
			}

			Assert.Equal(0, settings.FixedLatitude.Value.iDegree);
		}

		[Fact]
		public void TimerOkGivesThePickedTimeAndCancelGivesNoResult()
		{
			using (TimerSet timer = new TimerSet())
			{
				timer.Show();
				((DateTimePicker)timer.Controls["dtpTimer"]).Value = new DateTime(2000, 1, 1, 1, 30, 15);
				Click(timer, "bOK");
				Assert.True(timer.Result);
				Assert.Equal(new TimeSpan(1, 30, 15), timer.Value.TimeOfDay);
			}
			using (TimerSet timer = new TimerSet())
			{
				timer.Show();
				Click(timer, "bCancel");
				Assert.False(timer.Result);
			}
		}
	}
}
