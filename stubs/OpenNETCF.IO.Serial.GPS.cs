// Stand-in for OpenNETCF.IO.Serial.GPS, the handheld's serial GPS reader, with only the members
// ECGPSClass calls. It opens ComPort (a device path such as /dev/ttyUSB0) with stty and a
// FileStream on a background thread and raises one GpsSentence per received line.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace OpenNETCF.IO.Serial
{
	public enum BaudRates
	{
		CBR_9600 = 9600
	}
}

namespace OpenNETCF.IO.Serial.GPS
{
	public enum States
	{
		Stopped,
		Running
	}

	public class GpsSentenceEventArgs : EventArgs
	{
		public readonly string Sentence;

		public GpsSentenceEventArgs(string ASentence)
		{
			Sentence = ASentence;
		}
	}

	public class GpsCommStateEventArgs : EventArgs
	{
		public readonly States State;

		public GpsCommStateEventArgs(States AState)
		{
			State = AState;
		}
	}

	public class GPS
	{
		public delegate void GpsSentenceEventHandler(object sender, GpsSentenceEventArgs e);
		public delegate void GpsCommStateEventHandler(object sender, GpsCommStateEventArgs e);

		public event GpsSentenceEventHandler GpsSentence;
		public event GpsCommStateEventHandler GpsCommState;

		public BaudRates BaudRate = BaudRates.CBR_9600;
		public string ComPort = "";

		private States state = States.Stopped;
		private Thread reader;
		private FileStream port;

		public States State
		{
			get { return state; }
		}

		/// <summary>
		/// Opens the port on a background thread; State leaves Stopped once it is open.
		/// </summary>
		public void Start()
		{
			if (reader != null && reader.IsAlive) return;
			reader = new Thread(Read);
			reader.IsBackground = true;
			reader.Start();
		}

		/// <summary>
		/// Closes the port without waiting for the reader, which then ends quietly.
		/// </summary>
		public void Stop()
		{
			reader = null;
			if (port != null) port.Close();
			SetState(States.Stopped);
		}

		private void SetState(States AState)
		{
			if (state == AState) return;
			state = AState;
			if (GpsCommState != null) GpsCommState(this, new GpsCommStateEventArgs(state));
		}

		private void Read()
		{
			Thread self = Thread.CurrentThread;
			FileStream stream;
			try
			{
				// min 0 time 5: a read returns within half a second, so the reader sees Stop
				Process stty = Process.Start(new ProcessStartInfo("stty", "-F " + ComPort + " " + (int)BaudRate + " raw -echo min 0 time 5") { UseShellExecute = false });
				stty.WaitForExit();
				if (stty.ExitCode != 0) return;
				stream = new FileStream(ComPort, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			catch (Exception)
			{
				return;
			}
			port = stream;
			if (reader == self) SetState(States.Running);

			byte[] buffer = new byte[256];
			StringBuilder line = new StringBuilder();
			while (reader == self)
			{
				int count;
				try
				{
					count = stream.Read(buffer, 0, buffer.Length);
				}
				catch (Exception)
				{
					break; // closed by Stop
				}
				for (int i = 0; i < count && reader == self; i++)
				{
					char c = (char)buffer[i];
					if (c != '\r' && c != '\n')
					{
						line.Append(c);
						continue;
					}
					if (line.Length > 0) Raise(line.ToString());
					line.Length = 0;
				}
			}
			stream.Close();
		}

		private void Raise(string ASentence)
		{
			try
			{
				if (GpsSentence != null) GpsSentence(this, new GpsSentenceEventArgs(ASentence));
			}
			catch (Exception)
			{
				// a sentence its handler could not take, or the form is gone at exit: the next line goes on
			}
		}
	}
}
