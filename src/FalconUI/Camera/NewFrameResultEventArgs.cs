using System;
using System.Collections.Generic;
using FalconEye;

namespace FalconUI.Camera
{
    /// <summary>
    /// One processed camera frame: its matches and the scan buckets that filled with it.
    /// </summary>
    public class NewFrameResultEventArgs : EventArgs
    {
        public NewFrameResultEventArgs(FrameResult frameResult, List<ScanBucket> newCardsFound, int processingMs)
        {
            FrameResult = frameResult;
            NewCardsFound = newCardsFound;
        }

        public FrameResult FrameResult { get; }

        public List<ScanBucket> NewCardsFound { get; }
    }
}
