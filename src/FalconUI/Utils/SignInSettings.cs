/*
 * Exposes the stored auth key and username from Settings through ISignInSettings, and never
 * restricts sign-in to pro accounts.
 */
using Garsania.Services;

namespace FalconUI.Utils {
    public class SignInSettings : ISignInSettings
    {
        public string UserAuthKey { get => Settings.UserAuthKey; set => Settings.UserAuthKey = value; }
        public string SignInUsername { get => Settings.SignInUsername; set => Settings.SignInUsername = value; }
        public bool RestrictToProAccounts => false;
    }
}
