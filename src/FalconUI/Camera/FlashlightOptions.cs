/*
 * Requested torch state; it is applied only on cameras that support torch mode.
 */
namespace FalconUI.Camera
{
    public enum FlashlightOptions
    {
        LightOff,
        LightOn
    }
}
