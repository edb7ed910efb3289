namespace RapidServiceRequest.Views.Home
{
	public partial class JobVerifyLocationRequestsView : RSRContentView
	{
	}
}
