using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace FalconUI.ViewModel
{
    public class CapturedImage
    {
        FileResult _file;
        CapturedImage()
        {
        }

        public static async Task<CapturedImage> AcquirePhotoAsync(bool fromCamera)
        {
            // The picker result may be null if the user cancels, in which case OpenReadAsync below
            // throws.
            var image = new CapturedImage
            {
                _file = (fromCamera) ? await MediaPicker.CapturePhotoAsync() : await MediaPicker.PickPhotoAsync()
            };

            return image;
        }


        public Task<Stream> OpenReadAsync()
        {
            return _file.OpenReadAsync();
        }
    }
}
