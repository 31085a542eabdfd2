// Part of the device stand-in: counts the app's HTTP requests in flight, so that the device waits
// for them before it prints the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DeviceStandIn
{
	sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		public static int InFlight;
		static IDisposable subscription;

		public static void Start() => subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

		public void OnNext(DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, name => true);
		}

		public void OnNext(KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
			else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
		}

		public void OnCompleted() { }
		public void OnError(Exception error) { }
	}
}
