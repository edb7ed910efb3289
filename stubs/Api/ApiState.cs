// Stand-in for the data of the servers the app calls (API, lookup lists, blob store, notification
// backend): everything they would keep, loaded from seed.json and then kept in memory. Dates in the
// seed are offsets from today, turned into dates when the seed is loaded.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ApiStub;

public class ApiState
{
    public List<UserRecord> Users { get; set; } = new();
    /// <summary>Session token → UserID. Tokens never expire.</summary>
    public Dictionary<string, int> Tokens { get; set; } = new();
    /// <summary>Username → the last verification code "mailed" (written to standard output).</summary>
    public Dictionary<string, string> VerificationCodes { get; set; } = new();
    public List<ClientRecord> Clients { get; set; } = new();
    public List<ContractorRecord> Contractors { get; set; } = new();
    public List<ActivationCodeRecord> ActivationCodes { get; set; } = new();
    /// <summary>User ↔ service client links; at most one per (user, client).</summary>
    public List<LinkRecord> Links { get; set; } = new();
    /// <summary>Form definitions (UI settings) by name; each client names its form.</summary>
    public Dictionary<string, List<UiSettingRecord>> Forms { get; set; } = new();
    /// <summary>Fixed lookup lists by name (api/lookups/{name}).</summary>
    public Dictionary<string, List<LookupItem>> Lookups { get; set; } = new();
    public List<JobsiteTypeRecord> JobsiteTypes { get; set; } = new();
    /// <summary>The users' own jobsites.</summary>
    public List<JobsiteRecord> Jobsites { get; set; } = new();
    /// <summary>The service clients' sites, the JobsiteID of a job.</summary>
    public List<ClientSiteRecord> ClientSites { get; set; } = new();
    /// <summary>Known addresses for geocoding; other addresses get coordinates derived from their text.</summary>
    public List<GeocodeRecord> Geocodes { get; set; } = new();
    /// <summary>One equipment class → categories → sizes.</summary>
    public List<EquipmentRecord> Equipment { get; set; } = new();
    /// <summary>Blob ProviderKey → file, relative to the seed file's folder.</summary>
    public Dictionary<string, string> BlobFiles { get; set; } = new();
    public List<JobRecord> Jobs { get; set; } = new();
    public List<StatusChangeRecord> StatusChanges { get; set; } = new();
    /// <summary>Notification backend installations by installationId.</summary>
    public Dictionary<string, JsonElement> Installations { get; set; } = new();

    [JsonIgnore]
    public string SeedFolder { get; set; }

    public static readonly Dictionary<int, string> StatusNames = new()
    {
        [1] = "Canceled", [2] = "Will Call", [3] = "Wait List", [4] = "Ordered", [16] = "Wash Out", [25] = "In Route",
        [30] = "On Job", [32] = "Clear", [45] = "Returning", [50] = "Back At Base", [60] = "Awaiting Confirmation",
        [64] = "Confirmed", [128] = "Booked"
    };

    public static ApiState Load(string path)
    {
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true
        };
        var s = JsonSerializer.Deserialize<ApiState>(File.ReadAllText(path), options);
        s.SeedFolder = Path.GetDirectoryName(Path.GetFullPath(path));
        s.VerificationCodes = new Dictionary<string, string>(s.VerificationCodes, StringComparer.OrdinalIgnoreCase);

        foreach (var l in s.Links)
        {
            if (l.AddedDayOffset is int added) l.DateAddedUtc = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(added), TimeSpan.Zero);
            if (l.OrderedDayOffset is int ordered) l.DateLastOrderedUtc = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(ordered), TimeSpan.Zero);
            l.AddedDayOffset = l.OrderedDayOffset = null;
        }

        foreach (var j in s.Jobs)
        {
            if (j.DayOffset is int day)
                SetJobTime(j, DateTime.Today.AddDays(day) + TimeSpan.Parse(j.Time ?? "08:00"));
            j.DayOffset = null;
            j.Time = null;
            j.ClientName ??= s.Clients.FirstOrDefault(c => c.ServiceClientID == j.ClientID)?.Name;
            j.ContractorName ??= s.Contractors.FirstOrDefault(c => c.ServiceClientID == j.ClientID && c.ContractorID == j.ContractorID)?.Name;
            var site = s.ClientSites.FirstOrDefault(c => c.JobsiteID == j.JobsiteID);
            if (j.Location == null && site != null)
                j.CopySite(site);
        }

        foreach (var c in s.StatusChanges)
        {
            if (c.HoursAgo is double hours)
                c.UpdateDate = WholeSeconds(DateTime.UtcNow.AddHours(-hours));
            c.HoursAgo = null;
        }

        return s;
    }

    public static DateTime WholeSeconds(DateTime utc) => new(utc.Ticks - utc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);

    /// <summary>Sets the job's client-local date and time and its UTC time from a local time.</summary>
    public static void SetJobTime(JobRecord j, DateTime local)
    {
        j.JobDateClient = DateTime.SpecifyKind(local.Date, DateTimeKind.Unspecified);
        j.JobTimeClient = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        j.JobTimeUtc = new DateTimeOffset(DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime(), TimeSpan.Zero);
    }
}

public class UserRecord
{
    public int UserID { get; set; }
    public string Username { get; set; }
    /// <summary>Kept as given: this is a test double.</summary>
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Company { get; set; }
    /// <summary>Push tokens registered by the app (users/{id}/devices).</summary>
    public List<string> PushTokens { get; set; } = new();
}

public class ClientRecord
{
    public int ServiceClientID { get; set; }
    public string Name { get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string ZipCode { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    /// <summary>Key into ApiState.Forms.</summary>
    public string Form { get; set; }
}

/// <summary>The user's company as a customer of a service client.</summary>
public class ContractorRecord
{
    public int ServiceClientID { get; set; }
    public int ContractorID { get; set; }
    public string Name { get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string ZipCode { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string Type { get; set; }
}

public class ActivationCodeRecord
{
    public string Code { get; set; }
    public int ServiceClientID { get; set; }
    public int ContractorID { get; set; }
    public int PersonID { get; set; }
}

public class LinkRecord
{
    public int UserID { get; set; }
    public int ServiceClientID { get; set; }
    public int ContractorID { get; set; }
    public int ClientPersonID { get; set; }
    public DateTimeOffset DateAddedUtc { get; set; }
    public DateTimeOffset DateLastOrderedUtc { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? AddedDayOffset { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? OrderedDayOffset { get; set; }
}

/// <summary>The app's UiSettingDto.</summary>
public class UiSettingRecord
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string APIMapping { get; set; }
    public string Label { get; set; }
    public string DefaultValue { get; set; }
    public string Category { get; set; }
    public string Type { get; set; }
    public bool IsRequired { get; set; }
    public bool IsHidden { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsInactive { get; set; }
    public string DisplayParams { get; set; }
    public int SortOrder { get; set; }
    public string Validation { get; set; }
    public string ValidationParams { get; set; }
    public string ValidationMessage { get; set; }
    public string TipText { get; set; }
    public string ValueSourceURL { get; set; }
    public string ValueSourceURLParams { get; set; }
}

/// <summary>The app's UiSettingUniversalDataDto (the fields used here).</summary>
public class LookupItem
{
    public string Key { get; set; }
    public string Value { get; set; }
    public string Description { get; set; }
    public string Misc1 { get; set; }
    public string Misc2 { get; set; }
    /// <summary>material-suppliers: the city served (null: every city).</summary>
    public string Misc3 { get; set; }
}

public class JobsiteTypeRecord
{
    public int TypeID { get; set; }
    public string TypeName { get; set; }
}

/// <summary>The app's JobsiteDto / AddEditJobsiteDto, with its owner.</summary>
public class JobsiteRecord
{
    public int UserID { get; set; }
    public int JobsiteID { get; set; }
    public string JobsiteName { get; set; }
    public string JobsiteDescription { get; set; }
    public string Location { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostalCode { get; set; }
    public string Country { get; set; }
    public string ParcelNumber { get; set; }
    public string XStreet { get; set; }
    public string BldgLot { get; set; }
    public bool IsPowerlinePresent { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public byte VerifyStatus { get; set; }
    public int TypeID { get; set; }
}

public class ClientSiteRecord
{
    public int JobsiteID { get; set; }
    public int ServiceClientID { get; set; }
    public int ContractorID { get; set; }
    /// <summary>The user jobsite this site was made from by a work request, if any.</summary>
    public int? UserSiteID { get; set; }
    public string JobsiteName { get; set; }
    public string JobsiteType { get; set; }
    public string Location { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostalCode { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public byte VerifyStatus { get; set; }
}

public class GeocodeRecord
{
    public string Location { get; set; }
    public string City { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
}

/// <summary>The app's EquipmentDto; ClientIDs are the clients offering a size.</summary>
public record EquipmentRecord
{
    public int EquipmentTypeID { get; set; }
    public string EquipmentTypeName { get; set; }
    public string Description { get; set; }
    public List<EquipmentRecord> SubTypes { get; set; } = new();
    public List<BlobRecord> Blobs { get; set; } = new();
    public List<int> ClientIDs { get; set; } = new();
}

public class BlobRecord
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string ProviderKey { get; set; }
    public string Thumbnail { get; set; }
}

/// <summary>The app's JobDto; (ClientID, PourID) is the job's identity.</summary>
public class JobRecord
{
    public int ClientID { get; set; }
    public int ContractorID { get; set; }
    public int ContactPersonID { get; set; }
    public int? JobPersonID { get; set; }
    public int PourID { get; set; }
    public int JobsiteID { get; set; }
    public string RequestStatus { get; set; }
    public int SortOrder { get; set; }
    public string ClientName { get; set; }
    public string ContractorName { get; set; }
    public string JobsiteName { get; set; }
    public string JobsiteType { get; set; }
    public string Location { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostalCode { get; set; }
    public string ParcelNumber { get; set; }
    public string XStreet { get; set; }
    public string BldgLot { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public byte VerifyStatus { get; set; }
    public bool IsVerifyRequested { get; set; }
    public bool IsPowerlinePresent { get; set; }
    public bool IsCOD { get; set; }
    public string JobStatus { get; set; }
    public DateTime JobDateClient { get; set; }
    public DateTimeOffset? JobTimeUtc { get; set; }
    public DateTime? JobTimeClient { get; set; }
    public DateTimeOffset? CallTimeUtc { get; set; }
    public DateTime? CallTimeClient { get; set; }
    public DateTimeOffset? ConfirmTimeUtc { get; set; }
    public DateTime? ConfirmTimeClient { get; set; }
    public int? EtaMinutes { get; set; }
    public int? EtaMiles { get; set; }
    public decimal YardsEstimated { get; set; }
    public decimal YardsPumped { get; set; }
    public string EqSentSize { get; set; }
    public string EqMinSize { get; set; }
    public string EqMaxSize { get; set; }
    public string PaymentStatus { get; set; }
    public decimal PaymentTotal { get; set; }
    public decimal PaymentLineItems { get; set; }
    public decimal PaymentBalance { get; set; }
    public int MinutesOnJob { get; set; }
    public int MinutesTraveled { get; set; }
    public int? RequestSiteID { get; set; }

    /// <summary>Seed only: the job's day as an offset from today, and its local time "HH:mm".</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? DayOffset { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Time { get; set; }

    /// <summary>The last work request body received for this job (APIMapping → value).</summary>
    [JsonIgnore]
    public Dictionary<string, JsonElement> Request { get; set; }

    public void CopySite(ClientSiteRecord s)
    {
        JobsiteID = s.JobsiteID;
        JobsiteName = s.JobsiteName;
        JobsiteType = s.JobsiteType;
        Location = s.Location;
        City = s.City;
        State = s.State;
        PostalCode = s.PostalCode;
        Latitude = s.Latitude;
        Longitude = s.Longitude;
        VerifyStatus = s.VerifyStatus;
    }
}

public class StatusChangeRecord
{
    public int ClientID { get; set; }
    /// <summary>The job's PourID.</summary>
    public int JobID { get; set; }
    public int StatusID { get; set; }
    public int PrevStatusID { get; set; }
    /// <summary>Stored, so every fetch answers the same value.</summary>
    public DateTime? UpdateDate { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? HoursAgo { get; set; }
}
