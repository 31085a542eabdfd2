/*
 * Stored sign-in auth key and username, plus a read-only RestrictToProAccounts flag.
 */
namespace Garsania.Services
{
    public interface ISignInSettings
    {
        string UserAuthKey { get; set; }

        string SignInUsername { get; set; }

        bool RestrictToProAccounts { get; }
    }
}
