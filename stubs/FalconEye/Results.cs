// Stand-in for FalconEye's result and settings types: what the recognizer gives per frame and per
// card seen over several frames, and the settings the app sets.
using System.Collections.Generic;

namespace FalconEye
{
    public enum InputImageFormat { Yuv420SP }

    public static class CortexSettings
    {
        public static bool CameraDisplayFlip;
        public static int BucketFillThreshold = 2;
        public static bool SleeveCompensationEnabled = true;
    }

    public struct CvPoint
    {
        public int x, y;

        public CvPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class ScanMatch
    {
        public int ClosestCardId;
        /// <summary>The card's corners in frame pixels, in drawing order.</summary>
        public CvPoint[] SourceBox;
        internal int Distance;
    }

    public class FrameResult
    {
        public int FrameWidth, FrameHeight;
        public List<ScanMatch> Matches;
        public int MatchesCount => Matches.Count;
    }

    public class ScanBucket
    {
        ScanMatch best;
        int count;

        internal int Add(ScanMatch match)
        {
            if (best == null || match.Distance <= best.Distance)
                best = match;
            return ++count;
        }

        public ScanMatch getBestGuess() => best;
    }
}
