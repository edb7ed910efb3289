/*
 * Pairs one UiSettingDto with two integer IDs; UiSetting stays null until assigned, and both IDs
 * default to 0.
 */
namespace RapidServiceRequest.Dto
{
    public class UiSettingDtoWithServiceClientId
    {
        public int ServiceClientID { get; set; }
        public int ServiceClientContractorID { get; set; }
        public UiSettingDto UiSetting { get; set; }

    }
}
