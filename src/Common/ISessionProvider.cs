/*
 * Session contract exposing login state, the logged user and token, an update from a received user
 * DTO, and logout.
 */
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Common
{
    public interface ISessionProvider
    {
        bool IsLoggedIn { get; }

        User LoggedUser { get; }

        string AuthenticationToken { get; }

        bool UpdateLoggedUserWithReceived(UserDto user, string username);

        bool Logout();
    }
}
