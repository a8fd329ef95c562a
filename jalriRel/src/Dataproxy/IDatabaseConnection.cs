using System;

namespace jalriRel.Dataproxy
{
    /// <summary>
    /// Local storage setup; the create methods are meant to be safe to call again when the database
    /// or table already exists.
    /// </summary>
    public interface IDatabaseConnection
    {
        /// <summary>
        /// Checks if database already exists. If not, creates one
        /// </summary>
        void CreateDatabaseIfNotExists();

        /// <summary>
        /// Checks if table already exists. If not, creates one
        /// </summary>
        void CreateTableIfNotExists();

        /// <summary>
        /// Sets language in db
        /// </summary>
        /// <param name="languageCode"></param>
        void SetLanguage(String languageCode);

        /// <summary>
        /// Returns selected row
        /// </summary>
        /// <param name="id">Results row id</param>
        /// <returns></returns>
        string Select(int id);
    }
}
