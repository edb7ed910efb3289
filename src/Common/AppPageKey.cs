/*
 * Keys that identify app pages, with Unknown as zero.
 */
namespace RapidServiceRequest.Common
{
    public enum AppPageKey
    {
        Unknown,
        AuthPage,
        MainPage,
        ResetPasswordPage
    }
}
