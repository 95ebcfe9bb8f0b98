// Stand-in for the game's leaderboard server, not on these machines: times are kept in memory, in
// hundredths of a second.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.Create(args);
var times = new List<double>();

// Drops the player's previous best unless it is "0", then stores the new one.
app.MapPost("/pairRanking/times/add", async (HttpRequest request) =>
{
	var form = await request.ReadFormAsync();
	lock (times)
	{
		if (form["PreBestScore"] != "0") times.Remove(double.Parse(form["PreBestScore"]));
		times.Add(double.Parse(form["BestScore"]));
	}
	return Results.Json(new { postResult = "true" });
});

// The percentage of stored times at or below best; 100 when none are stored.
app.MapGet("/pairRanking/times/", (double best) =>
{
	lock (times) return Results.Json(new { rank = times.Count == 0 ? 100 : 100.0 * times.Count(t => t <= best) / times.Count });
});

app.Run();
