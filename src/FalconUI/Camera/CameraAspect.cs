/*
 * Layout choice read by AndroidCameraPreview.OnLayout: fill the view or fit inside it.
 */
namespace FalconUI.Camera
{
    public enum CameraAspect
    {
        ResizeToFill,
        ResizeToFit
    }
}
