// Stands in for the driving-school service: the start API (in-process or alone), the /api/ endpoints
// as the app's RequestManager calls them (form POSTs, JSON answers with "status" as a string) and the
// /media/ placeholders at their declared sizes.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using FenvaTix.Server.Data;

namespace FenvaTix.Server;

/// <summary>A started stand-in; disposing it stops the server.</summary>
public sealed class RunningServer : IAsyncDisposable
{
    readonly WebApplication _app;
    int _stopped;

    internal RunningServer(WebApplication app, string baseAddress, ServiceState state)
    {
        _app = app;
        BaseAddress = baseAddress;
        State = state;
    }

    /// <summary>Bound address with a trailing slash, e.g. "http://127.0.0.1:41234/".</summary>
    public string BaseAddress { get; }
    /// <summary>What the app's ServiceUrlBase should be: BaseAddress + "api/".</summary>
    public string ApiAddress => BaseAddress + "api/";
    /// <summary>Live state; lock on it while reading it during requests.</summary>
    public ServiceState State { get; }

    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _stopped, 1) == 1) return;
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}

public static class StandInServer
{
    /// <summary>
    /// Starts the stand-in on 127.0.0.1 at the port of <paramref name="url"/> (0 = a free one), with
    /// fresh state from <paramref name="seedFile"/> or the embedded seed.json. <paramref name="log"/>
    /// gets one line per request when given.
    /// </summary>
    public static async Task<RunningServer> StartAsync(string url = "http://127.0.0.1:0", string seedFile = null, TextWriter log = null)
    {
        var state = ServiceState.Load(seedFile);
        var port = new Uri(url).Port;

        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseKestrelCore().ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        builder.Services.AddRoutingCore();
        var app = builder.Build();
        if (log != null)
            app.Use(async (ctx, next) =>
            {
                await next(ctx);
                lock (log) log.WriteLine($"{ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode} {ctx.Items["status"]}");
            });
        Api.Map(app, state);
        await app.StartAsync();

        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        return new RunningServer(app, address.TrimEnd('/') + "/", state);
    }
}

/// <summary>The service's endpoints. Every handler runs under a lock on the state.</summary>
static class Api
{
    static readonly string NoError = null;
    static readonly JsonSerializerOptions Out = new() { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly Regex SerialFormat = new(@"^[^-]{4}-[^-]{4}-[^-]{4}-[^-]{4}-[^-]+$");
    static readonly Regex EmailFormat = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    static readonly string[] ReportTypes = ["INCORRECT_QUESTION", "DUPLICATE", "SITUATION_DOES_NOT_EXIST", "UNCOVERED_LICENSEPLATE_OR_PERSON", "INCORRECT_SPELLING", "OTHER"];

    /// <summary>One API call: its form, the caller's user (when it has a session) and the base for media URLs.</summary>
    sealed class Call(IFormCollection form, string baseUrl)
    {
        public UserAccount User;
        public string this[string key] => form.TryGetValue(key, out var v) ? v.ToString() : null;
        public bool Has(string key) => form.ContainsKey(key);
        public string Abs(string path) => string.IsNullOrEmpty(path) || path.Contains("://") ? path : baseUrl + path.TrimStart('/');
    }

    static object Ok(string status = "100") => new { status, error = NoError };
    static object Fail(string status, string error) => new { status, error };

    public static void Map(WebApplication app, ServiceState s)
    {
        // POST /api/<path>; with needsSession, an unknown or ended session_id gets "112".
        void Post(string path, bool needsSession, Func<Call, object> handler) => app.MapPost("/api/" + path, async ctx =>
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
            var call = new Call(form, $"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.PathBase}/");
            JsonNode answer;
            lock (s)
            {
                call.User = s.UserBySession(call["session_id"]);
                answer = JsonSerializer.SerializeToNode(needsSession && call.User == null ? Fail("112", "SessionNotValid") : handler(call), Out);
            }
            ctx.Items["status"] = (string)answer["status"];
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(answer.ToJsonString(Out));
        });

        // ---- account ----
        Post("praxislogin", false, c =>
        {
            if (c["site"] != s.Site) return Fail("103", "SiteNotValid");
            var token = c["token"];
            var user = !string.IsNullOrEmpty(token)
                ? s.Users.FirstOrDefault(u => u.Token == token)
                : s.UserByEmail(c["email"]) is { } u && !string.IsNullOrEmpty(c["password"]) && u.Password == c["password"] ? u : null;
            if (user == null) return Fail("101", "LoginNotValid");
            var sessionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            s.Sessions[sessionId] = user.Id;
            return new { status = "100", error = NoError, session_id = sessionId, user_id = user.Id };
        });

        Post("praxislogout", true, c =>
        {
            s.Sessions.Remove(c["session_id"]);
            return Ok();
        });

        Post("pwreset", false, c =>
        {
            var email = c["email"]?.Trim() ?? "";
            if (!EmailFormat.IsMatch(email)) return Fail("0", "fsmResetPasswordEMailNotValid");
            if (s.UserByEmail(email) == null) return Fail("0", "fsmResetPasswordEMailUnknown");
            s.PasswordResets.Add(email);
            return Ok("1");
        });

        // Serial check shared by regcode and register: "1" bad (or, in add-on mode, malformed),
        // "2" unknown in add-on mode, "5" another app's, "4" used, "0" fine.
        (string status, string error, Serial serial) CheckSerial(string code, bool addOn)
        {
            code = (code ?? "").Replace(" ", "").ToUpperInvariant();
            if (!SerialFormat.IsMatch(code)) return ("1", "SerialNotValid", null);
            var serial = s.Serials.FirstOrDefault(x => x.Code == code);
            if (serial == null) return (addOn ? "2" : "1", "SerialNotValid", null);
            if (serial.App != null) return ("5", "SerialOtherApp", serial);
            if (serial.Used) return ("4", "SerialUsed", serial);
            return ("0", NoError, serial);
        }
        School SchoolByCode(string code) => s.Schools.FirstOrDefault(x => x.Code == code?.Trim().ToUpperInvariant());

        Post("regcode", false, c =>
        {
            var addOn = c["addon"] == "1";
            if (addOn && c.User == null) return Fail("112", "SessionNotValid");
            var (status, error, serial) = CheckSerial(c["regcode"], addOn);
            if (status != "0") return Fail(status, error);
            if (!addOn)
                return SchoolByCode(c["schoolcode"]) == null ? Fail("3", "DrivingSchoolCodeNotValid") : Ok("0");
            // Add-on: the serial unlocks the logged-in (demo) account.
            serial.Used = true;
            serial.UsedBy = c.User.Id;
            c.User.Serial = serial.Code;
            c.User.Demo = 0;
            return Ok("0");
        });

        // Every refusal is status "1"; the client tells them apart by "error".
        Post("register", false, c =>
        {
            var (status, error, serial) = CheckSerial(c["regcode"], false);
            if (status != "0") return Fail("1", error);
            var school = SchoolByCode(c["schoolcode"]);
            if (school == null) return Fail("1", "DrivingSchoolCodeNotValid");
            if (string.IsNullOrWhiteSpace(c["firstname"]) || string.IsNullOrWhiteSpace(c["lastname"])) return Fail("1", "NameMissing");
            var email = c["email"]?.Trim() ?? "";
            if (!EmailFormat.IsMatch(email)) return Fail("1", "EmailAddressNotValid");
            if (s.UserByEmail(email) != null) return Fail("1", "LoginExists");
            if (string.IsNullOrEmpty(c["password"])) return Fail("1", "PasswordNotValid");
            var n = s.Users.Count + 1;
            while (s.UserById("U" + n) != null) n++;
            s.Users.Add(new UserAccount
            {
                Id = "U" + n, Email = email, Password = c["password"], Firstname = c["firstname"].Trim(), Lastname = c["lastname"].Trim(),
                Demo = 0, School = school.Id, Serial = serial.Code, Regions = new HashSet<string>(school.Regions),
            });
            serial.Used = true;
            serial.UsedBy = "U" + n;
            return Ok("0");
        });

        // ---- startup data ----
        IEnumerable<Exam> VisibleExams(UserAccount u) => s.Exams.Where(e => u.Regions.Contains(e.Region));
        bool Playable(UserAccount u, bool flag) => flag || u.Demo == 0;   // locks apply to demo accounts only
        object Region(string id) => s.LocationById(id) is { } l ? new { id = l.Id, name = l.Name, tech = l.Tech, istechpackage = l.Tech } : null;
        object Question(Call c, ExamQuestion q) => new
        {
            id = q.Id, question = q.Question, answers = q.Answers, solutions = q.Solutions, checkpoint = q.Checkpoint,
            video_url = c.Abs(q.VideoUrl), video_thumb = c.Abs(q.VideoThumb), video_size = q.VideoSize,
        };

        Post("praxisstats", true, c =>
        {
            var u = c.User;
            var school = s.Schools.FirstOrDefault(x => x.Id == u.School);
            var logo = c.Abs(school?.Logo);
            return new
            {
                status = "100", error = NoError,
                settings = new { allow_location_change = s.Settings.AllowLocationChange, maneuvers_enabled = s.Settings.ManeuversEnabled, languages = s.Settings.Languages },
                user = new
                {
                    id = u.Id, firstname = u.Firstname, lastname = u.Lastname, email = u.Email, photo = c.Abs(u.Photo),
                    onesignal_auth_hash = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes("fenvatix-stand-in"), Encoding.UTF8.GetBytes(u.Id))).ToLowerInvariant(),
                    language = u.Language, demo = u.Demo,
                },
                drivingschool = new { id = school?.Id, name = u.SchoolName ?? school?.Name, logo, logourl = logo },
                exams = VisibleExams(u).Select(e => new { id = e.Id, passed = u.Stats.GetValueOrDefault(e.Id)?.Passed ?? 0, failed = u.Stats.GetValueOrDefault(e.Id)?.Failed ?? 0 }),
            };
        });

        Post("savelanguage", true, c =>
        {
            var lang = c["lang"]?.Trim().ToLowerInvariant();
            if (lang == null || !s.Languages.Contains(lang)) return Fail("102", "LanguageNotValid");
            c.User.Language = lang;
            return Ok(s.LanguagesNotReady.Contains(lang) ? "101" : "100");
        });

        Post("getstudentcards", true, c =>
        {
            var u = c.User;
            return new
            {
                status = "100", error = NoError,
                cards = s.Cards.Where(card => u.Regions.Contains(card.Id)).Select(card => new
                {
                    id = card.Id, name = card.Name, city = Region(card.Id), show_map = card.ShowMap,
                    groups = card.Groups.Select(g => new
                    {
                        id = g.Id, name = g.Name,
                        items = g.Items.Select(i => new
                        {
                            id = i.Id, name = i.Name,
                            geo = i.Geo == null ? null : new { lat = i.Geo.Lat, lon = i.Geo.Lon },
                            seen = u.Seen.Contains(i.Id),
                            homework = i.Homework == 1 && u.Seen.Contains(i.Id) ? 2 : i.Homework,
                            rating = i.Rating,
                            playable = Playable(u, i.Playable),
                            video = i.Video == null ? null : new { url = c.Abs(i.Video.Url), thumb = c.Abs(i.Video.Thumb), size = i.Video.Size },
                        }),
                    }),
                }),
            };
        });

        Post("praxisexams", true, c =>
        {
            var withQuestions = c["include_questions"] == "1";
            return new
            {
                status = "100", error = NoError,
                exams = VisibleExams(c.User).Select(e => new
                {
                    id = e.Id, name = e.Name, playable = Playable(c.User, e.Playable), region = Region(e.Region),
                    questions = withQuestions ? e.Questions.Select(q => Question(c, q)) : Enumerable.Empty<object>(),
                }),
            };
        });

        Post("maneuvers", true, c =>
        {
            var u = c.User;
            var classes = c["theory"] == "1" ? s.Lessons : s.Maneuvers;
            return new
            {
                status = "100", error = NoError,
                classes = classes.Select(cl => new
                {
                    id = cl.Id, @class = cl.Class, head = c.Abs(cl.Head),
                    exams = cl.Exams.Select(t => new
                    {
                        id = t.Id, name = t.Name, region = Region(t.Region), playable = Playable(u, t.Playable),
                        questions = t.Questions.Select(q => Question(c, q)),
                        passed = u.PassedTasks.Contains(t.Id), progress = u.Progress.GetValueOrDefault(t.Id),
                        detail_video_id = t.DetailVideoId, detail_video = c.Abs(t.DetailVideo), detail_video_thumb = c.Abs(t.DetailVideoThumb),
                        detail_video_size = t.DetailVideoSize, icon = t.Icon, task_image = c.Abs(t.TaskImage),
                    }),
                }),
            };
        });

        // ---- results and progress ----
        Post("praxissaveexam", true, c =>
        {
            var u = c.User;
            var id = c["exam_id"];
            var exam = s.AllExams.FirstOrDefault(e => e.Id == id);
            if (exam == null) return Fail("104", "ExamNotFound");
            if (!int.TryParse(c["num_correct"], out var correct) || !int.TryParse(c["num_wrong"], out var wrong) || !long.TryParse(c["time"], out var time) || correct < 0 || wrong < 0)
                return Fail("102", "ParameterNotValid");
            var answers = c["exam"];
            if (!string.IsNullOrEmpty(answers))
                try { JsonDocument.Parse(answers).Dispose(); } catch (JsonException) { return Fail("102", "ParameterNotValid"); }
            if (s.SavedResults.Any(r => r.UserId == u.Id && r.ExamId == id && r.Time == time)) return Ok();   // a resend
            s.SavedResults.Add(new SavedResult(u.Id, id, correct, wrong, time, c["source"], answers));
            if (exam is TaskData)
            {
                if (wrong == 0) u.PassedTasks.Add(id);
            }
            else
            {
                var stat = u.Stats.TryGetValue(id, out var st) ? st : u.Stats[id] = new Stat();
                if (wrong == 0) stat.Passed++; else stat.Failed++;
            }
            return Ok();
        });

        Post("praxisexamsaveprogress", true, c =>
        {
            var id = c["exam_id"];
            if (s.AllTasks.All(t => t.Id != id)) return Fail("104", "ExamNotFound");
            if (!int.TryParse(c["question_index"], out var index) || index < 0) return Fail("102", "ParameterNotValid");
            c.User.Progress[id] = index;
            return Ok();
        });

        Post("videoseen", true, c =>
        {
            var id = c["seen"];
            if (s.AllItems.All(i => i.Id != id)) return Fail("104", "ItemNotFound");
            c.User.Seen.Add(id);
            return Ok();
        });

        // Success is "0" here, as the client's report sheet expects; refusals "1".
        Post("report", true, c =>
        {
            var type = c["type"];
            var id = c["id"];
            if (!ReportTypes.Contains(c["report"]) || (type != "question" && type != "item")) return Fail("1", "ReportNotValid");
            var known = type == "question" ? s.AllExams.SelectMany(e => e.Questions).Any(q => q.Id == id) : s.AllItems.Any(i => i.Id == id);
            if (!known) return Fail("1", "ReportTargetNotFound");
            s.Reports.Add(new ReportEntry(c.User.Id, c["report"], type, id, c["note"] ?? ""));
            return Ok("0");
        });

        // ---- regions ----
        Post("praxissetlocation", true, c =>
        {
            var u = c.User;
            if (c.Has("id"))
            {
                List<string> ids;
                try { ids = JsonSerializer.Deserialize<List<string>>(c["id"]); } catch (JsonException) { ids = null; }
                if (ids == null) return Fail("102", "ParameterNotValid");
                if (ids.FirstOrDefault(i => s.LocationById(i) == null) is { } unknown) return Fail("104", "LocationNotFound: " + unknown);
                if (s.Settings.AllowLocationChange)
                {
                    if (c["removeunused"] == "1") u.Regions.Clear();
                    u.Regions.UnionWith(ids);
                }
                return Ok();
            }
            var withTech = c["include_tech"] == "1";
            var withSizes = c["include_sizes"] == "1";
            return new
            {
                status = "100", error = NoError,
                locations = s.Locations.Where(l => withTech || !l.Tech).Select(l => new
                {
                    id = l.Id, name = l.Name, activated = u.Regions.Contains(l.Id), tech = l.Tech, bytes = withSizes ? s.LocationBytes(l.Id) : 0,
                }),
            };
        });

        // ---- demo ----
        UserAccount DemoAccount(Call c)
        {
            var token = c["token"];
            var user = !string.IsNullOrEmpty(token)
                ? s.Users.FirstOrDefault(u => u.Token == token)
                : s.UserByEmail(c["user"]) is { } u && !string.IsNullOrEmpty(c["password"]) && u.Password == c["password"] ? u : null;
            return user?.Demo == 1 ? user : null;
        }

        Post("praxisdemocities", false, c =>
        {
            if (DemoAccount(c) == null) return Fail("110", "DemoAccountNotValid");
            double lat, lon;
            var zip = c["zip"]?.Trim();
            if (!string.IsNullOrEmpty(zip))
            {
                var home = s.DemoCities.FirstOrDefault(x => x.Zips.Contains(zip));
                if (home == null) return Fail("105", "ZipNotFound");
                (lat, lon) = (home.Lat, home.Lon);
            }
            else if (!(double.TryParse(c["lat"], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                       && double.TryParse(c["lon"], NumberStyles.Float, CultureInfo.InvariantCulture, out lon)
                       && Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180))
                return Fail("102", "LocationMissing");
            return new
            {
                status = "100", error = NoError,
                cities = s.DemoCities.Select(x => new { id = x.Id, name = x.Name, distance = (int)Math.Round(Haversine(lat, lon, x.Lat, x.Lon)) })
                    .OrderBy(x => x.distance).ThenBy(x => x.id, StringComparer.Ordinal),
            };
        });

        Post("praxisdemosetcity", false, c =>
        {
            var demo = DemoAccount(c);
            if (demo == null) return Fail("110", "DemoAccountNotValid");
            var city = s.DemoCities.FirstOrDefault(x => x.Id == c["city_id"]);
            if (city == null) return Fail("104", "CityNotFound");
            demo.City = city.Id;
            demo.Regions = new HashSet<string> { city.Region };
            return Ok();
        });

        Post("praxisschoolname", true, c =>
        {
            var name = c["name"]?.Trim();
            if (string.IsNullOrEmpty(name)) return Fail("102", "ParameterNotValid");
            c.User.SchoolName = name;
            return Ok();
        });

        // ---- the app library's purchase report ----
        Post("sendpurchaseresponse", false, c =>
        {
            s.PurchaseReports.Add(new PurchaseReport(c["platform_id"], c["username"], c["package_type"], c["transaction_id"], c["receipt_data"], c["csharp_log"]));
            return Ok();
        });

        // ---- media: placeholders at exactly the declared size ----
        var cache = new ConcurrentDictionary<string, byte[]>();
        app.MapMethods("/media/{name}", ["GET", "HEAD"], async ctx =>
        {
            var name = (string)ctx.Request.RouteValues["name"];
            long size;
            lock (s)
                if (!s.Media.TryGetValue(name, out size)) size = -1;
            if (size < 0) { ctx.Response.StatusCode = 404; return; }
            var bytes = cache.GetOrAdd(name, n => Placeholder(n, size));
            await Results.File(bytes, name.EndsWith(".mp4") ? "video/mp4" : "image/jpeg", enableRangeProcessing: true).ExecuteAsync(ctx);
        });
    }

    /// <summary>Great-circle distance in metres.</summary>
    static double Haversine(double lat1, double lon1, double lat2, double lon2)
    {
        static double Rad(double d) => d * Math.PI / 180;
        var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    // An 8x8 grey baseline JPEG (one DC-only block), valid up to its end marker; zeros may follow.
    static readonly byte[] Jpeg = Convert.FromHexString(
        "FFD8" + "FFE000104A46494600010100000100010000" + "FFDB004300" + string.Concat(Enumerable.Repeat("01", 64)) +
        "FFC0000B080008000801011100" + "FFC4001400" + "01" + new string('0', 30) + "00" + "FFC4001410" + "01" + new string('0', 30) + "00" +
        "FFDA000801010000" + "3F00" + "3F" + "FFD9");

    /// <summary>A JPEG, or an MP4 "ftyp" box followed by one "free" box, padded with zeros to <paramref name="size"/> bytes.</summary>
    static byte[] Placeholder(string name, long size)
    {
        var bytes = new byte[size];
        byte[] head = Jpeg;
        if (name.EndsWith(".mp4") && size >= 36)
        {
            head = [0, 0, 0, 28, .. "ftypisom"u8, 0, 0, 2, 0, .. "isomiso2mp41"u8, 0, 0, 0, 0, .. "free"u8];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(head.AsSpan(28), (uint)(size - 28));
        }
        head.AsSpan(0, (int)Math.Min(head.Length, size)).CopyTo(bytes);
        return bytes;
    }
}
