/*
 * Turns a raw screen capture into a Bitmap whenever a new byte array is assigned, and notifies
 * listeners once the image has been rebuilt.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Drawing;

namespace DeviceComms.Structures
{
    public class ScreenshotFile : INotifyPropertyChanged
    {
        public byte[] Data
        {
            get => _Data;
            internal set
            {
                if (_Data != value)
                {
                    _Data = value;
                    // The bitmap is built before the Data notification fires, so a listener
                    // reading Image gets the new picture, since Image raises no notification of
                    // its own.
                    BuildBitmapImage();
                    OnPropertyChanged(nameof(Data));
                }
            }
        }

        public Bitmap Image => _bitmap;

        public event PropertyChangedEventHandler PropertyChanged;

        private byte[] _Data;
        private Bitmap _bitmap;

        public ScreenshotFile(byte[] data)
        {
            Data = data;
        }

        private void OnPropertyChanged(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        private void BuildBitmapImage()
        {
            // Uses a fixed 320 by 240 size at 4 bytes per pixel, so Data needs at least 307200
            // bytes.
            Bitmap bitmap = new Bitmap(320, 240);

            int dataIndex = 0;
            for (int y = 0; y < 240; y++)
            {
                for (int x = 0; x < 320; x++)
                {
                    // Each pixel's bytes are read as blue, green and red, the fourth is skipped,
                    // and alpha is forced to 255.
                    bitmap.SetPixel(x, y, Color.FromArgb(255, Data[dataIndex + 2], Data[dataIndex + 1], Data[dataIndex]));
                    dataIndex += 4;
                }
            }
            _bitmap = bitmap;
        }
    }
}
