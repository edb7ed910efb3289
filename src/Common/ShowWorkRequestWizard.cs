/*
 * ShowWorkRequestWizard command whose constructor overloads prefill different parts of the wizard.
 * Every overload chains to the parameterless one, so the command type is always
 * ShowWorkRequestWizard, and any property not passed stays null. Only the WorkRequestSync overload
 * supplies an existing record, through EditRecord. All four properties remain settable after
 * construction.
 */
namespace RapidServiceRequest.Common
{
    using RapidServiceRequest.Models;

    public class ShowWorkRequestWizard : UICommand
    {
        public ShowWorkRequestWizard() : base(UICommandType.ShowWorkRequestWizard)
        {
        }

        public ShowWorkRequestWizard(ServiceClient serviceClient) : this()
        {
            ServiceClient = serviceClient;
        }

        public ShowWorkRequestWizard(Jobsite jobsite) : this()
        {
            Jobsite = jobsite;
        }

        public ShowWorkRequestWizard(ServiceClient serviceClient, EquipmentSize equipment) : this()
        {
            ServiceClient = serviceClient;
            Equipment = equipment;
        }

        public ShowWorkRequestWizard(EquipmentSize equipment) : this()
        {
            Equipment = equipment;
        }

        public ShowWorkRequestWizard(WorkRequestSync editRecord) : this()
        {
            EditRecord = editRecord;
        }

        public ServiceClient ServiceClient { get; set; }
        public Jobsite Jobsite { get; set; }
        public EquipmentSize Equipment { get; set; }
        public WorkRequestSync EditRecord { get; set; }
    }
}
