/*
 * Contract for user account operations: login, password change and reset, adding and editing
 * users, and status updates. Each answers asynchronously with an ApiResponse carrying a code and
 * message.
 */
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;

namespace Authentication.BusinessService.Interface
{
    public interface IUserService
    {
        Task<ApiResponse> Authenticate(User user);
        Task<ApiResponse> ChangePassword(User user);

        Task<ApiResponse> AddUser(User user);
        Task<ApiResponse> EditUser(User user);

        Task<ApiResponse> ResetPasswordRequestAddEdit(User user, string baseUrl, string resetType);

        Task<ApiResponse> ResetPassword(User user);

        Task<ApiResponse> UpdateUserStatus(User user, string activityBy, string activityFrom);
    }
}
