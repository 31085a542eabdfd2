/*
 * Plays short sounds from the app's raw resources through one SoundPool that allows up to ten
 * simultaneous streams. A file name is resolved once to a resource and loaded, and the pool's
 * sound ID is cached per name, so preloading and playing share the same entry. The constructor
 * also points the main activity's hardware volume keys at the music stream, so
 * GarsaniaMainActivity.Instance must already be set.
 */
using System.Collections.Concurrent;
using Android.App;
using Android.Content.Res;
using Android.Media;
using Garsania.UI.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.Audio))]
namespace Garsania.Android.Platform
{
    public class Audio : IAudio
    {
        #region Fields

        /// <summary>
        /// Maps each requested file name to the sound ID that SoundPool returned when loading it.
        /// </summary>
        private ConcurrentDictionary<string, int> dictLoadedSounds;
        private SoundPool soundPool;

        #endregion //Fields

        #region Public Methods
        public Audio()
        {
            dictLoadedSounds = new ConcurrentDictionary<string, int>();

            //Info on SoundPool class: http://developer.android.com/reference/android/media/SoundPool.html
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
            {
                soundPool = new SoundPool.Builder()
                            .SetMaxStreams(10)
                            .SetAudioAttributes(new AudioAttributes.Builder()
                                                .SetContentType(AudioContentType.Music)
                                                .SetUsage(AudioUsageKind.Media)
                                                .Build())
                            .Build();
            }
            else
            {
                // Older devices use the legacy constructor with the same stream limit on the music
                // stream.
                soundPool = new SoundPool(10, Stream.Music, 100);
            }
            Activity activity = GarsaniaMainActivity.Instance;
            //make sure that the stream is Music DURING app usage
            activity.VolumeControlStream = Stream.Music;
        }

        public void PreloadAudioFile(string fileName)
        {
            dictLoadedSounds.GetOrAdd(fileName, LoadAudioFile);
        }   

        public void PlayAudioFile(string fileName)
        {
            int assetId = dictLoadedSounds.GetOrAdd(fileName, LoadAudioFile);
            // Plays at near-full volume on both channels, with no loop and at normal rate.
            soundPool.Play(assetId, 0.99f, 0.99f, 100, 0, 1);
        }
        #endregion //public methods

        #region Private Methods
        private int LoadAudioFile(string fileName)
        {
            // Only the base name is used, so sounds/click.wav and click.mp3 both look up the raw
            // resource named click.
            string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(fileName);
            int resourceId = global::Android.App.Application.Context.Resources.GetIdentifier(fileNameNoExt, "raw", global::Android.App.Application.Context.PackageName);
            return soundPool.Load(Application.Context, resourceId, 1);
        }
        #endregion //private methods
    }
}
