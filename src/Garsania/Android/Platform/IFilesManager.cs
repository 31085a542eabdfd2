/*
 * Saves text content under a file name and returns the Android Uri of the result.
 */
using System;
using System.Threading.Tasks;
using Android.Net;

namespace Garsania.Android.Platform
{
    public interface IFilesManager
    {
        Task<global::Android.Net.Uri> SaveFile(string fileName, string content);
    }
}
