/*
 * Opens a URL, or posts a form of name-value pairs to a URL.
 */
using System.Collections.Generic;

namespace Garsania.UI.Platform
{
    public interface INativeBrowser
    {
        void Open(string url);

        void OpenAutoPostForm(string postUrl, Dictionary<string, string> formValues);
    }
}
