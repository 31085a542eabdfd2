/*
 * Runs scanner processing on camera frames handed over by AndroidCameraPreview, one frame at a
 * time. Each frame is passed by raw pointer to FalconEyeCortex. Its result and scan buckets are
 * raised through the preview's FireNewFrameResult, and the buffer is then returned through
 * FireMatBufferDone. Frames that arrive while busy, or before the processor exists, are only
 * counted.
 */
using System;
using System.Collections.Generic;

using NLog;

using Android.Graphics;
using Android.Hardware;
using ApxLabs.FastAndroidCamera;
using Garsania.Utils;
using FalconUI.Camera;

using FalconEye;
using Android.OS;

namespace FalconAndroid.CameraControl
{
    public class FrameProcessingThread
    {
        static Logger Log = LogManager.GetCurrentClassLogger();

        AndroidCameraPreview container;

        bool isProcessing;
        int frameIndex;
        Camera.Size frameSize;

        /// <summary>
        /// Frames skipped since the last processed one. It is published as FrameSkip and reset when
        /// the next frame is processed; for example, two skipped frames give FrameSkip = 2.
        /// </summary>
        int currentFrameSkip;

        public int FrameSkip;

        public FrameProcessingThread(AndroidCameraPreview cameraPreview)
        {
            this.container = cameraPreview;
            this.frameIndex = 0;
            this.isProcessing = false;
        }

        internal unsafe void HandleFrame(FastJavaByteArray buffer, Camera.Size previewSize)
        {
            if (FalconEyeCortex.Instance != null && !isProcessing)
            {
                isProcessing = true;

                FrameSkip = currentFrameSkip;
                currentFrameSkip = 0;

                frameSize = previewSize;

                IntPtr nativeBytes = IntPtr.Zero;
                nativeBytes = new IntPtr((void*)buffer.Raw);

                bool processedFrame = false;
                try
                {
                    FrameResult frameResult = FalconEyeCortex.Instance.ProcessFrame(nativeBytes, frameSize.Width, frameSize.Height, InputImageFormat.Yuv420SP, (uint)frameIndex);
                    processedFrame = true;
                    var scanBuckets = FalconEyeCortex.Instance.ProcessCortexFrameResult(frameResult);
                    // Advances only after both processing calls succeed, so a failing frame's
                    // index is reused.
                    ++frameIndex;

                    container.FireNewFrameResult(new NewFrameResultEventArgs(frameResult, scanBuckets, 0));
                }
                catch (Exception ex)
                {
                    Logging.ReportError(Log, ex, "Error processing frame in thread!", new Dictionary<string, string>() { { "frameIndex", frameIndex.ToString() }, { "processedFrame", processedFrame.ToString() } });
                }
                finally
                {
                    isProcessing = false;
                }
            }
            else { ++currentFrameSkip; }

            // Runs for processed, skipped and failed frames alike, so the buffer always goes back
            // to the camera.
            container.FireMatBufferDone(buffer);
        }

    }
}
