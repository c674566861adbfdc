/*
 * Wraps an encoded code image for WPF binding, raising change notifications for the image and its
 * index. The image is decoded from an in-memory stream that stays open as its StreamSource. Save
 * copies those original bytes to a file, and Dispose closes the stream.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO;

namespace QRLib.Data
{
    public class ZippedQrCode : Shared.Base.BasePropertyChanged, IDisposable
    {
        private BitmapImage _image;
        private int _index;

        public BitmapImage Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                RaisePropertyChanged("Image");
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                RaisePropertyChanged("Index");
            }
        }

        public ZippedQrCode(byte[] data, int index)
        {
            Index = index;
            BitmapImage image = new BitmapImage();
            // BeginInit and EndInit bracket the StreamSource assignment; the MemoryStream is not
            // closed here, as Save and Dispose still use it.
            image.BeginInit();
            image.StreamSource = new MemoryStream(data);
            image.EndInit();

            Image = image;
        }

        public void Save(string fileName)
        {
            try
            {
                // The old file is deleted first because OpenWrite does not truncate, and a shorter
                // image would otherwise leave stale trailing bytes.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                using (FileStream fs = File.OpenWrite(fileName))
                {
                    // Rewinding makes the copy start at the first byte, whatever position decoding
                    // left the stream at.
                    Image.StreamSource.Position = 0;
                    Common.CommonUtils.CopyStream(Image.StreamSource, fs);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and not rethrown, so callers cannot tell that
                // the save failed.
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public void Dispose()
        {
            // A second Dispose returns here because the first one set Image to null.
            if (Image == null)
            {
                return;
            }

            Image.StreamSource.Dispose();
            Image = null;
        }
    }
}
