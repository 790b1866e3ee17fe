using System;
using System.Runtime.InteropServices;

namespace Obdalor.Utility
{
	/// <summary>
	/// Frame timing based on the Windows high-resolution performance counter.
	/// </summary>
	public class VDTimer
	{
		private long _lastTime;
		private long _currentTime;
		private long _ticksPerSecond;
		private double _elapsedSeconds;
		private double _elapsedMilliseconds;
		private int _frames;
		private int _framesLimit;
		private float _milliseconds;
		private float _millisecondsLimit;
		private float _framesPerSecond;
		private float _framesPerSecondLimit;
		private bool _fpsLimit;

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(ref long lpFrequency);

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(ref long lpPerformanceCount);

		public VDTimer()
		{
			_lastTime = 0;
			_currentTime = 0;
			_ticksPerSecond = 0;
			_elapsedSeconds = 0;
			_elapsedMilliseconds = 0;
			_frames = 0;
			_framesLimit = 0;
			_milliseconds = 0;
			_millisecondsLimit = 0;
			_framesPerSecond = 0;
			_framesPerSecondLimit = 0;
			_fpsLimit = false;

			// Without a performance counter no timing is possible, so construction fails here.
			if (!QueryPerformanceFrequency(ref _ticksPerSecond))
			{
				throw new Exception("High-performance timer is not supported.");
			}
		}

		public float FramesPerSecond
		{
			get
			{
				return _framesPerSecond;
			}
		}

		public void Start()
		{
			// Sets the reference point for the first elapsed call; without it that call measures
			// from zero.
			QueryPerformanceCounter(ref _lastTime);
		}

		/// <summary>
		/// Returns the elapsed milliseconds of real time since the last call. 
		/// Use in the game's calculating to determine time elapsed for proceedings.
		/// </summary>
		public double ElapsedMilliseconds()
		{
			// Each elapsed call moves the reference point, so mixing the seconds and milliseconds
			// calls splits the time between them.
			QueryPerformanceCounter(ref _currentTime);
			_elapsedMilliseconds = ((_currentTime - _lastTime) / (double)_ticksPerSecond) * 1000;
			_lastTime = _currentTime;
			return _elapsedMilliseconds;
		}

		/// <summary>
		/// Returns the elapsed seconds of real time since the last call. 
		/// Use in the game's calculating to determine time elapsed for proceedings.
		/// </summary>
		public double ElapsedSeconds()
		{
			QueryPerformanceCounter(ref _currentTime);
			_elapsedSeconds = (_currentTime - _lastTime) / (double)_ticksPerSecond;
			_lastTime = _currentTime;
			return _elapsedSeconds;
		}

		/// <summary>
		/// Call every frame to track the frames per second.
		/// </summary>
		public void UpdateFramesPerSecond(float targetFPS)
		{
			if (!_fpsLimit)
			{
				// Reuses the last elapsed milliseconds value, so it must be read each frame before
				// this call.
				_milliseconds += (float)_elapsedMilliseconds;
				_frames++;
				
				_millisecondsLimit += (float)_elapsedMilliseconds;
				_framesLimit++;

				// The rate is averaged over roughly one second; 60 frames in 1000 ms gives 60.
				if (_milliseconds >= 1000)
				{
					_framesPerSecond = (_frames / _milliseconds) * 1000;
					_milliseconds = 0;
					_frames = 0;
				}
			}
			else
			{
				_framesPerSecondLimit = (_framesLimit / _millisecondsLimit) * 1000;

				while (_framesPerSecondLimit > targetFPS)
				{
					ElapsedMilliseconds();
					_millisecondsLimit += (float)_elapsedMilliseconds;
					_framesPerSecondLimit = (_framesLimit / _millisecondsLimit) * 1000;
				}

				_framesLimit = 0;
				_millisecondsLimit = 0;
				_fpsLimit = false;
			}
		}
	}
}
