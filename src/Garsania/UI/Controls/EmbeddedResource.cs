/*
 * Loads a named image from the executing assembly's embedded drawable resources and decodes it
 * through the current NGraphics platform.
 */
using System.Reflection;
using NGraphics;
namespace Garsania.UI.Controls
{
    public static class EmbeddedResource
    {
        public static NGraphics.IImage LoadImage(string filename)
        {
          
            var path = $"FalconAndroid.Resources.drawable.{filename}";
            // GetManifestResourceStream returns null for an unknown name. The stream is disposed
            // as soon as LoadImage returns.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            {
                return Platforms.Current.LoadImage(stream);
            }

        }
    }
}
