/*
 * Draws an image from Src scaled to fit a Width-sized square centred on Center, with an optional
 * multi-line label below it. The loaded image handle and its scaled size are cached on the first
 * Draw. Setting Src clears the handle, so the next Draw reloads and rescales the image. Hit
 * testing uses the whole square.
 */
using System;
using System.Threading.Tasks;
using Blazor.ManagedGraphics.Helpers;
using Blazor.ManagedGraphics.JsInterop;
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
namespace Blazor.ManagedGraphics.Models.CanvasElements.Images
{
    public class ImageElement : ICanvasElement
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public bool NeedToRedraw { get; internal set; }

        public void AsBeenUpdated() => NeedToRedraw = true;

        public string? _src;
        public string? Src {
            get
            {
                return _src;
            }
            set
            {
                _src = value;
                _img = null;
            }
        }

        public string? Label { get; set; }
        public string LabelColor { get; set; } = "#000000";
        
        public double LabelSize { get; set; } = 40;
        public double LabelInterline { get; set; } = 5;

        public double LabelGap { get; set; } = 10;

        public Point? Center { get; set; }

        /// <summary>
        /// Top-left of the Width square, so Width/2 is used on both axes; it throws when Center is
        /// null, which also makes IsInside throw.
        /// </summary>
        public Point? LeftCorner => Center != null? new Point(Center.X - Width / 2, Center.Y - Width / 2): throw new NullReferenceException(nameof(Center));

        public double Width { get; set; } = 150;

        private double _scaledImgWidth = 1;
        private double _scaledImgHeight = 1;

        private Microsoft.JSInterop.IJSObjectReference? _img;
        public virtual async Task Draw(ManagedCanvas canvas)
        {
            // Draw returns silently when any prerequisite is missing, leaving NeedToRedraw
            // unchanged.
            if (string.IsNullOrWhiteSpace(Src) || Center == null || canvas?.DomHelper == null || canvas.CanvasContext == null)
            {
                return;
            }
            if(_img == null)
            {
                _img ??= await canvas.DomHelper.CreateAndLoadImage(Src);

                var imgHeight = await canvas.DomHelper.GetProperty<double>(_img, "height");
                var imgWidth = await canvas.DomHelper.GetProperty<double>(_img, "width");

                // Example: a 300x150 image with Width 150 gives ratios 1 and 0.5, and 0.5 scales
                // it to 150x75.
                var scalingRatio = CalculationsHelper.CalculateRationFromContainerDimensions(Width, Width, imgHeight, imgWidth, ScalingMode.BOTH);

                _scaledImgHeight = imgHeight * scalingRatio;
                _scaledImgWidth = imgWidth * scalingRatio;
            }
            var circleLeftCorner = LeftCorner;

            // Centred in the Width square, so the label below follows the image's own bottom.
            await canvas.CanvasContext.DrawImageAsync(_img, circleLeftCorner.X + (Width - _scaledImgWidth) / 2, circleLeftCorner.Y + (Width - _scaledImgHeight) / 2, _scaledImgWidth, _scaledImgHeight);

            var ctx = canvas.CanvasContext;
            if(Label != null)
            {
                // The label's top sits LabelGap below the image bottom: Center.Y 200, scaled
                // height 75 and gap 10 give 247.5.
                await DrawTextHelper.DrawMultilineText(ctx, Center.X, Center.Y + _scaledImgHeight / 2 + LabelGap, Label, LabelSize, LabelInterline, LabelColor);
            }

            NeedToRedraw = false;
        }

        public bool IsInside(double x, double y, ManagedCanvas canvas)
        {
            // Tests the full square rather than just the scaled image, so the margins around a
            // non-square image also count as inside.
            var leftCorner = LeftCorner;
            return x >= leftCorner.X && x <= leftCorner.X + Width
                && y >= leftCorner.Y && y <= leftCorner.Y + Width;
        }
    }
}
