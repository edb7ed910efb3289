using SQLite;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// Links a service client (the server's client ID) to an equipment size.
    /// </summary>
    [Table("service_client_equipment")]
    public class ServiceClientEquipment
    {
        [Column("id"), PrimaryKey]
        public long ID
        {
            // Packed from the pair that identifies the row, as in Job.ID.
            get => (long)ClientID << 32 | (long)EquipID;
            set { }
        }
        [Column("client_id")]
        public int ClientID { get; set; }
        [Column("equip_id")]
        public int EquipID { get; set; }
    }
}
