/*
 * Carries one service-client record as the server sends it: the link ID, the client and contractor
 * IDs and addresses, two UTC dates and the client's UI settings. The computed settings list tags
 * each setting with this record's ServiceClientID and ContractorID and is left out of JSON.
 * Because it builds a new list on every read, changes made to that list are not kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RapidServiceRequest.Dto
{
    /// <summary>
    /// A service client linked to the user under one contractor, with the form settings of that
    /// client.
    /// </summary>
    public class ServiceClientDto
    {
        /// <summary>
        /// ID is the link record's own key, separate from ServiceClientID;
        /// ServiceClient.CreateFromDto copies it into the local primary key.
        /// </summary>
        public int ID { get; set; }
        public int ServiceClientID { get; set; }
        public int ContractorID { get; set; }
        public int ClientPersonID { get; set; }

        public string ServiceClientName { get; set; }
        public string ServiceClientStreet { get; set; }
        public string ServiceClientCity { get; set; }
        public string ServiceClientState { get; set; }
        public string ServiceClientZipCode { get; set; }
        public string ServiceClientPhone { get; set; }
        public string ServiceClientEmail { get; set; }

        public string ContractorName { get; set; }
        public string ContractorStreet { get; set; }
        public string ContractorCity { get; set; }
        public string ContractorState { get; set; }
        public string ContractorZipCode { get; set; }
        public string ContractorPhone { get; set; }
        public string ContractorEmail { get; set; }
        public string ContractorType { get; set; }

        public DateTimeOffset DateAddedUtc { get; set; }
        public DateTimeOffset DateLastOrderedUtc { get; set; }

        /// <summary>
        /// May be null; UISettingsWithServiceClientIdOrDefault turns that into an empty list.
        /// </summary>
        public List<UiSettingDto> UISettings { get; set; }

        /// <summary>
        /// Pairs each setting with this client's ServiceClientID and ContractorID. It is empty when
        /// UISettings is null.
        /// </summary>
        [JsonIgnore]
        public List<UiSettingDtoWithServiceClientId> UISettingsWithServiceClientIdOrDefault =>
            UISettings?.Select(
                uiSetting => new UiSettingDtoWithServiceClientId
                {
                    ServiceClientID = ServiceClientID,
                    ServiceClientContractorID = ContractorID,
                    UiSetting = uiSetting
                }
            )
            .ToList() ?? new List<UiSettingDtoWithServiceClientId>();
    }
}
