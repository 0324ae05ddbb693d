/*
 * Computes the scale factor that fits an internal size into a container: the height ratio, the
 * width ratio, or for BOTH the smaller of the two so both dimensions fit.
 */
namespace Blazor.ManagedGraphics.Helpers;

public static class CalculationsHelper
{
    public static double CalculateRationFromContainerDimensions(double containerHeight, double containerWidth, double internalHeight, double internalWidth, ScalingMode scalingMode = ScalingMode.BOTH)
    {
        var heightRatio = containerHeight / internalHeight;
        if (scalingMode == ScalingMode.HEIGHT)
        {
            //reuturn ration with height calculation
            return heightRatio;
        }

        var widthRatio = containerWidth / internalWidth;
        if (scalingMode == ScalingMode.WIDTH)
        {
            //return ration with width calculation
            return widthRatio;
        }

        // Example: a container of height 100 and width 200 with a 50x50 internal size gives ratios
        // 2 and 4, so 2 is returned.
        if (heightRatio > widthRatio)
        {
            return widthRatio;
        }
        return heightRatio;
    }
}
