using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Common;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// Row of a work request kept on the device. Portal-bound fields are stored as strings, so
    /// reflection can set any of them from a cast field value via ToString().
    /// </summary>
    [Table("work_request_sync")]
    public class WorkRequestSync
    {
        [Column("id"), PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Column("local_service_client_id")]
        public int LocalServiceClientID { get; set; } // The database Client ID.

        [Column("local_service_client_contractor_id")]
        public int LocalServiceClientContractorID { get; set; } // The database Client Contractor ID.
        
        [Column("local_jobsite_id")]
        public int? LocalJobsiteID { get; set; } // Keep track of the jobsite ID to link with this work request record.
        
        [Column("local_equipment_size_id")]
        public int? LocalEquipmentSizeID { get; set; }
        
        [Column("local_status")]
        public int LocalStatus { get; set; } // A WorkRequestSyncStatus: 0 = Draft, 1 = Resend (waiting to be sent), 2 = SendError, 3 = SendSuccess
        
        [Column("local_received_id")]
        public int? LocalReceivedID { get; set; }

        [Column("local_selected_site_name")]
        public string LocalSelectedSiteName { get; set; }
        
        [Column("local_selected_site_address")]
        public string LocalSelectedSiteAddress { get; set; }
        
        /// <summary>
        /// The value parsed from the selected site's Misc2. It is 0 when that value is missing or
        /// is not a byte.
        /// </summary>
        [Column("local_selected_site_verify_status")]
        public byte LocalSelectedSiteVerifyStatus { get; set; }

        [Column("job_date")]
        public string JobDate { get; set; }

        [Column("job_time")]
        public string JobTime { get; set; }

        [Column("job_status_id")]
        public string JobStatusID { get; set; }

        [Column("job_type_id")]
        public string JobTypeID { get; set; }


        [Column("customer_id")]
        public string CustomerID { get; set; }


        // "client" or "user" selected site.
        [Column("site_source")]
        public string SiteSource { get; set; }


        //  The mapped site ID being submitted to the portal.
        [Column("jobsite_id")]
        public string JobsiteID { get; set; }

        // If user site lookup is active, the user site ID selected.
        [Column("user_site_id")]
        public string UserSiteID { get; set; }

        // If client site lookup is active, the client site ID selected.
        [Column("client_site_id")]
        public string ClientSiteID { get; set; }

        // If client site lookup is active, and user selects "yes" to "is this information correct", the client site ID to update.
        [Column("is_update_client_site_id")]
        public string IsUpdateClientSiteID { get; set; }


        // j.JobsiteName
        [Column("job_name")]
        public string JobName { get; set; }


        [Column("region_id")]
        public string RegionID { get; set; }


        [Column("po_number")]
        public string PONumber { get; set; }


        // "true" or "false" as text.
        [Column("is_power_line_present")]
        public string IsPowerLinePresent { get; set; }


        [Column("size_request_id")]
        public string SizeRequestID { get; set; }



        [Column("max_size")]
        public string MaxSize { get; set; }




        [Column("estimated_volume")]
        public string EstimatedVolume { get; set; }




        [Column("estimated_hours")]
        public string EstimatedHours { get; set; }



        [Column("extra_systems")]
        public string ExtraSystems { get; set; }



        [Column("job_notes")]
        public string JobNotes { get; set; }


        // WorkRequestSerializedHelper.ConstructPortalCallerID()
        [Column("caller_id")]
        public string CallerID { get; set; }


        // WorkRequestSerializedHelper.ConstructPortalCaller()
        [Column("caller")]
        public string Caller { get; set; }

        [Column("material_supplier_id")]
        public string MaterialSupplierID { get; set; }




        // Take an input of a list of WorkRequestField's and fills this object's props via reflection.
        // The reflection read is done against API_Mapping attribute. 07/06/2020
        public void FillValues(List<WorkRequestField> fields)
        {
            /// Key: data member name; value: property info
            var properties = typeof(WorkRequestSync).GetProperties().ToDictionary(p => p.Name);

            foreach (var field in fields)
            {
                if (properties != null && !field.UiSetting.APIMapping.IsNullOrWhitespace() && properties.TryGetValue(field.UiSetting.APIMapping, out var prop))
                {
                    var val = field.UiSetting.ValueCast(field.Value);
                    // Dates are converted to UTC before being stored as text. A value read back
                    // through GetValue is therefore UTC, not local time.
                    if (val is DateTime)
                    {
                        val = ((DateTime)val).LocalToUtc();
                    }

                    // A null cast result stores null, which clears any value set earlier. It does
                    // not keep the old value.
                    prop.SetValue(this, val?.ToString());

                    // Check if we are a list selection, and set default values as well.
                    if (field is WorkRequestFieldListSelection listSelection && ((prop.Name == "UserSiteID" && SiteSource == "user") || (prop.Name == "JobsiteID" && SiteSource == "client")))
                    {
                        this.LocalSelectedSiteName = listSelection.ValueObject?.Value;
                        this.LocalSelectedSiteAddress = listSelection.ValueObject?.Description;
                        // The return value is ignored on purpose. A failed parse leaves the result
                        // at 0.
                        byte.TryParse(listSelection.ValueObject?.Misc2, out var result);
                        this.LocalSelectedSiteVerifyStatus = result;
                    }
                }
            }
        }

        /// <summary>
        /// Single-field version of FillValues, with the same mapping, UTC and site-copy rules. A
        /// change to one should be made to the other too.
        /// </summary>
        public void FillValue(WorkRequestField field)
        {
            /// Key: data member name; value: property info
            var properties = typeof(WorkRequestSync).GetProperties().ToDictionary(p => p.Name);

            if (field.UiSetting.APIMapping.IsNullOrWhitespace())
            {
                return;
            }

            if (properties == null || !properties.TryGetValue(field.UiSetting.APIMapping, out var prop))
            {
                return;
            }

            var val = field.UiSetting.ValueCast(field.Value);
            if (val is DateTime)
            {
                val = ((DateTime)val).LocalToUtc();
            }

            prop.SetValue(this, val?.ToString());

            // Check if we are a list selection, and set default values as well.
            if (field is WorkRequestFieldListSelection listSelection && ((prop.Name == "UserSiteID" && SiteSource == "user") || (prop.Name == "JobsiteID" && SiteSource == "client")))
            {
                this.LocalSelectedSiteName = listSelection.ValueObject?.Value;
                this.LocalSelectedSiteAddress = listSelection.ValueObject?.Description;
                byte.TryParse(listSelection.ValueObject?.Misc2, out var result);
                this.LocalSelectedSiteVerifyStatus = result;
            }
        }

        /// <summary>
        /// Returns null when there is no setting or no mapping. Otherwise it casts the stored
        /// string back through the same UiSetting that wrote it.
        /// </summary>
        public object GetValue(UiSetting uiSetting)
        {
            if (uiSetting == null || uiSetting.APIMapping.IsNullOrWhitespace())
            {
                return null;
            }

            var val = this.GetValue(uiSetting.APIMapping);

            return uiSetting.ValueCast(val);
        }

        // Data Member API Name == Column API Name
        public object GetValue(string name)
        {
            var prop = typeof(WorkRequestSync).GetProperty(name);

            if (prop == null)
            {
                return null;
            }

            return prop.GetValue(this);
        }



        /// <summary>
        /// Only a default value that mentions Jobsite.JobsiteID, paired with a boxed int value,
        /// sets LocalJobsiteID. Any other combination leaves it unchanged.
        /// </summary>
        public void FillLocalValues(WorkRequestField field)
        {
            if (field.UiSetting.DefaultValue.IsNullOrWhitespace())
            {
                return;
            }

            if (field.UiSetting.DefaultValue.Contains("Jobsite.JobsiteID") && field.Value is int)
            {
                LocalJobsiteID = (int)field.Value;
            }
        }
    }
}
