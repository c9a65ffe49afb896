// Stand-in for Silverlight's bitmaps (System.Windows.Media.Imaging) and the WriteableBitmapEx extensions the app uses; PNGs are decoded by StbImageSharp and encoded by StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2,
        IgnoreImageCache = 8,
        BackgroundCreation = 16
    }

    public abstract class BitmapSource : ImageSource
    {
        // Premultiplied ARGB, one int per pixel, as Silverlight keeps them.
        internal int[] _pixels;
        internal int _width;
        internal int _height;

        public int PixelWidth
        {
            get
            {
                Load();
                return _width;
            }
        }

        public int PixelHeight
        {
            get
            {
                Load();
                return _height;
            }
        }

        internal virtual void Load()
        {
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
        /// <summary>
        /// Kept but never read in this stub, so every option decodes the same way.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }

        // Decodes the app's PNG the first time its pixels are needed.
        internal override void Load()
        {
            if (_pixels != null)
            {
                return;
            }
            // The PNG is read and decoded at once, the first time PixelWidth, PixelHeight or a
            // WriteableBitmap needs it, while Silverlight decodes asynchronously and reports 0 for
            // the size until the image has opened.
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(WindowsPhone.Devices.AppFile(UriSource.OriginalString)), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            _width = image.Width;
            _height = image.Height;
            _pixels = new int[_width * _height];
            for (int i = 0; i < _pixels.Length; i++)
            {
                int a = image.Data[i * 4 + 3];
                _pixels[i] = (a << 24) | (image.Data[i * 4] * a / 255 << 16) | (image.Data[i * 4 + 1] * a / 255 << 8) | (image.Data[i * 4 + 2] * a / 255);
            }
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            source.Load();
            _width = source._width;
            _height = source._height;
            _pixels = (int[])source._pixels.Clone();
        }

        public int[] Pixels
        {
            get { return _pixels; }
        }

        /// <summary>
        /// Empty body here, while Silverlight's Invalidate asks for the bitmap to be redrawn with
        /// its changed pixels.
        /// </summary>
        public void Invalidate()
        {
        }
    }

    public static class WriteableBitmapExtensions
    {
        // Scales sourceRect of source into destRect of bmp (nearest pixel) and blends it over with its alpha.
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            int left = Math.Max(0, (int)destRect.X);
            int top = Math.Max(0, (int)destRect.Y);
            int right = Math.Min(bmp._width, (int)(destRect.X + destRect.Width));
            int bottom = Math.Min(bmp._height, (int)(destRect.Y + destRect.Height));
            for (int y = top; y < bottom; y++)
            {
                int sy = (int)(sourceRect.Y + (y - destRect.Y) * sourceRect.Height / destRect.Height);
                for (int x = left; x < right; x++)
                {
                    int sx = (int)(sourceRect.X + (x - destRect.X) * sourceRect.Width / destRect.Width);
                    if (sx < 0 || sy < 0 || sx >= source._width || sy >= source._height)
                    {
                        continue;
                    }
                    int s = source._pixels[sy * source._width + sx];
                    int d = bmp._pixels[y * bmp._width + x];
                    int keep = 255 - (int)((uint)s >> 24);
                    int result = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        int channel = ((s >> shift) & 255) + ((d >> shift) & 255) * keep / 255;
                        result |= channel << shift;
                    }
                    bmp._pixels[y * bmp._width + x] = result;
                }
            }
        }

        public static void WritePNG(this WriteableBitmap bmp, Stream stream)
        {
            byte[] data = new byte[bmp._pixels.Length * 4];
            for (int i = 0; i < bmp._pixels.Length; i++)
            {
                int p = bmp._pixels[i];
                int a = (int)((uint)p >> 24);
                if (a > 0)
                {
                    data[i * 4] = (byte)(((p >> 16) & 255) * 255 / a);
                    data[i * 4 + 1] = (byte)(((p >> 8) & 255) * 255 / a);
                    data[i * 4 + 2] = (byte)((p & 255) * 255 / a);
                    data[i * 4 + 3] = (byte)a;
                }
            }
            new ImageWriter().WritePng(data, bmp._width, bmp._height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        }
    }
}
