using System;
using System.IO;
using System.Collections;
using System.Reflection;

namespace ECompasGPS
{
    /// <summary>
    /// стороны света в виде перечислимого типа
    /// </summary>
    public enum LatitudeIndikatorType
    {
        /// <summary>
        /// северная широта
        /// </summary>
        North = 1,
        /// <summary>
        /// южная широта
        /// </summary>
        South = -1
    }

    /// <summary>
    /// стороны света в виде перечислимого типа
    /// </summary>
    public enum LongitudeIndikatorType
    {
        /// <summary>
        /// восточная долгота
        /// </summary>
        East = 1,
        /// <summary>
        /// западная долгота
        /// </summary>
        West = -1
    }

    /// <summary>
    /// Моделирование географической координаты в формате Deg°Min'Sec"
    /// </summary>
    public class GeoCoordPart
    {
        /// <summary>
        /// Координата в градусах
        /// </summary>
        public int iDegree = 0;
        /// <summary>
        /// Координата в минутах
        /// </summary>
        public int iMinute = 0;
        /// <summary>
        /// Координата в долях минуты
        /// </summary>
        public double iPartMinute = 0.0;
        /// <summary>
        /// Возвращает значение координаты в градусах (в десятичных долях)
        /// </summary>
        /// <returns>Координата в градусах (в десятичных долях)</returns>
        public double DegreeCoord()
        {
            // The fraction is a share of a whole minute, so it is divided by 60 like the minutes.
            // Example: 55°45' with fraction 0.5 gives 55 + 45/60 + 0.5/60 = 55.7583 degrees.
            double result;

            result = iDegree + iMinute / 60.0 + iPartMinute / 60.0;

            return result;
        }

        /// <summary>
        /// <p>Преобразует координату из градусов (в десятичных долях) в градусы, минуты и доли минуты</p>
        /// </summary>
        /// <param name="d">Координата в градусах (в десятичных долях)</param>
        public void ConvertFromDouble(double d)
        {
            // Math.Floor rounds toward minus infinity, so a negative input gives a degree one
            // below its truncated value. Example: -1.5 gives iDegree -2 and iMinute 30.
            iDegree = Convert.ToInt32(Math.Floor(d));
            // The minutes are the whole part of the total minutes left after the degrees. Example:
            // 55.7583 gives 3345.5 - 3300 = 45.5, so iMinute is 45.
            iMinute = Convert.ToInt32(Math.Floor(d * 60.0 - iDegree * 60));
            // What is left after whole degrees and minutes is the fraction of a minute, always
            // from 0 up to 1. Example: 45.5 - 45 = 0.5.
            iPartMinute = d * 60.0 - iDegree * 60 - iMinute;
        }

        /// <summary>
        /// Преобразует строку вида DegMin.PartMinute в координату
        /// </summary>
        /// <param name="s">Координата в виде строки DegMin.PartMinute</param>
        public void ConvertFromString(string s)
        {
            string[] a;
            a = s.Split(new char[] { '.' });
            // The last two digits before the point are minutes and everything before them is
            // degrees. Example: "5545.1234" gives 55 degrees and 45 minutes. The text needs at
            // least two digits before the point and must contain a point; otherwise Substring or
            // a[1] throws.
            iDegree = Convert.ToInt32(a[0].Substring(0, a[0].Length - 2));
            iMinute = Convert.ToInt32(a[0].Substring(a[0].Length - 2, 2));

            // The digits after the point are parsed with a fixed '.' separator, so the result does
            // not depend on the device culture.
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.CurrencyDecimalSeparator = ".";

            nfi.NumberDecimalSeparator = ".";

            // Putting "0." in front turns the digits after the point into a fraction of a minute.
            // Example: "1234" gives 0.1234.
            iPartMinute = Convert.ToDouble("0." + a[1], nfi);
        }
        /// <summary>
        /// Преобразует координату в формат Deg°Min'Sec"
        /// </summary>
        /// <returns>Координата в формате Deg°Min'Sec"</returns>
        public override string ToString()
        {
            double iSec;

            // Seconds come from the fraction of a minute. Example: 0.5 of a minute gives 30.00
            // seconds, printed with two decimals in the current culture.
            iSec = 60 * iPartMinute;

            return Convert.ToString(iDegree) + "°" +
                        Convert.ToString(iMinute) + "΄" +
                        string.Format("{0:f2}", iSec) + "˝";
        }

        /// <summary>
        /// Записывает данные из предоставленного объекта в текущий
        /// </summary>
        /// <param name="ASource">Объект - источник данных</param>
        public void Assign(GeoCoordPart ASource)
        {
            iDegree = ASource.iDegree;
            iMinute = ASource.iMinute;
            iPartMinute = ASource.iPartMinute;
        }
    }

    /// <summary>
    /// Моделирование географической широты
    /// </summary>
    public class LatitudeType
    {
        /// <summary>
        /// Координата широты
        /// </summary>
        public GeoCoordPart Value;

        /// <summary>
        /// Признак северной/южной широты
        /// </summary>
        public LatitudeIndikatorType Indikator;

        public LatitudeType()
        {
            Value = new GeoCoordPart();
            Indikator = LatitudeIndikatorType.North;
        }

        /// <summary>
        /// Преобразует широту в формат N|SDeg°Min'Sec"
        /// </summary>
        /// <returns>Широта в формате N|SDeg°Min'Sec"</returns>
        public override string ToString()
        {
            string result;

            result = Value.ToString();
            switch (Indikator )
	        {
                case LatitudeIndikatorType.North:
                    result = "N" + result;
                    break;
                case LatitudeIndikatorType.South:
                    result = "S" + result;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Записывает в текущий объект данные из предоставленного объекта
        /// </summary>
        /// <param name="ASource">Объект - источник данных для записи</param>
        public void Assign(LatitudeType ASource)
        {
            Value.Assign(ASource.Value);
            Indikator = ASource.Indikator;
        }

        /// <summary>
        /// Загружает информацию о значении широты из файла
        /// </summary>
        /// <param name="reader">Файл с информацией о значении широты</param>
        public void LoadInfoFromFile(StreamReader reader)
        {
            string str;
            int IniFileVersion = 0;

            // Only a block whose first line is "ver=1.0" is read. Any other first line consumes
            // just that one line and keeps the current values.
            str = reader.ReadLine();
            // формат файла 1.0
            if (str == "ver=1.0")
            {
                IniFileVersion = 10;

                // Exactly four lines are read from the shared reader, so the caller's position
                // depends on this count. The keys are matched by name, so their order inside the
                // block does not matter.
                ParseString(IniFileVersion, reader.ReadLine());
                ParseString(IniFileVersion, reader.ReadLine());
                ParseString(IniFileVersion, reader.ReadLine());
                ParseString(IniFileVersion, reader.ReadLine());
            }
        }

        /// <summary>
        /// Сохраняет информацию о значении широты в файл
        /// </summary>
        /// <param name="writer">Файл для сохранения информации о значении широты</param>
        public void SaveInfoToFile(StreamWriter writer)
        {
            // This layout, a header and then four key lines, must stay in step with
            // LoadInfoFromFile, which reads exactly four lines after the header.
            writer.WriteLine("ver=1.0");
            writer.WriteLine("Degree=" + Convert.ToString(Value.iDegree));
            writer.WriteLine("Minute=" + Convert.ToString(Value.iMinute));
            writer.WriteLine("PartMinute=" + Convert.ToString(Value.iPartMinute));

            switch (Indikator)
            {
                case LatitudeIndikatorType.North:
                    writer.WriteLine("LatitudeType=N");
                    break;
                case LatitudeIndikatorType.South:
                    writer.WriteLine("LatitudeType=S");
                    break;
            }
        }

        private void ParseString(int IniFileVersion, string s)
        {
            string[] splitstr;

            // Lines without '=' fall through the switch unchanged. Only the text between the first
            // and second '=' is used as the value.
            splitstr = s.Split(new char[] { '=' });
            switch (splitstr[0])
            {
                // параметр для ver1.0
                case "Degree":
                    Value.iDegree = Convert.ToInt32(splitstr[1]);
                    break;
                // параметр для ver1.0
                case "Minute":
                    Value.iMinute = Convert.ToInt32(splitstr[1]);
                    break;
                // параметр для ver1.0
                case "PartMinute":
                    Value.iPartMinute = Convert.ToDouble(splitstr[1]);
                    break;
                // параметр для ver1.0
                case "LatitudeType":
                    // Any value other than "N" is taken as south.
                    if (splitstr[1] == "N")
                        Indikator = LatitudeIndikatorType.North;
                    else
                        Indikator = LatitudeIndikatorType.South;

                    break;
            }
        }

    }

    /// <summary>
    /// Моделирование географической долготы
    /// </summary>
    public class LongitudeType
    {
        /// <summary>
        /// Координата долготы
        /// </summary>
        public GeoCoordPart Value;

        /// <summary>
        /// Признак восточной/западной долготы
        /// </summary>
        public LongitudeIndikatorType Indikator;

        /// <summary>
        /// Конструктор
        /// </summary>
        public LongitudeType()
        {
            Value = new GeoCoordPart();
            Indikator = LongitudeIndikatorType.East;
        }

        /// <summary>
        /// Преобразует географическую долготу в формат E|WDeg°Min'Sec" 
        /// </summary>
        /// <returns>Долгота в формате E|WDeg°Min'Sec"</returns>
        public override string ToString()
        {
            string result;

            result = Value.ToString();
            switch (Indikator )
	        {
                case LongitudeIndikatorType.East:
                    result = "E" + result;
                    break;
                case LongitudeIndikatorType.West:
                    result = "W" + result;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Записывает в текущий объект данные из предоставленного объекта
        /// </summary>
        /// <param name="ASource">Объект - источник данных для записи</param>
        public void Assign(LongitudeType ASource)
        {
            Value.Assign(ASource.Value);
            Indikator = ASource.Indikator;
        }

        /// <summary>
        /// Загружает информацию о значении долготы из файла
        /// </summary>
        /// <param name="reader">Файл с информацией о значении долготы</param>
        public void LoadInfoFromFile(StreamReader reader)
        {
            string str;
            int IniFileVersion = 0;

            // Same layout as for latitude: the "ver=1.0" header, then exactly four key lines taken
            // from the shared reader.
            str = reader.ReadLine();
            // формат файла 1.0
            if (str == "ver=1.0")
            {
                IniFileVersion = 10;

                ParseString(IniFileVersion, reader.ReadLine());
                ParseString(IniFileVersion, reader.ReadLine());
                ParseString(IniFileVersion, reader.ReadLine());
                ParseString(IniFileVersion, reader.ReadLine());
            }
        }

        /// <summary>
        /// Сохраняет информацию о значении долготы в файл
        /// </summary>
        /// <param name="writer">Файл для сохранения информации о значении долготы</param>
        public void SaveInfoToFile(StreamWriter writer)
        {
            writer.WriteLine("ver=1.0");
            writer.WriteLine("Degree=" + Convert.ToString(Value.iDegree));
            writer.WriteLine("Minute=" + Convert.ToString(Value.iMinute));
            writer.WriteLine("PartMinute=" + Convert.ToString(Value.iPartMinute));

            switch (Indikator)
            {
                case LongitudeIndikatorType.East:
                    writer.WriteLine("LongitudeType=E");
                    break;
                case LongitudeIndikatorType.West:
                    writer.WriteLine("LongitudeType=W");
                    break;
            }
        }

        private void ParseString(int IniFileVersion, string s)
        {
            string[] splitstr;

            splitstr = s.Split(new char[] { '=' });
            switch (splitstr[0])
            {
                // параметр для ver1.0
                case "Degree":
                    Value.iDegree = Convert.ToInt32(splitstr[1]);
                    break;
                // параметр для ver1.0
                case "Minute":
                    Value.iMinute = Convert.ToInt32(splitstr[1]);
                    break;
                // параметр для ver1.0
                case "PartMinute":
                    Value.iPartMinute = Convert.ToDouble(splitstr[1]);
                    break;
                // параметр для ver1.0
                case "LongitudeType":
                    // Any value other than "E" is taken as west.
                    if (splitstr[1] == "E")
                        Indikator = LongitudeIndikatorType.East;
                    else
                        Indikator = LongitudeIndikatorType.West;

                    break;
            }
        }
    }
    
    /// <summary>
    /// Моделирование значения угла направления
    /// </summary>
    public class DirectionType
    {
        /// <summary>
        /// Угол направления
        /// </summary>
        public double Value;

        /// <summary>
        /// Скорость изменения значения угла направления
        /// </summary>
        public double Speed;

        public DirectionType()
        {
            Value = 0.0;
            Speed = 0.0;
        }

        /// <summary>
        /// Записывает в текущий объект данные из предоставленного объекта
        /// </summary>
        /// <param name="ADirection">Объект - источник данных для записи</param>
        public void Assign(DirectionType ADirection)
        {
            Value = ADirection.Value;
            Speed = ADirection.Speed;
        }

        public override string ToString()
        {
            // Values are joined by a single space and printed in the current culture.
            return Value.ToString() + ' ' + Speed.ToString();
        }
    }

    /// <summary>
    /// Формат входных данных
    /// </summary>
    public enum DataFormatType
    {
        GPSDataFormat = 1,
        GlonasDataFormat = -2
    }

    /// <summary>
    /// Качество позиционирования спутника
    /// </summary>
    public enum GPSQualityType
    {
        /// <summary>
        /// нет фиксирования положения
        /// </summary>
        PositionNotFixed = 0,
        /// <summary>
        /// GPS представлен SPS (Standard Position Service: Авторизованный уер-- точность 20-30)
        /// </summary>
        GPSModePositionFixed = 1,
        /// <summary>
        /// DGPS представлен SPS (Standard Position Service: Авторизованный уер-- точность 20-30)
        /// </summary>
        DGPSModePositionFixed = 2,
        /// <summary>
        /// PPS представлен SPS (Precise Position Service: Зенитная система -- точность 10-20)
        /// </summary>
        PPSModePositionFixed = 3
    }

    /// <summary>
    /// Настройки программы ECompasGPS
    /// </summary>
    public class ECompasGPSSettingsClass
    {
        /// <summary>
        /// Тип соединения с GPS
        /// </summary>
        public int AccessType = 0;

        /// <summary>
        /// Имя порта, к которому подключен GPS/ГЛОНАСС приемник
        /// </summary>
        public string GPSPortName = "";

        /// <summary>
        /// Автозапуск GPS/ГЛОНАСС приемника
        /// </summary>
        public bool AutoStartGPS = false;

        /// <summary>
        /// Показать/скрыть виртуальную клавиатуру
        /// </summary>
        public bool VirtualKeyboard = false;

        /// <summary>
        /// Интерпретировать входные данные как данные GPS формата
        /// </summary>
        public bool GPSFormat = true;

        /// <summary>
        /// Интерпретировать входные данные как данные ГЛОНАСС формата
        /// </summary>
        public bool GlonasFormat = false;

        /// <summary>
        /// This flag is not written to or read from the settings file, so it always starts as true.
        /// </summary>
        public bool AveragePrev = true;
        /// <summary>
        /// Разрешить усреднение координат между предыдущими значениями
        /// </summary>
        public bool AverageCoords = false;

        /// <summary>
        /// Разрешить усреднение направления между предыдущими значениями
        /// </summary>
        public bool AverageDirection = false;

        /// <summary>
        /// Разрешить использовать данные о направлении, полученные от магнитометра
        /// </summary>
        public bool HardwareDirection = true;

        /// <summary>
        /// Разрешить использовать данные о направлении, полученные из координат
        /// </summary>
        public bool SoftwareDirection = false;

        /// <summary>
        /// Фиксированная географическая широта
        /// </summary>
        public LatitudeType FixedLatitude;

        /// <summary>
        /// Фиксированная географическая долгота
        /// </summary>
        public LongitudeType FixedLongitude;

        /// <summary>
        /// Список сохраненных географических точек
        /// </summary>
        public System.Collections.ArrayList GPSPoints;

        /// <summary>
        /// The fixed coordinates start at 0°0'0" north and east, and the list of points starts
        /// empty.
        /// </summary>
        public ECompasGPSSettingsClass()
        {
            FixedLatitude = new LatitudeType();
            FixedLongitude = new LongitudeType();

            GPSPoints = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Сохраняет все настройки в файле конфигурации
        /// </summary>
        /// <returns> True, если сохранение прошло успешно</returns>
        /// <bound>False</bound>        
        public bool SaveSettings()
        {
            bool result = false;
            GPSPointClass temp;

            // CreateText overwrites an existing file, so every save rewrites the whole file.
            StreamWriter writer = File.CreateText(GetIniFileName());

            // версия файла конфигурации
            writer.WriteLine("ver=4.0");

            // файл конфигурации версии 1.0
            writer.WriteLine("AccessType=" + AccessType.ToString());
            // The port name is read back only up to its first '='.
            writer.WriteLine("PortName=" + GPSPortName);
            writer.WriteLine("AutoStartGPS=" + iif(AutoStartGPS, "True", "False"));
            writer.WriteLine("VirtualKeyboard=" + iif(VirtualKeyboard, "True", "False"));

            writer.WriteLine("GPSFormat=" + iif(GPSFormat, "True", "False"));
            writer.WriteLine("GlonasFormat=" + iif(GlonasFormat, "True", "False"));

            writer.WriteLine("AverageCoords=" + iif(AverageCoords, "True", "False"));
            writer.WriteLine("AverageDirection=" + iif(AverageDirection, "True", "False"));
            writer.WriteLine("HardwareDirection=" + iif(HardwareDirection, "True", "False"));
            writer.WriteLine("SoftwareDirection=" + iif(SoftwareDirection, "True", "False"));

            // FixedLatitude
            writer.WriteLine("FixedLatitude");
            // A marker line comes before each section because the loader finds a section by that
            // exact line and then hands the reader to the section's own loader.
            FixedLatitude.SaveInfoToFile(writer);

            // FixedLongitude
            writer.WriteLine("FixedLongitude");
            FixedLongitude.SaveInfoToFile(writer);

            // GPS Points
            writer.WriteLine("GPS Points");
            // The count must come directly after the "GPS Points" marker, because LoadGPSPoints
            // reads it first and then reads exactly that many point blocks.
            writer.WriteLine("Count=" + Convert.ToString(GPSPoints.Count));
            for (int i = 0; i < GPSPoints.Count; i++)
            {
                temp = (GPSPointClass)GPSPoints[i];
                temp.SaveInfoToFile(writer);
            }
            temp = null;

            writer.Close();

            result = true;

            return result;
        }

        /// <summary>
        /// Loads all settings from profile file
        /// </summary>
        /// <returns> True if successful</returns>
        /// <bound>False</bound>
        public bool LoadSettings()
        {
            bool result = false;
            int IniFileVersion = 0;
            string s = "";

            // check that the file exists
            string ini = GetIniFileName();
            // The method returns false only when the file is missing. A file with an unknown
            // header is closed, leaves all settings at their current values, and still returns
            // true.
            if(!File.Exists(ini)) { return result; }
            
            StreamReader reader = File.OpenText(ini);
            // A value that cannot be parsed throws; the file is closed all the same.
            try
            {

            // Only one of the version branches below can run. Its loop ends with s equal to null,
            // so the header checks that follow it never match.
            s = reader.ReadLine();

            //= 1.0
            if (s == "ver=1.0")
            {
                // Version 1.0 files have no point section handling. Lines after a "GPS Points"
                // marker go through ParseString, which ignores them.
                IniFileVersion = 10;

                while ((s = reader.ReadLine()) != null)
                {
                    // FixedLatitude & FixedLongitude settings section
                    if (s == "FixedLatitude")
                        FixedLatitude.LoadInfoFromFile(reader);

                    if (s == "FixedLongitude")
                        FixedLongitude.LoadInfoFromFile(reader);

                    // Section marker lines also reach ParseString. They contain no '=' and match
                    // no key, so nothing changes.
                    ParseString(IniFileVersion, s);
                }
            }

            //= 2.0
            if (s == "ver=2.0")
            {
                IniFileVersion = 20;

                while ((s = reader.ReadLine()) != null)
                {
                    // FixedLatitude & FixedLongitude settings section
                    if (s == "FixedLatitude")
                        FixedLatitude.LoadInfoFromFile(reader);

                    if (s == "FixedLongitude")
                        FixedLongitude.LoadInfoFromFile(reader);

                    // GPS Points
                    if (s == "GPS Points")
                        LoadGPSPoints(reader);

                    ParseString(IniFileVersion, s);
                }
            }

            //= 3.0
            if (s == "ver=3.0")
            {
                // ParseString does not look at the version number, so the value given here changes
                // nothing.
                IniFileVersion = 20;

                while ((s = reader.ReadLine()) != null)
                {
                    // FixedLatitude & FixedLongitude settings section
                    if (s == "FixedLatitude")
                        FixedLatitude.LoadInfoFromFile(reader);

                    if (s == "FixedLongitude")
                        FixedLongitude.LoadInfoFromFile(reader);

                    // GPS Points
                    if (s == "GPS Points")
                        LoadGPSPoints(reader);

                    ParseString(IniFileVersion, s);
                }
            }

            //= 4.0
            if (s == "ver=4.0")
            {
                IniFileVersion = 40;

                while ((s = reader.ReadLine()) != null)
                {
                    // FixedLatitude & FixedLongitude settings section
                    if (s == "FixedLatitude")
                        FixedLatitude.LoadInfoFromFile(reader);

                    if (s == "FixedLongitude")
                        FixedLongitude.LoadInfoFromFile(reader);

                    // GPS Points
                    if (s == "GPS Points")
                        LoadGPSPoints(reader);

                    // After a section loader returns, the loop continues from the first line after
                    // that section.
                    ParseString(IniFileVersion, s);
                }
            }

            }
            finally
            {
                reader.Close();
            }

            result = true;

            return result;
        }

        /// <summary>
        /// Загружает информацию из файла о фиксированных геокоординатах
        /// </summary>
        /// <param name="reader">Файл с информацией о фиксированных геокоординатах</param>
        private void LoadGPSPoints(StreamReader reader)
        {
            // Points are added to the current list, so calling this twice on the same object keeps
            // the earlier points as well.
            string s;
            string[] a;
            GPSPointClass GPSPoint;
            int i, C;

            // The first line must be "Count=N". A missing '=' or a value that is not a number
            // throws.
            s = reader.ReadLine();
            a = s.Split(new char[] { '=' });
            C = Convert.ToInt32(a[1]);
            for (i = 0; i < C; i++)
            {
                // The index is only a placeholder name. A block with a "ver=1.0" header replaces
                // it with the stored Name.
                GPSPoint = new GPSPointClass(Convert.ToString(i), null, null);
                GPSPoint.LoadInfoFromFile(reader);
                GPSPoints.Add(GPSPoint);
            }
        }

        /// <summary>
        /// Keys that are not listed here are ignored. For the flags, any value other than the exact
        /// text "True" gives false.
        /// </summary>
        private void ParseString(int IniFileVersion, string s)
        {
            string[] splitstr;

            splitstr = s.Split(new char[] { '=' });
            switch (splitstr[0])
            {
                // параметр для ver1.0
                case "AccessType":
                    AccessType = Convert.ToInt32(splitstr[1]);
                    break;
                // параметр для ver1.0
                case "PortName":
                    GPSPortName = splitstr[1];
                    break;
                // параметр для ver1.0
                case "AutoStartGPS":
                    if (splitstr[1] == "True")
                        AutoStartGPS = true;
                    else
                        AutoStartGPS = false;
                    break;
                // параметр для ver1.0
                case "VirtualKeyboard":
                    if (splitstr[1] == "True")
                        VirtualKeyboard = true;
                    else
                        VirtualKeyboard = false;
                    break;
                // параметр для ver1.0
                case "GPSFormat":
                    if (splitstr[1] == "True")
                        GPSFormat = true;
                    else
                        GPSFormat = false;
                    break;
                // параметр для ver1.0
                case "GlonasFormat":
                    if (splitstr[1] == "True")
                        GlonasFormat = true;
                    else
                        GlonasFormat = false;
                    break;
                // параметр для ver1.0
                case "AverageCoords":
                    if (splitstr[1] == "True")
                        AverageCoords = true;
                    else
                        AverageCoords = false;
                    break;
                // параметр для ver1.0
                case "AverageDirection":
                    if (splitstr[1] == "True")
                        AverageDirection = true;
                    else
                        AverageDirection = false;
                    break;
                // параметр для ver1.0
                case "HardwareDirection":
                    if (splitstr[1] == "True")
                        HardwareDirection = true;
                    else
                        HardwareDirection = false;
                    break;
                // параметр для ver1.0
                case "SoftwareDirection":
                    if (splitstr[1] == "True")
                        SoftwareDirection = true;
                    else
                        SoftwareDirection = false;
                    break;
            }           
        }

        private string GetIniFileName()
        {
            // The settings file has the same path as the program file, with the extension changed
            // to "ini".
            string str = Assembly.GetExecutingAssembly().Location;
            str = Path.ChangeExtension(str, "ini");
            return str;
        }

        /// <summary>
        /// Возвращает одно из значений в зависимости от проверкиведущего значения - имитации операции iif() php
        /// </summary>
        /// <param name="b">Значение для проверки</param>
        /// <param name="truevalue">Значение, возвращаемое при условии, что значение для проверки = true</param>
        /// <param name="falsevalue">Значение, возвращаемое при условии, что значение для проверки = false</param>
        /// <returns></returns>
        private string iif(bool b, string truevalue, string falsevalue)
        {
            if (b) return truevalue; else return falsevalue;
        }
    }

    /// <summary>
    /// Класс, моделирующий описание географической точки
    /// </summary>
    public class GPSPointClass
    {
        /// <summary>
        /// Географическая широта
        /// </summary>
        public LatitudeType Latitude;

        /// <summary>
        /// Географическая долгота
        /// </summary>
        public LongitudeType Longitude;

        /// <summary>
        /// Наименование географической точки
        /// </summary>
        public string Name;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="AName">Наименование географической точки</param>
        /// <param name="ALatitude">Географическая широта</param>
        /// <param name="ALongitude">Географическая долгота</param>
        public GPSPointClass(string AName, LatitudeType ALatitude, LongitudeType ALongitude)
        {
            // The point always holds its own coordinate objects. Values are copied in through
            // Assign, so later changes to the arguments do not reach the point. A null argument
            // leaves 0°0'0" north or east.
            Latitude = new LatitudeType();
            Longitude = new LongitudeType();

            Name = AName;
            if (ALatitude != null)
                Latitude.Assign(ALatitude);
            if (ALongitude != null)
                Longitude.Assign(ALongitude);
        }

        /// <summary>
        /// Сохраняет в файл информацию о географической точке
        /// </summary>
        /// <param name="writer">Файл с информацией о географической точке</param>
        public void SaveInfoToFile(StreamWriter writer)
        {
            // A point block is its own header, the name, and then the latitude and longitude
            // blocks. LoadInfoFromFile reads them back in this same order.
            writer.WriteLine("ver=1.0");
            writer.WriteLine("Name=" + Name);
            Latitude.SaveInfoToFile(writer);
            Longitude.SaveInfoToFile(writer);
        }

        /// <summary>
        /// Загружает информацию из файла о географической точке
        /// </summary>
        /// <param name="reader">Файл с информацией о географической точке</param>
        public void LoadInfoFromFile(StreamReader reader)
        {
            string str;
            string[] splitstr;
            int IniFileVersion = 0;

            str = reader.ReadLine();
            // формат файла 1.0
            if (str == "ver=1.0")
            {
                IniFileVersion = 10;

                // The name line must contain '='. Only the text up to a second '=' is kept as the
                // name.
                str = reader.ReadLine();
                splitstr = str.Split(new char[] { '=' });
                Name = splitstr[1];
                Latitude.LoadInfoFromFile(reader);
                Longitude.LoadInfoFromFile(reader);
            }
        }
    }
}
