/*
 * Preloads and plays audio files, each named by file name.
 */
namespace Garsania.UI.Platform
{
    public interface IAudio
    {
        void PreloadAudioFile(string fileName);

        void PlayAudioFile(string fileName);
    }
}
