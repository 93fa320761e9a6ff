// Stand-in for the valribex database's stored procedures, holding the users in memory for the life of
// the process. Each procedure reads its input parameters by name, sets its output parameters and
// returns its return status, like the T-SQL procedure it stands in for.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

namespace SqlServerStandIn
{
    /// <summary>
    /// The six procedures the authentication service calls.
    /// </summary>
    public class Procedures
    {
        const string ResetKeyCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

        readonly List<StoredUser> _users = new List<StoredUser>();

        /// <summary>
        /// Runs the procedure; rows is its result set, or null where it selects none.
        /// </summary>
        public int Run(string procedure, IDictionary<string, object> parameters, out DataTable rows)
        {
            rows = null;
            // Calls from all connections run one at a time under this lock, where SQL Server runs
            // sessions side by side and relies on its own locking.
            lock (_users)
            {
                // A name with a schema or database prefix, such as dbo.usp_useradd, matches no
                // case here and fails as an unknown procedure, while SQL Server resolves such
                // names.
                switch (procedure.ToLowerInvariant())
                {
                    case "usp_userloginget":
                        rows = Login(parameters);
                        return 0;
                    case "usp_resetpasswordrequestadd":
                        return ResetPasswordRequestAdd(parameters);
                }
                // The other procedures report through their @ResponseCode output and return 0.
                Func<IDictionary<string, object>, int> reportingProcedure = procedure.ToLowerInvariant() switch
                {
                    "usp_useradd" => AddUser,
                    "usp_useredit" => EditUser,
                    "usp_userstatusupdate" => UpdateStatus,
                    "usp_userchangepassword" => ChangePassword,
                    _ => throw new KeyNotFoundException($"Could not find stored procedure '{procedure}'.")
                };
                parameters["@ResponseCode"] = reportingProcedure(parameters);
                return 0;
            }
        }

        DataTable Login(IDictionary<string, object> parameters)
        {
            var rows = new DataTable();
            rows.Columns.Add("ContactID", typeof(int));
            rows.Columns.Add("UserStatus", typeof(byte));
            rows.Columns.Add("CompanyReference", typeof(Guid));
            rows.Columns.Add("ContactReference", typeof(Guid));

            StoredUser user = ByLogin(parameters["@Login"]);
            bool match = HasPassword(user, parameters["@Password"]);
            if (match)
                rows.Rows.Add(user.ContactId, user.Status, user.CompanyReference, user.ContactReference);
            parameters["@ResponseCode"] = match ? 100110 : 100111;
            return rows;
        }

        int AddUser(IDictionary<string, object> parameters)
        {
            if (ByLogin(parameters["@Login"]) != null)
                return 100122;
            _users.Add(new StoredUser
            {
                Login = (string)parameters["@Login"],
                Password = (string)parameters["@Password"],
                ContactId = (int?)parameters["@ContactId"] ?? _users.Select(u => u.ContactId).DefaultIfEmpty().Max() + 1,
                CompanyReference = (Guid?)parameters["@CompanyReference"] ?? Guid.NewGuid(),
                ContactReference = (Guid?)parameters["@ContactReference"] ?? Guid.NewGuid(),
                Status = 1
            });
            return 100121;
        }

        int EditUser(IDictionary<string, object> parameters)
        {
            StoredUser user = ByContactReference(parameters["@ContactReference"]);
            if (user == null || user.ContactId != (int)parameters["@ContactId"])
                return 100126;
            StoredUser holder = ByLogin(parameters["@Login"]);
            if (holder != null && holder != user)
                return 100122;
            user.Login = (string)parameters["@Login"];
            user.CompanyReference = (Guid)parameters["@CompanyReference"];
            return 100127;
        }

        int UpdateStatus(IDictionary<string, object> parameters)
        {
            StoredUser user = ByContactReference(parameters["@ContactReference"]);
            if (user == null)
                return 100126;
            user.Status = (byte)parameters["@Status"];
            return 100134;
        }

        int ChangePassword(IDictionary<string, object> parameters)
        {
            var resetKey = (string)parameters["@ResetKey"];
            StoredUser user = resetKey != null ? _users.FirstOrDefault(u => u.ResetKey == resetKey) : ByLogin(parameters["@Login"]);
            if (user == null || resetKey == null && !HasPassword(user, parameters["@OldPassword"]))
                return 100113;
            user.Password = (string)parameters["@Password"];
            user.ResetKey = null;
            return 100112;
        }

        int ResetPasswordRequestAdd(IDictionary<string, object> parameters)
        {
            StoredUser user = ByLogin(parameters["@Login"]);
            parameters["@ResetKey"] = user == null ? null : user.ResetKey = RandomNumberGenerator.GetString(ResetKeyCharacters, 20);
            return user == null ? 100128 : 100129;
        }

        static bool HasPassword(StoredUser user, object password)
        {
            return user?.Password != null && user.Password == (string)password;
        }

        StoredUser ByLogin(object login)
        {
            return _users.FirstOrDefault(u => string.Equals(u.Login, (string)login, StringComparison.OrdinalIgnoreCase));
        }

        StoredUser ByContactReference(object reference)
        {
            Guid? wanted = reference is string text ? (Guid.TryParse(text, out Guid parsed) ? parsed : (Guid?)null) : (Guid?)reference;
            return _users.FirstOrDefault(u => u.ContactReference == wanted);
        }

        class StoredUser
        {
            public string Login;
            public string Password;
            public int ContactId;
            public Guid CompanyReference;
            public Guid ContactReference;
            public byte Status;
            public string ResetKey;
        }
    }
}
