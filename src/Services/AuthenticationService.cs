/*
 * Wraps each account operation (login, signup, verification codes, password and profile updates,
 * device registration) in one request object and sends it through a send method inherited from
 * RemoteDataService, returning the awaited DTO. No state is kept between calls. UpdateUser and
 * RegisterDevice go through the authenticated post. The other methods use the plain post, and
 * VerifyPassword still hands the session provider to its request.
 */
using System.Threading.Tasks;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;
using RapidServiceRequest.RemoteDataRequests;

namespace RapidServiceRequest.Services
{
    public class AuthenticationService : RemoteDataService
    {
        public async Task<UserDto> Login(string username, string password)
        {
            // Passes a fixed timeout value of 3000, while every other method in this class passes
            // the inherited TimeoutMilliseconds.
            var request = new LoginRequest(username, password, 3000);

            return await SendPostRequest<LoginRequest, UserDto>(request);
        }

        public async Task<UserDto> SignupUser(string username, string password, string firstName, string lastName, string email, string phone, string company)
        {
	        var request = new SignupUserRequest(username, password, firstName, lastName, email, phone, company, TimeoutMilliseconds);

	        return await SendPostRequest<SignupUserRequest, UserDto>(request);
        }

        public async Task<BaseDto> RequestVerificationCode(string username)
        {
	        var request = new RequestVerificationCodeRequest(username, TimeoutMilliseconds);

	        return await SendPostRequest<RequestVerificationCodeRequest, BaseDto>(request);
        }

        public async Task<UserDto> VerifyVerificationCode(string username, string verificationCode)
        {
	        var request = new VerifyVerificationCodeRequest(username, verificationCode, TimeoutMilliseconds);

	        return await SendPostRequest<VerifyVerificationCodeRequest, UserDto>(request);
        }

        public async Task<UserDto> UpdatePassword(int userID, string password)
        {
	        // The user is identified only by the numeric userID; no session provider reaches this
	        // request.
	        var request = new UpdatePasswordRequest(userID, password, TimeoutMilliseconds);

	        return await SendPostRequest<UpdatePasswordRequest, UserDto>(request);
        }

        public async Task<BaseDto> UpdateUser(RapidServiceRequest.Common.ISessionProvider sessionProvider, User user)
        {
            // The request carries the session provider, and the call uses the authenticated post
            // rather than the plain one used by the methods above.
            var request = new UpdateUserRequest(user, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedPostRequest<UpdateUserRequest, BaseDto>(request);
        }

        public async Task<UserDto> VerifyPassword(RapidServiceRequest.Common.ISessionProvider sessionProvider, User user, string password)
        {
	        var request = new VerifyPasswordRequest(user, password, sessionProvider, TimeoutMilliseconds);

	        return await SendPostRequest<VerifyPasswordRequest, UserDto>(request);
        }

        public async Task<BaseDto> RegisterDevice(RapidServiceRequest.Common.ISessionProvider sessionProvider, int userID, string token)
        {
            // The device token travels with the user ID through the authenticated post, and the
            // caller gets back only a BaseDto, not a UserDto.
            var request = new RegisterDeviceRequest(userID, token, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedPostRequest<RegisterDeviceRequest, BaseDto>(request);
        }
    }
}
