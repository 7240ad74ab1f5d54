using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;

namespace ECompasGPS
{
	/// <summary>
	/// Класс, реализующий систему GPS
	/// </summary>
	internal class ECGPSClass
	{
		public class MwvEventArgs : EventArgs
		{
			private decimal windAngle;
			private bool referenceRelative;
			private decimal windSpeed;
			private string speedUnits;

			public MwvEventArgs(decimal windAngle, bool referenceRelative, decimal windSpeed, string speedUnits)
			{
				this.windAngle = windAngle;
				this.referenceRelative = referenceRelative;
				this.windSpeed = windSpeed;
				this.speedUnits = speedUnits;
			}

			public decimal WindAngle { get { return windAngle; } }

			public bool ReferenceRelative { get { return referenceRelative; } }

			public decimal WindSpeed { get { return windSpeed; } }

			public string SpeedUnits { get { return speedUnits; } }
		}

		public delegate void MwvEventHandler(object sender, MwvEventArgs e);

		/// <summary>
		/// Current latitude
		/// </summary>
		public LatitudeType Latitude;

		/// <summary>
		/// Current longitude
		/// </summary>
		public LongitudeType Longitude;

		/// <summary>
		/// Current direction of motion
		/// </summary>
		public DirectionType Direction;

		private GPSQualityType fGPSQuality;

		/// <summary>
		/// Serial GPS device
		/// </summary>
		public OpenNETCF.IO.Serial.GPS.GPS GPSPort;

		private EventHandler updateDataHandler;

		/// <summary>
		/// Access type: 0 - serial port, 1 - GPS API
		/// </summary>
		public int AccessType;

		private string nmeaSentence;

		private DateTime LastReceivedData;

		private StreamWriter writer;

		private Form OwnerForm;

		private DirectionType[] Directions;
		private LatitudeType[] Latitudes;
		private LongitudeType[] Longitudes;

		private LatitudeType ALatitude;
		private LongitudeType ALongitude;
		private DirectionType ADirection;

		private LatitudeType PrevLatitude;
		private LongitudeType PrevLongitude;

		private LatitudeType[] PrevLatitudes;
		private LongitudeType[] PrevLongitudes;

		private EventHandler ParceHandler;

		/// <summary>
		/// Current GPS position fixed or not
		/// </summary>
		public GPSQualityType GPSQuality
		{
			get
			{
				return fGPSQuality;
			}
			set
			{
				fGPSQuality = value;
			}
		}

		/// <summary>
		/// Tracing the input stream
		/// </summary>
		public bool Tracing
		{
			get
			{
				return fTracing;
			}
			set
			{
				fTracing = value;
				if (fTracing)
				{
					// CreateText truncates any earlier log; a writer still open from an earlier
					// call is closed first.
					if (writer != null) writer.Close();
					writer = File.CreateText(GetTrcFileName());
				}
				else
				{
					if (writer != null)
					{
						writer.Close();
						writer = null;
					}
				}
			}
		}

		private void SaveTraceIfNeed(string s)
		{
			if (fTracing)
			{
				if (writer != null)
				{
					writer.WriteLine(s);
				}
			}
		}


		/// <summary>
		/// Quality of current signal, count of active satellites.
		/// </summary>
		public int CountActiveSatellites = 0; 

		/// <summary>
		/// Quality of current signal, Horisontal position dilution 
		/// </summary>
		public double HDOP = 0;

		/// <summary>
		/// Current time in UTC
		/// </summary>
		public string sUTCTime = "";

		/// <summary>
		/// GPS-meter is running
		/// </summary>
		public bool IsActive = false;

		/// <summary>
		/// GPS data format
		/// </summary>
		public DataFormatType DataFormat = DataFormatType.GPSDataFormat;

		/// <summary>
		/// Caches most recent GGA data
		/// </summary>
		public string GGA = "";

		/// <summary>
		/// Caches most recent VTG data
		/// </summary>
		public string VTG = "";

		/// <summary>
		/// Caches most recent RMC data
		/// </summary>
		public string RMC = "";

		/// <summary>
		/// Index for Buffer 
		/// </summary>
		public int CurrentIndex = 0;

		/// <summary>
		/// Доступ к GPS-системе без драйвера (реализация в Framework 3.5)
		/// </summary>
		public GPSApiAccess.Gps GPSApi = null;

		/// <summary>
		/// GPSidentifier Driver Access Function GpsDeviceState class
		/// </summary>
		private GPSApiAccess.GpsDeviceState device = null;

		/// <summary>
		/// GPSidentifier Driver Access Function GpsPosition class
		/// </summary>
		private GPSApiAccess.GpsPosition position = null;

		/// <summary>
		/// Port name for text description of ComPort device
		/// </summary>
		public string PortName = "";

		/// <summary>
		/// Input data buffer
		/// </summary>
		private byte[] inputData = new byte[1];

		/// <summary>
		/// nmea sentence
		/// </summary>
		private string s = string.Empty;

		/// <summary>
		/// In the buffer received information GGA
		/// </summary>
		private bool haveGGA = false;

		/// <summary>
		/// In the buffer received information VTG
		/// </summary>
		private bool haveVTG = false;

		/// <summary>
		/// Calculation of the average true coordinates
		/// </summary>
		public bool AverageCoords = false;

		/// <summary>
		/// Calculation of the average true direction of motion
		/// </summary>
		public bool AverageDirection = false;

		/// <summary>
		/// True direction of motion by GPS-data
		/// </summary>
		public bool HardwareDirection = true;

		/// <summary>
		/// True direction of motion calculated from the coordinates
		/// </summary>
		public bool SoftwareDirection = false;

		/// <summary>
		/// Flag trace
		/// </summary>
		private bool fTracing = false;

		/// <summary>
		/// GPS Data Received
		/// </summary>
		public bool HaveGPSData = false;


		/// <summary>
		/// Размер буфера направлений
		/// </summary>
		private int DirectionTypeArraySize = 6;

		/// <summary>
		/// Время предыд положения
		/// </summary>
		private string PrevsUTCTime = "";

		/// <summary>
		/// Размер буфера координат
		/// </summary>
		private int CoordTypeArraySize = 6;

		/// <summary>
		/// Усреднение предыдущего положения
		/// </summary>
		public bool AveragePrev = true;

		/// <summary>
		/// Размер буфера предыдущих координат
		/// </summary>
		private int PrevCoordTypeArraySize = 6;

		public System.Windows.Forms.Label TraceLabel;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="AOwnerForm">Форма</param>
		public ECGPSClass(Form AOwnerForm)
		{
			OwnerForm = AOwnerForm;

			// Create data stores
			HaveGPSData = false;
			Latitude = new LatitudeType();
			Longitude = new LongitudeType();
			Direction = new DirectionType();

			inputData = new byte[1];
			s = string.Empty;

			LastReceivedData = DateTime.Now;

			Directions = new DirectionType[DirectionTypeArraySize];
			Latitudes = new LatitudeType[CoordTypeArraySize];
			Longitudes = new LongitudeType[CoordTypeArraySize];

			PrevLatitudes = new LatitudeType[PrevCoordTypeArraySize];
			PrevLongitudes = new LongitudeType[PrevCoordTypeArraySize];

			ALatitude = new LatitudeType();
			ALongitude = new LongitudeType();
			ADirection = new DirectionType();
			PrevLatitude = new LatitudeType();
			PrevLongitude = new LongitudeType();

			ParceHandler = new EventHandler(parseNmeaSentenceEventHandler);
		}


		/// <summary>
		/// Clear buffers direction and coordinates
		/// </summary>
		public void ClearBuffers()
		{
			Directions = new DirectionType[DirectionTypeArraySize];
			Latitudes = new LatitudeType[CoordTypeArraySize];
			Longitudes = new LongitudeType[CoordTypeArraySize];

			PrevLatitudes = new LatitudeType[PrevCoordTypeArraySize];
			PrevLongitudes = new LongitudeType[PrevCoordTypeArraySize];
		}

		/// <summary>
		/// Create port object
		/// </summary>
		public void CreatePort(string APortName, int AAccessType)
		{
			AccessType = AAccessType;
			PortName = APortName;
			// Previous port objects are dropped without stopping them; call ClosePort first to
			// release the device.
			if (GPSPort != null)
			{
				GPSPort = null;
			}
			if (GPSApi != null)
			{
				GPSApi = null;
			}
			if (AccessType == 0)
			{
				// The serial receiver is fixed at 9600 baud.
				GPSPort = new OpenNETCF.IO.Serial.GPS.GPS();
				GPSPort.BaudRate = OpenNETCF.IO.Serial.BaudRates.CBR_9600;
				GPSPort.ComPort = PortName;
				GPSPort.GpsSentence += new OpenNETCF.IO.Serial.GPS.GPS.GpsSentenceEventHandler(gps_GpsSentence);
				GPSPort.GpsCommState += new OpenNETCF.IO.Serial.GPS.GPS.GpsCommStateEventHandler(gps_GpsCommState);
			}
			else
			{
				if (AccessType == 1)
				{
					GPSApi = new GPSApiAccess.Gps();
					updateDataHandler = new EventHandler(UpdateData);
					GPSApi.DeviceStateChanged += new GPSApiAccess.DeviceStateChangedEventHandler(gps_DeviceStateChanged);
					GPSApi.LocationChanged += new GPSApiAccess.LocationChangedEventHandler(gps_LocationChanged);
				}
			}
		}

		/// <summary>
		/// Open port if needed
		/// </summary>
		public bool OpenPort()
		{
			bool result = false;
			IsActive = false;
			try
			{
				if (AccessType == 0)
				{
					// Start runs asynchronously; the two-second wait gives the port time to leave
					// the Stopped state before it is checked.
					GPSPort.Start();
					System.Threading.Thread.Sleep(2000);
					result = GPSPort.State != OpenNETCF.IO.Serial.GPS.States.Stopped;
				}
				else
				{
					if (AccessType == 1)
					{
						// A still-open driver handle is closed first so Open starts from a known
						// state.
						if (GPSApi.Opened)
						{
							GPSApi.Close();
						}
						GPSApi.Open();
						System.Threading.Thread.Sleep(2000);
						result = GPSApi.Opened;
					}
				}
				IsActive = result;
			}
			catch (Exception ex)
			{
				// The error is shown to the user and then rethrown, so callers still see the
				// exception.
				MessageBox.Show(PortName + " Error: " + ex.Message);
				throw;
			}
			return result;
		}

		/// <summary>
		/// Close port if needed
		/// </summary>
		public void ClosePort()
		{
			IsActive = false;
			if (GPSPort != null)
			{
				GPSPort.Stop();
			}
			if (GPSApi != null)
			{
				if (GPSApi.Opened)
				{
					GPSApi.Close();
				}
			}
		}

		/// <summary>
		/// Callback if new GPS data are received
		/// </summary>
		private void gps_GpsSentence(object sender, OpenNETCF.IO.Serial.GPS.GpsSentenceEventArgs e)
		{
			nmeaSentence = e.Sentence;
			// Sentences arrive on the port's thread; Invoke runs the parse on the form's UI thread
			// so fields read by the UI are updated there. The shared nmeaSentence field carries
			// the text across.
			OwnerForm.Invoke(ParceHandler);
		}

		private void gps_GpsCommState(object sender, OpenNETCF.IO.Serial.GPS.GpsCommStateEventArgs e) { }

		/// <summary>
		/// Разобрать NMEA-строку async
		/// </summary>
		/// <param name="s"></param>
		private void parseNmeaSentence(string s)
		{
			nmeaSentence = s;
			OwnerForm.Invoke(ParceHandler);
		}

		private void parseNmeaSentenceEventHandler(object sender, EventArgs e)
		{
			ParseSentence(nmeaSentence);
			nmeaSentence = string.Empty;
		}

		/// <summary>
		/// Разобрать NMEA-строку
		/// </summary>
		public void ParseSentence(string nmeaSentence)
		{
			// Если системы GPS работает, но данных еще не пришло, то значит все в порядке
			if (!IsActive)
			{
				IsActive = true;
			}
			// Найдем начало
			while (nmeaSentence.Length > 0 && nmeaSentence[0] != '$')
				nmeaSentence = nmeaSentence.Substring(1);

			// At least "$" plus a two-letter talker, a three-letter type and the comma after it
			// are needed before Substring(2, 3) and Substring(6) can run.
			if (nmeaSentence.Length < 7) return;
			if (nmeaSentence[0] != '$') return;
			string s1 = nmeaSentence.Substring(1);

			// The checksum is verified only when a '*' is present; sentences without one are
			// accepted unchecked.
			int index = s1.IndexOf('*');
			if (index >= 0)
				if (!checksum(s1.Substring(0, index), s1.Substring(index + 1))) return;

			// The talker prefix must match the selected data format; for example "GL" sentences
			// are dropped while GPSDataFormat is set.
			if (DataFormat == DataFormatType.GPSDataFormat && s1.Substring(0, 2) != "GP" ||
							DataFormat == DataFormatType.GlonasDataFormat && s1.Substring(0, 2) != "GL")
			{
				return;
			}
			// Признак того, что хоть какие-то данные начали приходить
			if (!HaveGPSData) HaveGPSData = true;

			string sentenceType = s1.Substring(2, 3);
			// Skips the talker, type and following comma, so fields[0] is the first data field
			// after the type.
			string data = s1.Substring(6);
			string[] fields = data.Split(',');

			SaveTraceIfNeed(s1);

			switch (sentenceType)
			{
				case "GGA":
					// Essential fix data which provide 3D location and accuracy
					GGA = s1;
					ParseGGA(fields);
					haveGGA = true;
					break;

				case "GLL":
					// Geographic position, Latitude and Longitude
					ParceGLL(fields);
					break;

				case "GSA":
					// Overall Satellite data
					ParceGSA(fields);
					break;

				case "GSV":
					// Detailed Satellite data
					ParceGSV(fields);
					break;

				case "VTG":
					// Vector track an Speed over the Ground - предпочтение VTG по сравнению с RMC, так как в него входит поле скорости
					if (HardwareDirection)
					{
						VTG = s1;
						ParceVTG(fields);
					}
					// Set even when HardwareDirection is off, so RMC then also stops supplying the
					// heading.
					haveVTG = true;
					break;

				case "RMC":
					// рекомендованный минимум: предназначен для Time, date, position
					if (!haveGGA || !haveVTG)
					{
						RMC = s1;
						ParceRMC(fields);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// XOR of every character between '$' and '*', compared as two uppercase hex digits; a
		/// lowercase checksum in the sentence would not match.
		/// </summary>
		private bool checksum(string s, string checksum)
		{
			int cs = 0;
			for (int i = 0; i < s.Length; i++)
				cs = cs ^ s[i];

			// Example: "GPGGA" XORs to a single byte that is formatted as, for instance, "4A".
			return checksum == String.Format("{0:X2}", cs);
		}

		/// <summary>
		/// Fields follow the wind sentence layout: angle, reference, speed, units, status; only
		/// status 'A' raises the event. Decimals are parsed with '.' regardless of device culture.
		/// </summary>
		private void mwv(string[] fields)
		{
			if (fields[4][0] != 'A') return; // Invalid data received

			NumberFormatInfo nf = new NumberFormatInfo();
			nf.CurrencyDecimalSeparator = ".";
			nf.NumberDecimalSeparator = ".";

			decimal ang = Convert.ToDecimal(fields[0], nf);
			bool relative = fields[1][0] == 'R';
			decimal sp = Convert.ToDecimal(fields[2], nf);
			string un = fields[3];

			OnMwv(new MwvEventArgs(ang, relative, sp, un));
		}

		/// <summary>
		/// Когда получили сообщение, то оно засползает сюда
		/// </summary>
		public event MwvEventHandler Mwv;

		/// <summary>
		/// Сгерация события
		/// </summary>
		/// <param name="e">Параметры</param>
		protected virtual void OnMwv(MwvEventArgs e) 
		{
			if (Mwv != null) Mwv(this, e);
		}

		/// <summary>
		/// Parse each field of the nmeaSentence string. 
		/// Example sentence: "$GPGGA,182801.759,3149.9243,N,11706.2366,E,1,03,7.1,9.3,M,-23.0,M,,0000*60"
		/// </summary>
		/// <param name="fields"></param>
		public bool ParseGGA(string[] fields)
		{
			bool IsOk = true;
			sUTCTime = fields[0];
			// Jump on empty InjNav GPS sentence
			switch (fields[5])
			{
				case "":
					GPSQuality = GPSQualityType.PositionNotFixed;
					break;

				case "0":
					GPSQuality = GPSQualityType.PositionNotFixed;
					break;

				case "1":
					GPSQuality = GPSQualityType.GPSModePositionFixed;
					break;

				case "2":
					GPSQuality = GPSQualityType.DGPSModePositionFixed;
					break;

				case "3":
					GPSQuality = GPSQualityType.PPSModePositionFixed;
					break;
			}
			// Если позиция не зафиксирована, то данных о местоположении нет.
			if (GPSQuality == GPSQualityType.PositionNotFixed)
			{
				HDOP = 0;
				CountActiveSatellites = 0;
				return IsOk;
			}
			ALatitude.Value.ConvertFromString(fields[1]);
			if (fields[2] == "N")
				ALatitude.Indikator = LatitudeIndikatorType.North;
			else
				ALatitude.Indikator = LatitudeIndikatorType.South;
			if (AverageCoords)
			{
				IsOk = AddLatitude(ALatitude);
			}
			else
			{
				Latitude.Assign(ALatitude);
			}
			ALongitude.Value.ConvertFromString(fields[3]);
			if (fields[4] == "E")
				ALongitude.Indikator = LongitudeIndikatorType.East;
			else
				ALongitude.Indikator = LongitudeIndikatorType.West;
			// When averaging latitude reports failure, longitude is not updated either, keeping
			// the pair consistent.
			if (IsOk)
				if (AverageCoords)
				{
					IsOk = AddLongitude(ALongitude);
				}
				else
				{
					Longitude.Assign(ALongitude);
				}

			if (AverageCoords)
			{
				SaveTraceIfNeed("avg coord " + Latitude.ToString() + ' ' + Longitude.ToString());
			}

			if (fields[6] == "")
			{
				CountActiveSatellites = 0;
			}
			else
			{
				CountActiveSatellites = Convert.ToInt32(fields[6]);
			}
			if (fields[7] == "")
			{
				HDOP = 0;
			}
			else
			{
				NumberFormatInfo nf = new NumberFormatInfo();
				nf.CurrencyDecimalSeparator = ".";
				nf.NumberDecimalSeparator = ".";
				HDOP = Convert.ToDouble(fields[7], nf);
			}
			// The software heading is derived after both coordinates have been updated from this
			// sentence.
			if (SoftwareDirection)
			{
				RecalcDirection();
			}
			return IsOk;
		}

		/// <summary>
		/// Добавление новой широты в буфер и вычисление ее среднего
		/// </summary>
		/// <param name="ALatitude">Добавляемая широта</param>
		/// <returns>Признак успешности</returns>
		private bool AddLatitude(LatitudeType ALatitude)
		{
			bool IsOk = true;
			double[] delta = new double[CoordTypeArraySize];
			if (Latitudes[0] == null)
			{
				for (int i = 0; i < CoordTypeArraySize; i++)
				{
					Latitudes[i] = new LatitudeType();
					Latitudes[i].Assign(ALatitude);
				}
			}
			else
			{
				// While no fix is held, every slot is overwritten with the new value instead of
				// shifting, so stale positions do not pull the average.
				for (int i = CoordTypeArraySize - 1; i > 0; i--)
				{
					if (GPSQuality == GPSQualityType.PositionNotFixed)
					{
						Latitudes[i].Assign(ALatitude);
					}
					else
					{
						Latitudes[i].Assign(Latitudes[i - 1]);
					}
				}
				Latitudes[0].Assign(ALatitude);
			}
			for (int i = 0; i < CoordTypeArraySize; i++)
			{
				// Entries on the opposite hemisphere are negated so deltas are signed across the
				// equator; AddLatitudeDelta then flips the hemisphere when the sum falls below
				// zero.
				if (Latitudes[i].Indikator == Latitudes[0].Indikator)
				{
					delta[i] = Latitudes[i].Value.DegreeCoord() - Latitudes[0].Value.DegreeCoord();
				}
				else
				{
					delta[i] = Latitudes[i].Value.DegreeCoord() * (-1) - Latitudes[0].Value.DegreeCoord();
				}
			}
			double avg = GetAVG(delta, CoordTypeArraySize);
			Latitude.Assign(AddLatitudeDelta(ALatitude, avg));
			return IsOk;
		}


		/// <summary>
		/// Mutates and returns the passed object itself; callers receive the same instance that was
		/// passed in.
		/// </summary>
		private LatitudeType AddLatitudeDelta(LatitudeType ALatitude, double ADelta)
		{
			double d = ALatitude.Value.DegreeCoord();
			d += ADelta;
			// A negative result means the averaged point crossed the equator, so the hemisphere
			// flips and the magnitude is kept: N 0.1 with delta -0.3 becomes S 0.2.
			if (d < 0)
			{
				if (ALatitude.Indikator == LatitudeIndikatorType.North)
				{
					ALatitude.Indikator = LatitudeIndikatorType.South;
				}
				else
				{
					ALatitude.Indikator = LatitudeIndikatorType.North;

				}
				d = Math.Abs(d);
			}

			ALatitude.Value.ConvertFromDouble(d);
			return ALatitude;
		}

		/// <summary>
		/// Добавление новой долготы в буфер и вычисление ее среднего
		/// </summary>
		/// <param name="ALongitude">Добавляемая долгота</param>
		/// <returns>Признак успешности</returns>
		private bool AddLongitude(LongitudeType ALongitude)
		{
			bool IsOk = true;
			double[] delta = new double[CoordTypeArraySize];
			if (Longitudes[0] == null)
			{
				for (int i = 0; i < CoordTypeArraySize; i++)
				{
					Longitudes[i] = new LongitudeType();
					Longitudes[i].Assign(ALongitude);
				}
			}
			else
			{
				for (int i = CoordTypeArraySize - 1; i > 0; i--)
				{
					if (GPSQuality == GPSQualityType.PositionNotFixed)
					{
						Longitudes[i].Assign(ALongitude);
					}
					else
					{
						Longitudes[i].Assign(Longitudes[i-1]);
					}
				}
				Longitudes[0].Assign(ALongitude);
			}
			for (int i = 0; i < CoordTypeArraySize; i++)
			{
				if (Longitudes[i].Indikator == Longitudes[0].Indikator)
				{
					delta[i] = Longitudes[i].Value.DegreeCoord() - Longitudes[0].Value.DegreeCoord();
				}
				else
				{
					delta[i] = Longitudes[i].Value.DegreeCoord()*(-1) - Longitudes[0].Value.DegreeCoord();
				}
			}
			Longitude.Assign(AddLongitudeDelta(ALongitude, GetAVG(delta, CoordTypeArraySize)));
			return IsOk;
		}

		/// <summary>
		/// Добавить дельту к текущему положению 
		/// </summary>
		/// <param name="ALongitude">Текущее положение</param>
		/// <param name="ADelta">Дельта</param>
		/// <returns>Полное положение</returns>
		private LongitudeType AddLongitudeDelta(LongitudeType ALongitude, double ADelta)
		{
			double d = ALongitude.Value.DegreeCoord();
			d += (ADelta);

			// Same crossing rule as for latitude, applied at the prime meridian: E 0.1 with delta
			// -0.3 becomes W 0.2.
			if (d < 0)
			{
				if (ALongitude.Indikator == LongitudeIndikatorType.East)
				{
					ALongitude.Indikator = LongitudeIndikatorType.West;
				}
				else
				{
					ALongitude.Indikator = LongitudeIndikatorType.East;

				}
				d = Math.Abs(d);
			}

			ALongitude.Value.ConvertFromDouble(d);
			return ALongitude;
		}

		/// <summary>
		/// Заглушка
		/// </summary>
		public bool ParceGLL(string[] fields)
		{
			bool IsOk = true;
			return IsOk;
		}

		/// <summary>
		/// Заглушка
		/// </summary>
		public bool ParceGSA(string[] fields)
		{
			bool IsOk = true;
			return IsOk;
		}

		/// <summary>
		/// Заглушка
		/// </summary>
		public bool ParceGSV(string[] fields)
		{
			bool IsOk = true;
			return IsOk;
		}

		/// <summary>
		/// Излечь из телеграммы VTG значение GPS-направления
		/// </summary>
		/// <param name="fields">Телеграмма VTG</param>
		/// <returns>Признак успешности</returns>
		public bool ParceVTG(string[] fields)
		{
			bool IsOk = true;
			NumberFormatInfo NumberFormatInfoAnsi = new NumberFormatInfo();
			NumberFormatInfoAnsi.CurrencyDecimalSeparator = ".";
			NumberFormatInfoAnsi.NumberDecimalSeparator = ".";
			// An empty or zero course is treated as no heading, so the previous direction is kept
			// while stationary.
			if ((fields[0] == "")||(fields[0] == "0")) 
			{
				return IsOk;
			}
			ADirection.Value = Convert.ToDouble(fields[0], NumberFormatInfoAnsi);
			// Field 6 of VTG is speed in km/h, matching the RMC path which converts knots by
			// 1.852.
			if (fields[6] == "")
			{
				ADirection.Speed = 0;
			}
			else
			{
				ADirection.Speed = Convert.ToDouble(fields[6], NumberFormatInfoAnsi);
			}
			if (AverageDirection)
			{
				IsOk = AddDirection(ADirection);
			}
			else
			{
				Direction.Assign(ADirection);
			}
			return IsOk;
		}

		/// <summary>
		/// Добавить направление
		/// </summary>
		/// <param name="ADirection">Новое значение направления</param>
		/// <returns>Признак успешности</returns>
		private bool AddDirection(DirectionType ADirection)
		{
			bool IsOk = false;
			double[] delta = new double[DirectionTypeArraySize];
			// A null first slot means the buffer is new or was cleared; every slot is filled with
			// the first reading so the average starts at that value instead of mixing in zeros.
			if (Directions[0] == null)
			{
				for (int i = 0; i < DirectionTypeArraySize; i++)
				{
					Directions[i] = new DirectionType();
					Directions[i].Assign(ADirection);
				}
			}
			else
			{
				// Shifts the ring from the end so each slot receives the value of its predecessor
				// before that predecessor is overwritten; slot 0 always holds the newest reading.
				for (int i = DirectionTypeArraySize - 1; i > 0; i--)
				{
					Directions[i].Assign(Directions[i - 1]);
				}
				Directions[0].Assign(ADirection);
			}
			for (int i = 0; i < DirectionTypeArraySize; i++)
			{
				// Deltas are taken relative to the newest heading and wrapped into -180..180, so
				// headings across north average correctly: 350 and 10 give a delta of 20, not
				// -340.
				delta[i] = Directions[i].Value - Directions[0].Value;

				if (Math.Abs(delta[i]) > 180)
				{
					if (delta[i] > 0)
					{
						delta[i] = delta[i] - 360;
					}
					else
					{
						delta[i] = 360 + delta[i];
					}
				}
			}
			// The newest heading plus the trimmed mean delta can leave 0..360, so it is wrapped
			// back once; 355 + 10 becomes 5.
			Direction.Value = ADirection.Value + GetAVG(delta, DirectionTypeArraySize);
			if (Direction.Value < 0)
			{
				Direction.Value = 360 + Direction.Value;
			}
			else
				if (Direction.Value > 360)
				{
					Direction.Value = Direction.Value - 360;
				}

			for (int i = 0; i < DirectionTypeArraySize; i++)
			{
				delta[i] = Directions[i].Speed - Directions[0].Speed;
			}
			Direction.Speed = ADirection.Speed + GetAVG(delta, DirectionTypeArraySize);
			IsOk = true;

			return IsOk;
		}


		/// <summary>
		/// Trimmed mean of the deltas: removes the deltasize/3 largest absolute values by zeroing
		/// them, then divides the remaining sum by deltasize - trimmed. With 6 entries, trimmed = 2:
		/// deltas {0, 0.1, -0.2, 3, 0.1, -5} lose -5 and 3, leaving 0.0 / 4 = 0. Modifies the
		/// caller's array in place.
		/// </summary>
		private double GetAVG(double[] delta, int deltasize)
		{
			double result = 0;
			string s = "";
			double max = 0;
			int trimmed = deltasize / 3;
			for (int j = trimmed; j > 0; j--)
			{
				max = 0;
				for (int i = 0; i < deltasize; i++)
				{
					if (max < Math.Abs(delta[i]))
					{
						max = Math.Abs(delta[i]);
					}
				}
				for (int i = 0; i < deltasize; i++)
				{
					// Only the first element reaching the maximum is zeroed per pass, so duplicate
					// extremes are removed one pass at a time.
					if (max <= Math.Abs(delta[i]))
					{
						delta[i] = 0;
						break;
					}
				}
			}
			for (int i = 0; i < deltasize; i++)
			{
				result += delta[i];
				s = s + ' ' + delta[i].ToString();
			}
			// Guards against division by zero when every entry was trimmed; with deltasize 0 both
			// sides are 0 and the result is 0.
			if (deltasize != trimmed)
			{
				result = result / (deltasize - trimmed);
			}
			else
			{
				result = 0;
			}
			s = "AvgSize " + deltasize.ToString() + s + " avg " + result.ToString();
			SaveTraceIfNeed(s);
			return result;
		}

		public bool ParceRMC(string[] fields)
		{
			// По возможности смотрим VTG, так как и там и там направление - разные
			bool IsOk = true;
			NumberFormatInfo NumberFormatInfoAnsi = new NumberFormatInfo();
			NumberFormatInfoAnsi.CurrencyDecimalSeparator = ".";
			NumberFormatInfoAnsi.NumberDecimalSeparator = ".";

			sUTCTime = fields[0];

			// Position from RMC is written straight to Latitude and Longitude without averaging,
			// and only while no GGA has been seen.
			if (!haveGGA)
			{
				// Положительный статус A - и данные точные, иначе данных о местоположении нет
				if (fields[1] == "A") GPSQuality = GPSQualityType.GPSModePositionFixed;
				else
				{
					GPSQuality = GPSQualityType.PositionNotFixed;
					return IsOk;
				}

				Latitude.Value.ConvertFromString(fields[2]);

				if (fields[3] == "N")
				{
					Latitude.Indikator = LatitudeIndikatorType.North;
				}
				else
				{
					Latitude.Indikator = LatitudeIndikatorType.South;
				}

				Longitude.Value.ConvertFromString(fields[4]);

				if (fields[5] == "E")
				{
					Longitude.Indikator = LongitudeIndikatorType.East;
				}
				else
				{
					Longitude.Indikator = LongitudeIndikatorType.West;
				}
				SaveTraceIfNeed("RMC " + Latitude.ToString() + ' ' + Longitude.ToString());
				if (SoftwareDirection)
				{
					RecalcDirection();
				}
			}
			if (!haveVTG && HardwareDirection)
			{
				if ((fields[7] == "") || (fields[7] == "0"))
				{
					return IsOk;
				}
				ADirection.Value = Convert.ToDouble(fields[7], NumberFormatInfoAnsi);
				if (fields[6] == "")
				{
					ADirection.Speed = 0;
				}
				else
				{
					// RMC speed is in knots; multiplying by 1.852 gives km/h, so 10 knots becomes
					// 18.52.
					ADirection.Speed = (Convert.ToDouble(fields[6], NumberFormatInfoAnsi)) * 1.852;
				}
				if (AverageDirection)
				{
					SaveTraceIfNeed("ADirection " + ADirection.ToString());
					IsOk = AddDirection(ADirection);
				}
				else
				{
					Direction.Assign(ADirection);
				}
				SaveTraceIfNeed("RMC " + Direction.ToString());
			}
			return IsOk;
		}

		/// <summary>
		/// Пересчитываем направление по предыдущему сообщению и текущему
		/// </summary>
		private void RecalcDirection()
		{
			PrevsUTCTime = sUTCTime;
			// Before the first fix there is no previous point; the fix only starts the first segment.
			if (PrevLatitude.Value.DegreeCoord() == 0 && PrevLongitude.Value.DegreeCoord() == 0)
			{
				PrevLatitude.Assign(Latitude);
				PrevLongitude.Assign(Longitude);
				return;
			}
			// Positions within 1e-7 degrees of the previous one give no usable bearing, so the
			// direction is left unchanged.
			if ((Math.Abs(PrevLatitude.Value.DegreeCoord() - Latitude.Value.DegreeCoord()) < 0.0000001) && (Math.Abs(PrevLongitude.Value.DegreeCoord() - Longitude.Value.DegreeCoord()) < 0.0000001))
			{
				return;
			}
			DirectionType ADirectionType = new DirectionType();

			// When averaging, PrevLatitude and PrevLongitude are replaced by the smoothed previous
			// point before the azimuth is taken.
			if (AveragePrev)
			{
				AddPrevLatitude(PrevLatitude);
				AddPrevLongitude(PrevLongitude);
			}

			ADirectionType.Value = AsimuthBetweenPoints(PrevLatitude, PrevLongitude, Latitude, Longitude);
			if (ADirectionType.Value < 0)
			{
				ADirectionType.Value = 360 + ADirectionType.Value;
			}
			else
				if (ADirectionType.Value > 360)
				{
					ADirectionType.Value = ADirectionType.Value - 360;
				}
			SaveTraceIfNeed("From " + PrevLatitude.ToString() + " " + PrevLongitude.ToString() + " To " + Latitude.ToString() + " " + Longitude.ToString());
			ADirectionType.Speed = 0;
			// The current point becomes the start of the next segment only after the azimuth is
			// computed from the old one.
			PrevLatitude.Assign(Latitude);
			PrevLongitude.Assign(Longitude);
			if (AverageDirection)
			{
				SaveTraceIfNeed("Soft ADirection " + ADirectionType.ToString());
				AddDirection(ADirectionType);
			}
			else
			{
				Direction.Assign(ADirectionType);
			}
			SaveTraceIfNeed("Soft " + Direction.ToString());
		}

		/// <summary>
		/// Добавление предыдущей широты в буфер и вычисление ее среднего
		/// </summary>
		/// <param name="ALatitude">Предыдущая широта</param>
		/// <returns>Признак успешности</returns>
		private bool AddPrevLatitude(LatitudeType ALatitude)
		{
			bool IsOk = true;
			double[] delta = new double[PrevCoordTypeArraySize];

			if (PrevLatitudes[0] == null)
			{
				for (int i = 0; i < PrevCoordTypeArraySize; i++)
				{
					PrevLatitudes[i] = new LatitudeType();
					PrevLatitudes[i].Assign(ALatitude);
				}
			}
			else
			{
				for (int i = PrevCoordTypeArraySize - 1; i > 0; i--)
				{
					if (GPSQuality == GPSQualityType.PositionNotFixed)
					{
						PrevLatitudes[i].Assign(ALatitude);
					}
					else
					{
						PrevLatitudes[i].Assign(PrevLatitudes[i - 1]);
					}
				}
				PrevLatitudes[0].Assign(ALatitude);
			}
			for (int i = 0; i < PrevCoordTypeArraySize; i++)
			{
				if (PrevLatitudes[i].Indikator == PrevLatitudes[0].Indikator)
				{
					delta[i] = PrevLatitudes[i].Value.DegreeCoord() - PrevLatitudes[0].Value.DegreeCoord();
				}
				else
				{
					delta[i] = PrevLatitudes[i].Value.DegreeCoord() * (-1) - PrevLatitudes[0].Value.DegreeCoord();
				}
			}
			double avg = GetAVG(delta, PrevCoordTypeArraySize);
			PrevLatitude.Assign(AddLatitudeDelta(ALatitude, avg));
			return IsOk;
		}

		/// <summary>
		/// Добавление предыдущей долготы в буфер и вычисление ее среднего
		/// </summary>
		/// <param name="ALongitude">Предыдущая долгота</param>
		/// <returns>Признак успешности</returns>
		private bool AddPrevLongitude(LongitudeType ALongitude)
		{
			bool IsOk = true;
			double[] delta = new double[PrevCoordTypeArraySize];

			if (PrevLongitudes[0] == null)
			{
				for (int i = 0; i < PrevCoordTypeArraySize; i++)
				{
					PrevLongitudes[i] = new LongitudeType();
					PrevLongitudes[i].Assign(ALongitude);
				}
			}
			else
			{
				for (int i = PrevCoordTypeArraySize - 1; i > 0; i--)
				{
					if (GPSQuality == GPSQualityType.PositionNotFixed)
					{
						PrevLongitudes[i].Assign(ALongitude);
					}
					else
					{
						PrevLongitudes[i].Assign(PrevLongitudes[i - 1]);
					}
				}
				PrevLongitudes[0].Assign(ALongitude);
			}
			for (int i = 0; i < PrevCoordTypeArraySize; i++)
			{
				if (PrevLongitudes[i].Indikator == PrevLongitudes[0].Indikator)
				{
					delta[i] = PrevLongitudes[i].Value.DegreeCoord() - PrevLongitudes[0].Value.DegreeCoord();
				}
				else
				{
					delta[i] = PrevLongitudes[i].Value.DegreeCoord() * (-1) - PrevLongitudes[0].Value.DegreeCoord();
				}
			}
			double avg = GetAVG(delta, PrevCoordTypeArraySize);
			PrevLongitude.Assign(AddLongitudeDelta(ALongitude, avg));
			return IsOk;
		}

		//=============================================================================
		// Functions for calculation
		public double DistanceBetweenPoints(LatitudeType Latitude1, LongitudeType Longitude1, LatitudeType Latitude2, LongitudeType Longitude2)
		{
			double Result = 0;
			double Latit1 = (Latitude1.Value.DegreeCoord()) * Math.PI / 180;
			if (Latitude1.Indikator == LatitudeIndikatorType.South)
			{
				Latit1 = Latit1 * (-1);
			}
			double Longit1 = (Longitude1.Value.DegreeCoord()) * Math.PI / 180;
			if (Longitude1.Indikator == LongitudeIndikatorType.West)
			{
				Longit1 = Longit1 * (-1);
			}
			double Latit2 = (Latitude2.Value.DegreeCoord()) * Math.PI / 180;
			if (Latitude2.Indikator == LatitudeIndikatorType.South)
			{
				Latit2 = Latit2 * (-1);
			}
			double Longit2 = (Longitude2.Value.DegreeCoord()) * Math.PI / 180;
			if (Longitude2.Indikator == LongitudeIndikatorType.West)
			{
				Longit2 = Longit2 * (-1);
			}
			double DLong = Longit2 - Longit1;
			// Spherical distance with an Earth radius of 6372795 m, rounded to whole metres. Atan2
			// keeps the quadrant, so distances over a quarter of the circumference stay right.
			Result = Convert.ToInt32(
				Math.Atan2(
					Math.Sqrt(
						Math.Pow(Math.Cos(Latit2) * Math.Sin(DLong), 2) +
						Math.Pow(Math.Cos(Latit1) * Math.Sin(Latit2) - Math.Sin(Latit1) * Math.Cos(Latit2) * Math.Cos(DLong), 2)),
					(Math.Sin(Latit1) * Math.Sin(Latit2) + Math.Cos(Latit1) * Math.Cos(Latit2) * Math.Cos(DLong))) * (6372795));
			return Result;
		}

		public double ConvertToRadians(double value, bool invert)
		{
			value = value * Math.PI / 180;
			if (invert)
			{
				value = value * (-1);
			}

			return value;
		}

		public double AsimuthBetweenPoints(LatitudeType Latitude1, LongitudeType Longitude1, LatitudeType Latitude2, LongitudeType Longitude2)
		{
			double Result = 0;
			double Latit1 = ConvertToRadians(
					(Latitude1.Value.DegreeCoord()),
					(Latitude1.Indikator != LatitudeIndikatorType.North));

			double Latit2 = ConvertToRadians(
					(Latitude2.Value.DegreeCoord()),
					(Latitude2.Indikator != LatitudeIndikatorType.North));

			double Longit1 = ConvertToRadians(
					(Longitude1.Value.DegreeCoord()),
					(Longitude1.Indikator != LongitudeIndikatorType.East));

			double Longit2 = ConvertToRadians(
					(Longitude2.Value.DegreeCoord()),
					(Longitude2.Indikator != LongitudeIndikatorType.East));

			double cos_b1 = Math.Cos(Latit1);
			double cos_b2 = Math.Cos(Latit2);

			double sin_b1 = Math.Sin(Latit1);
			double sin_b2 = Math.Sin(Latit2);

			double l = Longit2 - Longit1;

			double cos_l = Math.Cos(l);

			double sin_l = Math.Sin(l);

			double temp1 = cos_b1 * sin_b2 - sin_b1 * cos_b2 * cos_l;
			double temp2 = sin_l * cos_b2;

			double res1;
			// A zero denominator would divide by zero in the Atan argument; it is treated as an
			// angle of 0 before the quadrant correction.
			if (temp1 == 0)
			{
				res1 = 0;
			}
			else
			{
				res1 = Math.Atan((-1) * temp2 / temp1) * 180 / Math.PI;
			}
			// Atan only covers -90..90 degrees, so when the denominator is negative the result is
			// moved into the opposite half-plane by adding 180.
			if (temp1 < 0)
			{
				res1 = res1 + 180;
			}
			// Folds the raw angle into a fixed range before the radian normalisation below; the
			// result is then wrapped into [0, 2π) so the returned azimuth is always in [0, 360)
			// degrees.
			res1 = -1 * (res1 + 180) % 360 - 180;
			res1 = (res1) * Math.PI / 180;
			// 2PI = 6.283185307179586
			res1 = res1 - 6.283185307179586 * Math.Floor(res1 / (6.283185307179586));
			res1 = res1 * 180 / Math.PI;

			Result = res1;
			return Result;
		}

		/// <summary>
		/// Генерация имени файла для лога
		/// </summary>
		/// <returns>Имя файла</returns>
		private string GetTrcFileName()
		{
			// The log file sits next to the executable, with its extension replaced by "log";
			// enabling tracing recreates and truncates it.
			string result = System.Reflection.Assembly.GetExecutingAssembly().Location;
			result = Path.ChangeExtension(result, "log");
			return result;
		}

		/// <summary>
		/// Handle the location changed event by updating the current
		/// position.
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="args">
		/// A GPSApiAccess.LocationChangedEventArgs object describing 
		/// the event
		/// </param>
		protected void gps_LocationChanged(object sender, GPSApiAccess.LocationChangedEventArgs args)
		{
			position = args.Position;
			if (updateDataHandler != null)
			{
				// Driver events arrive off the UI thread; the update is marshalled to the form's
				// thread as in the serial path.
				OwnerForm.Invoke(updateDataHandler);
			}
		}

		/// <summary>
		/// Handle the device state changed event by updating the device
		/// state information.
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="args">
		/// A GPSApiAccess.DeviceStateChangedEventArgs object describing 
		/// the event
		/// </param>
		private void gps_DeviceStateChanged(object sender, GPSApiAccess.DeviceStateChangedEventArgs args)
		{
			device = args.DeviceState;
			if (updateDataHandler != null)
			{
				OwnerForm.Invoke(updateDataHandler);
			}
		}

		/// <summary>
		/// Обновить данные
		/// </summary>
		/// <param name="sender">Инициатор</param>
		/// <param name="args">Параметры</param>
		private void UpdateData(object sender, EventArgs args)
		{
			if (GPSApi.Opened)
			{
				if (device != null)
				{
				}

				if (position != null)
				{
					sUTCTime = position.Time.ToString();

					if (position.LatitudeValid && position.LongitudeValid)
					{
						GPSQuality = GPSQualityType.GPSModePositionFixed;
						HaveGPSData = true;
					}
					else
					{
						GPSQuality = GPSQualityType.PositionNotFixed;
					}
					// Если позиция не зафиксирована, то данных о местоположении нет.
					if (GPSQuality == GPSQualityType.PositionNotFixed)
					{
						HDOP = 0;
						CountActiveSatellites = 0;
						return;
					}

					if (position.HorizontalDilutionOfPrecisionValid)
					{
						HDOP = position.HorizontalDilutionOfPrecision;
					}

					if (position.LatitudeValid)
					{
						// The driver gives signed decimal degrees; the sign is split into the
						// hemisphere indicator and the magnitude stored.
						ALatitude.Value.ConvertFromDouble(Math.Abs(position.dblLatitude));
						if (position.dblLatitude < 0)
							ALatitude.Indikator = LatitudeIndikatorType.South;
						else
							ALatitude.Indikator = LatitudeIndikatorType.North;
						if (AverageCoords)
						{
							AddLatitude(ALatitude);
						}
						else
						{
							Latitude.Assign(ALatitude);
						}
					}

					if (position.LongitudeValid)
					{
						ALongitude.Value.ConvertFromDouble(Math.Abs(position.dblLongitude));
						if (position.dblLongitude < 0)
							ALongitude.Indikator = LongitudeIndikatorType.West;
						else
							ALongitude.Indikator = LongitudeIndikatorType.East;
						if (AverageCoords)
						{
							AddLongitude(ALongitude);
						}
						else
						{
							Longitude.Assign(ALongitude);
						}
					}

					// The satellite count is taken only when all three related validity flags are
					// set; otherwise it reads as 0.
					if (position.SatellitesInSolutionValid && position.SatellitesInViewValid && position.SatelliteCountValid)
					{
						CountActiveSatellites = position.SatelliteCount;
					}
					else
					{
						CountActiveSatellites = 0;
					}
					if (SoftwareDirection)
					{
						RecalcDirection();
					}
					else
					{
						if (position.HeadingValid)
						{
							// A heading of exactly 0 is treated as no heading, matching the serial
							// paths, so due north is never reported from the driver.
							if (position.Heading == 0)
							{
								return;
							}
							ADirection.Value = position.Heading;
							ADirection.Speed = position.Speed;
							if (AverageDirection)
							{
								AddDirection(ADirection);
							}
							else
							{
								Direction.Assign(ADirection);
							}
						}
					}
				}
				else
				{
					GPSQuality = GPSQualityType.PositionNotFixed;
					CountActiveSatellites = 0;
					HDOP = 0;
				}

			}
		}
	}
}
