/*
 * Permission kinds checked and requested through IPermission.
 */
namespace Garsania.UI.Platform
{
    public enum Permissions
    {
        Camera,
        Flashlight,
        ReadFile,
        WriteFile
    }
}
