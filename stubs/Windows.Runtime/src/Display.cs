// Stand-in for the Windows Runtime's Windows.Graphics.Display (display orientations).
using System;

namespace Windows.Graphics.Display
{
    [Flags]
    public enum DisplayOrientations : uint
    {
        None = 0,
        Landscape = 1,
        Portrait = 2,
        LandscapeFlipped = 4,
        PortraitFlipped = 8
    }
}
