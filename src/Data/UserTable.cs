/*
 * Keeps the signed-in user as the single row of the local User table and forwards account updates
 * and device registration to the authentication remote service. Switching users replaces that row
 * and can also empty every locally cached table listed in ChangeLoggedUser.
 */
namespace RapidServiceRequest.Data
{
    using System.Linq;
    using System.Threading.Tasks;
    using RapidServiceRequest.Common;
    using RapidServiceRequest.Dto;
    using RapidServiceRequest.Models;

    public class UserTable : Table<User, UserDto>
    {
        public UserTable(AppData dataProvider, ISessionProvider sessionProvider)
            : base(dataProvider, sessionProvider)
        {
        }

        public User GetLoggedUser()
        {
            // The table is kept to one row, so the first row is the logged user. Returns null when
            // no user is stored.
            return Table.FirstOrDefault();
        }

        public User ChangeLoggedUser(UserDto user, string username, bool clearLocalData = false)
        {
            var userEntity = FromDto(user);
            userEntity.Username = username;

            // Every previous user row is deleted before the insert, which keeps the table to one
            // row.
            Connection.DeleteAll<User>();

            // When this flag is set, the listed tables are emptied completely before the new user
            // is stored.
            if (clearLocalData)
            {
                Connection.DeleteAll<ServiceClient>();
                Connection.DeleteAll<Jobsite>();
                Connection.DeleteAll<EquipmentClass>();
                Connection.DeleteAll<EquipmentCategory>();
                Connection.DeleteAll<EquipmentSize>();
                Connection.DeleteAll<Blob>();
                Connection.DeleteAll<EquipmentSizeBlob>();
                Connection.DeleteAll<UiSetting>();
                Connection.DeleteAll<WorkRequestSync>();
                Connection.DeleteAll<Job>();
                Connection.DeleteAll<JobStatusChange>();
                Connection.DeleteAll<ServiceClientEquipment>();
            }

            // If the insert fails, null is returned, and the previous user row has already been
            // deleted by this point.
            if (InsertItemLocal(userEntity) < 1)
            {
                return null;
            }

            return userEntity;
        }

        public bool RemoveLoggedUser()
        {
            return Connection.DeleteAll<User>() > 0;
        }

        public async Task<BaseDto> UpdateUserAsync(User user)
        {
            var resultDto = await dataProvider.AuthenticationRemoteService.UpdateUser(sessionProvider, user);
            // The local row changes only after the service reports no error. On error, the
            // returned dto carries the result and local data stays as it was.
            if (resultDto.IsError == false)
            {
                UpdateItemLocal(user);
            }

            return resultDto;
        }

        public async Task<BaseDto> RegisterDeviceAsync(int userID, string token)
        {
            return await dataProvider.AuthenticationRemoteService.RegisterDevice(sessionProvider, userID, token);
        }
    }
}
