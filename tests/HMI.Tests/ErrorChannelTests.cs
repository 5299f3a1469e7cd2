using System.Collections.Generic;
using System.Threading;
using HMI.Errors;
using Xunit;

namespace HMI.Tests
{
	/// <summary>ErrorChannel and Error through their own calls: logging, order, counts, acknowledge, clear, reset, listeners.</summary>
	public class ErrorChannelTests : IErrorChannelListener
	{
		readonly ErrorChannel channel = new ErrorChannel("Line 1");
		readonly List<string> heard = new List<string>();

		/// <summary>
		/// The count recorded here and in OnErrorCleared shows when each callback fires. The
		/// expected strings need an add to be heard before the new error is counted, and a clear
		/// after it has left the count.
		/// </summary>
		public void OnErrorAdded(Error error) { heard.Add("added " + error.ErrorCode + " active " + channel.ActiveErrorCount); }
		public void OnErrorAcknowledged(Error error) { heard.Add("acknowledged " + error.ErrorCode); }
		public void OnErrorCleared(Error error) { heard.Add("cleared " + error.ErrorCode + " active " + channel.ActiveErrorCount); }
		public void OnChannelAcknowledged() { heard.Add("channel acknowledged"); }
		public void OnChannelReset() { heard.Add("channel reset"); }
		public void OnChannelCleared() { heard.Add("channel cleared"); }

		// Errors are keyed by their time, so each is logged a moment after the one before.
		void Log(int code, int severity = 0, string context = null)
		{
			Thread.Sleep(2);
			channel.LogError(code, severity, context);
		}

		int[] Codes()
		{
			int[] codes = new int[channel.TotalErrorCount];
			for (int i = 0; i < codes.Length; i++)
				codes[i] = channel[i].ErrorCode;
			return codes;
		}

		[Fact]
		public void LogsNewestFirstAndSkipsARepeatOfTheNewest()
		{
			Assert.False(channel.IsInError());
			Assert.Null(channel.LastError());
			Log(5, 2, "pump");
			// This call is skipped because 5 is already the newest active code. The 7 and the 5
			// after it are kept, giving 5, 7, 5 newest first, so the first 5, with severity 2,
			// ends up at index 2.
			Log(5);
			Log(7);
			Log(5);
			Assert.Equal(new[] { 5, 7, 5 }, Codes());
			Assert.Same(channel[0], channel.LastError());
			Assert.True(channel[0].Time > channel[1].Time);
			Assert.Equal(3, channel.ActiveErrorCount);
			Assert.True(channel.IsInError());
			Error first = channel[2];
			Assert.Equal(2, first.Severity);
			Assert.Equal("pump", first.Context);
			Assert.True(first.IsActive);
			Assert.False(first.IsAcknowledged);

			// A repeat of the newest once it is cleared is a new error.
			channel[0].Clear();
			// The active count stays at 3, because the cleared newest 5 leaves the count and the
			// new 5 joins it.
			Log(5);
			Assert.Equal(new[] { 5, 5, 7, 5 }, Codes());
			Assert.Equal(3, channel.ActiveErrorCount);
		}

		[Fact]
		public void ListenersHearAddsAndClearsUntilRemoved()
		{
			channel.AddListener(this);
			Log(1);
			Log(2);
			Error error = channel[1];
			error.Clear();
			Assert.Equal(1, channel.ActiveErrorCount);
			channel.RemoveListener(this);
			Log(3);
			Assert.Equal(new[] { "added 1 active 0", "added 2 active 1", "cleared 1 active 1" }, heard);
			Assert.Equal(2, channel.ActiveErrorCount);
		}

		[Fact]
		public void AcknowledgeAllClearAndReset()
		{
			channel.AddListener(this);
			Log(4);
			Log(6);
			// Only callbacks from here on are checked. The final list holds just the two clears,
			// so AcknowledgeAll and Clear are expected to reach this listener only through
			// OnErrorCleared.
			heard.Clear();
			channel.AcknowledgeAll();
			Assert.True(channel[0].IsAcknowledged && channel[1].IsAcknowledged);
			Assert.True(channel[1].AcknowledgeTime >= channel[1].Time);
			// Acknowledged errors stay active, so acknowledging alone does not end the error
			// state.
			Assert.True(channel.IsInError());

			// Gives the clear marker a later time than error 6, so it becomes the newest entry,
			// code 0 at index 0.
			Thread.Sleep(2);
			channel.Clear("shift change");
			Assert.Equal(new[] { 0, 6, 4 }, Codes());
			Assert.Equal("shift change", channel.LastError().Context);
			Assert.False(channel[0].IsActive || channel[1].IsActive || channel[2].IsActive);
			Assert.Equal(0, channel.ActiveErrorCount);
			Assert.False(channel.IsInError());
			Assert.Equal(new[] { "cleared 6 active 1", "cleared 4 active 0" }, heard);

			// After the clear marker the code seen before logs again.
			Log(6);
			Assert.Equal(new[] { 6, 0, 6, 4 }, Codes());
			Assert.Equal(1, channel.ActiveErrorCount);

			channel.Reset();
			Assert.Equal(0, channel.TotalErrorCount);
			Assert.Equal(0, channel.ActiveErrorCount);
			Assert.Null(channel.LastError());
			Log(6);
			Assert.Equal(new[] { 6 }, Codes());
		}
	}
}
