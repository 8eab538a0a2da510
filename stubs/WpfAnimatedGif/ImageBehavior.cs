// Stand-in for WpfAnimatedGif's ImageBehavior: SetAnimatedSource shows an image and, when it is a
// GIF of several frames, plays the frames in a loop, each for its own delay (100 ms when none is set).
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.BeginAnimation(Image.SourceProperty, null);
            image.Source = value;
            BitmapImage bitmap = value as BitmapImage;
            if (bitmap == null || bitmap.UriSource == null)
                return;
            BitmapDecoder decoder = BitmapDecoder.Create(bitmap.UriSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            if (decoder.Frames.Count < 2)
                return;
            ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames();
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += FrameDelay(frame);
            }
            animation.Duration = time;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        /// <summary>
        /// The GIF frame delay, stored in hundredths of a second.
        /// </summary>
        private static TimeSpan FrameDelay(BitmapFrame frame)
        {
            BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
            object delay = metadata != null && metadata.ContainsQuery("/grctlext/Delay") ? metadata.GetQuery("/grctlext/Delay") : null;
            int hundredths = delay is ushort ? (ushort)delay : 0;
            return TimeSpan.FromMilliseconds(hundredths > 0 ? hundredths * 10 : 100);
        }
    }
}
