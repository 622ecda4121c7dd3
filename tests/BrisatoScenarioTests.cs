/*
 * Runs the BRISATO website scenarios end to end through ExchangeFixture.Run and judges each run
 * two ways: by the action outcome lines logged after a mark taken just before the run, and by the
 * calls the exchange recorded. The constructor redeploys the test assembly before every test, and
 * each test maps the site names to its own fixture's HTTPS port before running. MapSiteNames sets
 * a process-wide environment variable, and putting the class in the "Browser" xUnit collection
 * keeps its tests from running in parallel with one another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Scenarios.Tests
{
	/// <summary>
	/// The website action scenarios against the stand-in BRISATO pages. The action registry loads
	/// Scenario*.dll from /var/www/html/bin, so the tests deploy the scenarios there first.
	/// </summary>
	[Collection("Browser")]
	public class BrisatoScenarioTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this copy runs before every test.
		/// </summary>
		public BrisatoScenarioTests()
		{
			Directory.CreateDirectory("/var/www/html/bin");
			// The overwrite flag is true so that a copy left by an earlier test does not make
			// File.Copy throw.
			File.Copy(typeof(Util).Assembly.Location, "/var/www/html/bin/Scenarios.dll", true);
		}

		/// <summary>The actions' outcome lines, "Name completed successfully" or "Name completed with errors".</summary>
		private static string[] Outcomes(int mark)
		{
			// Keeps log order so tests can compare sequences. For a line "host: Logon completed
			// with errors in 40ms", the text after the first ": " is cut at " in ", giving "Logon
			// completed with errors".
			return LogCapture.Since(mark).Where(m => m.Contains(" completed ")).Select(m => m.Substring(m.IndexOf(": ") + 2).Split(" in ")[0]).ToArray();
		}

		/// <summary>
		/// Keeps recording order and joins caller and detail with a space; a GetBalance call, for
		/// example, reads "punter1 GBP 1000".
		/// </summary>
		private static string[] Calls(ExchangeFixture exchange, string api)
		{
			return exchange.Calls.Where(c => c.Api == api).Select(c => c.Caller + " " + c.Detail).ToArray();
		}

		[Fact]
		public void BRISATO1aLogsOnOpensTheToteboardAndClicksCards()
		{
			using (var exchange = new ExchangeFixture())
			{
				// Must precede Run, since the mapping is what sends wagering.example to this
				// fixture.
				exchange.MapSiteNames();
				// Taken after setup, so only this run's log lines are counted.
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.BRISATO_1a.BRISATO1a_Navigational",
					"url=https://wagering.example/brisato1a/ username=punter1 password=secret1 activityRate=1000 interval=6000"));

				Assert.Equal(new[] { "Navigate completed successfully", "Logon completed successfully", "ClickCards completed successfully" }, Outcomes(mark));
				// The caller here is "partner", with the punter and the page path in the detail.
				Assert.Contains("partner 1 punter1 from /brisato1a/", Calls(exchange, "EstablishSession"));
				var pages = Calls(exchange, "Page");
				// StartsWith is used because the page detail carries more text after the path.
				Assert.Contains(pages, p => p.StartsWith("wagering.example /brisato1a/toteboard.html"));
				Assert.Contains(pages, p => p.StartsWith("wagering.example /brisato1a/tracks.html"));
				Assert.NotEmpty(Calls(exchange, "GetRaces"));
			}
		}

		[Fact]
		public void BRISATO1bLogsOnInTheLoginFrameRefreshesTheBalanceAndClicksRaces()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.BRISATO_1b.BRISATO1b_Navigational",
					"url=https://wagering.example/brisato1b/ username=punter1 password=secret1 selectedCard=thoroughbred activityRate=500 interval=2000"));

				// Order matters: Assert.Equal compares the two sequences element by element.
				Assert.Equal(new[] { "Navigate", "Logon", "GetBalance", "ClickCard", "ClickRaces" }.Select(a => a + " completed successfully"), Outcomes(mark));
				// Exactly one balance refresh is recorded.
				Assert.Equal(new[] { "punter1 GBP 1000" }, Calls(exchange, "GetBalance"));
				// Every GetRaces call must be the punter's, and its first race must be 111, 112 or
				// 113.
				Assert.All(Calls(exchange, "GetRaces"), c => Assert.Matches(@"^punter1 races \[11[123]\]", c));
			}
		}

		[Fact]
		public void BRISATO1baOpensACardAndClicksRacesAnonymously()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.BRISATO_1b.BRISATO1ba_Navigational",
					"url=https://wagering.example/brisato1b/ selectedCard=thoroughbred activityRate=500 interval=2000"));

				// Without credentials, Logon and GetBalance are not in the sequence.
				Assert.Equal(new[] { "Navigate", "ClickCard", "ClickRaces" }.Select(a => a + " completed successfully"), Outcomes(mark));
				Assert.Contains("partner 1 cards [11] races [111,112,113]", Calls(exchange, "ListRaces"));
				// The number of GetRaces calls for card 11's races is checked within a range of 3
				// to 5 rather than as an exact count.
				Assert.InRange(Calls(exchange, "GetRaces").Count(c => c.StartsWith("partner 1 races [11")), 3, 5);
			}
		}

		[Fact]
		public void BRISATO1bmVisitsEachRaceOfTheFirstCardAndLogsOut()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.BRISATO_1bm.BRISATO1bm_Navigational",
					"url=https://wagering.example/brisato1bm/ username=punter1 password=secret1 activityRate=200"));

				Assert.Equal(new[] { "Navigate", "Logon", "ClickCard", "ClickRaces", "ReturnToCards", "GetBalance", "ReturnToCards", "Logout" }
					.Select(a => a + " completed successfully"), Outcomes(mark));
				// Four race lookups: 111, 112 and 113 in turn, then 111 again, each finding
				// exactly the race asked for.
				Assert.Equal(new[] { 111, 112, 113, 111 }.Select(r => "punter1 races [" + r + "] found [" + r + "]"), Calls(exchange, "GetRaces"));
				Assert.Equal(new[] { "punter1 GBP 1000" }, Calls(exchange, "GetBalance"));
			}
		}

		[Fact]
		public void AWrongPasswordIsTheLogonActionsFailureAndEndsTheRun()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.BRISATO_1bm.BRISATO1bm_Navigational",
					"url=https://wagering.example/brisato1bm/ username=punter1 password=wrong activityRate=200"));

				// Run still returns true, because Configure succeeded. After the failed Logon no
				// further outcome is logged, since its failure ends the run.
				Assert.Equal(new[] { "Navigate completed successfully", "Logon completed with errors" }, Outcomes(mark));
				Assert.Contains(LogCapture.Since(mark), m => m.EndsWith("BRISATO1bm_Navigational action Logon failed for exception"));
				// Single also proves the session was requested exactly once.
				Assert.Equal(Calvirio.Api.ReturnCode.InvalidCredentials, exchange.Calls.Single(c => c.Api == "EstablishSession").ReturnCode);
			}
		}

		[Fact]
		public void ACardTypeWithNoCardFailsClickCardWhichEndsEachIteration()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.BRISATO_1b.BRISATO1ba_Navigational",
					"url=https://wagering.example/brisato1b/ selectedCard=harness activityRate=500 interval=2000 iterations=2"));

				// The failed ClickCard ends only its own iteration, so with iterations=2 the same
				// pair appears twice.
				var twice = new[] { "Navigate completed successfully", "ClickCard completed with errors" };
				Assert.Equal(twice.Concat(twice), Outcomes(mark));
				// One "No Cards Available" line is logged per iteration.
				Assert.Equal(2, LogCapture.Since(mark).Count(m => m.EndsWith(": Anonymous No Cards Available")));
			}
		}

		[Fact]
		public void TimeToRunForTakesPrecedenceOverIterations()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.BRISATO_1b.BRISATO1ba_Navigational",
					"url=https://wagering.example/brisato1b/ selectedCard=harness activityRate=500 interval=2000 iterations=3 timeToRunFor=1"));

				// Only one iteration's pair appears, even though iterations=3 is given.
				Assert.Equal(new[] { "Navigate completed successfully", "ClickCard completed with errors" }, Outcomes(mark));
			}
		}

		[Fact]
		public async Task AFailingActionWhoseExitOnExceptionIsFalseLetsTheRestRun()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();
				// Once the last race is clicked, the punter's session ends, so the balance is refused.
				var endSession = Task.Run(() =>
				{
					// SpinUntil returns false on timeout rather than throwing, so the task ends
					// either way and the outcome assertion decides.
					SpinWait.SpinUntil(() => Calls(exchange, "GetRaces").Length == 4, TimeSpan.FromSeconds(60));
					// Takes the same lock that the Calls property takes on State.
					lock (exchange.State)
						exchange.Punter("punter1").SessionToken = "ended";
				});

				Assert.True(ExchangeFixture.Run("Website.BRISATO_1bm.BRISATO1bm_Navigational",
					"url=https://wagering.example/brisato1bm/ username=punter1 password=secret1 activityRate=200"));

				// Awaited so that any exception from the background task surfaces before the
				// assertions.
				await endSession;
				// GetBalance fails against the ended session, yet the later ReturnToCards and
				// Logout still run and succeed.
				Assert.Equal(new[] { "Navigate", "Logon", "ClickCard", "ClickRaces", "ReturnToCards" }.Select(a => a + " completed successfully")
					.Concat(new[] { "GetBalance completed with errors", "ReturnToCards completed successfully", "Logout completed successfully" }), Outcomes(mark));
			}
		}
	}
}
