// Stand-in for Valribex.Utilities.DataAccess.Core's DataManager: runs one SQL Server stored procedure
// through System.Data.SqlClient, with only the members UserRepository calls.
using System;
using System.Data;
using System.Data.SqlClient;

namespace Valribex.Utilities.DataAccess.Core
{
    /// <summary>
    /// Runs one stored procedure on its own connection; disposing it closes the connection.
    /// </summary>
    public class DataManager : IDisposable
    {
        readonly SqlConnection _connection;
        readonly SqlCommand _command;
        readonly SqlParameter _returnValue;

        /// <summary>
        /// Prepares the call of the stored procedure on the database the connection string names.
        /// </summary>
        public DataManager(string storedProcedureName, string connectionString)
        {
            _connection = new SqlConnection(connectionString);
            _command = new SqlCommand(storedProcedureName, _connection) { CommandType = CommandType.StoredProcedure };
            _returnValue = _command.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
            _returnValue.Direction = ParameterDirection.ReturnValue;
        }

        /// <summary>
        /// Gets the procedure's return status, once it has run.
        /// </summary>
        public int ReturnValue => data<int>(_returnValue.ParameterName);

        /// <summary>
        /// Adds a parameter with a size and a value.
        /// </summary>
        public void Add(string name, SqlDbType type, int size, ParameterDirection direction, object value)
        {
            _command.Parameters.Add(new SqlParameter(name, type, size) { Direction = direction, Value = value ?? DBNull.Value });
        }

        /// <summary>
        /// Adds a parameter with a value.
        /// </summary>
        public void Add(string name, SqlDbType type, ParameterDirection direction, object value)
        {
            Add(name, type, 0, direction, value);
        }

        /// <summary>
        /// Adds a parameter with a size and no value, such as an output.
        /// </summary>
        public void Add(string name, SqlDbType type, int size, ParameterDirection direction)
        {
            Add(name, type, size, direction, null);
        }

        /// <summary>
        /// Adds a parameter with no value, such as an output.
        /// </summary>
        public void Add(string name, SqlDbType type, ParameterDirection direction)
        {
            Add(name, type, 0, direction, null);
        }

        /// <summary>
        /// Runs the procedure and returns its rows; outputs are read once the reader is closed.
        /// </summary>
        public SqlDataReader ExecuteReader()
        {
            _connection.Open();
            return _command.ExecuteReader();
        }

        /// <summary>
        /// Runs the procedure.
        /// </summary>
        public int ExecuteNonQuery()
        {
            _connection.Open();
            return _command.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets a parameter's value as T; NULL gives default(T).
        /// </summary>
        public T data<T>(string parameterName)
        {
            object value = _command.Parameters[parameterName].Value;
            if (value == null || value == DBNull.Value)
                return default(T);
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
            _connection.Dispose();
        }
    }
}
