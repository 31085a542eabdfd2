using Newtonsoft.Json;

namespace MelrorenApiModel.Store
{
	/// <summary>
	///		Model object to represent a URL and Key combination returned by a pre-signed object URL.
	/// </summary>
	public class PreSignedObject
    {
		/// <summary>
		///		The URL to use for the client to upload.
		/// </summary>
		public string Url { get; set; }

        /// <summary>
        ///     The key to use to locate the ID after uploading.
        /// </summary>
		public string Key { get; set;  }
    }
}
