/*
 * Each test opens an ExchangeFixture, usually takes a LogCapture mark, and runs a push scenario
 * through ExchangeFixture.Run with a space-separated key=value argument string, asserting that Run
 * returns true. It then checks two records: the messages this thread logged after the mark, and
 * exchange.Calls, which the Lines helper reduces to the Detail text of one push call kind. Some
 * runs also take a CancellationToken, which ends a run early or bounds how long it lasts.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Scenarios.Tests
{
	/// <summary>
	/// The push price stream scenarios against the stand-in exchange's push listener: what they
	/// logged and what the server received and sent.
	/// </summary>
	public class PushScenarioTests
	{
		/// <summary>
		/// The leading space lets this be appended straight after exchange.Push without the last
		/// argument and "User.language" running together.
		/// </summary>
		private const string User = " User.language=en User.currency=GBP User.backPrices=3 User.layPrices=3 actionTimeoutInSeconds=2";

		/// <summary>
		/// Matching is exact on "Push." plus the name, so "Subscribe" never picks up
		/// "Push.Unsubscribe". The order of exchange.Calls is kept.
		/// </summary>
		private static string[] Lines(ExchangeFixture exchange, string api)
		{
			return exchange.Calls.Where(c => c.Api == "Push." + api).Select(c => c.Detail).ToArray();
		}

		[Fact]
		public void PushConnectLogsThatThePushServerIsConnected()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("AAPI.PushConnect", "brokerId=1 aapiUrl=tcp://127.0.0.1:" + exchange.PushPort));

				// The port number is followed directly by "connected!", with no space between
				// them.
				Assert.Contains(LogCapture.Since(mark), m => m.EndsWith(exchange.PushPort + "connected!"));
				// Equal compares whole sequences, so the run must make exactly these two calls in
				// this order and no others.
				Assert.Equal(new[] { "Push.Connect", "Push.Disconnect" }, exchange.Calls.Select(c => c.Api));
			}
		}

		[Fact]
		public void PushPingerPingsAnAnonymousSessionAtTheFrequency()
		{
			using (var exchange = new ExchangeFixture())
			using (var cancel = new CancellationTokenSource())
			{
				Assert.True(ExchangeFixture.Run("AAPI.PushPinger", exchange.Push + " runForSeconds=3 Ping.frequencyInSeconds=1", cancel.Token));

				Assert.StartsWith("anonymous broker 1 version 1.0 EUR", Assert.Single(Lines(exchange, "Session")));
				// Three seconds at one ping a second; the range of 2 to 3 allows for timing at the
				// edges of the run.
				Assert.InRange(Lines(exchange, "Ping").Length, 2, 3);
				// Events() reads every thread's events, where Since keeps only this thread's, so
				// this check also holds if the ping manager logs from another thread.
				Assert.Contains(LogCapture.Events(), e => e.LoggerName == "Push.Director.PushPingManager" && e.RenderedMessage.Contains("ping round trip"));
				// Cancelled after the run, as a host does at shutdown: nothing of the run is left to signal.
				cancel.Cancel();
			}
		}

		[Fact]
		public void PushSitOnMarketsLogsThePricesAndInfoThatTheServerSent()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("AAPI.PushSitOnMarkets", exchange.Push + User
					+ " marketIds=201~203 runForSeconds=2 refreshPeriodInSeconds=1 Info.subscribe=true User.name=punter1 User.password=secret1"));

				Assert.Equal("logon punter1 broker 1 version 1.0 GBP en", Assert.Single(Lines(exchange, "Session")));
				// refreshPeriodInSeconds=1 reaches the server as "1000ms".
				Assert.Equal(new[] { "1000ms" }, Lines(exchange, "RefreshPeriod"));
				Assert.StartsWith("p1 prices markets [201,203] depth 3/3 amount 1 inactive [203]", Lines(exchange, "Subscribe")[0]);
				// Each Unsubscribe detail is split on spaces and keyed by its first word, with
				// words 2 and 4 as message and price counts. ToDictionary throws on a repeated
				// key, so each subscription must be unsubscribed only once.
				var sent = Lines(exchange, "Unsubscribe").Select(l => l.Split(' ')).ToDictionary(w => w[0], w => (messages: w[2], prices: w[4]));
				// A nonzero price count keeps the log check below from passing on an idle run.
				Assert.NotEqual("0", sent["p1"].prices);
				var log = LogCapture.Since(mark);
				// Single requires exactly one summary line, and its counts must equal what the
				// server recorded sending on p1.
				Assert.Contains(": Price Change Messages=" + sent["p1"].messages + " / Prices=" + sent["p1"].prices + " / MTBM=", log.Single(m => m.Contains("Price Change Messages")));
				// Contains with a string and a collection needs one message equal to this text,
				// not merely containing it.
				Assert.Contains(": Market Info Messages=" + sent["i2"].messages, log);
			}
		}

		[Fact]
		public void PushSimulateSliderSweepsTheStakeUpAndDownOneSubscriptionEach()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("AAPI.PushSimulateSlider", exchange.Push + User
					+ " marketIds=201~202 runForSeconds=1 sliderValues=2~50~100 WaitMs.betweenSubscriptions=200 WaitMs.beforeChangingDirection=300"));

				// Takes the word after " amount " in each Subscribe detail.
				var amounts = Lines(exchange, "Subscribe").Select(l => l.Split(" amount ")[1].Split(' ')[0]);
				// Values 2~50~100 are swept up and then back down, giving five subscriptions with
				// 100 reached once.
				Assert.Equal(new[] { "2", "50", "100", "50", "2" }, amounts);
				Assert.Contains(LogCapture.Since(mark), m => m.StartsWith(": Subscription changes=5 / Direction changes=2 / Deltas="));
			}
		}

		[Fact]
		public void ARefusedSessionSkipsSubscribing()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("AAPI.PushSitOnMarkets", exchange.Push + User + " marketIds=201 runForSeconds=2 User.name=punter1 User.password=wrong"));

				// Single also fails if more than one session was attempted.
				Assert.Equal(Calvirio.Api.ReturnCode.InvalidCredentials, exchange.Calls.Single(c => c.Api == "Push.Session").ReturnCode);
				Assert.Empty(Lines(exchange, "Subscribe"));
				Assert.Contains(": push session not established", LogCapture.Since(mark));
			}
		}

		[Fact]
		public void CancellingTheTokenEndsTheSitEarly()
		{
			using (var exchange = new ExchangeFixture())
			using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(1)))
			{
				var mark = LogCapture.Mark();
				var clock = Stopwatch.StartNew();

				Assert.True(ExchangeFixture.Run("AAPI.PushSitOnMarkets", exchange.Push + User + " marketIds=201 runForSeconds=60", cancel.Token));

				// An elapsed time well under 60 seconds shows the cancel ended the sit. The 0.5
				// lower bound shows it did not end before the token could fire.
				Assert.InRange(clock.Elapsed.TotalSeconds, 0.5, 10);
				// Even a cancelled sit still unsubscribes once.
				Assert.Single(Lines(exchange, "Unsubscribe"));
			}
		}

		[Fact]
		public void AllMarketsInactiveSkipsTheSit()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();
				var clock = Stopwatch.StartNew();

				// Market 203 is the one the Subscribe detail lists as inactive, so a sit on it
				// alone is skipped despite runForSeconds=60.
				Assert.True(ExchangeFixture.Run("AAPI.PushSitOnMarkets", exchange.Push + User + " marketIds=203 runForSeconds=60"));

				Assert.InRange(clock.Elapsed.TotalSeconds, 0, 10);
				Assert.Contains(": All requested markets are inactive.", LogCapture.Since(mark));
				Assert.Single(Lines(exchange, "Unsubscribe"));
			}
		}
	}
}
