/*
 * Shows a GIF file as a still image when Load runs, and hands the same bitmap to WpfAnimatedGif
 * when StartAnimate runs. Load must therefore come first, because it sets the shared _gif.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WpfAnimatedGif;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// 播放GIF动画的图片控件
    /// </summary>
    public class GifImage : Image
    {
        private BitmapImage _gif;

        /// <summary>
        /// 载入GIF文件，显示第一帧
        /// </summary>
        public void Load(string filePath)
        {
            _gif = new BitmapImage(new Uri(filePath));
            Source = _gif;
        }

        /// <summary>
        /// 开始循环播放
        /// </summary>
        public void StartAnimate()
        {
            ImageBehavior.SetAnimatedSource(this, _gif);
        }
    }
}
