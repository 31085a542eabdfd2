// Stands in for Mono.Android (Android.App.Application.Context, Context.CacheDir, Java.IO.File) as
// src/FalconDB/DB.cs calls it; the app's cache folder is "cache" inside SpecialFolder.Personal.
using System;
using System.IO;

namespace Android.Content
{
    public partial class Context
    {
        public Java.IO.File CacheDir
        {
            get
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cache");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }
    }
}

namespace Android.App
{
    public partial class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }
}

namespace Java.IO
{
    public class File
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public string AbsolutePath => Path.GetFullPath(path);

        public bool IsFile => System.IO.File.Exists(path);

        public bool Delete()
        {
            if (!IsFile)
            {
                return false;
            }
            System.IO.File.Delete(path);
            return true;
        }
    }
}
