/*
 * Checks loaded preferences and throws a path-specific error when the model is missing or lacks a
 * version or a realm. The version is checked before the realm.
 */
using System;
using Talritra.Model;
using System.Security.Cryptography;

namespace Talritra.Factory
{
    public static class Preferences
    {
        public static void Validate(string path, Model.Preferences model, string realmKey, string versionKey)
        {
            if (model != null)
            {
                if (string.IsNullOrEmpty(model.Version))
                    throw new CannotDetectVersion(path, versionKey);

                if (string.IsNullOrEmpty(model.Realm))
                    throw new CannotDetectRealm(path, realmKey);
            }
            else throw new InvalidPath(path, null);
        }
    }
}
