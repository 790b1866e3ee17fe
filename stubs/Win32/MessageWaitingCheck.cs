// Stand-in glue for User32.dll's PeekMessage (see win32api.c): hands the native library, once, a
// check for whether Mono's Windows Forms has a message waiting, in the X server or in the
// thread's own queue.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace Win32Api
{
	internal static class MessageWaitingCheck
	{
		private delegate bool Check();

		private static readonly Check _check = MessageWaiting;
		private static readonly Assembly _windowsForms = typeof(Control).Assembly;
		private static readonly MethodInfo _threadQueue = _windowsForms.GetType("System.Windows.Forms.XplatUI").GetMethod("StartLoop", BindingFlags.NonPublic | BindingFlags.Static);
		private static readonly PropertyInfo _queueCount = _windowsForms.GetType("System.Windows.Forms.XEventQueue").GetProperty("Count");
		private static readonly FieldInfo _displayHandle = _windowsForms.GetType("System.Windows.Forms.XplatUIX11").GetField("DisplayHandle", BindingFlags.NonPublic | BindingFlags.Static);

		[DllImport("Win32Api")]
		private static extern void SetMessageWaitingCheck(Check check);

		[DllImport("libX11")]
		private static extern int XPending(IntPtr display);

		[ModuleInitializer]
		internal static void Register()
		{
			SetMessageWaitingCheck(_check);
		}

		private static bool MessageWaiting()
		{
			object queue = _threadQueue.Invoke(null, new object[] { Thread.CurrentThread });
			return XPending((IntPtr)_displayHandle.GetValue(null)) > 0 || (int)_queueCount.GetValue(queue) > 0;
		}
	}
}
