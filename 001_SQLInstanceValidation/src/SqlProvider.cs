/*
 * Checks whether a SQL Server instance accepts the given login by opening a connection to its
 * master database, and records the result in a file. validateInstanceInfo calls connectDB, which
 * turns any connection error into false. It then writes "1|" on success or "0|" otherwise to
 * rutaApp joined directly with the file name, so rutaApp needs a trailing separator.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace SQLInstanceValidation
{
    public class SqlProvider
    {
        private SqlConnection _conn;

        private string _server, _user, _password;

        public SqlProvider(string server, string user, string password)
        {
            _server = server;
            _user = user;
            _password = password;
        }

        public void validateInstanceInfo()
        {
            string salida = "0";
            try
            {
                if (connectDB())
                {
                    salida = "1";
                }
                System.IO.File.WriteAllText(Program.Globals.rutaApp + "SQLInstanceValidation.tmp", salida + "|");
            }
            catch (Exception ex)
            {
                // Reached when the write above fails; the retry's own exception is not caught.
                System.IO.File.WriteAllText(Program.Globals.rutaApp + "SQLInstanceValidation.tmp", salida + "|");
            }
        }

        private bool connectDB()
        {
            try
            {
                // An open connection from an earlier call is reused and counts as success.
                if (_conn != null && _conn.State == System.Data.ConnectionState.Open)
                {
                    return true;
                }

                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = _server;
                builder.InitialCatalog = "master";
                builder.UserID = _user;
                builder.Password = _password;
                string ConnectionString = builder.ConnectionString;
                _conn = new SqlConnection();
                _conn.ConnectionString = ConnectionString;
                _conn.Open();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


    }
}
