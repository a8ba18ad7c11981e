/*
 * Converts raw login data from the LGC API into the application's login model, turning null or
 * empty strings into empty ones and upper-casing the realm.
 */
using System;
using System.Runtime.CompilerServices;
using Talritra.Model.GameCenter;
using LGCApiCSharp;

namespace Talritra.Factory
{
    public static class GameCenter
    {
        /// <summary>
        /// Returning an empty string instead of null keeps the ToUpper call on the realm from
        /// failing.
        /// </summary>
        private static string Select(string value)
        {
            if (!string.IsNullOrEmpty(value))
                return value;

            return string.Empty;
        }

        public static LoginInfo Generate(LGCApi.LoginInfo rawLoginInfo, bool errorsOccurred)
        {
            // Version is always set to Version.Zero here, whatever the raw data holds.
            return new LoginInfo
            {
                ErrorsOccurred = errorsOccurred,
                lgcId = rawLoginInfo.LGCId.ToString(),
                gameId = Select(rawLoginInfo.gameId.data),
                userName = Select(rawLoginInfo.userName.data),
                realm = Select(rawLoginInfo.realmId.data).ToUpper(),
                version = Talritra.Version.Zero
            };
        }
    }
}
