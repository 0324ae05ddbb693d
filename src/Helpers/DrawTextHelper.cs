/*
 * Draws newline-separated text as horizontally centred lines, one fill per line, with each line
 * stepping down by text size plus interline.
 */
using Blazor.Extensions.Canvas.Canvas2D;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics.Helpers;

internal static class DrawTextHelper
{
    public static async Task DrawMultilineText(Canvas2DContext ctx, double x, double y, string label, double textSize, double interline, string color, string fontFamily = "sans-serif", TextBaseline textBaseline = TextBaseline.Alphabetic)
    {
        var lines = label.Split("\n");

        var currentY = y;

        // The baseline only sets how far the block shifts up from y; a single line never shifts,
        // and other baselines throw only when there are several lines.
        if (lines.Length > 1)
        {
            switch (textBaseline)
            {
                case TextBaseline.Alphabetic:
                    //nothing to change
                    break;
                case TextBaseline.Bottom:
                    currentY -= (lines.Length - 1) * (textSize + interline);
                    break;
                case TextBaseline.Middle:
                    // Example: 3 lines, size 40, interline 5: Middle shifts up 45 and Bottom
                    // shifts up 90.
                    currentY -= (lines.Length - 1) * (textSize + interline) / 2;
                    break;
                default:
                    throw new NotImplementedException(textBaseline.ToString());
            }
        }

        var halfTextSize = textSize / 2;
        await ctx.SetFontAsync(textSize.ToString(CultureInfo.InvariantCulture) + "px " + fontFamily);
        // Lines are drawn middle-aligned at currentY plus half the size, so currentY is each
        // line's top; these context settings stay set after the call.
        await ctx.SetTextBaselineAsync(TextBaseline.Middle);
        await ctx.SetTextAlignAsync(TextAlign.Center);
        await ctx.SetFillStyleAsync(color);

        foreach (var text in lines)
        {
            await ctx.FillTextAsync(text, x, currentY + halfTextSize);
            currentY += interline + textSize;
        }
    }
}
