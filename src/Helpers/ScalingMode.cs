/*
 * Selects which container dimensions CalculateRationFromContainerDimensions fits against; BOTH
 * uses the tighter one.
 */
namespace Blazor.ManagedGraphics.Helpers;

public enum ScalingMode
{
    WIDTH,
    HEIGHT,
    BOTH,
}
