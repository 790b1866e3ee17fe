using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Obdalor.Utility;
using Xunit;

// The program writes to the one console and owns the one display, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obdalor.Tests
{
	/// <summary>
	/// Starts the program through its own Main on a thread of its own, in the program's output
	/// folder so its asset paths resolve, and runs steps on the game's thread between frames.
	/// </summary>
	internal sealed class RunningGame : IDisposable
	{
		private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(20);

		private readonly StringWriter _console = new StringWriter();
		private readonly Thread _thread;

		public RunningGame()
		{
			EnterProgramFolder();
			Console.SetOut(TextWriter.Synchronized(_console));
			// Off the centred window, so only the tests' own mouse events reach the game.
			Cursor.Position = Point.Empty;
			_thread = new Thread(RunMain);
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.IsBackground = true;
			_thread.Start();
			Assert.True(Poll(() => Output.Contains("Proceeding to Game Loop.") && Application.OpenForms.OfType<VDEngine>().Any()), "The game did not start.\n" + Output);
			Form = Application.OpenForms.OfType<VDEngine>().Single();
		}

		public VDEngine Form { get; private set; }

		public Exception Failure { get; private set; }

		public string Output
		{
			get { return _console.ToString(); }
		}

		/// <summary>
		/// Sets the working folder to the program's output folder.
		/// </summary>
		public static void EnterProgramFolder()
		{
			Environment.CurrentDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../src/Obdalor/bin/Debug"));
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// Raises one of a control's own events through its protected On... method.
		/// </summary>
		public static void Raise(Control control, string method, EventArgs eventArguments)
		{
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { eventArguments });
		}

		public T Field<T>(string name)
		{
			return Run(() => Field<T>(Form, name));
		}

		/// <summary>
		/// Runs a step on the game's thread, between two frames.
		/// </summary>
		public T Run<T>(Func<T> step)
		{
			if (!Form.InvokeRequired)
			{
				return step();
			}
			IAsyncResult result = Form.BeginInvoke(step);
			Assert.True(result.AsyncWaitHandle.WaitOne(_timeout), "The game stopped answering: " + Failure);
			return (T)Form.EndInvoke(result);
		}

		public void Run(Action step)
		{
			Run(() =>
			{
				step();
				return true;
			});
		}

		public void Raise(string method, EventArgs eventArguments)
		{
			Run(() => Raise(Form, method, eventArguments));
		}

		public bool WaitUntil(Func<bool> condition)
		{
			return Poll(() => Run(condition));
		}

		/// <summary>
		/// Waits until the game loop has run at least the given number of frames; each frame reads
		/// the timer, which moves its reference point.
		/// </summary>
		public void WaitFrames(int count)
		{
			VDTimer timer = Field<VDTimer>("_timer");
			for (int frame = 0; frame < count; frame++)
			{
				long last = Run(() => Field<long>(timer, "_lastTime"));
				Assert.True(WaitUntil(() => Field<long>(timer, "_lastTime") != last), "No frame ran.");
			}
		}

		/// <summary>
		/// What the window's client area shows.
		/// </summary>
		public Bitmap Screenshot()
		{
			return Run(() =>
			{
				Bitmap screenshot = new Bitmap(Form.ClientSize.Width, Form.ClientSize.Height);
				using (Graphics graphics = Graphics.FromImage(screenshot))
				{
					graphics.CopyFromScreen(Form.PointToScreen(Point.Empty), Point.Empty, screenshot.Size);
				}
				return screenshot;
			});
		}

		public bool Ended()
		{
			return _thread.Join(_timeout);
		}

		public void Dispose()
		{
			if (_thread.IsAlive)
			{
				Run(() => Form.Close());
				Assert.True(Ended(), "Closing the window did not end the game.");
			}
			Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
			Assert.Null(Failure);
		}

		private static bool Poll(Func<bool> condition)
		{
			DateTime deadline = DateTime.Now + _timeout;
			while (!condition())
			{
				if (DateTime.Now > deadline)
				{
					return false;
				}
				Thread.Sleep(20);
			}
			return true;
		}

		private void RunMain()
		{
			// An exception in the game loop ends Main instead of opening an error dialog.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
			try
			{
				typeof(VDEngine).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			}
			catch (TargetInvocationException exception)
			{
				Failure = exception.InnerException;
			}
		}
	}
}
