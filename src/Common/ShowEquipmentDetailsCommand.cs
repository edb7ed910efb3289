/*
 * UI command of type ShowEquipmentDetail that carries the selected EquipmentSize in its Equipment
 * property.
 */
namespace RapidServiceRequest.Common {
    using RapidServiceRequest.Models;

    public class ShowEquipmentDetailsCommand : UICommand {
        public ShowEquipmentDetailsCommand( EquipmentSize e ) : base( UICommandType.ShowEquipmentDetail )
        => this.Equipment = e;

        public EquipmentSize Equipment { get; set; }
    }
}
