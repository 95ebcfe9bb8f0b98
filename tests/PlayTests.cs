/*
 * Runs the built play program as a child process, one per call, in a fresh temporary folder seeded
 * with a PlayerPrefs.txt, feeds it a whole command script on standard input and splits its output
 * into times and texts. The game's ranking requests leave through the http_proxy setting. It
 * points either at a free loopback port with nothing listening, so every request fails, or at a
 * Leaderboard process started for the test. A Leaderboard keeps its times across every Play call
 * made while it lives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Collections.Generic;
using Xunit;

// Each test starts the built play program as a player would, in its own folder, and reads its lines.
public class PlayTests
{
	/// <summary>
	/// Taps stage 2, which the default prefs unlock and which goes straight to the countdown, then
	/// waits 3 s to cover the 2.4 s countdown, so the next command runs in Main, the only scene
	/// where finish is accepted.
	/// </summary>
	const string ToMain = "tap 2\nwait 3\n";

	/// <summary>
	/// Each output line is a time, a space and a text; "12.34 scene Main" gives the text "scene
	/// Main", and its time is read back by At.
	/// </summary>
	class Output
	{
		public string[] Lines, Texts;
		public Output(string text)
		{
			Lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
			Texts = Lines.Select(l => l[(l.IndexOf(' ') + 1)..]).ToArray();
		}
		/// <summary>
		/// nth counts from zero over lines whose text matches exactly; ElementAt throws when there
		/// are fewer matches.
		/// </summary>
		public float At(string text, int nth = 0) => float.Parse(Lines.Where((l, i) => Texts[i] == text).ElementAt(nth).Split(' ')[0]);
		public int Count(string text) => Texts.Count(t => t == text);
	}

	/// <summary>
	/// The default unlocks stages 1 and 2 and stores no best time.
	/// </summary>
	static string Folder(string prefs = "ClearedStageNum=2\n")
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), prefs);
		return dir;
	}

	/// <summary>
	/// Port 0 picks a port nobody listens on, so the game cannot reach any server.
	/// </summary>
	static Output Play(string dir, string commands, int port = 0)
	{
		var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "play.dll")) { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
		start.Environment["http_proxy"] = "http://127.0.0.1:" + (port == 0 ? FreePort() : port);
		using var play = Process.Start(start);
		play.StandardInput.Write(commands);
		// Closing input ends the game's read loop, so it saves its prefs and exits.
		play.StandardInput.Close();
		// The output is read to the end before waiting, so a full pipe cannot stall the child.
		var output = new Output(play.StandardOutput.ReadToEnd());
		play.WaitForExit();
		Assert.Equal(0, play.ExitCode);
		return output;
	}

	static int FreePort()
	{
		// Binding port 0 lets the system choose a free port, which is released again for the
		// caller to use.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// The leaderboard stand-in on a free loopback port, with these times already posted by other players.
	sealed class Leaderboard : IDisposable
	{
		/// <summary>
		/// The port is chosen when the field is initialised, before the constructor starts the
		/// server on it.
		/// </summary>
		public int Port = FreePort();
		Process server;

		public Leaderboard(params int[] times)
		{
			var start = new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "RankingServer.dll")} --urls http://127.0.0.1:{Port}") { RedirectStandardOutput = true };
			start.Environment["Logging__LogLevel__Default"] = "Warning";
			server = Process.Start(start);
			using var http = new HttpClient();
			// Polls up to 101 times, 100 ms apart; the filter stops catching at tries 100, so that
			// failure propagates.
			for (int tries = 0; ; tries++)
			{
				try { http.GetStringAsync($"http://127.0.0.1:{Port}/pairRanking/times/?best=0").Wait(); break; }
				catch when (tries < 100) { System.Threading.Thread.Sleep(100); }
			}
			// PreBestScore "0" makes the server remove nothing, so each time given here is added.
			// Times are in hundredths, so 2000 is 20 s.
			foreach (var t in times)
				http.PostAsync($"http://127.0.0.1:{Port}/pairRanking/times/add", new FormUrlEncodedContent(new Dictionary<string, string> { ["BestScore"] = t + "", ["PreBestScore"] = "0" })).Wait();
		}

		public void Dispose() => server.Kill();
	}

	[Fact]
	public void StageSelectShowsUnlockedStagesOnly()
	{
		var o = Play(Folder("ClearedStageNum=3\n"), "tap 4\nwait 1\n");
		// Stage buttons are built inactive and only unlocked ones are shown; tap 4 is ignored
		// because Find skips inactive objects, so Count never loads.
		Assert.Equal(new[] { "1 shown", "2 shown", "3 shown" }, o.Texts.Where(t => t.EndsWith(" shown") && char.IsDigit(t[0])));
		Assert.Equal(new[] { "Text: 1", "Text: 2", "Text: 3", "Text: 4", "Text: 5" }, o.Texts.Where(t => t.StartsWith("Text: ")));
		Assert.Contains("SmartBanner at Bottom shown", o.Texts);
		Assert.DoesNotContain("scene Count", o.Texts);
	}

	[Fact]
	public void PickingAStageLoadsTutorialOrCount()
	{
		var o = Play(Folder(), "wait 1\ntap 1\nwait 1\n");
		// The scene loads 0.2 s after the click sound, the fade interval.
		Assert.Equal(0.2f, o.At("scene Tutorial") - o.At("sound BtnClip"), 2);
		o = Play(Folder(), "tap 2\nwait 1\n");
		Assert.Contains("scene Count", o.Texts);
		Assert.Contains("StageText: 【Stage2】", o.Texts);
	}

	[Fact]
	public void BackFadesToTitle()
	{
		var o = Play(Folder(), "tap BackBtn\nwait 1\n");
		Assert.Equal(0.2f, o.At("scene Title") - o.At("sound BtnClip"), 2);
	}

	[Fact]
	public void TutorialShowsOKAfterTenSeconds()
	{
		// The first OKBtn tap misses because OKBtn starts hidden; the second comes after it is
		// shown.
		var o = Play(Folder(), "tap 1\nwait 1\ntap OKBtn\nwait 10\ntap OKBtn\nwait 1\n");
		Assert.Equal("SmartBanner at Bottom hidden", o.Texts[Array.IndexOf(o.Texts, "scene Tutorial") + 1]);
		Assert.Equal(10f, o.At("OKBtn shown") - o.At("scene Tutorial"), 1);
		Assert.True(o.At("scene Count") > o.At("OKBtn shown"));
	}

	[Fact]
	public void CountdownLoadsMain()
	{
		var o = Play(Folder(), ToMain);
		Assert.Contains("RuleText: 请在10秒内完成所有配对！", o.Texts);
		Assert.Equal(3, o.Count("sound CountClip"));
		// Three beeps 0.8 s apart, and Main loads 2.4 s after "3".
		Assert.Equal(0.8f, o.At("CountText: 2") - o.At("CountText: 3"), 2);
		Assert.Equal(0.8f, o.At("CountText: 1") - o.At("CountText: 2"), 2);
		Assert.Equal(2.4f, o.At("scene Main") - o.At("CountText: 3"), 2);
		Assert.True(o.At("SmartBanner at Bottom hidden") >= o.At("scene Count"));
	}

	[Fact]
	public void ResultKeepsTheBestAcrossLaunches()
	{
		var dir = Folder();
		// The tap right after finish lands while the Result buttons are off for 2 s, so it is
		// ignored and Count loads once.
		var o = Play(dir, ToMain + "finish 12.34\ntap RetryBtn\nwait 3\n");
		Assert.Contains("scoreText: Time：12.34s", o.Texts);
		Assert.Contains("NewText shown", o.Texts);
		Assert.Contains("NewRecordEffect shown", o.Texts);
		Assert.Equal(2f, o.At("RetryBtn on") - o.At("RetryBtn off"), 2);
		Assert.Equal(2f, o.At("OutBtn on") - o.At("OutBtn off"), 2);
		Assert.Equal(1, o.Count("scene Count"));
		Assert.Contains("BestScoreText: BEST：12.34s", o.Texts);
		Assert.Equal("SmartBanner at Bottom shown", o.Texts.Last(t => t.StartsWith("SmartBanner")));
		Assert.Contains("PreBestScore=555", File.ReadAllLines(Path.Combine(dir, "PlayerPrefs.txt")));

		// The same folder again: 20 s is worse than the saved 12.34 s, so the best stays and no
		// new-record text appears.
		o = Play(dir, ToMain + "finish 20\nwait 1\n");
		Assert.Contains("scoreText: Time：20.00s", o.Texts);
		Assert.Contains("BestScoreText: BEST：12.34s", o.Texts);
		Assert.DoesNotContain("NewText shown", o.Texts);
	}

	[Fact]
	public void EveryFourthNonRecordShowsAnInterstitial()
	{
		// BestScore=5 makes each 30 s round a non-record; four rounds give one interstitial, after
		// the fourth Result (nth 3).
		var o = Play(Folder("ClearedStageNum=2\nBestScore=5\n"), ToMain + string.Concat(Enumerable.Repeat("finish 30\nwait 1\ntap RetryBtn\nwait 3\n", 4)));
		Assert.Equal(1, o.Count("interstitial shown"));
		Assert.True(o.At("interstitial shown") >= o.At("scene Result", 3));
		Assert.Equal(new[] { "interstitial shown", "interstitial destroyed", "interstitial loaded" }, o.Texts.SkipWhile(t => t != "interstitial shown").Where(t => t.StartsWith("interstitial")));
	}

	[Fact]
	public void ResultButtonsRetryAndLeave()
	{
		var o = Play(Folder("ClearedStageNum=2\nBestScore=5\n"), ToMain + "finish 30\nwait 1\ntap RetryBtn\nwait 3\nfinish 30\nwait 1\ntap OutBtn\nwait 1\n");
		Assert.Equal(2, o.Count("scene Count"));
		// nth 2 is the third click: stage 2, RetryBtn, then OutBtn.
		Assert.Equal(0.2f, o.At("scene Title") - o.At("sound BtnClip", 2), 2);
	}

	[Fact]
	public void AdsLoadAtStartAndManagersSurviveEveryLoad()
	{
		var o = Play(Folder(), "tap 1\nwait 10.5\ntap OKBtn\nwait 3\nfinish 30\nwait 3\ntap OutBtn\nwait 1\n");
		Assert.Equal(new[] { "scene StageSelect", "SmartBanner at Bottom loaded", "MediumRectangle at Center loaded", "MediumRectangle at Center hidden", "interstitial loaded" }, o.Texts.Take(5));
		// Skip(1) drops the banner's "loaded" line; word 3 of "SmartBanner at Bottom shown" is
		// "shown".
		Assert.Equal(new[] { "shown", "hidden", "hidden", "shown" }, o.Texts.Where(t => t.StartsWith("SmartBanner at Bottom ")).Skip(1).Select(t => t.Split(' ')[3]));
		Assert.Contains("scene Title", o.Texts);
		Assert.DoesNotContain(o.Texts, t => t.EndsWith("destroyed"));
	}

	[Fact]
	public void BestIsPostedWithThePreviousOne()
	{
		using var board = new Leaderboard();
		// 20 s posts 2000 with no previous best; 15 s posts 1500 and removes 2000, leaving one
		// stored time, so 1500 ranks at 1 of 1, 100%.
		var o = Play(Folder(), ToMain + "finish 20\nwait 3\ntap RetryBtn\nwait 3\nfinish 15\nwait 3\n", board.Port);
		Assert.Equal(new[] { "POST http://ranking.example/pairRanking/times/add BestScore=2000 PreBestScore=0", "GET http://ranking.example/pairRanking/times/?best=2000",
			"POST http://ranking.example/pairRanking/times/add BestScore=1500 PreBestScore=2000", "GET http://ranking.example/pairRanking/times/?best=1500" }, o.Texts.Where(t => t.Contains("ranking.example")));
		Assert.Equal("RodSideText: 100%", o.Texts.Last(t => t.StartsWith("RodSideText")));
	}

	[Fact]
	public void GaugeShowsTheRank()
	{
		using var board = new Leaderboard(2000, 3000, 4000);
		// 10 s posts 1000 beside 2000, 3000 and 4000; one of four is at or below 1000, giving 25%.
		var o = Play(Folder(), ToMain + "finish 10\nwait 3\n", board.Port);
		Assert.Contains("rankingRod at (0, 3.4)", o.Texts);
		Assert.Contains("RodSideText: 25.0%", o.Texts);
		Assert.Contains("RankImg shown", o.Texts);
		Assert.Contains("LoadingObjs hidden", o.Texts);

		// A best posted in an earlier launch: pulled once, then the saved rank is reused.
		o = Play(Folder("ClearedStageNum=2\nBestScore=10\nPostDoneScore=10\n"), ToMain + "finish 50\nwait 1\ntap RetryBtn\nwait 3\nfinish 50\nwait 1\n", board.Port);
		Assert.Equal(1, o.Count("GET http://ranking.example/pairRanking/times/?best=1000"));
		// The server still holds the 1000 posted by the first run, so the reused rank is again 1
		// of 4.
		Assert.Equal(2, o.Count("RodSideText: 25.0%"));

		// Outside 1..90 s: not posted, pinned.
		o = Play(Folder(), ToMain + "finish 95\nwait 3\n", board.Port);
		Assert.DoesNotContain(o.Texts, t => t.Contains("ranking.example"));
		Assert.Contains("RodSideText: 100%", o.Texts);
		Assert.Contains("rankingRod at (0, -3.8)", o.Texts);
		o = Play(Folder(), ToMain + "finish 0.5\nwait 3\n", board.Port);
		Assert.DoesNotContain(o.Texts, t => t.Contains("ranking.example"));
		Assert.Contains("RodSideText: 0.1%", o.Texts);
	}

	[Fact]
	public void UnreachableLeaderboardSaysSo()
	{
		// No leaderboard, so the request fails and the failure text replaces the rank.
		var o = Play(Folder(), ToMain + "finish 20\nwait 3\n");
		Assert.Contains("LoadingObjs: 未能获取排名信息。\\n请过段时间再重新尝试。", o.Texts);
		Assert.Contains("LoadingImg hidden", o.Texts);
		Assert.DoesNotContain("RankImg shown", o.Texts);
	}
}
