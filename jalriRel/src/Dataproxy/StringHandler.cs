/*
 * Looks up strings by integer id through a database connection. The constructor stores the
 * connection, then creates the database and table if needed and sets the language from the
 * credentials handler, all before any lookup.
 */
using System;

namespace jalriRel.Dataproxy {
    public class StringHandler {
        readonly IDatabaseConnection _connection;
        public StringHandler(IDatabaseConnection connection, ICredentialsHandler credentialsHandler)
        {
            // Both arguments are checked before the connection is used, so a missing credentials
            // handler leaves the connection untouched.
            if (connection == null) {
                throw new ArgumentNullException("connection");
            }
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException("credentialsHandler");
            }
            _connection = connection;
            _connection.CreateDatabaseIfNotExists();
            _connection.CreateTableIfNotExists();
            _connection.SetLanguage(credentialsHandler.GetLanguage());
        }
        public string GetString(int id) {
            return _connection.Select(id);
        }
    }
}
