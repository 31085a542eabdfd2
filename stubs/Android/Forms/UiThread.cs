// Stand-in for the phone's main thread (its looper): one UI thread with a queue and timers, run by
// the device stand-in (stubs/Device). Until a device runs it, posted work runs at once.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
	public sealed class UiThread : SynchronizationContext
	{
		static readonly object gate = new object();
		static readonly Queue<(Action act, bool chatter)> work = new Queue<(Action, bool)>();
		// Set while timers and what they start run: their work does not keep the thread from settling.
		static readonly AsyncLocal<bool> chatter = new AsyncLocal<bool>();
		static readonly List<(long due, Action act)> timers = new List<(long, Action)>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static long lastWork;

		public static readonly UiThread Instance = new UiThread();
		public static Thread Thread { get; private set; }
		public static bool QuitRequested;
		// Runs after each work item, so the platform can tell pages they appear.
		public static event Action Ran;
		// Tells how many requests or jobs outside the UI thread are still running.
		public static Func<int> Busy;

		public static bool IsUiThread => Thread == null || Thread == Thread.CurrentThread;

		static SynchronizationContext before;

		// Makes the calling thread the UI thread.
		public static void Attach()
		{
			Thread = Thread.CurrentThread;
			before = Current;
			SetSynchronizationContext(Instance);
		}

		public static void Detach()
		{
			if (Thread == Thread.CurrentThread) SetSynchronizationContext(before);
			Thread = null;
			lock (gate) { work.Clear(); timers.Clear(); }
		}

		public static void Say(string line) => Console.WriteLine(line);

		public static void Run(Action action)
		{
			if (Thread == null) { action(); return; }
			lock (gate) { work.Enqueue((action, chatter.Value)); if (!chatter.Value) lastWork = clock.ElapsedMilliseconds; Monitor.PulseAll(gate); }
		}

		// A timer: its running does not keep the thread from settling.
		public static void After(TimeSpan delay, Action action)
		{
			if (Thread == null) { ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(delay); action(); }); return; }
			lock (gate) { timers.Add((clock.ElapsedMilliseconds + (long)delay.TotalMilliseconds, action)); Monitor.PulseAll(gate); }
		}

		public override void Post(SendOrPostCallback d, object state) => Run(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsUiThread) { d(state); return; }
			var done = new ManualResetEventSlim();
			Exception error = null;
			Run(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
			done.Wait();
			if (error != null) throw error;
		}

		public override SynchronizationContext CreateCopy() => this;

		// Async void methods begun on this thread (event handlers, OnAppearing) that have not ended.
		public static int Pending;
		public override void OperationStarted() { if (!chatter.Value) Interlocked.Increment(ref Pending); }
		public override void OperationCompleted() { if (!chatter.Value) { Interlocked.Decrement(ref Pending); Run(() => { }); } }

		// Runs queued work and due timers until the given time; false when it ran out of time.
		static bool Step(long until)
		{
			Action next = null;
			bool isChatter = true;
			lock (gate)
			{
				while (next == null)
				{
					long now = clock.ElapsedMilliseconds;
					if (work.Count > 0) (next, isChatter) = work.Dequeue();
					else
					{
						int i = timers.FindIndex(t => t.due <= now);
						if (i >= 0) { next = timers[i].act; timers.RemoveAt(i); }
						else
						{
							if (now >= until || QuitRequested) return false;
							long wake = until;
							foreach (var t in timers) wake = Math.Min(wake, t.due);
							Monitor.Wait(gate, (int)Math.Max(1, Math.Min(wake - now, 50)));
						}
					}
				}
			}
			chatter.Value = isChatter;
			try { next(); }
			catch (Exception e) { Say("! " + e.GetType().Name + ": " + e.Message); Trace.WriteLine(e.ToString()); }
			chatter.Value = false;
			Ran?.Invoke();
			return true;
		}

		// Runs the thread for the given time.
		public static void RunFor(int ms)
		{
			long until = clock.ElapsedMilliseconds + ms;
			while (Step(until) || clock.ElapsedMilliseconds < until && !QuitRequested) { }
		}

		// Runs the thread until nothing ran for quietMs (longer while async handlers are still going,
		// unless a dialog waits for the user), or for maxMs.
		public static void Settle(int quietMs = 300, int maxMs = 15000, bool patient = true)
		{
			long end = clock.ElapsedMilliseconds + maxMs;
			long quietSince = clock.ElapsedMilliseconds;
			while (!QuitRequested)
			{
				long now = clock.ElapsedMilliseconds;
				if (now >= end) return;
				if ((Busy?.Invoke() ?? 0) > 0 || lastWork > quietSince) quietSince = now;
				if (now - quietSince >= (patient && Pending > 0 && HeadlessPlatform.Dialogs.Count == 0 ? quietMs * 5 : quietMs)) return;
				Step(Math.Min(end, now + 20));
			}
		}
	}
}
