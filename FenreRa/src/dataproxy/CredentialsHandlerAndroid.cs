/*
 * Stores the username, password and server URL in the app's default shared preferences, each
 * encrypted through Crypto with one constant password, and stores the chosen language as plain
 * text. The username and password are cached in static fields, so the cache is shared by every
 * instance and outlives any one of them. Those getters read the cache first and decrypt from
 * preferences only when it is empty. RemoveCredentials clears both the cache and the stored
 * values. The URL and language getters read preferences on every call and fall back to "" and
 * "en-US".
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Preferences;
using FenreRa.Localization;
using jalriRel.Dataproxy;
using jalriRel.Viewmodel;

namespace FenreRa.dataproxy
{
    public class CredentialsHandlerAndroid : ICredentialsHandler
    {
        private const string KeyUsername = "galtazo_username";
        private const string KeyPassword = "galtazo_password";
        private const string KeyUrl = "mainbox_url";
        private const string KeyLanguage = "galtazo_language";

        /// <summary>
        /// The same password is used to encrypt and decrypt every stored value. Changing it makes
        /// values already stored unreadable.
        /// </summary>
        private const string CryptKey = "galtaZoCryptKey";

        /// <summary>
        /// These static fields are shared by all instances. _userName and _password act as a cache
        /// in front of preferences.
        /// </summary>
        private static string _userName;
        private static string _password;
        private static string _url;
        private static string _language;

        private readonly Context _context;

        public CredentialsHandlerAndroid(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            _context = context;
        }

        public void SaveCredentials(string username, string password)
        {
            // If either value is null, nothing is stored, not even the other value.
            if (username == null || password == null)
            {
                return;
            }

            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(_context).Edit();

            string crypt = Crypto.Encrypt(username, CryptKey);

            editor.PutString(KeyUsername, crypt);

            string cryptPassword = Crypto.Encrypt(password, CryptKey);

            editor.PutString(KeyPassword, cryptPassword);

            // Apply writes to disk in the background. The in-memory preferences and the static
            // cache are updated at once, so the getters see the new values right away.
            editor.Apply();
            _userName = username;
            _password = password;
        }

        public void RemoveCredentials()
        {
            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(_context);

            ISharedPreferencesEditor editor = sharedPreferences.Edit();
            // The cache must be cleared too, or GetUsername and GetPassword would keep returning
            // the old values from memory.
            _userName = null;
            _password = null;

            if (sharedPreferences.Contains(KeyUsername))
            {
                editor.Remove(KeyUsername);
            }

            if (sharedPreferences.Contains(KeyPassword))
            {
                editor.Remove(KeyPassword);
            }

            editor.Apply();
        }

        public string GetUsername()
        {
            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(_context);

            // The cache wins over preferences, so after SaveCredentials no decryption happens
            // until RemoveCredentials clears it.
            if (_userName == null && sharedPreferences.Contains(KeyUsername))
            {
                _userName = Crypto.Decrypt(sharedPreferences.GetString(KeyUsername, null), CryptKey);
            }

            return _userName;
        }

        public string GetPassword()
        {
            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(_context);

            if (_password == null && sharedPreferences.Contains(KeyPassword))
            {
                _password = Crypto.Decrypt(sharedPreferences.GetString(KeyPassword, null), CryptKey);
            }

            return _password;
        }

        public void SetLanguage(string language)
        {
            // The Java default locale and the resource configuration change before anything is
            // saved. The value is persisted only when it is not null.
            var locale = new Java.Util.Locale(language);
            Java.Util.Locale.Default = locale;
            var config = new Configuration();
            config.Locale = locale;
            _context.Resources.UpdateConfiguration(config, _context.Resources.DisplayMetrics);

            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(_context).Edit();

            if (language != null)
            {
                editor.PutString(KeyLanguage, language);
                editor.Apply();
            }
        }

        public string GetLanguage()
        {
            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(_context);

            // This reads preferences on every call, and the static field only holds the last
            // result.
            if (sharedPreferences.Contains(KeyLanguage))
            {
                _language = sharedPreferences.GetString(KeyLanguage, null);
            }
            else
            {
                _language = "en-US";
            }

            return _language;
        }


        public void SaveUrl(string url)
        {

            // The cached _url is not updated here, but GetUrl re-reads preferences on every call.
            if (url != null)
            {
                ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(_context).Edit();
                string crypt = Crypto.Encrypt(url, CryptKey);

                editor.PutString(KeyUrl, crypt);

                editor.Apply();
            }
        }

        public void ClearUrl()
        {
            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(_context);

            ISharedPreferencesEditor editor = sharedPreferences.Edit();
            // Apply runs only when something was removed.
            _url = null;
            if (sharedPreferences.Contains(KeyUrl))
            {
                editor.Remove(KeyUrl);
                editor.Apply();
            }
        }


        public string GetUrl()
        {
            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(_context);

            if (sharedPreferences == null) return "";
            

            // If no URL has been saved, this returns "" and leaves _url unchanged.
            if (sharedPreferences.Contains(KeyUrl))
            {
                _url = Crypto.Decrypt(sharedPreferences.GetString(KeyUrl, null), CryptKey);
            }
            else
            {
                return "";
            }

            return _url;

        }
    }
}
