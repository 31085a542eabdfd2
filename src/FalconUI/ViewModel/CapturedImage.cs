/*
 * Wraps a photo chosen from the gallery or taken with the camera. A CapturedImage exists only when
 * the user picked something, and its contents are read later through OpenReadAsync.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace FalconUI.ViewModel
{
    public class CapturedImage
    {
        FileResult _file;
        /// <summary>
        /// The constructor is private, so instances come only from AcquirePhotoAsync.
        /// </summary>
        CapturedImage()
        {
        }

        public static async Task<CapturedImage> AcquirePhotoAsync(bool fromCamera)
        {
            // The picker result is null if the user cancels, and so is the image.
            var file = (fromCamera) ? await MediaPicker.CapturePhotoAsync() : await MediaPicker.PickPhotoAsync();
            if (file == null)
                return null;

            return new CapturedImage
            {
                _file = file
            };
        }


        public Task<Stream> OpenReadAsync()
        {
            // Each call returns a new stream from the picker result.
            return _file.OpenReadAsync();
        }
    }
}
