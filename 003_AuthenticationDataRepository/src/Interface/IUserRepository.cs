/*
 * Declares the user account operations: login, password change, reset request, add, edit and
 * status update, each returning a task that carries its outcome.
 */
namespace Authentication.DataRepository.Interface
{
    using Authentication.BusinessObjects.Implementation;
    using System.Threading.Tasks;
    using Authentication.BusinessObjects;
    using Newtonsoft.Json.Linq;

    public interface IUserRepository
    {
        Task<JObject> Login(User user);
        Task<int> ChangePassword(User user);
        Task<int> AddUser(User user);
        Task<int> EditUser(User user);
        Task<int> UpdateUserStatus(User user, string activityBy, string activityFrom);
        Task<ApiResponse> ResetPasswordRequestAddEdit(User user);
    }
}
