/*
 * Drives the app on a started Device through theory tests and checks both screens and server
 * state: results and stats, awards from passed counts, question reports, a list tab, results
 * queued while the service fails and sent later, and how a session question grades ticks. Take
 * builds a tap script from the server's exam data, and After cuts one screen out of the printed
 * output.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using FenvaTix.Server.Data;
using ServiceQuestion = FenvaTix.Base.Student.Models.ServiceAccess.Question;
using SessionQuestion = FenvaTix.Base.Student.Session.Test.Question;
using static FenvaTix.Tests.StartPageTests;

namespace FenvaTix.Tests;

public class TheoryTestTests
{
	/// <summary>
	/// Opens a test of the list and answers it up to its result page. The questions come shuffled, so
	/// each round taps the answers of every question (the others' are not on the screen), then Next
	/// (Done on the last). An answer named in <paramref name="wrong"/> is ticked instead of the
	/// solutions of its question.
	/// </summary>
	public static string[] Take(Device device, string examId, params string[] wrong)
	{
		var exam = device.Server.State.Exams.First(e => e.Id == examId);
		// For each question, if any of its answers is listed in wrong, only those listed answers
		// are tapped. Otherwise each non-empty answer whose Solutions flag at the same index is
		// true is tapped, so Answers [A, B, C] with Solutions [true, false, true] gives tap A, tap
		// C.
		var taps = exam.Questions.SelectMany(q => q.Answers.Any(wrong.Contains)
			? wrong.Where(q.Answers.Contains)
			: q.Answers.Where((answer, i) => q.Solutions[i] && answer != "")).Select(answer => "tap " + answer);
		// Each round repeats the taps of all questions and adds Next, or Done after the last
		// question; two questions give the taps, tap Next, the taps, tap Done.
		var rounds = exam.Questions.Select((_, i) => taps.Append(i < exam.Questions.Count - 1 ? "tap Next" : "tap Done"));
		return ["tap " + exam.Name, .. rounds.SelectMany(round => round)];
	}

	/// <summary>The screen printed after the first <paramref name="command"/>.</summary>
	public static string After(string output, string command)
	{
		// The slice starts at the echoed command and runs up to the next prompt, so it holds the
		// command and the screen it printed.
		var start = output.IndexOf("\n> " + command + "\n");
		return output[start..output.IndexOf("\n> ", start + 1)];
	}

	[Fact]
	public async Task ATestEndsInItsResultAndTheFirstPassGivesAnAward()
	{
		await using var device = await Device.Start();
		var user = device.Server.State.UserByEmail("student@fenvatix.example");
		// With empty stats, this run's E1001 pass is the first one.
		user.Stats.Clear();

		var output = device.Run([.. Login, "tap Test", .. Take(device, "E1001"), "tap Show results", "tap Next", "tap Done", "tap OK",
			"tap Technik PKW", .. Take(device, "E3001", "Am Ölmessstab"), "tap Show results", "tap Next"]);

		Assert.Contains("Lottie \"passed.json\"", After(output, "tap Done"));
		Assert.Contains("Label \"First theoretical exam passed!\"", output);
		Assert.Contains("== TestPage", After(output, "tap OK"));
		Assert.Contains("Lottie \"failed.json\"", output);
		Assert.Contains("Label \"Wrong\"", output);
		Assert.Contains("Label \"See explanation\"", output);
		Assert.Equal((1, 0), (user.Stats["E1001"].Passed, user.Stats["E1001"].Failed));
		Assert.Equal((0, 1), (user.Stats["E3001"].Passed, user.Stats["E3001"].Failed));
		// There is one saved result per test, in the order taken: E1001 with both questions right,
		// and E3001 with one right and one wrong.
		Assert.Equal([("E1001", 2, 0), ("E3001", 1, 1)], device.Server.State.SavedResults.Select(r => (r.ExamId, r.NumCorrect, r.NumWrong)));
	}

	[Fact]
	public async Task AReportedQuestionReachesTheServiceAndATestClosesAfterTheConfirm()
	{
		await using var device = await Device.Start();

		var output = device.Run([.. Login, "tap Test", "tap Berlin: Vorfahrt", "tap Report", "tap Spelling mistake",
			"type Write Tippfehler im Titel", "tap Submit", "tap close", "tap close", "tap Cancel"]);

		Assert.Contains("Label \"Your feedback was successfully recorded.\"", After(output, "tap Submit"));
		var report = Assert.Single(device.Server.State.Reports);
		Assert.Equal(("INCORRECT_SPELLING", "question", "Tippfehler im Titel"), (report.Report, report.Type, report.Note));
		// Either question may be the reported one, since their order is shuffled.
		Assert.Contains(report.Id, new[] { "Q1001", "Q1002" });
		Assert.Contains("== popup MessageBox ==", output);
		Assert.Contains("== TestPage", Device.LastScreen(output));
	}

	[Fact]
	public async Task ATestOfARegionWithoutANameIsListedOnTheUnnamedTab()
	{
		await using var device = await Device.Start();
		device.Server.State.LocationById("30").Name = "";

		var output = device.Run([.. Login, "tap Test", "tap 2"]);

		var unnamed = Device.LastScreen(output);
		Assert.Contains("Tap \"Questions\" (selected)", unnamed);
		Assert.Contains("Row \"[q3001.jpg] | Technik PKW: Bremsen | 2 Questions\"", unnamed);
	}

	[Fact]
	public async Task AwardsFollowThePassedCounts()
	{
		await using var device = await Device.Start();
		var stats = device.Server.State.UserByEmail("student@fenvatix.example").Stats;
		stats.Clear();
		// Because the other tests already have two passes, E1001's count alone decides each award.
		stats["E1002"] = new Stat { Passed = 2 };
		stats["E3001"] = new Stat { Passed = 2 };
		// The result page's close ends the test as Done does.
		var pass = Take(device, "E1001").Append("tap close").ToArray();

		var output = device.Run([.. Login, "tap Test", .. pass, "tap OK", .. pass, "tap OK", .. pass]);

		// Every test passed once, then every test twice; after that no award.
		var awards = Regex.Matches(output, "== AwardPage ==\n.*\n\\[2\\] Label \"(.*)\"").Select(m => m.Groups[1].Value);
		Assert.Equal(["Theoretical exams passed!", "Theoretical exams passed w/o errors!"], awards);
		Assert.Contains("== TestPage", Device.LastScreen(output));
	}

	[Fact]
	public async Task AResultTheServiceDidNotTakeIsSentFromTheStartPageTwoMinutesLater()
	{
		await using var device = await Device.Start();
		device.Run(Login);
		// An unreachable service address makes the upload fail, so the result is put in the
		// pending queue.
		device.Settings["FENVATIX_SERVICE_URL"] = "http://127.0.0.1:9/api/";

		var offline = device.Run(["tap Test", .. Take(device, "E1001")]);

		Assert.Contains("Lottie \"passed.json\"", Device.LastScreen(offline));
		var file = Path.Combine(device.DataDir, "PendingTestResults.json");
		var queue = JsonNode.Parse(File.ReadAllText(file)).AsArray();
		var fresh = (long)Assert.Single(queue)["Timestamp"];
		// A copy three minutes older is due; the fresh one is held back.
		var due = queue[0].DeepClone();
		// Subtracting 180 seconds puts the copy past the two-minute limit, while the fresh entry
		// stays within it.
		due["Timestamp"] = fresh - 180;
		queue.Add(due);
		File.WriteAllText(file, queue.ToJsonString());
		device.Settings.Remove("FENVATIX_SERVICE_URL");

		// With the default service restored, a plain screen command lets the start page send due
		// results.
		device.Run("screen");

		var sent = Assert.Single(device.Server.State.SavedResults);
		// The sent time is the queued Timestamp, not the moment of sending.
		Assert.Equal(("E1001", 2, 0, fresh - 180), (sent.ExamId, sent.NumCorrect, sent.NumWrong, sent.Time));
		// Only the fresh entry stays in the file.
		Assert.Equal([fresh], JsonNode.Parse(File.ReadAllText(file)).AsArray().Select(r => (long)r["Timestamp"]));
	}

	[Fact]
	public void AQuestionIsRightOnlyWhenEveryAnswerIsTickedAsItsSolutionSays()
	{
		var question = new SessionQuestion(new ServiceQuestion { Answers = ["Rot", " ", "Grün", "Blau"], Solutions = [true, true, false, true] });
		void Tick(params string[] titles) { foreach (var answer in question.Answers) answer.Checked = titles.Contains(answer.Title); }

		// The whitespace-only answer is dropped, and the other three keep their original order.
		Assert.Equal(["Rot", "Grün", "Blau"], question.Answers.OrderBy(a => a.Index).Select(a => a.Title));
		// Rot alone misses Blau, and adding Grün ticks a non-solution, so both of these attempts
		// are wrong.
		Tick("Rot");
		Assert.False(question.IsCorrect);
		Tick("Rot", "Grün", "Blau");
		Assert.False(question.IsCorrect);
		Tick("Rot", "Blau");
		Assert.True(question.IsCorrect);
		// The result records each kept answer's tick as 1 or 0, in the order Rot, Grün, Blau.
		Assert.Equal([1, 0, 1], question.QuestionResult.Answers);
	}
}
