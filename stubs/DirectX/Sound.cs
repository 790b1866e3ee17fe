// Stand-in for Managed DirectX 1.1's DirectSound (Microsoft.DirectX.DirectSound.dll) and
// AudioVideoPlayback (Microsoft.DirectX.AudioVideoPlayback.dll). There is no sound device here:
// each sound started prints one line naming its file. Only the members Obdalor calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel { Priority = 2 }

	public enum BufferPlayFlags { Default = 0 }

	public class Device : IDisposable
	{
		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
		}

		public void Dispose()
		{
		}
	}

	public class BufferDescription
	{
		public bool ControlEffects;
	}

	public struct BufferStatus
	{
		public bool Playing;
	}

	/// <summary>
	/// A WAV sound whose length is read from its header; it counts as playing from Play until
	/// that length has run.
	/// </summary>
	public class SecondaryBuffer : IDisposable
	{
		private string _fileName;
		private TimeSpan _length;
		private Stopwatch _played = new Stopwatch();

		public SecondaryBuffer(string fileName, BufferDescription description, Device parent)
		{
			_fileName = fileName;
			_length = ReadLength(fileName);
		}

		private SecondaryBuffer(SecondaryBuffer original)
		{
			_fileName = original._fileName;
			_length = original._length;
		}

		public BufferStatus Status
		{
			get { return new BufferStatus { Playing = _played.IsRunning && _played.Elapsed < _length }; }
		}

		public SecondaryBuffer Clone(Device parent)
		{
			return new SecondaryBuffer(this);
		}

		public void Play(int priority, BufferPlayFlags flags)
		{
			Console.WriteLine("Sound: {0}", _fileName);
			_played.Restart();
		}

		public void Dispose()
		{
			_played.Reset();
		}

		/// <summary>
		/// The data chunk's size over the format chunk's bytes per second.
		/// </summary>
		private static TimeSpan ReadLength(string fileName)
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
			{
				if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF" || Encoding.ASCII.GetString(reader.ReadBytes(8), 4, 4) != "WAVE")
				{
					throw new InvalidDataException(fileName + " is not a WAV file.");
				}
				int bytesPerSecond = 0;
				while (true)
				{
					string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
					int size = reader.ReadInt32();
					if (chunk == "data")
					{
						return TimeSpan.FromSeconds(size / (double)bytesPerSecond);
					}
					byte[] content = reader.ReadBytes(size + size % 2);
					if (chunk == "fmt ")
					{
						bytesPerSecond = BitConverter.ToInt32(content, 8);
					}
				}
			}
		}
	}
}

namespace Microsoft.DirectX.AudioVideoPlayback
{
	/// <summary>
	/// A music file; it must exist.
	/// </summary>
	public class Audio : IDisposable
	{
		private string _fileName;

		public Audio(string fileName)
		{
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException("The music file was not found.", fileName);
			}
			_fileName = fileName;
		}

		public void Play()
		{
			Console.WriteLine("Music: {0}", _fileName);
		}

		public void Dispose()
		{
		}
	}
}
