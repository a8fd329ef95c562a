using System;
using System.Linq;

namespace jalriRel.Dataproxy
{
    /// <summary>
    /// Stores the login, the language code and the backend base URL; LogisticsController reads
    /// GetUrl before every request.
    /// </summary>
    public interface ICredentialsHandler
    {
        /// <summary>
        /// Saves important variables - username and password
        /// </summary>
        /// <param name="username">Username - email</param>
        /// <param name="password">Encrypted password</param>
        void SaveCredentials(String username, String password);

        /// <summary>
        /// Removes username and password from application settings
        /// </summary>
        void RemoveCredentials();

        /// <summary>
        /// Returns username - used for making a backend call
        /// </summary>
        /// <returns></returns>
        String GetUsername();

        /// <summary>
        /// Returns user's current encrypted password - used for backend calls
        /// </summary>
        /// <returns></returns>
        String GetPassword();

        /// <summary>
        /// Sets the language code of application
        /// </summary>
        /// <param name="language">New language code</param>
        void SetLanguage(String language);

        /// <summary>
        /// Gets the language code of application
        /// </summary>
        /// <returns></returns>
        String GetLanguage();

        /// <summary>
        /// Saves user's backend url
        /// </summary>
        /// <param name="url"></param>
        void SaveUrl(String url);

        /// <summary>
        /// Removes the saved backend URL, after which built request addresses have no valid base.
        /// </summary>
        void ClearUrl();

        /// <summary>
        /// Returns user's custom url. This is used in every backend call
        /// </summary>
        /// <returns></returns>
        String GetUrl();
    }
}
