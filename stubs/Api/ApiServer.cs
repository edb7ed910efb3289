// Stand-in for every server the app calls: the API (RSRApp.ApiBaseUrl = {base}api/), the lookup lists
// (RSRApp.ApiBaseUrlUiSettings = {base}, lists at api/lookups/{name}), the blob store (RSRApp.BlobBaseUrl =
// {base}blob/) and the notification backend (Config.BackendServiceEndpoint = {base}). Every answer is
// computed from the in-memory ApiState. Business errors are HTTP 200 with IsError and a MessageID from
// the app's APIMessages; an authenticated call without a valid "rsr <token>" gets 401.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ApiStub;

public static class ApiServer
{
    /// <summary>The APIMessages keys this server answers with.</summary>
    public static class Msg
    {
        public const string NotAuthorised = "rsr-0002";
        public const string Invalid = "rsr-0003";
        public const string NotFound = "rsr-0004";
        public const string BadCredentials = "rcam-2001";
        public const string UsernameTaken = "rcam-2002";
        public const string BadVerificationCode = "rcam-2003";
        public const string BadActivationCode = "rcam-4010";
        public const string NoLink = "rcam-4011";
        public const string JobsiteNotFound = "rcam-4012";
        public const string GeocodeFailed = "rcam-4013";
        public const string NotAwaitingConfirmation = "rcam-4014";
    }

    /// <summary>
    /// Builds the server from command-line style arguments: --urls (where to listen) and --seed (the
    /// seed file; default seed.json beside the assembly).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args, ContentRootPath = AppContext.BaseDirectory, ApplicationName = typeof(ApiServer).Assembly.GetName().Name
        });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var seed = builder.Configuration["seed"];
        var state = ApiState.Load(seed == null ? Path.Combine(AppContext.BaseDirectory, "seed.json") : Path.GetFullPath(seed));
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        Map(app, state);
        return app;
    }

    /// <summary>Starts a server (e.g. on http://127.0.0.1:0) and returns it with its bound address.</summary>
    public static async Task<RunningApi> StartAsync(string url = "http://127.0.0.1:0", string seedPath = null)
    {
        var args = new List<string> { "--urls", url, "--Logging:LogLevel:Microsoft.Hosting.Lifetime", "Warning" };
        if (seedPath != null)
            args.AddRange(new[] { "--seed", seedPath });
        var app = Build(args.ToArray());
        await app.StartAsync();
        return new RunningApi(app);
    }

    private static void Map(WebApplication app, ApiState s)
    {
        // Every handler runs under a lock on the state.
        IResult Run(Func<object> f)
        {
            lock (s)
            {
                var r = f();
                return r as IResult ?? Results.Json(r);
            }
        }
        IResult Authed(HttpContext c, Func<UserRecord, object> f) => Run(() =>
        {
            var h = c.Request.Headers.Authorization.ToString();
            var user = h.StartsWith("rsr ", StringComparison.OrdinalIgnoreCase) && s.Tokens.TryGetValue(h.Substring(4).Trim(), out var id)
                ? s.Users.FirstOrDefault(u => u.UserID == id) : null;
            return user == null ? Results.Json(Error(Msg.NotAuthorised), statusCode: 401) : f(user);
        });

        UserRecord FindUser(string username) => s.Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
        object UserDto(UserRecord u, string token = null) =>
            new { u.UserID, u.Username, u.FirstName, u.LastName, u.Email, u.Phone, u.Company, Authorization = token, IsError = false };
        List<LinkRecord> LinksOf(UserRecord u) => s.Links.Where(l => l.UserID == u.UserID).ToList();
        List<JobRecord> JobsOf(UserRecord u) =>
            s.Jobs.Where(j => s.Links.Any(l => l.UserID == u.UserID && l.ServiceClientID == j.ClientID && l.ContractorID == j.ContractorID)).ToList();
        IEnumerable<EquipmentRecord> Sizes() => s.Equipment.SelectMany(c => c.SubTypes).SelectMany(c => c.SubTypes);
        JobsiteRecord SiteOf(UserRecord u, int id) => s.Jobsites.FirstOrDefault(j => j.UserID == u.UserID && j.JobsiteID == id);
        object ServiceClients(UserRecord u) => LinksOf(u).Select(l =>
        {
            var c = s.Clients.First(x => x.ServiceClientID == l.ServiceClientID);
            var k = s.Contractors.First(x => x.ServiceClientID == l.ServiceClientID && x.ContractorID == l.ContractorID);
            return new
            {
                ID = l.ServiceClientID, l.ServiceClientID, l.ContractorID, l.ClientPersonID,
                ServiceClientName = c.Name, ServiceClientStreet = c.Street, ServiceClientCity = c.City, ServiceClientState = c.State,
                ServiceClientZipCode = c.ZipCode, ServiceClientPhone = c.Phone, ServiceClientEmail = c.Email,
                ContractorName = k.Name, ContractorStreet = k.Street, ContractorCity = k.City, ContractorState = k.State,
                ContractorZipCode = k.ZipCode, ContractorPhone = k.Phone, ContractorEmail = k.Email, ContractorType = k.Type,
                l.DateAddedUtc, l.DateLastOrderedUtc, UISettings = s.Forms.GetValueOrDefault(c.Form ?? "") ?? new List<UiSettingRecord>()
            };
        }).ToList();
        (decimal, decimal)? Geocode(string location, string city, string state, string postalCode)
        {
            if (string.IsNullOrWhiteSpace(location) && string.IsNullOrWhiteSpace(city))
                return null;
            var known = s.Geocodes.FirstOrDefault(g => string.Equals(g.Location, location?.Trim(), StringComparison.OrdinalIgnoreCase)
                && string.Equals(g.City, city?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (known != null)
                return (known.Latitude, known.Longitude);
            uint h = 2166136261;
            foreach (var ch in $"{location}|{city}|{state}|{postalCode}".Trim().ToLowerInvariant())
                h = (h ^ ch) * 16777619;
            return (30m + h % 20000 / 1000m, -120m + h / 20000 % 40000 / 1000m);
        }

        // Auth (no header)
        app.MapPost("/api/auth/login", (LoginBody b) => Run(() =>
        {
            var u = FindUser(b.Username);
            if (u == null || u.Password != b.Password)
                return Error(Msg.BadCredentials);
            var token = s.Tokens.FirstOrDefault(t => t.Value == u.UserID).Key;
            if (token == null)
                s.Tokens[token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16))] = u.UserID;
            return UserDto(u, token);
        }));
        app.MapPost("/api/auth/signup", (SignupBody b) => Run(() =>
        {
            if (FindUser(b.Username) != null)
                return Error(Msg.UsernameTaken);
            var u = new UserRecord
            {
                UserID = s.Users.Select(x => x.UserID).DefaultIfEmpty().Max() + 1, Username = b.Username, Password = b.Password,
                FirstName = b.FirstName, LastName = b.LastName, Email = b.Email, Phone = b.Phone, Company = b.Company
            };
            s.Users.Add(u);
            return UserDto(u);
        }));
        app.MapPost("/api/auth/verification-code", (CodeRequestBody b) => Run(() =>
        {
            var u = FindUser(b.Username);
            if (u == null)
                return Error(Msg.NotFound);
            var code = new string(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]).ToArray());
            s.VerificationCodes[u.Username] = code;
            Console.WriteLine($"[mail] To: {u.Email}  Your verification code for {u.Username} is {code}");
            return new { IsError = false };
        }));
        app.MapPost("/api/auth/verification-code/verify", (CodeRequestBody b) => Run(() =>
        {
            var u = FindUser(b.Username);
            return u != null && s.VerificationCodes.TryGetValue(u.Username, out var code)
                && string.Equals(code, b.VerificationCode, StringComparison.OrdinalIgnoreCase)
                ? UserDto(u) : Error(Msg.BadVerificationCode);
        }));
        app.MapPost("/api/auth/password", (PasswordBody b) => Run(() =>
        {
            var u = s.Users.FirstOrDefault(x => x.UserID == b.UserID);
            if (u == null)
                return Error(Msg.NotFound);
            u.Password = b.Password;
            return UserDto(u);
        }));
        app.MapPost("/api/auth/password/verify", (PasswordBody b) => Run(() =>
        {
            var u = s.Users.FirstOrDefault(x => x.UserID == b.UserID);
            return u != null && u.Password == b.Password ? UserDto(u) : Error(Msg.BadCredentials);
        }));

        // User
        app.MapPost("/api/users/{id:int}", (HttpContext c, int id, UserBody b) => Authed(c, u =>
        {
            (u.FirstName, u.LastName, u.Email, u.Phone) = (b.FirstName, b.LastName, b.Email, b.Phone);
            return new { IsError = false };
        }));
        app.MapPost("/api/users/{id:int}/devices", (HttpContext c, int id, DeviceBody b) => Authed(c, u =>
        {
            if (b.Token != null && !u.PushTokens.Contains(b.Token))
                u.PushTokens.Add(b.Token);
            return new { IsError = false };
        }));
        // Sent without a header: the user id is in the path.
        app.MapGet("/api/users/{id:int}/equipment", (int id) => Run(() =>
        {
            var u = s.Users.FirstOrDefault(x => x.UserID == id);
            var clients = u == null ? new HashSet<int>() : LinksOf(u).Select(l => l.ServiceClientID).ToHashSet();
            return s.Equipment.Select(cls => cls with
            {
                SubTypes = cls.SubTypes.Select(cat => cat with
                {
                    SubTypes = cat.SubTypes.Select(size => size with { ClientIDs = size.ClientIDs.Where(clients.Contains).ToList() })
                        .Where(size => size.ClientIDs.Count > 0).ToList()
                }).Where(cat => cat.SubTypes.Count > 0).ToList()
            }).ToList();
        }));
        app.MapGet("/api/users/{id:int}/job-status-changes", (int id) => Run(() =>
        {
            var u = s.Users.FirstOrDefault(x => x.UserID == id);
            var jobs = u == null ? new List<JobRecord>() : JobsOf(u);
            return s.StatusChanges.Select(c => (c, job: jobs.FirstOrDefault(j => j.ClientID == c.ClientID && j.PourID == c.JobID)))
                .Where(x => x.job != null)
                .Select(x => new
                {
                    x.c.JobID, x.c.StatusID, x.c.PrevStatusID, StatusStr = ApiState.StatusNames.GetValueOrDefault(x.c.StatusID),
                    PrevStatusStr = ApiState.StatusNames.GetValueOrDefault(x.c.PrevStatusID), x.c.UpdateDate, JobName = x.job.JobsiteName, x.c.ClientID, UserID = id
                }).ToList();
        }));

        // Jobs
        app.MapGet("/api/jobs", (HttpContext c) => Authed(c, u => JobsOf(u)));
        app.MapPost("/api/jobs/{clientId:int}/{pourId:int}/status", (HttpContext c, int clientId, int pourId, StatusBody b) => Authed(c, u =>
        {
            var job = JobsOf(u).FirstOrDefault(j => j.ClientID == clientId && j.PourID == pourId);
            if (job == null)
                return Error(Msg.NotFound);
            if (job.JobStatus != "Awaiting Confirmation" || !ApiState.StatusNames.TryGetValue(b.Status, out var name))
                return Error(Msg.NotAwaitingConfirmation);
            s.StatusChanges.Add(new StatusChangeRecord
            {
                ClientID = clientId, JobID = pourId, PrevStatusID = ApiState.StatusNames.First(p => p.Value == job.JobStatus).Key, StatusID = b.Status,
                UpdateDate = ApiState.WholeSeconds(DateTime.UtcNow)
            });
            job.JobStatus = name;
            job.ConfirmTimeUtc = new DateTimeOffset(DateTime.UtcNow, TimeSpan.Zero);
            job.ConfirmTimeClient = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
            return new { IsError = false };
        }));
        app.MapPut("/api/jobs/verify-location", (HttpContext c, VerifyLocationBody b) => Authed(c, u =>
        {
            var jobs = JobsOf(u).Where(j => j.ClientID == b.ClientID && j.JobsiteID == b.JobsiteID).ToList();
            if (jobs.Count == 0)
                return Error(Msg.NotFound);
            foreach (var site in s.ClientSites.Where(x => x.ServiceClientID == b.ClientID && x.JobsiteID == b.JobsiteID))
                (site.Latitude, site.Longitude, site.VerifyStatus) = (b.Latitude, b.Longitude, (byte)1);
            foreach (var j in jobs)
                (j.Latitude, j.Longitude, j.VerifyStatus, j.IsVerifyRequested) = (b.Latitude, b.Longitude, (byte)1, false);
            return new { IsError = false };
        }));

        // Jobsites
        app.MapGet("/api/jobsites", (HttpContext c) => Authed(c, u => s.Jobsites.Where(j => j.UserID == u.UserID).ToList()));
        app.MapGet("/api/jobsites/{id:int}", (HttpContext c, int id) => Authed(c, u => (object)SiteOf(u, id) ?? Results.NotFound(Error(Msg.JobsiteNotFound))));
        app.MapGet("/api/jobsites/{id:int}/jobs", (HttpContext c, int id) => Authed(c, u => JobsOf(u).Where(j => j.RequestSiteID == id).ToList()));
        app.MapPost("/api/jobsites", (HttpContext c, JobsiteBody b) => Authed(c, u =>
        {
            b.UserID = u.UserID;
            b.JobsiteID = s.Jobsites.Select(j => j.JobsiteID).DefaultIfEmpty(1000).Max() + 1;
            var site = b.ToRecord();
            s.Jobsites.Add(site);
            return site;
        }));
        app.MapPut("/api/jobsites/{id:int}", (HttpContext c, int id, JobsiteBody b) => Authed(c, u =>
        {
            var old = SiteOf(u, id);
            if (old == null)
                return Error(Msg.JobsiteNotFound);
            if (b.MapLocation)
            {
                var position = Geocode(b.Location, b.City, b.State, b.PostalCode);
                if (position == null)
                    return Error(Msg.GeocodeFailed);
                (b.Latitude, b.Longitude) = position.Value;
            }
            (b.UserID, b.JobsiteID) = (u.UserID, id);
            var site = b.ToRecord();
            s.Jobsites[s.Jobsites.IndexOf(old)] = site;
            return site;
        }));
        app.MapPut("/api/jobsites/{id:int}/location", (HttpContext c, int id, LocationBody b) => Authed(c, u =>
        {
            var site = SiteOf(u, id);
            if (site == null)
                return Error(Msg.JobsiteNotFound);
            (site.Latitude, site.Longitude, site.VerifyStatus) = (b.Latitude, b.Longitude, b.VerifyStatus);
            return new { IsError = false };
        }));
        app.MapDelete("/api/jobsites/{id:int}", (HttpContext c, int id) => Authed(c, u =>
            s.Jobsites.Remove(SiteOf(u, id)) ? new { IsError = false } : Error(Msg.JobsiteNotFound)));
        app.MapGet("/api/jobsite-types", (HttpContext c) => Authed(c, u => s.JobsiteTypes));
        app.MapPost("/api/geocode", (AddressBody b) => Run(() =>
        {
            var position = Geocode(b.Location, b.City, b.State, b.PostalCode);
            return position == null ? Error(Msg.GeocodeFailed) : new { Latitude = position.Value.Item1, Longitude = position.Value.Item2, IsError = false };
        }));

        // Service clients
        app.MapGet("/api/serviceclients", (HttpContext c) => Authed(c, ServiceClients));
        app.MapPost("/api/serviceclients", (HttpContext c, ActivationBody b) => Authed(c, u =>
        {
            var code = s.ActivationCodes.FirstOrDefault(a => string.Equals(a.Code, b.ActivationCode?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (code == null)
                return Results.Json(Error(Msg.BadActivationCode), statusCode: 400);
            if (!s.Links.Any(l => l.UserID == u.UserID && l.ServiceClientID == code.ServiceClientID))
                s.Links.Add(new LinkRecord
                {
                    UserID = u.UserID, ServiceClientID = code.ServiceClientID, ContractorID = code.ContractorID, ClientPersonID = code.PersonID,
                    DateAddedUtc = new DateTimeOffset(DateTime.UtcNow, TimeSpan.Zero)
                });
            return ServiceClients(u);
        }));
        app.MapPost("/api/serviceclients/activation-code/validate", (ActivationBody b) => Run(() =>
        {
            var code = s.ActivationCodes.FirstOrDefault(a => string.Equals(a.Code, b.ActivationCode?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (code == null)
                return new { IsValid = false, IsError = true, MessageID = Msg.BadActivationCode };
            return new
            {
                IsValid = true, ClientID = code.ServiceClientID, ClientName = s.Clients.First(c => c.ServiceClientID == code.ServiceClientID).Name,
                CustomerID = code.ContractorID, PersonID = code.PersonID,
                CustomerName = s.Contractors.First(c => c.ServiceClientID == code.ServiceClientID && c.ContractorID == code.ContractorID).Name,
                IsError = false
            };
        }));
        app.MapDelete("/api/serviceclients/{clientId:int}/{contractorId:int}", (HttpContext c, int clientId, int contractorId) => Authed(c, u =>
            s.Links.RemoveAll(l => l.UserID == u.UserID && l.ServiceClientID == clientId && l.ContractorID == contractorId) > 0
                ? new { IsError = false } : Error(Msg.NoLink)));

        // Lookup lists (under ApiBaseUrlUiSettings)
        app.MapGet("/api/lookups/{name}", (HttpContext c, string name, string clientId, string contractorId, string jobsiteId) => Authed(c, u =>
        {
            int? Id(string v) => int.TryParse(v, out var i) ? i : null;
            var (client, contractor) = (Id(clientId), Id(contractorId));
            LookupItem Site(string key, string siteName, string location, string city, string state, string zip, decimal lat, decimal lng, byte verify) => new()
            {
                Key = key, Value = siteName, Description = $"{location}, {city}, {state} {zip}", Misc2 = verify.ToString(CultureInfo.InvariantCulture),
                Misc1 = lat == 0 && lng == 0 ? null : string.Create(CultureInfo.InvariantCulture, $"{lat},{lng}")
            };
            switch (name)
            {
                case "user-sites":
                    return s.Jobsites.Where(j => j.UserID == u.UserID)
                        .Select(j => Site(j.JobsiteID.ToString(), j.JobsiteName, j.Location, j.City, j.State, j.PostalCode, j.Latitude, j.Longitude, j.VerifyStatus)).ToList();
                case "client-sites":
                    return s.ClientSites.Where(x => x.ServiceClientID == client && (contractor == null || x.ContractorID == contractor))
                        .Select(x => Site(x.JobsiteID.ToString(), x.JobsiteName, x.Location, x.City, x.State, x.PostalCode, x.Latitude, x.Longitude, x.VerifyStatus)).ToList();
                case "sizes":
                    return Sizes().Where(x => client != null && x.ClientIDs.Contains(client.Value))
                        .Select(x => new LookupItem { Key = x.EquipmentTypeID.ToString(), Value = x.EquipmentTypeName }).ToList();
                case "material-suppliers":
                    var city = Id(jobsiteId) is int siteId ? SiteOf(u, siteId)?.City : null;
                    return s.Lookups[name].Where(i => i.Misc3 == null || string.Equals(i.Misc3, city, StringComparison.OrdinalIgnoreCase)).ToList();
                default:
                    return s.Lookups.TryGetValue(name, out var list) ? list : (object)Results.NotFound(Error(Msg.NotFound));
            }
        }));

        // Work requests
        app.MapGet("/api/clients/{clientId:int}/workrequests", (HttpContext c, int clientId, string status) => Authed(c, u =>
            JobsOf(u).Where(j => j.ClientID == clientId && (status == "Current" ? j.RequestStatus != "Completed" : status != "Past" || j.RequestStatus == "Completed"))
                .Select(j => new
                {
                    JobID = j.PourID, JobDate = j.JobDateClient.ToString("yyyy-MM-dd"), JobTime = j.JobTimeClient?.ToString("HH:mm"), j.JobStatus,
                    CustomerID = j.ContractorID, CustomerName = j.ContractorName, j.JobsiteID, Jobsite = j.JobsiteName, SizeRequested = j.EqMinSize,
                    MaxSize = j.EqMaxSize, SizeSent = j.EqSentSize, EstimatedVolume = j.YardsEstimated, IsPowerLinePresent = j.IsPowerlinePresent,
                    PONumber = Text(j.Request, "PONumber"), JobNotes = Text(j.Request, "JobNotes"), IsProcessed = j.RequestStatus != "Pending"
                }).ToList()));
        app.MapPost("/api/clients/{clientId:int}/workrequests", (HttpContext c, int clientId, Dictionary<string, JsonElement> b) => Authed(c, u =>
        {
            var link = LinksOf(u).FirstOrDefault(l => l.ServiceClientID == clientId);
            if (link == null)
                return Error(Msg.NoLink);
            var job = new JobRecord
            {
                ClientID = clientId, ContractorID = link.ContractorID, ContactPersonID = link.ClientPersonID,
                PourID = s.Jobs.Select(j => j.PourID).DefaultIfEmpty(2000).Max() + 1, RequestStatus = "Pending", JobStatus = "Ordered",
                ClientName = s.Clients.First(x => x.ServiceClientID == clientId).Name,
                ContractorName = s.Contractors.First(x => x.ServiceClientID == clientId && x.ContractorID == link.ContractorID).Name,
                CallTimeUtc = new DateTimeOffset(DateTime.UtcNow, TimeSpan.Zero), CallTimeClient = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified)
            };
            var error = ApplyWorkRequest(job, b, u);
            if (error != null)
                return Error(error);
            s.Jobs.Add(job);
            link.DateLastOrderedUtc = new DateTimeOffset(DateTime.UtcNow, TimeSpan.Zero);
            return new { JobID = job.PourID, JobSiteID = job.JobsiteID, CustomerID = job.ContractorID, JobName = Text(job.Request, "JobName") ?? job.JobsiteName, IsError = false };
        }));
        app.MapPost("/api/clients/{clientId:int}/workrequests/{jobId:int}", (HttpContext c, int clientId, int jobId, Dictionary<string, JsonElement> b) => Authed(c, u =>
        {
            var job = JobsOf(u).FirstOrDefault(j => j.ClientID == clientId && j.PourID == jobId);
            if (job == null)
                return Error(Msg.NotFound);
            var error = ApplyWorkRequest(job, b, u);
            return error != null ? Error(error)
                : new { JobID = job.PourID, JobSiteID = job.JobsiteID, CustomerID = job.ContractorID, JobName = Text(job.Request, "JobName") ?? job.JobsiteName, IsError = false };
        }));

        // Fills a job from a work request body (APIMapping → value); returns a MessageID on failure.
        string ApplyWorkRequest(JobRecord job, Dictionary<string, JsonElement> body, UserRecord u)
        {
            var b = new Dictionary<string, JsonElement>(body, StringComparer.OrdinalIgnoreCase);
            if (!DateTime.TryParse(Text(b, "JobDate"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var when))
                return Msg.Invalid;
            ClientSiteRecord site;
            if ((Text(b, "SiteSource") ?? (Text(b, "UserSiteID") != null ? "user" : "client")) == "user")
            {
                var own = int.TryParse(Text(b, "UserSiteID"), out var ownId) ? SiteOf(u, ownId) : null;
                if (own == null)
                    return Msg.JobsiteNotFound;
                site = s.ClientSites.FirstOrDefault(x => x.ServiceClientID == job.ClientID && x.ContractorID == job.ContractorID && x.UserSiteID == own.JobsiteID);
                if (site == null)
                    s.ClientSites.Add(site = new ClientSiteRecord
                    {
                        JobsiteID = s.ClientSites.Select(x => x.JobsiteID).DefaultIfEmpty(3000).Max() + 1,
                        ServiceClientID = job.ClientID, ContractorID = job.ContractorID, UserSiteID = own.JobsiteID
                    });
                (site.JobsiteName, site.Location, site.City, site.State, site.PostalCode) = (own.JobsiteName, own.Location, own.City, own.State, own.PostalCode);
                (site.Latitude, site.Longitude, site.VerifyStatus) = (own.Latitude, own.Longitude, own.VerifyStatus);
                site.JobsiteType = s.JobsiteTypes.FirstOrDefault(t => t.TypeID == own.TypeID)?.TypeName;
                job.RequestSiteID = own.JobsiteID;
                job.IsPowerlinePresent = own.IsPowerlinePresent;
            }
            else
            {
                site = s.ClientSites.FirstOrDefault(x => x.ServiceClientID == job.ClientID && x.JobsiteID.ToString() == Text(b, "JobsiteID"));
                if (site == null)
                    return Msg.JobsiteNotFound;
                job.RequestSiteID = null;
            }
            job.CopySite(site);
            var local = when.ToLocalTime();
            if (Text(b, "JobTime") != null)
                ApiState.SetJobTime(job, local);
            else
                (job.JobDateClient, job.JobTimeClient, job.JobTimeUtc) = (DateTime.SpecifyKind(local.Date, DateTimeKind.Unspecified), null, null);
            string SizeName(string id) => id == null ? null : Sizes().FirstOrDefault(x => x.EquipmentTypeID.ToString() == id)?.EquipmentTypeName ?? id;
            job.EqMinSize = SizeName(Text(b, "SizeRequestID"));
            job.EqMaxSize = SizeName(Text(b, "MaxSize"));
            job.YardsEstimated = decimal.TryParse(Text(b, "EstimatedVolume"), CultureInfo.InvariantCulture, out var yards) ? yards : 0;
            if (Text(b, "IsPowerLinePresent") is string power)
                job.IsPowerlinePresent = power == "1" || power.Equals("true", StringComparison.OrdinalIgnoreCase);
            job.Request = b;
            return null;
        }

        // Blob store
        app.MapGet("/blob/blobs/{key}", (string key) => Run(() =>
        {
            var file = s.BlobFiles.GetValueOrDefault(Uri.UnescapeDataString(key));
            var path = file == null ? null : Path.Combine(s.SeedFolder, file);
            return path != null && File.Exists(path) ? Results.File(File.ReadAllBytes(path), "application/pdf") : Results.NotFound(Error(Msg.NotFound));
        }));

        // Notification backend
        app.MapPut("/api/notifications/installations", (JsonElement b) => Run(() =>
        {
            var id = b.ValueKind == JsonValueKind.Object
                ? b.EnumerateObject().FirstOrDefault(p => p.Name.Equals("installationId", StringComparison.OrdinalIgnoreCase)).Value : default;
            if (id.ValueKind != JsonValueKind.String || id.GetString() == "")
                return Results.BadRequest(Error(Msg.Invalid));
            s.Installations[id.GetString()] = b.Clone();
            return new { IsError = false };
        }));
        app.MapDelete("/api/notifications/installations/{id}", (string id) => Run(() =>
            s.Installations.Remove(id) ? new { IsError = false } : (object)Results.NotFound(Error(Msg.NotFound))));
    }

    private static object Error(string messageId) => new { IsError = true, MessageID = messageId };

    private static string Text(Dictionary<string, JsonElement> body, string key) =>
        body != null && body.TryGetValue(key, out var e) && e.ValueKind != JsonValueKind.Null
            ? (e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText()) : null;

    private record LoginBody(string Username, string Password);
    private record SignupBody(string Username, string Password, string FirstName, string LastName, string Email, string Phone, string Company);
    private record CodeRequestBody(string Username, string VerificationCode);
    private record PasswordBody(int UserID, string Password);
    private record UserBody(string FirstName, string LastName, string Email, string Phone);
    private record DeviceBody(string Token);
    private record StatusBody(int Status);
    private record VerifyLocationBody(int ClientID, int JobsiteID, decimal Latitude, decimal Longitude);
    private record LocationBody(decimal Latitude, decimal Longitude, byte VerifyStatus);
    private record AddressBody(string Location, string City, string State, string PostalCode);
    private record ActivationBody(string ActivationCode);

    private class JobsiteBody : JobsiteRecord
    {
        public bool MapLocation { get; set; }

        public JobsiteRecord ToRecord() => new()
        {
            UserID = UserID, JobsiteID = JobsiteID, JobsiteName = JobsiteName, JobsiteDescription = JobsiteDescription, Location = Location,
            City = City, State = State, PostalCode = PostalCode, Country = Country, ParcelNumber = ParcelNumber, XStreet = XStreet, BldgLot = BldgLot,
            IsPowerlinePresent = IsPowerlinePresent, Latitude = Latitude, Longitude = Longitude, VerifyStatus = VerifyStatus, TypeID = TypeID
        };
    }
}

/// <summary>A started server, for tests: its address, the app URLs that point at it, and its state.</summary>
public sealed class RunningApi : IAsyncDisposable
{
    public RunningApi(WebApplication app)
    {
        App = app;
        BaseAddress = app.Urls.First().TrimEnd('/') + "/";
    }

    public WebApplication App { get; }
    /// <summary>The live state; lock it while reading during traffic.</summary>
    public ApiState State => App.Services.GetRequiredService<ApiState>();
    /// <summary>e.g. http://127.0.0.1:41234/</summary>
    public string BaseAddress { get; }
    public string ApiBaseUrl => BaseAddress + "api/";
    public string ApiBaseUrlUiSettings => BaseAddress;
    public string BlobBaseUrl => BaseAddress + "blob/";
    public string BackendServiceEndpoint => BaseAddress;

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
