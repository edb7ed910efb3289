/*
 * Builds the absolute address of a UI setting's lookup list and sends no body. Each tag in the
 * query template is filled from the service client, user, jobsite, equipment or work request
 * fields, and the finished query is appended to the UI settings base URL. The URL is built once,
 * statically, before the base constructor runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.WorkRequests;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// The lookup list of a UI setting, at an absolute URL under RSRApp.ApiBaseUrlUiSettings. Each
    /// {Object.Property} tag in urlParams is replaced by the escaped value it names, read as the
    /// tags of a default value are.
    /// </summary>
    public class UiSettingsRequest : AuthenticatedRemoteDataRequest
    {
        public UiSettingsRequest(ISessionProvider sessionProvider, int timeoutMilliseconds, string url, string urlParams,
            ServiceClient serviceClient, User user, Jobsite jobsite, EquipmentSize equipment, List<WorkRequestField> fields)
            : base(sessionProvider, BuildUrl(url, urlParams, serviceClient, user, jobsite, equipment, fields), null, timeoutMilliseconds)
        {
        }

        private static string BuildUrl(string url, string urlParams, ServiceClient serviceClient, User user, Jobsite jobsite,
            EquipmentSize equipment, List<WorkRequestField> fields)
        {
            var query = urlParams ?? "";
            // Replace swaps every occurrence of a tag, so a tag that appears twice is filled on
            // its first pass.
            foreach (var tag in query.ExtractAllObjectAndProperty())
            {
                object value = null;
                // An unknown object name leaves value null, and Convert.ToString turns null into
                // an empty string. WorkRequest tags take the first field whose UiSetting name
                // matches.
                if (tag.Object == "ServiceClient")
                    value = serviceClient.GetPropertyValueOrTypeDefault(tag.Property);
                else if (tag.Object == "Jobsite")
                    value = jobsite.GetPropertyValueOrTypeDefault(tag.Property);
                else if (tag.Object == "Equipment")
                    value = equipment.GetPropertyValueOrTypeDefault(tag.Property);
                else if (tag.Object == "User")
                    value = user.GetPropertyValueOrTypeDefault(tag.Property);
                else if (tag.Object == "WorkRequest")
                    value = fields?.FirstOrDefault(p => p.UiSetting.Name == tag.Property)?.Value;

                // Only the value is escaped and formatted invariantly, so a City of St. Paul
                // becomes St.%20Paul; the rest of the template stays as written.
                query = query.Replace("{" + tag.OriginalString + "}", Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture)));
            }

            // The base and url are joined with no separator added; leading slashes are trimmed
            // from url, which must not be null. A blank query adds no '?'.
            return RSRApp.ApiBaseUrlUiSettings + url.TrimStart('/') + (query.IsNullOrWhitespace() ? "" : "?" + query);
        }
    }
}
