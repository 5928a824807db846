/*
 * Tests drive a logged-in Device through basic tasks and lesson chapters, then check the printed
 * screens together with the server's progress, passed tasks and saved results. Login and After
 * come from the statically imported test classes. The theory test calls GetBasicTaskProgress
 * directly on a SessionData whose cached progress and task are built by hand.
 */
using System.Runtime.CompilerServices;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using TestProgress = FenvaTix.Base.Student.Session.Test.TestProgress;
using static FenvaTix.Tests.StartPageTests;
using static FenvaTix.Tests.TheoryTestTests;

namespace FenvaTix.Tests;

public class BasicTaskTests
{
	/// <summary>Ticks one answer of each question in turn, evaluates it and goes on.</summary>
	static string[] Answer(params string[] answers) => answers.SelectMany(a => new[] { "tap " + a, "tap Evaluate", "tap Next" }).ToArray();

	[Fact]
	public async Task ABasicTaskGoesBackToItsCheckpointResumesAfterARestartAndItsClassAwardShowsOnce()
	{
		await using var device = await Device.Start();
		// Later assertions read this user's Progress and PassedTasks as the runs change them.
		var user = device.Server.State.UserByEmail("student@fenvatix.example");

		var first = device.Run([.. Login, "tap Basic tasks", "tap Play", "play", "tap Show questions", "tap I understand",
			.. Answer("Ja", "1. Gang"), "tap Next task", .. Answer("Nein"), "tap Repeat"]);

		Assert.Contains("Video \"/media/task-berg-detail.mp4\" (playing)", After(first, "tap Play"));
		Assert.Contains("Lottie \"checkpoint.json\"", first);
		Assert.Contains("Label \"Task failed\"", first);
		var repeated = Device.LastScreen(first);
		Assert.Contains("Lassen Sie die Kupplung langsam kommen?", repeated);
		Assert.DoesNotContain("Tap \"check\"", repeated);
		// After the failed run, the service holds progress 2 for the task.
		Assert.Equal(2, user.Progress["B2001"]);

		// The progress kept on the phone comes before the service's.
		user.Progress["B2001"] = 0;
		var second = device.Run(["tap Basic tasks", "tap Show questions", .. Answer("Ja"), "tap Done",
			"tap 3", "tap Show questions", .. Answer("Zur nächsten Pylone", "Gleichmäßig"), "tap Done", "tap OK",
			"tap Show questions", .. Answer("Zur nächsten Pylone", "Gleichmäßig"), "tap Done"]);

		Assert.Contains("Label \"3/3\"", After(second, "tap Show questions"));
		Assert.Contains("Label \"Task completed\"", After(second, "tap Next"));
		// Splitting on the award marker gives one part more than it occurs, so 2 means the class
		// award showed once, even though the last task is finished twice.
		Assert.Equal(2, second.Split("== AwardPage ==").Length);
		Assert.Contains("Image \"class_a\"", second);
		Assert.Contains("== BasicTasksPage", Device.LastScreen(second));
		Assert.Superset(new HashSet<string> { "B2001", "B2101" }, user.PassedTasks);
		var saved = device.Server.State.SavedResults.First(r => r.ExamId == "B2001");
		// The saved result for the task counts 3 correct and 0 wrong, with no exam attached.
		Assert.Equal((3, 0, null), (saved.NumCorrect, saved.NumWrong, saved.Exam));
	}

	[Fact]
	public async Task ALessonChapterIsAnsweredToItsEnd()
	{
		await using var device = await Device.Start();

		var output = device.Run([.. Login, "tap more", "tap %{name}", "tap Kapitel 1", "tap Abbiegen", "tap Show questions",
			.. Answer("Fußgängern", "Rechtzeitig vorher"), "tap Done"]);

		// Right after the chapter opens, its Show questions button is disabled.
		Assert.Contains("Button \"Show questions\" (disabled)", After(output, "tap Kapitel 1"));
		Assert.Contains("Label \"Task completed\"", output);
		Assert.Contains("== LessonDetailPage", Device.LastScreen(output));
		Assert.Contains("L3002", device.Server.State.UserByEmail("student@fenvatix.example").PassedTasks);
	}

	/// <summary>
	/// With no cached entry, the service's 1 is used; a cached 2 wins over it; cached 4 and -1 fall
	/// outside the task and give 0; a passed task gives 3, its four questions less the blank one.
	/// </summary>
	[Theory]
	[InlineData(null, 1, false, 1)]
	[InlineData(2, 1, false, 2)]
	[InlineData(4, 1, false, 0)]
	[InlineData(-1, 1, false, 0)]
	[InlineData(0, 0, true, 3)]
	public void BasicTaskProgressIsTheCachedOneBeforeTheServicesClampedAndFullOncePassed(int? cached, int service, bool passed, int expected)
	{
		// GetUninitializedObject skips SessionData's constructor, so only TestProgresses is set
		// here.
		var session = (SessionData)RuntimeHelpers.GetUninitializedObject(typeof(SessionData));
		session.TestProgresses = cached is int progress ? [new TestProgress { TestId = "B1", Progress = progress }] : [];
		var question = new Question { Answers = ["Ja"], Solutions = [true] };
		var blank = new Question { Answers = [" "], Solutions = [false] };
		var task = new BasicTask { Id = "B1", Progress = service, Passed = passed, Questions = [question, question, blank, question] };

		Assert.Equal(expected, session.GetBasicTaskProgress(task));
	}
}
