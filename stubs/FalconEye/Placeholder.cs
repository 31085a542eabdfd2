namespace FalconEye { }
