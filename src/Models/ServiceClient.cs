/*
 * Local SQLite row for one pairing of a service client and a contractor. It is filled from a
 * ServiceClientDto, offered in autocomplete lists and watched for changes to IsPrimary.
 * CreateFromDto copies every server field, including the server's ID as the primary key, and does
 * not touch IsPrimary. Equals compares every stored field, IsPrimary included, so a fresh server
 * copy and a local row differ when only the device flag is set.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Views.AutoSuggest;
using SQLite;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// A service client linked to the user, one row per client and contractor pair. The ID comes
    /// from the server's link record; IsPrimary is kept only on the device.
    /// </summary>
    [Table("service_client")]
    public class ServiceClient : IID, IFromDto<ServiceClient, ServiceClientDto>, IEquatable<ServiceClient>, INotifyPropertyChanged
    {
        /// <summary>
        /// Not auto-incremented: the server's link ID is the key, so the same link gets the same
        /// key on every refresh.
        /// </summary>
        [Column("id"), PrimaryKey]
        public int ID { get; set; }
        [Column("service_client_id")]
        public int ServiceClientID { get; set; }
        [Column("contractor_id")]
        public int ContractorID { get; set; }
        [Column("client_person_id")]
        public int ClientPersonID { get; set; }

        [Column("service_client_name")]
        public string ServiceClientName { get; set; }
        [Column("service_client_street")]
        public string ServiceClientStreet { get; set; }
        [Column("service_client_city")]
        public string ServiceClientCity { get; set; }
        [Column("service_client_state")]
        public string ServiceClientState { get; set; }
        [Column("service_client_zip_code")]
        public string ServiceClientZipCode { get; set; }
        [Column("service_client_phone")]
        public string ServiceClientPhone { get; set; }
        [Column("service_client_email")]
        public string ServiceClientEmail { get; set; }

        [Column("contractor_name")]
        public string ContractorName { get; set; }
        [Column("contractor_street")]
        public string ContractorStreet { get; set; }
        [Column("contractor_city")]
        public string ContractorCity { get; set; }
        [Column("contractor_state")]
        public string ContractorState { get; set; }
        [Column("contractor_zip_code")]
        public string ContractorZipCode { get; set; }
        [Column("contractor_phone")]
        public string ContractorPhone { get; set; }
        [Column("contractor_email")]
        public string ContractorEmail { get; set; }
        [Column("contractor_type")]
        public string ContractorType { get; set; }

        [Column("date_added_utc")]
        public DateTimeOffset DateAddedUtc { get; set; }
        [Column("date_last_ordered_utc")]
        public DateTimeOffset DateLastOrderedUtc { get; set; }

        /// <summary>
        /// Backing field that lets the setter raise PropertyChanged only on a real change; setting
        /// the same value again raises nothing.
        /// </summary>
        private bool isPrimary;
        [Column("is_primary")]
        public bool IsPrimary { get => isPrimary; set { if (isPrimary != value) { isPrimary = value; OnPropertyChanged(); } } }

        [Ignore]
        public string DisplayName => ServiceClientName;
        /// <summary>
        /// Converts to local time before formatting, so the shown date can differ from the UTC date
        /// near midnight.
        /// </summary>
        [Ignore]
        public string DateAddedLocalString => DateTimeUtil.UtcToLocal(DateAddedUtc).ToString(DateTimeUtil.Constants.DateFormatShortMonth);

        /// <summary>
        /// Raised only for IsPrimary; the other properties are plain auto-properties and change
        /// without notice.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so IsPrimary's setter raises
        /// "IsPrimary" without spelling it out.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// IsPrimary is not part of the server record and is left false here.
        /// </summary>
        public ServiceClient CreateFromDto(ServiceClientDto dto)
        {
            // The server link ID goes straight into the primary key; the rest mirrors the DTO one
            // to one.
            ID = dto.ID;
            ServiceClientID = dto.ServiceClientID;
            ContractorID = dto.ContractorID;
            ClientPersonID = dto.ClientPersonID;
            ServiceClientName = dto.ServiceClientName;
            ServiceClientStreet = dto.ServiceClientStreet;
            ServiceClientCity = dto.ServiceClientCity;
            ServiceClientState = dto.ServiceClientState;
            ServiceClientZipCode = dto.ServiceClientZipCode;
            ServiceClientPhone = dto.ServiceClientPhone;
            ServiceClientEmail = dto.ServiceClientEmail;
            ContractorName = dto.ContractorName;
            ContractorStreet = dto.ContractorStreet;
            ContractorCity = dto.ContractorCity;
            ContractorState = dto.ContractorState;
            ContractorZipCode = dto.ContractorZipCode;
            ContractorPhone = dto.ContractorPhone;
            ContractorEmail = dto.ContractorEmail;
            ContractorType = dto.ContractorType;
            DateAddedUtc = dto.DateAddedUtc;
            DateLastOrderedUtc = dto.DateLastOrderedUtc;

            return this;
        }

        /// <summary>
        /// DisplayName fills both text arguments, and the item carries this row.
        /// </summary>
        public AutoCompleteItem ToAutoCompleteItem()
        {
            return new AutoCompleteItem(DisplayName, DisplayName, this);
        }

        /// <summary>
        /// Only this typed overload compares by value; Equals(object) and GetHashCode are inherited
        /// from object. List.Contains and IndexOf use this overload through
        /// EqualityComparer.Default. other must not be null, since it is dereferenced at once.
        /// </summary>
        public bool Equals(ServiceClient other)
        {
            // Strings compare by value and two nulls are equal; DateTimeOffset == compares the
            // instant, so the same moment written with different offsets counts as equal.
            return ID == other.ID
                && ServiceClientID == other.ServiceClientID
                && ContractorID == other.ContractorID
                && ClientPersonID == other.ClientPersonID
                && ServiceClientName == other.ServiceClientName
                && ServiceClientStreet == other.ServiceClientStreet
                && ServiceClientCity == other.ServiceClientCity
                && ServiceClientState == other.ServiceClientState
                && ServiceClientZipCode == other.ServiceClientZipCode
                && ServiceClientPhone == other.ServiceClientPhone
                && ServiceClientEmail == other.ServiceClientEmail
                && ContractorName == other.ContractorName
                && ContractorStreet == other.ContractorStreet
                && ContractorCity == other.ContractorCity
                && ContractorState == other.ContractorState
                && ContractorZipCode == other.ContractorZipCode
                && ContractorPhone == other.ContractorPhone
                && ContractorEmail == other.ContractorEmail
                && ContractorType == other.ContractorType
                && DateAddedUtc == other.DateAddedUtc
                && DateLastOrderedUtc == other.DateLastOrderedUtc
                && IsPrimary == other.IsPrimary;
        }
    }
}
