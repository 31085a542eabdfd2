/*
 * Image transformation whose crop edges are set as left, top, right and bottom percentages.
 */
using FFImageLoading.Work;

namespace Garsania.UI.Platform
{
    public interface ICropPercentTransformation : ITransformation
    {
        double LeftPercent { get; set; }
        double TopPercent { get; set; }
        double RightPercent { get; set; }
        double BottomPercent { get; set; }


    }
}
