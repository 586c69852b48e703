// Stand-in for the rest of the Canon EDSDK wrapper (EOSDigital), which needs the Canon SDK DLLs:
// a simulated camera. SimulatedCanon.Attached says whether a camera is connected. The camera keeps
// every property it is set, streams live view frames while live view is on, and on the shutter
// makes a landscape JPEG that it hands over through DownloadReady and DownloadFile.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EOSDigital.SDK;

namespace EOSDigital.SDK
{
    public enum PropertyID : int
    {
        SaveTo = 0x0000000b, ImageQuality = 0x00000100, WhiteBalance = 0x00000106, PictureStyle = 0x00000114,
        PictureStyleDesc = 0x00000115, AEMode = 0x00000400, ISO = 0x00000402, MeteringMode = 0x00000403,
        AFMode = 0x00000404, Av = 0x00000405, Tv = 0x00000406, ExposureCompensation = 0x00000407,
        AEModeSelect = 0x00000436
    }

    public enum SaveTo : int { Camera = 1, Host = 2, Both = 3 }

    public enum PictureStyle : int
    {
        Standard = 0x81, Portrait = 0x82, Landscape = 0x83, Neutral = 0x84, Faithful = 0x85, Monochrome = 0x86, Auto = 0x87
    }

    /// <summary>Size in the top byte, then format and compression; the sizes the camera saves are in Camera.</summary>
    public enum ImageQuality : int
    {
        LargeJpeg = 0x0013ff0f, MiddleJpeg = 0x0113ff0f, Small1Jpeg = 0x0e13ff0f, Small2Jpeg = 0x0f13ff0f, Small3Jpeg = 0x1013ff0f
    }

    public enum WhiteBalance : int
    {
        Auto = 0, Daylight = 1, Cloudy = 2, Tungsten = 3, Fluorescent = 4, Strobe = 5, WhitePaper = 6, Shade = 8,
        ColorTemperature = 9, AutoWhite = 23
    }

    public enum StateEventID : int { All = 0x300, Shutdown = 0x301, JobStatusChanged = 0x302, WillSoonShutDown = 0x303, CaptureError = 0x305 }

    public enum ObjectEventID : int { All = 0x200, DirItemRequestTransfer = 0x208 }

    public enum PropertyEventID : int { All = 0x100, PropertyChanged = 0x101, PropertyDescChanged = 0x102 }

    public enum ErrorCode : int { OK = 0, DEVICE_NOT_FOUND = 0x80, SESSION_NOT_OPEN = 0x2003 }

    public struct PictureStyleDesc
    {
        public int Contrast;
        public int Sharpness;
        public int Saturation;
        public int ColorTone;
        public int FilterEffect;
        public int ToningEffect;
    }
}

namespace EOSDigital.API
{
    public static class SimulatedCanon
    {
        public static bool Attached { get; set; } = true;
        public static Camera Camera { get; } = new Camera();
    }

    public class CanonAPI : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public List<Camera> GetCameraList()
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(CanonAPI));
            return SimulatedCanon.Attached ? new List<Camera> { SimulatedCanon.Camera } : new List<Camera>();
        }

        public void Dispose() { IsDisposed = true; }
    }

    public class DownloadInfo
    {
        internal DownloadInfo(string fileName, byte[] data) { FileName = fileName; Data = data; }
        public string FileName { get; }
        public long Size => Data.Length;
        internal byte[] Data { get; }
    }

    public class Camera
    {
        private static readonly Dictionary<ImageQuality, Size> ImageSizes = new Dictionary<ImageQuality, Size>
        {
            { ImageQuality.LargeJpeg, new Size(6000, 4000) }, { ImageQuality.MiddleJpeg, new Size(3984, 2656) },
            { ImageQuality.Small1Jpeg, new Size(2976, 1984) }, { ImageQuality.Small2Jpeg, new Size(2400, 1600) },
            { ImageQuality.Small3Jpeg, new Size(720, 480) }
        };
        private int shots;
        private volatile bool liveView;

        public event DownloadHandler DownloadReady;
        public event LiveViewUpdate LiveViewUpdated;
        public event StateChangeHandler StateChanged;

        public bool SessionOpen { get; private set; }
        public bool IsLiveViewOn => liveView;
        public Dictionary<PropertyID, object> Properties { get; } = new Dictionary<PropertyID, object>();
        public int FreeClusters { get; private set; }

        public void OpenSession()
        {
            // Throws an IOException whose message names the code, where the wrapper throws its
            // SDKException carrying the SDK's error code.
            if (!SimulatedCanon.Attached) throw new IOException("DEVICE_NOT_FOUND");
            SessionOpen = true;
        }

        public void CloseSession()
        {
            liveView = false;
            SessionOpen = false;
        }

        private void CheckSession()
        {
            // Throws InvalidOperationException here, where the wrapper reports a closed session as
            // an SDKException with ErrorCode.SESSION_NOT_OPEN.
            if (!SessionOpen) throw new InvalidOperationException("SESSION_NOT_OPEN");
        }

        public void SetSetting(PropertyID propID, object value)
        {
            CheckSession();
            // The value is kept as given, with no check of its type or of whether the camera
            // accepts it; the wrapper sends it to the camera and throws when the SDK returns an
            // error.
            Properties[propID] = value;
        }

        public void SetCapacity(int bytesPerSector, int numberOfFreeClusters)
        {
            CheckSession();
            // bytesPerSector is ignored and only the free cluster count is kept, whereas the
            // wrapper passes both to the camera, which works out the host's free space from them.
            FreeClusters = numberOfFreeClusters;
        }

        public void StartLiveView()
        {
            CheckSession();
            if (liveView) return;
            liveView = true;
            new Thread(() =>
            {
                while (liveView && SessionOpen)
                {
                    using (var frame = Draw(new Size(960, 640)))
                        LiveViewUpdated?.Invoke(this, frame);
                    Thread.Sleep(50);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// LVOff is ignored and the frame thread just stops at its next check, whereas the wrapper
        /// uses it to switch the camera's live view output off (true) or back to the camera's own
        /// screen (false).
        /// </summary>
        public void StopLiveView(bool LVOff = true) { liveView = false; }

        /// <summary>Takes one picture; it reaches DownloadReady when the camera saves to the host.</summary>
        public void TakePhotoShutter()
        {
            CheckSession();
            Properties.TryGetValue(PropertyID.ImageQuality, out object quality);
            Size size = quality != null && ImageSizes.TryGetValue((ImageQuality)(int)quality, out Size s) ? s : ImageSizes[ImageQuality.LargeJpeg];
            byte[] data;
            using (var jpeg = Draw(size)) data = jpeg.ToArray();
            var info = new DownloadInfo($"IMG_{++shots:0000}.JPG", data);
            if (Properties.TryGetValue(PropertyID.SaveTo, out object saveTo) && (int)saveTo != (int)SaveTo.Camera)
                Task.Run(() => DownloadReady?.Invoke(this, info));
        }

        public void DownloadFile(DownloadInfo Info, string directory)
        {
            File.WriteAllBytes(Path.Combine(directory, Info.FileName), Info.Data);
        }

        /// <summary>Raises StateChanged as the camera does, e.g. Shutdown when it is switched off.</summary>
        public void RaiseState(StateEventID eventID) { StateChanged?.Invoke(this, eventID, 0); }

        private MemoryStream Draw(Size size)
        {
            var ms = new MemoryStream();
            using (var bmp = new Bitmap(size.Width, size.Height))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.SteelBlue);
                    g.FillEllipse(Brushes.Wheat, size.Width / 3, size.Height / 6, size.Width / 3, size.Height * 2 / 3);
                }
                bmp.Save(ms, ImageFormat.Jpeg);
            }
            ms.Position = 0;
            return ms;
        }
    }

    public class CameraValue
    {
        public CameraValue(string stringValue, int intValue) { StringValue = stringValue; IntValue = intValue; }
        public string StringValue { get; }
        public int IntValue { get; }
    }

    /// <summary>Looks a camera value up by the text the booth's settings use for it.</summary>
    public abstract class ValueTable
    {
        protected static CameraValue Find(Dictionary<string, int> table, string name, string kind)
        {
            if (name != null && table.TryGetValue(name.Trim(), out int value)) return new CameraValue(name.Trim(), value);
            throw new KeyNotFoundException($"{kind} value '{name}' is not known");
        }
    }

    public sealed class ISOValues : ValueTable
    {
        /// <summary>
        /// Each table holds only a few of the camera's steps, while the wrapper's value tables list
        /// many more; any name missing here throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, int> Table = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "Auto", 0x00 }, { "ISO 100", 0x48 }, { "ISO 200", 0x50 }, { "ISO 400", 0x58 }, { "ISO 800", 0x60 },
            { "ISO 1600", 0x68 }, { "ISO 3200", 0x70 }, { "ISO 6400", 0x78 }
        };
        public static CameraValue GetValue(string name) => Find(Table, name, "ISO");
    }

    public sealed class AEModeValues : ValueTable
    {
        private static readonly Dictionary<string, int> Table = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "P", 0 }, { "Tv", 1 }, { "Av", 2 }, { "M", 3 }, { "Bulb", 4 }, { "Auto", 9 }
        };
        public static CameraValue GetValue(string name) => Find(Table, name, "AE mode");
    }

    public sealed class AvValues : ValueTable
    {
        private static readonly Dictionary<string, int> Table = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "1.8", 0x15 }, { "2", 0x18 }, { "2.8", 0x20 }, { "4", 0x28 }, { "5.6", 0x30 }, { "8", 0x38 },
            { "11", 0x40 }, { "16", 0x48 }, { "22", 0x50 }
        };
        public static CameraValue GetValue(string name) => Find(Table, name, "Av");
    }

    public sealed class ExpCompValues : ValueTable
    {
        private static readonly Dictionary<string, int> Table = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "-2", 0xF0 }, { "-1", 0xF8 }, { "0", 0x00 }, { "+1", 0x08 }, { "1", 0x08 }, { "+2", 0x10 }, { "2", 0x10 }
        };
        public static CameraValue GetValue(string name) => Find(Table, name, "Exposure compensation");
    }

    public sealed class MeteringModeValues : ValueTable
    {
        private static readonly Dictionary<string, int> Table = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "Spot", 1 }, { "Evaluative", 3 }, { "Partial", 4 }, { "Center-weighted averaging", 5 }
        };
        public static CameraValue GetValue(string name) => Find(Table, name, "Metering mode");
    }
}
