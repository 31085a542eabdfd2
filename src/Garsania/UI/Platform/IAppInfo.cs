namespace Garsania.UI.Platform
{
    /// <summary>
    /// Reports the app's version string and integer build number.
    /// </summary>
    public interface IAppInfo
    {
        /// <summary>
        /// The version number of the app.
        /// </summary>
        string AppVersion { get; }

        /// <summary>
        /// The build nubmer of the app.
        /// </summary>
        int AppBuildNumber { get; }
    }
}
