/*
 * Runs user account operations against SQL Server stored procedures and returns their outcome
 * codes. Each public method opens a data manager for one procedure name held in a settable
 * property plus ConnectionString, adds typed inputs taken from the User, adds an output parameter,
 * executes, and reads the outcome after execution. The procedure name and connection string
 * properties must be set before any call. The database work runs synchronously, and each result is
 * wrapped in an already completed task. Private helpers turn blank or non-positive values into
 * database nulls.
 */
namespace Authentication.DataRepository.Implementation
{
    using Authentication.BusinessObjects;
    using Authentication.BusinessObjects.Implementation;
    using Authentication.DataRepository.Interface;
    using System.Diagnostics.CodeAnalysis;
    using System.Data.SqlClient;
    using System.Data;
    using System;
    using System.Threading.Tasks;
    using Valribex.Utilities.DataAccess.Core;
    using Newtonsoft.Json.Linq;

    [ExcludeFromCodeCoverage]
    public class UserRepository : IUserRepository
    {
        #region SPNames

        /// <summary>
        /// Each procedure name property below is read only when its matching method runs, so a
        /// missing value shows up at that call and not at construction.
        /// </summary>
        public string SPNameUserLoginGet { get; set; }
        public string SpNameUserChangePassword { get; set; }
        public string SPNameUserAdd { get; set; }
        /// <summary>
        /// Shared by every method; each call opens its own data manager with this string.
        /// </summary>
        public string ConnectionString { get; set; }
        public string SPNameUserEdit { get; set; }
        public string SPNameUserStatusUpdate { get; set; }
        public string SpNameResetPasswordRequestAdd { get; set; }

        #endregion SPNames

        #region Implementation

        /// <summary>
        /// Login and return user details
        /// </summary>
        /// <param name="user">User holding the login credentials</param>
        /// <returns>User details and response code.</returns>
        public Task<JObject> Login(User user)
        {
            // Starts empty, so a login that returns no rows yields an object holding only Code.
            JObject response = new JObject();

            // The using block disposes the data manager even when execution or reading throws.
            using (DataManager dm = new DataManager(SPNameUserLoginGet, ConnectionString))
            {
                // Add Parameters
                dm.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dm.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.Password);
                dm.Add("@IPAddress", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.IPAddress);
                dm.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                // Execute reader and map to object
                SqlDataReader dr = dm.ExecuteReader();

                if (dr.HasRows)
                {
                    // Every row overwrites the same four keys, so with several rows the last one
                    // wins.
                    while (dr.Read())
                    {
                        response["ContactID"] = dr["ContactID"].ToString();
                        // UserStatus is converted to the Status enum and stored by name rather
                        // than by number.
                        response["Status"] = dr["UserStatus"].ToEnum<Status>().ToString();
                        response["CompanyReference"] = dr["CompanyReference"].ToString();
                        response["ContactReference"] = dr["ContactReference"].ToString();
                    }
                }

                // In ADO.NET an output parameter is filled only after its reader is closed, so
                // this must come before @ResponseCode is read.
                dr.Close();

                // Stored as a string here, while the other methods read @ResponseCode as an int.
                response["Code"] = dm.data<string>("@ResponseCode");
            }
            // Wraps the finished result; no asynchronous work is pending at this point.
            return Task.FromResult(response);
        }

        /// <summary>
        /// Add a User
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public Task<int> AddUser(User user)
        {
            using (DataManager dm = new DataManager(SPNameUserAdd, ConnectionString))
            {
                // Add Parameters
                dm.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dm.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.Password);
                // A ContactId of 0 or less is sent as a database null, for example 0 becomes
                // DBNull and 42 stays 42.
                dm.Add("@ContactId", SqlDbType.Int, ParameterDirection.Input, IntNullHandler(user.ContactId));
                // A blank reference is sent as null; a non-blank string that is not a valid GUID
                // makes the Guid constructor throw FormatException before the procedure runs.
                dm.Add("@CompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, GuidNullHandler(user.CompanyReference));
                dm.Add("@ContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, GuidNullHandler(user.ContactReference));
                dm.Add("@ActivityBy", SqlDbType.Int, ParameterDirection.Input, user.ActivityBy.ToType<int>());
                dm.Add("@ActivityFrom", SqlDbType.VarChar, 50, ParameterDirection.Input, user.ActivityFrom);

                // Add Output Params
                dm.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dm.ExecuteNonQuery();

                // The output parameter can be read straight away because no reader was opened.
                return Task.FromResult(dm.data<int>("@ResponseCode"));
            }
        }

        /// <summary>
        /// Edit a User
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public Task<int> EditUser(User user)
        {
            using (DataManager dm = new DataManager(SPNameUserEdit, ConnectionString))
            {
                // Add Parameters
                dm.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                // Unlike AddUser, these values skip the null helpers: ContactId is sent as is, and
                // a null reference makes the Guid constructor throw ArgumentNullException.
                dm.Add("@ContactId", SqlDbType.Int, ParameterDirection.Input, user.ContactId);
                dm.Add("@CompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, new Guid(user.CompanyReference));
                dm.Add("@ContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, new Guid(user.ContactReference));
                dm.Add("@ActivityBy", SqlDbType.Int, ParameterDirection.Input, user.ActivityBy.ToType<int>());
                dm.Add("@ActivityFrom", SqlDbType.VarChar, 50, ParameterDirection.Input, user.ActivityFrom);

                // Add Output Params
                dm.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dm.ExecuteNonQuery();

                return Task.FromResult(dm.data<int>("@ResponseCode"));
            }
        }

        /// <summary>
        /// Update a user status
        /// </summary>
        /// <param name="user"></param>
        /// <param name="activityBy"></param>
        /// <param name="activityFrom"></param>
        /// <returns></returns>
        public Task<int> UpdateUserStatus(User user, string activityBy, string activityFrom)
        {
            using (DataManager dm = new DataManager(SPNameUserStatusUpdate, ConnectionString))
            {
                // Add Parameters
                dm.Add("@ContactReference", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.ContactReference);
                // The cast to byte matches the TinyInt parameter type.
                dm.Add("@Status", SqlDbType.TinyInt, ParameterDirection.Input, (byte)user.Status);
                // The acting user arrives as a string argument rather than from the User object,
                // so callers supply it separately.
                dm.Add("@ActivityBy", SqlDbType.Int, ParameterDirection.Input, activityBy.ToType<int>());
                dm.Add("@ActivityFrom", SqlDbType.VarChar, 50, ParameterDirection.Input, activityFrom);

                // Add Output Params
                dm.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dm.ExecuteNonQuery();

                return Task.FromResult(dm.data<int>("@ResponseCode"));
            }
        }

        /// <summary>
        /// Change User Password
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public Task<int> ChangePassword(User user)
        {
            using (DataManager dm = new DataManager(SpNameUserChangePassword, ConnectionString))
            {
                // Add Parameters
                dm.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, StringNullHandler(user.Login));
                dm.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.NewPassword);
                dm.Add("@OldPassword", SqlDbType.NVarChar, 128, ParameterDirection.Input, StringNullHandler(user.Password));
                dm.Add("@ResetKey", SqlDbType.NVarChar, 20, ParameterDirection.Input, StringNullHandler(user.ResetKey));
                dm.Add("@ActivityBy", SqlDbType.Int, ParameterDirection.Input, user.ActivityBy.ToType<int>());
                dm.Add("@ActivityFrom", SqlDbType.VarChar, 50, ParameterDirection.Input, user.ActivityFrom);

                // Add Output Params
                dm.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dm.ExecuteNonQuery();

                return Task.FromResult(dm.data<int>("@ResponseCode"));
            }
        }

        /// <summary>
        /// Reset Password Request, return a key value
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public Task<ApiResponse> ResetPasswordRequestAddEdit(User user)
        {
            ApiResponse apiResponse = new ApiResponse();

            using (DataManager dm = new DataManager(SpNameResetPasswordRequestAdd, ConnectionString))
            {
                // Add Parameters
                dm.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dm.Add("@ActivityFrom", SqlDbType.VarChar, 50, ParameterDirection.Input, user.ActivityFrom);
                dm.Add("@ActivityBy", SqlDbType.Int, ParameterDirection.Input, user.ActivityBy.ToType<int>());
                // The procedure writes the generated key, at most 20 characters, into this output
                // parameter.
                dm.Add("@ResetKey", SqlDbType.NVarChar, 20, ParameterDirection.Output);

                dm.ExecuteNonQuery();

                // Response stays unset when no key came back, so callers must check it before use.
                if(dm.data<string>("@ResetKey") != null)
                {
                    apiResponse.Response = JObject.FromObject(new { resetKey = dm.data<string>("@ResetKey") });
                }
                
                // Unlike the other methods, the outcome comes from the procedure's return value
                // rather than a @ResponseCode output parameter.
                apiResponse.Code = dm.ReturnValue;
            }
            return Task.FromResult(apiResponse);
        }

        #endregion

        #region Private

        /// <summary>
        /// Guid no null handler
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private object GuidNullHandler(string instance)
        {
            // Null, empty or whitespace input all become DBNull, for example "  " gives
            // DBNull.Value.
            if (!string.IsNullOrWhiteSpace(instance))
            {
                // Throws FormatException when the text is not a valid GUID.
                return new Guid(instance);
            }

            return DBNull.Value;
        }

        /// <summary>
        /// Create null string
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private object StringNullHandler(string instance)
        {
            // A whitespace-only string is treated as missing and sent as a database null.
            if (!string.IsNullOrWhiteSpace(instance))
            {
                return instance;
            }

            return DBNull.Value;
        }

        /// <summary>
        /// Create null int
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private object IntNullHandler(int instance)
        {
            // Only positive numbers count as set, so 0 and negatives both become DBNull.
            if (instance > 0)
            {
                return instance;
            }

            return DBNull.Value;
        }

        #endregion Private
    }
}
