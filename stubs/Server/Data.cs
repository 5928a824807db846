// Stands in for the driving-school service: the records of its data (schools, users, serials,
// locations, exams, lists, basic tasks, lessons, demo cities) as seed.json spells them in snake_case,
// and the records it keeps (results, reports, purchase reports). Used through ServiceState.
namespace FenvaTix.Server.Data;

public class Settings
{
    public bool AllowLocationChange { get; set; }
    public bool ManeuversEnabled { get; set; }
    public bool Languages { get; set; }
}

public class School
{
    public string Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string Logo { get; set; }
    /// <summary>Regions a newly registered student of this school starts with.</summary>
    public List<string> Regions { get; set; } = new();
}

public class Stat
{
    public int Passed { get; set; }
    public int Failed { get; set; }
}

public class UserAccount
{
    public string Id { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string Token { get; set; }
    public string Firstname { get; set; }
    public string Lastname { get; set; }
    public string Photo { get; set; }
    public string Language { get; set; }
    /// <summary>1 = demo account, 0 = full student.</summary>
    public int Demo { get; set; }
    public string School { get; set; }
    /// <summary>Demo driving-school name (praxisschoolname).</summary>
    public string SchoolName { get; set; }
    /// <summary>Demo city (praxisdemosetcity).</summary>
    public string City { get; set; }
    /// <summary>Serial that registered or unlocked this account.</summary>
    public string Serial { get; set; }
    /// <summary>Activated location ids (regions and tech packages).</summary>
    public HashSet<string> Regions { get; set; } = new();
    /// <summary>Per-test statistics by exam id.</summary>
    public Dictionary<string, Stat> Stats { get; set; } = new();
    /// <summary>Passed basic tasks and lessons.</summary>
    public HashSet<string> PassedTasks { get; set; } = new();
    /// <summary>Resume index per basic task / lesson.</summary>
    public Dictionary<string, int> Progress { get; set; } = new();
    /// <summary>List items whose video was watched to the end.</summary>
    public HashSet<string> Seen { get; set; } = new();
}

public class Serial
{
    public string Code { get; set; }
    public bool Used { get; set; }
    public string UsedBy { get; set; }
    /// <summary>Set when the serial belongs to another app.</summary>
    public string App { get; set; }
}

public class Location
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool Tech { get; set; }
}

public class ExamQuestion
{
    public string Id { get; set; }
    public string Question { get; set; }
    public List<string> Answers { get; set; } = new();
    public List<bool> Solutions { get; set; } = new();
    public bool Checkpoint { get; set; }
    public string VideoUrl { get; set; }
    public string VideoThumb { get; set; }
    public long VideoSize { get; set; }
}

public class Exam
{
    public string Id { get; set; }
    public string Name { get; set; }
    /// <summary>Location id (tests only).</summary>
    public string Region { get; set; }
    public bool Playable { get; set; }
    public List<ExamQuestion> Questions { get; set; } = new();
}

public class TaskData : Exam
{
    public string DetailVideoId { get; set; }
    public string DetailVideo { get; set; }
    public string DetailVideoThumb { get; set; }
    public long DetailVideoSize { get; set; }
    /// <summary>Task icon; for lessons the chapter title.</summary>
    public string Icon { get; set; }
    public string TaskImage { get; set; }
}

public class LicenseClass
{
    public string Id { get; set; }
    public string Class { get; set; }
    public string Head { get; set; }
    public List<TaskData> Exams { get; set; } = new();
}

public class Geo
{
    public double Lat { get; set; }
    public double Lon { get; set; }
}

public class Video
{
    public string Url { get; set; }
    public string Thumb { get; set; }
    public long Size { get; set; }
}

public class Item
{
    public string Id { get; set; }
    public string Name { get; set; }
    public Geo Geo { get; set; }
    /// <summary>0 none, 1 open, 2 done (done also once the student has seen the video).</summary>
    public int Homework { get; set; }
    public int Rating { get; set; }
    public bool Playable { get; set; }
    public Video Video { get; set; }
}

public class Group
{
    public string Id { get; set; }
    public string Name { get; set; }
    public List<Item> Items { get; set; } = new();
}

/// <summary>A list tab; its id is the id of its location.</summary>
public class Card
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool ShowMap { get; set; }
    public List<Group> Groups { get; set; } = new();
}

public class DemoCity
{
    public string Id { get; set; }
    public string Name { get; set; }
    public List<string> Zips { get; set; } = new();
    public double Lat { get; set; }
    public double Lon { get; set; }
    /// <summary>Location the demo account gets when it picks this city.</summary>
    public string Region { get; set; }
}

public record SavedResult(string UserId, string ExamId, int NumCorrect, int NumWrong, long Time, string Source, string Exam);
public record ReportEntry(string UserId, string Report, string Type, string Id, string Note);
public record PurchaseReport(string PlatformId, string Username, string PackageType, string TransactionId, string ReceiptData, string CsharpLog);
