/*
 * Three vertical text placements: top, bottom or centred.
 */
namespace Blazor.ManagedGraphics.Helpers;

internal enum TextPosition
{
    Top,
    Bottom,
    Centered,
}
