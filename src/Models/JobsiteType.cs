/*
 * Stores jobsite types in jobsite_type and turns one into an autocomplete entry.
 */
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Views.AutoSuggest;
using SQLite;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// A jobsite type; ID is the server's TypeID, which Jobsite.JobsiteType holds.
    /// </summary>
    [Table("jobsite_type")]
    public class JobsiteType : IID, IFromDto<JobsiteType, JobsiteTypeDto>
    {
        [Column("id"), PrimaryKey]
        public int ID { get; set; }
        [Column("type_name")]
        public string TypeName { get; set; }

        public JobsiteType CreateFromDto(JobsiteTypeDto dto)
        {
            // The key is taken from the server, not auto-incremented, so each TypeID names at most
            // one row.
            ID = dto.TypeID;
            TypeName = dto.TypeName;

            return this;
        }

        public AutoCompleteItem ToAutoCompleteItem()
        {
            // The entry carries this instance, so a pick leads back to the type itself.
            return new AutoCompleteItem(TypeName, TypeName, this);
        }
    }
}
