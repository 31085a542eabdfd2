/*
 * Which camera to open: Front opens camera id 1, Rear id 0.
 */
namespace FalconUI.Camera
{
    public enum CameraOptions
    {
        Rear,
        Front
    }
}
