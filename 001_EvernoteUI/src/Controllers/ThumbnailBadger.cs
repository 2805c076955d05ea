/*
 * Draws file-type badges onto note thumbnails and rescales thumbnail bitmaps. DrawBadge checks the
 * note's undeleted resources against the summary flags and picks at most one embedded badge image.
 * It loads that image from the application's resources into a GDI+ bitmap. It then either stamps
 * the badge in the bottom-right corner or paints a gray fill and stretches the badge over the
 * whole thumbnail. The methods that take an image by ref dispose the old image and assign its
 * replacement, so callers must keep using the reference they get back. Summary flags come either
 * from the facade's summary manager or from a task that is waited on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Windows.Media;
using System.Media;
using System.Windows.Resources;
using Evernote.Core.Entities;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.Managers;
using WinMedia = System.Windows.Media;



namespace Evernote.UI.Controllers
{
    public class ThumbnailBadger
    {

        private const string PdfSmallBadge = "LocalResources/thumbnails_attachment_pdf.png";
        private const string AudioSmallBadge = "LocalResources/thumbnails_attachment_audio.png";
        private const string PdfLargeBadge = "LocalResources/thumbnails_filetype_pdf.png";
        private const string AudioLargeBadge = "LocalResources/thumbnails_filetype_audio.png";

        private const string ExcelBadge = "LocalResources/thumbnails_filetype_excel.png";
        private const string GenericBadge = "LocalResources/thumbnails_filetype_generic.png";
        private const string MultipleBadge = "LocalResources/thumbnails_filetype_multiple.png";
        private const string PowerPointBadge = "LocalResources/thumbnails_filetype_powerpoint.png";
        private const string WordBadge = "LocalResources/thumbnails_filetype_word.png";


        /// <summary>
        /// Tests for a single flag value only; a combined flag or any flag other than the five
        /// handled ones returns false.
        /// </summary>
        private bool HasResourcesOfType( List<Resource> resources, NoteSummaryFlags flags)
        {
            switch( flags)
            {
                case NoteSummaryFlags.HasPdf:
                    return (resources.Find(r => r.IsPdf()) != null);
                case NoteSummaryFlags.HasAudio:
                    return (resources.Find(r => r.IsAudio()) != null);
                case NoteSummaryFlags.HasExcel:
                    return (resources.Find(r => r.IsExcel()) != null); 
                case NoteSummaryFlags.HasPowerPoint:
                    return (resources.Find(r => r.IsPowerPoint()) != null);
                case NoteSummaryFlags.HasWord:
                    return (resources.Find(r => r.IsWord()) != null);
            }
            return false;
        }

        public void DrawBadge(ref Image thumbnail, Note note, NoteSummaryFlags noteSummaryFlags)
        {
            try
            {
                // Errors anywhere below are logged and swallowed, so the caller keeps whatever
                // thumbnail reference exists at that point.
                if (note == null)
                    return;

                // This checks all resources, deleted ones included, so a note that ever held an
                // image is never badged.
                var hasImageResource = note.Resources.FirstOrDefault(resource => resource.IsImage()) != null;
                if (note.Resources.Count == 0 || note.Resources.Find(r => !r.IsDeleted) == null || hasImageResource)
                    return;

                Uri badgeUri = null;
                bool drawHalfTransparentOverlay = false;
                bool hasOtherAttachment = false;

                // All the type tests below look only at undeleted resources.
                var undeletedResources = new List<Resource>(note.Resources.Where(r=> !r.IsDeleted));
                var hasPdfResource = HasResourcesOfType(undeletedResources, NoteSummaryFlags.HasPdf); 
                var hasAudioResource = HasResourcesOfType(undeletedResources, NoteSummaryFlags.HasAudio); 
                var hasExcelResource = HasResourcesOfType(undeletedResources, NoteSummaryFlags.HasExcel); 
                var hasPowerPointResource = HasResourcesOfType(undeletedResources, NoteSummaryFlags.HasPowerPoint); 
                var hasWordResource = HasResourcesOfType(undeletedResources, NoteSummaryFlags.HasWord); 

                var hasAudioTag = FlagExist(noteSummaryFlags, NoteSummaryFlags.HasAudioTag);
                var isCalendarNote = FlagExist(noteSummaryFlags, NoteSummaryFlags.HasCalendarTag);

                var hasResources = new List<bool> { hasAudioResource, hasWordResource, hasExcelResource, hasPdfResource, hasPowerPointResource };
                // Counts the detected types, for example Word plus Excel gives two, which selects
                // the multiple-files badge later on.
                var hasMoreThanOneResource = hasResources.Where(value => value).Count() > 1;
                var hasNoResources = !hasResources.Contains(true);

                // Calendar notes leave badgeUri null and return below without drawing anything.
                if (!isCalendarNote)
                {
                    // PDF takes precedence over every other type and gets the small corner badge
                    // rather than the full overlay.
                    if (hasPdfResource)
                    {
                        hasOtherAttachment = true;
                        badgeUri = new Uri(PdfSmallBadge, UriKind.Relative);
                    }
                    else if (hasAudioTag && hasAudioResource)
                    {
                        hasOtherAttachment = true;
                        badgeUri = new Uri(AudioSmallBadge, UriKind.Relative);
                    }
                    else if (!hasAudioTag)
                    {

                        // The full-size badges are chosen in this order: audio, none of the known
                        // types, several types, Word, Excel, PowerPoint. So audio plus Word gives
                        // the audio badge, because audio is tested before the several-types case.
                        // When the audio tag is set but no audio resource exists, none of the
                        // branches match and no badge is drawn.
                        drawHalfTransparentOverlay = true;
                        if (hasAudioResource)
                            badgeUri = new Uri(AudioLargeBadge, UriKind.Relative);
                        else if (hasNoResources)
                            badgeUri = new Uri(GenericBadge, UriKind.Relative);
                        else if (hasMoreThanOneResource)
                            badgeUri = new Uri(MultipleBadge, UriKind.Relative);
                        else if (hasWordResource)
                            badgeUri = new Uri(WordBadge, UriKind.Relative);
                        else if (hasExcelResource)
                            badgeUri = new Uri(ExcelBadge, UriKind.Relative);
                        else if (hasPowerPointResource)
                            badgeUri = new Uri(PowerPointBadge, UriKind.Relative);

                    }
                }

                if (badgeUri == null)
                    return;

                // The relative URI is resolved against the WPF application's packaged resources.
                var badgeStream = System.Windows.Application.GetResourceStream(badgeUri);
                System.Drawing.Image badge = null;
                if (badgeStream != null)
                {
                    using (badgeStream.Stream)
                    {
                        using (var loadedBadge = System.Drawing.Image.FromStream(badgeStream.Stream))
                        {
                            // The badge is copied into a new Bitmap because an image from
                            // Image.FromStream needs its stream to stay open, and that stream is
                            // disposed here.
                            badge = new Bitmap(loadedBadge);
                        }
                    }
                }

                if (hasOtherAttachment)
                {

                    // Worked example for a 200x50 thumbnail: size 200, style 50, border margin 10,
                    // required 70. The height of 50 is below 70, so the canvas grows to 200x70.
                    // The 50x50 badge is then drawn at (140, 20), which leaves a 10px margin on
                    // the right and bottom.
                    var originalNoteThumbnailSize = Math.Max(thumbnail.Width, thumbnail.Height);
                    var style = originalNoteThumbnailSize / 4;
                    var borderMargin = originalNoteThumbnailSize / 20;
                    var attachmentThumbnailSize = style + borderMargin * 2;
                    var newHeight = 0;
                    var newWidth = 0;

                    // Only the shorter side can fall below the required size, because a quarter
                    // plus a tenth of the longer side is always smaller than that side.
                    if (thumbnail.Width < attachmentThumbnailSize)
                        newWidth = attachmentThumbnailSize;
                    if (thumbnail.Height < attachmentThumbnailSize)
                        newHeight = attachmentThumbnailSize;

                    if (newWidth != 0 || newHeight != 0)
                    {
                        var biggerThumbnail = new Bitmap(newWidth == 0 ? thumbnail.Width : newWidth, newHeight == 0 ? thumbnail.Height : newHeight);
                        using (var graphics = Graphics.FromImage(biggerThumbnail))
                        {
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.Clear(System.Drawing.Color.White);
                            // The original is anchored at the bottom-right, and the white fill
                            // shows through in the gap above or to the left of it.
                            graphics.DrawImage(thumbnail, biggerThumbnail.Width - thumbnail.Width, biggerThumbnail.Height - thumbnail.Height, thumbnail.Width, thumbnail.Height);
                        }
                        // The old image is disposed before the ref parameter is replaced, so
                        // callers must not keep the earlier reference.
                        thumbnail.Dispose();
                        thumbnail = biggerThumbnail;
                    }
                    var marginFromEdge = style + borderMargin;
                    using (var graphics = Graphics.FromImage(thumbnail))
                    {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        using (badge)
                        {
                            // The badge is offset by style plus margin from the right and bottom
                            // edges, which leaves one margin of space beyond it.
                            graphics.DrawImage(badge, thumbnail.Width - marginFromEdge, thumbnail.Height - marginFromEdge, style, style);
                        }
                    }
                }
                else
                {
                    using (var graphics = Graphics.FromImage(thumbnail))
                    {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                        if (drawHalfTransparentOverlay)
                            graphics.FillRectangle(System.Drawing.Brushes.LightGray, 0, 0, thumbnail.Width, thumbnail.Height);

                        if (badge != null)
                        {
                            using (badge)
                            {
                                graphics.DrawImage(badge, 0, 0, thumbnail.Width, thumbnail.Height);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }


        public NoteSummaryFlags GetNoteSummary(Note note)
        {
            // Reads the flags from the facade's summary manager by note Uid; a null note throws.
            return ApplicationController.Instance.Facade.NoteSummaryManager.GetNoteSummary(note.Uid);
        }

        public NoteSummaryFlags GetNoteSummaryInDB(Note note)
        {
            // Blocks the calling thread until the highest-priority task signals completion, then
            // maps a null result to None.
            var getNoteTask = new GetNoteSummaryTask(note.Uid);
            getNoteTask.Priority = TaskPrioirty.HIGHEST;
            TaskProcessorController.Instance.PushTask(getNoteTask);
            getNoteTask.WaitOne();
            if (getNoteTask.Result == null)
                return NoteSummaryFlags.None;

            return (NoteSummaryFlags)getNoteTask.Result;
        }

        private bool FlagExist(NoteSummaryFlags source, NoteSummaryFlags searchFlag)
        {
            // True only when every bit of searchFlag is set; a searchFlag of None (zero) is always
            // true.
            return (source & searchFlag) == searchFlag;
        }

        public static void CalculateThumbnailSize(int actualWidth, int actualHeight, out int newWidth, out int newHeight, out double scaleFactor)
        {
            // Fits the image into a default 800x800 box.
            CalculateThumbnailSize(actualWidth, actualHeight, 800, 800, out newWidth, out newHeight, out scaleFactor);
        }

        public static void CalculateThumbnailSize(int actualWidth, int actualHeight, int maxWidth, int maxHeight, out int newWidth, out int newHeight)
        {
            double scaleFactor;
            CalculateThumbnailSize(actualWidth, actualHeight, maxWidth, maxHeight, out newWidth, out newHeight, out scaleFactor);
        }

        public static void CalculateThumbnailSize(int actualWidth, int actualHeight, int maxWidth, int maxHeight, out int newWidth, out int newHeight, out double scaleFactor)
        {
            // Takes the smaller ratio so both sides fit. For example, 1600x400 into 800x800 gives
            // ratios 0.5 and 2, scale 0.5, so the result is 800x200. Smaller images are scaled up:
            // 100x50 gives scale 8 and 800x400. The results are truncated by the int cast.
            double widthScale = (double)maxWidth / (double)actualWidth;
            double heightScale = (double)maxHeight / (double)actualHeight;
            scaleFactor = Math.Min(widthScale, heightScale);
            newWidth = (int)(scaleFactor * actualWidth);
            newHeight = (int)(scaleFactor * actualHeight);
        }

        public void NormalizeScale(ref Image thumbnail, NoteSummaryFlags flags, bool hasResources, int thumbnailWidth, int thumbnailHeight)
        {
            var newWidth = 0;
            var newHeight = 0;
            try
            {

                Image biggerThumbnail = null;
                var height = thumbnail.Height;
                var width = thumbnail.Width;

                // Calendar-tagged and task-tagged notes keep their resource picture at its own
                // aspect ratio.
                var showResourcePic = FlagExist(flags, NoteSummaryFlags.HasCalendarTag) || FlagExist(flags, NoteSummaryFlags.TaskTag);
                var needPlaceHolder = !showResourcePic && !hasResources;
                if (needPlaceHolder)
                {

                    newWidth = thumbnailWidth;
                    // Without resources, the placeholder is a full-width strip one tenth as tall,
                    // rounded up, so a width of 150 gives 15.
                    newHeight = (int)Math.Ceiling(thumbnailWidth / (decimal)10);
                }
                else
                {
                    CalculateThumbnailSize(width, height, thumbnailWidth, thumbnailHeight, out newWidth, out newHeight);

                    // Notes with neither an image nor a PDF are stretched to fill the whole box,
                    // ignoring their aspect ratio.
                    if (!showResourcePic && !FlagExist(flags, NoteSummaryFlags.HasImage) && !FlagExist(flags, NoteSummaryFlags.HasPdf))
                    {
                        newWidth = thumbnailWidth;
                        newHeight = thumbnailHeight;
                    }
                }
                var x = (thumbnailWidth - newWidth) / 2;
                var y = thumbnailHeight - newHeight;
                if (needPlaceHolder)
                    y = y / 2;
                // The returned bitmap is exactly newWidth by newHeight, not the full box size.
                biggerThumbnail = new Bitmap(newWidth, newHeight);
                using (var graphics = Graphics.FromImage(biggerThumbnail))
                {
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(thumbnail, 0, 0, newWidth, newHeight);
                }
                thumbnail.Dispose();
                thumbnail = biggerThumbnail;

            }
            catch (Exception ex)
            {
                // On failure the caller's image reference is left as it was, and the computed
                // sizes are attached to the exception's Data.
                Logger.Instance.Error(ex);
                ex.Data["NewWidth"] = newWidth;
                ex.Data["NewHeight"] = newHeight;
            }
        }

        /// <summary>
        /// Stretches the image to exactly width by height without keeping its aspect ratio. The
        /// original is disposed and replaced, and exceptions are not caught here.
        /// </summary>
        public void AdjustToSize(ref Image original, int width, int height)
        {
            var newThumbnail = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(newThumbnail))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(original, 0, 0, width, height);
            }
            original.Dispose();
            original = newThumbnail;
        }
    }
}
