namespace NGraphics { }
