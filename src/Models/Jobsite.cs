/*
 * Holds one jobsite row for the local SQLite table as an observable object for data binding. Each
 * stored property is backed by a private field and raises PropertyChanged only when its value
 * changes. It also raises change notifications for the computed members that read it, such as
 * FullLocation, LatLong and the verify and powerline icon values. Two DTO mappers fill the
 * instance in place, Clone builds a new copy, Copy pushes editable values into another instance
 * without touching its keys, and Equals compares every stored column.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing;

using Xamarin.Forms.Xaml;
using SQLite;

using RapidServiceRequest.Resx;
using RapidServiceRequest.Data;
using RapidServiceRequest.Extensions;
using Xamarin.Essentials;
using RapidServiceRequest.Dto;
using System;

namespace RapidServiceRequest.Models
{
    [TableAttribute("jobsite")]
    public class Jobsite : IID, INotifyPropertyChanged, IFromDto<Jobsite, JobsiteDto>, IEquatable<Jobsite>
    {
        public Jobsite() { }

        /// <summary>
        /// Both DTO mappers set this key to the DTO's JobsiteID, so it matches JobsiteID for rows
        /// loaded that way.
        /// </summary>
        [PrimaryKey, Column("id")]
        public int ID { get; set; }
        [Column("jobsite_id")]
        public int JobsiteID { get; set; }

        /// <summary>
        /// String fields start as "" rather than null, so a new Jobsite formats FullLocation as ",
        /// " and assigning "" raises no event.
        /// </summary>
        private string jobsiteName = "";
        [MaxLength(100), Column("jobsite_name")]
        public string JobsiteName { get => jobsiteName; set { if (jobsiteName != value) { jobsiteName = value; OnPropertyChanged(nameof(JobsiteName)); } } }
        
        private string jobsiteDescription = "";
        [Column("jobsite_description")]
        public string JobsiteDescription { get => jobsiteDescription; set { if (jobsiteDescription != value) { jobsiteDescription = value; OnPropertyChanged(nameof(JobsiteDescription)); } } }

        private string location = "";
        /// <summary>
        /// Each address part also raises FullLocation so that bound views refresh the combined
        /// text.
        /// </summary>
        [MaxLength(100), Column("location")]
        public string Location { get => location; set { if (location != value) { location = value; OnPropertyChanged(nameof(Location)); OnPropertyChanged(nameof(FullLocation)); } } }
        
        private string city = "";
        [MaxLength(50), Column("city")]
        public string City { get => city; set { if (city != value) { city = value; OnPropertyChanged(nameof(City)); OnPropertyChanged(nameof(FullLocation)); } } }
        
        private string state = "";
        [MaxLength(3), Column("state")]
        public string State { get => state; set { if (state != value) { state = value; OnPropertyChanged(nameof(State)); OnPropertyChanged(nameof(FullLocation)); } } }
        
        private string postalCode = "";
        [MaxLength(50), Column("postal_code")]
        public string PostalCode { get => postalCode; set { if (postalCode != value) { postalCode = value; OnPropertyChanged(nameof(PostalCode)); OnPropertyChanged(nameof(FullLocation)); } } }
        
        private string country = "";
        [MaxLength(3), Column("country")]
        public string Country { get => country; set { if (country != value) { country = value; OnPropertyChanged(nameof(Country)); } } }
        
        private string parcelNumber = "";
        [MaxLength(50), Column("parcel_number")]
        public string ParcelNumber { get => parcelNumber; set { if (parcelNumber != value) { parcelNumber = value; OnPropertyChanged(nameof(ParcelNumber)); } } }
        
        private string xStreet = "";
        [MaxLength(100), Column("xstreet")]
        public string XStreet { get => xStreet; set { if (xStreet != value) { xStreet = value; OnPropertyChanged(nameof(XStreet)); } } }
        
        private string bldgLot = "";
        [MaxLength(100), Column("bldg_log")]
        public string BldgLot { get => bldgLot; set { if (bldgLot != value) { bldgLot = value; OnPropertyChanged(nameof(BldgLot)); } } }

        private bool isPowerlinePresent;
        [Column("is_powerline_present")]
        public bool IsPowerlinePresent { get => isPowerlinePresent; set { if (isPowerlinePresent != value) { isPowerlinePresent = value; OnPropertyChanged(nameof(IsPowerlinePresent)); OnPropertyChanged(nameof(PowerlineIconText)); } } }

        private decimal latitude;
        /// <summary>
        /// Latitude and Longitude both notify LatLong, because changing either one can turn the 0,0
        /// null case on or off.
        /// </summary>
        [Column("latitude")]
        public decimal Latitude { get => latitude; set { if (latitude != value) { latitude = value; OnPropertyChanged(nameof(Latitude)); OnPropertyChanged(nameof(LatLong)); } } }

        private decimal longitude;
        [Column("longitude")]
        public decimal Longitude { get => longitude; set { if (longitude != value) { longitude = value; OnPropertyChanged(nameof(Longitude)); OnPropertyChanged(nameof(LatLong)); } } }

        private byte verifyStatus;
        /// <summary>
        /// A status change notifies four members, because IsVerified and both verify icon values
        /// are computed from this value.
        /// </summary>
        [Column("verify_status")]
        public byte VerifyStatus { get => verifyStatus; set { if (verifyStatus != value) { verifyStatus = value; OnPropertyChanged(nameof(VerifyStatus)); OnPropertyChanged(nameof(IsVerified)); OnPropertyChanged(nameof(VerifyIconColor)); OnPropertyChanged(nameof(VerifyIconText)); } } }

        private int jobsiteType;
        /// <summary>
        /// Holds the numeric type id taken from the DTO's TypeID, unlike the string type used on
        /// Job.
        /// </summary>
        [Column("jobsite_type")]
        public int JobsiteType { get => jobsiteType; set { if (jobsiteType != value) { jobsiteType = value; OnPropertyChanged(nameof(JobsiteType)); } } }

        /// <summary>
        /// Black for every status other than Verified.
        /// </summary>
        public Color VerifyIconColor => IsVerified ? Color.Green : Color.Black;
        public string VerifyIconText => !IsVerified ? "help" : "check_circle";

        /// <summary>
        /// A constant that never changes, so no setter ever needs to raise a notification for it.
        /// </summary>
        public Color PowerlineIconColor => Color.Red;
        /// <summary>
        /// Empty text when no powerline is present, so a bound icon shows nothing.
        /// </summary>
        public string PowerlineIconText => !IsPowerlinePresent ? "" : "power_input";

        /// <summary>
        /// Location and City are always inserted with ", " between them, while State and PostalCode
        /// are added only when not blank. Location L, City C and PostalCode P with a blank State
        /// give "L, C P"; with State S the result is "L, C, S P".
        /// </summary>
        public string FullLocation => $"{Location}, {City}{(!State.IsNullOrWhitespace() ? ", " + State : "")}{(!PostalCode.IsNullOrWhitespace() ? " " + PostalCode : "")}";
        
        /// <summary>
        /// The enum is qualified with Models because the bare name VerifyStatus in this class binds
        /// to the byte property.
        /// </summary>
        public bool IsVerified => VerifyStatus == (int)Models.VerifyStatus.Verified;

        /// <summary>
        /// Treats exactly 0,0 as "no coordinates" and returns null rather than a point.
        /// </summary>
        public Location LatLong => Latitude == 0 && Longitude == 0 ? null : new Location((double)Latitude, (double)Longitude);

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Every caller here passes nameof explicitly, so CallerMemberName only applies to a call
        /// made with no argument. With no subscribers the null-conditional invoke does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns through the setters, so a bound instance raises events for every field that
        /// changed, and the method returns the instance for chaining. ID is taken from the DTO's
        /// JobsiteID.
        /// </summary>
        public Jobsite CreateFromDto(JobsiteDto dto)
        {
            ID = dto.JobsiteID;
            JobsiteID = dto.JobsiteID;
            JobsiteName = dto.JobsiteName;
            JobsiteDescription = dto.JobsiteDescription;
            JobsiteType = dto.TypeID;
            Location = dto.Location;
            City = dto.City;
            State = dto.State;
            PostalCode = dto.PostalCode;
            Country = dto.Country;
            ParcelNumber = dto.ParcelNumber;
            XStreet = dto.XStreet;
            BldgLot = dto.BldgLot;
            IsPowerlinePresent = dto.IsPowerlinePresent;
            Latitude = dto.Latitude;
            Longitude = dto.Longitude;
            VerifyStatus = dto.VerifyStatus;

            return this;
        }

        /// <summary>
        /// Uses the same mapping as CreateFromDto but from the add/edit DTO, and returns nothing.
        /// </summary>
        public void FromAddEditDto(AddEditJobsiteDto dto)
        {
            ID = dto.JobsiteID;
            JobsiteID = dto.JobsiteID;
            JobsiteName = dto.JobsiteName;
            JobsiteDescription = dto.JobsiteDescription;
            JobsiteType = dto.TypeID;
            Location = dto.Location;
            City = dto.City;
            State = dto.State;
            PostalCode = dto.PostalCode;
            Country = dto.Country;
            ParcelNumber = dto.ParcelNumber;
            XStreet = dto.XStreet;
            BldgLot = dto.BldgLot;
            IsPowerlinePresent = dto.IsPowerlinePresent;
            Latitude = dto.Latitude;
            Longitude = dto.Longitude;
            VerifyStatus = dto.VerifyStatus;
        }

        /// <summary>
        /// this.Clone() with no arguments binds to the parameterless overload, because C# prefers a
        /// candidate that needs no default arguments, so this call does not recurse. By default the
        /// copy's JobsiteID and ID are set to 0; pass true to keep them. The result is typed as
        /// object, so callers must cast it.
        /// </summary>
        public object Clone(bool cloneIDs = false)
        {
            var clonedEntity = this.Clone();

            if (!cloneIDs)
            {
                clonedEntity.JobsiteID = default;
                clonedEntity.ID = default;
            }

            return clonedEntity;
        }

        /// <summary>
        /// Builds a new instance through the property setters. The source's PropertyChanged
        /// handlers are not carried over, and the new object has no subscribers while it is being
        /// filled.
        /// </summary>
        public Jobsite Clone()
        {
            return new Jobsite()
            {
                ID = this.ID,
                JobsiteID = this.JobsiteID,
                JobsiteName = this.JobsiteName,
                JobsiteDescription = this.JobsiteDescription,
                JobsiteType = this.JobsiteType,
                Location = this.Location,
                City = this.City,
                State = this.State,
                PostalCode = this.PostalCode,
                Country = this.Country,
                ParcelNumber = this.ParcelNumber,
                XStreet = this.XStreet,
                BldgLot = this.BldgLot,
                IsPowerlinePresent = this.IsPowerlinePresent,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                VerifyStatus = this.VerifyStatus,
            };
        }

        /// <summary>
        /// Writes this instance's values into toCopy, leaving toCopy's ID and JobsiteID unchanged.
        /// Each value that differs raises PropertyChanged on toCopy.
        /// </summary>
        public void Copy(Jobsite toCopy)
        {
            toCopy.JobsiteName = this.JobsiteName;
            toCopy.JobsiteDescription = this.JobsiteDescription;
            toCopy.JobsiteType = this.JobsiteType;
            toCopy.Location = this.Location;
            toCopy.City = this.City;
            toCopy.State = this.State;
            toCopy.PostalCode = this.PostalCode;
            toCopy.Country = this.Country;
            toCopy.ParcelNumber = this.ParcelNumber;
            toCopy.XStreet = this.XStreet;
            toCopy.BldgLot = this.BldgLot;
            toCopy.IsPowerlinePresent = this.IsPowerlinePresent;
            toCopy.Latitude = this.Latitude;
            toCopy.Longitude = this.Longitude;
            toCopy.VerifyStatus = this.VerifyStatus;
        }

        /// <summary>
        /// Compares all 17 stored properties, including both keys. other is dereferenced without a
        /// check, so passing null throws NullReferenceException.
        /// </summary>
        public bool Equals(Jobsite other)
        {
            return ID == other.ID
                && JobsiteID == other.JobsiteID
                && JobsiteName == other.JobsiteName
                && JobsiteDescription == other.JobsiteDescription
                && JobsiteType == other.JobsiteType
                && Location == other.Location
                && City == other.City
                && State == other.State
                && PostalCode == other.PostalCode
                && Country == other.Country
                && ParcelNumber == other.ParcelNumber
                && XStreet == other.XStreet
                && BldgLot == other.BldgLot
                && IsPowerlinePresent == other.IsPowerlinePresent
                && Latitude == other.Latitude
                && Longitude == other.Longitude
                && VerifyStatus == other.VerifyStatus;
        }
        #endregion
    }
}
