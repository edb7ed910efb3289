/*
 * Table for JobsiteType rows mapped from JobsiteTypeDto. It adds no members beyond its base class.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class JobsiteTypeTable : Table<JobsiteType, JobsiteTypeDto>
    {
        public JobsiteTypeTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }
    }
}
