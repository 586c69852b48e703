/*
 * Captures frames from the first DirectShow video input at 640x360 and offers them both as a live
 * stream and as snapshots. Connect picks the device and resolution and subscribes
 * VideoSource_NewFrame. After StartLiveView, each frame arrives on the capture thread, is turned
 * to portrait and is stored under frameLock. OnFrameReceived subscribers get a fresh copy of every
 * frame, and TakePhoto hands a copy of the latest one to OnSnapshot. The expected order is
 * Connect, StartLiveView, TakePhoto, then StopLiveView or Disconnect.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Diagnostics;

namespace Manager.CameraHandlers
{
    public class LogitechCameraHandler
    {
        private static readonly Lazy<LogitechCameraHandler> _instance = new Lazy<LogitechCameraHandler>(() => new LogitechCameraHandler());
        public static LogitechCameraHandler Instance => _instance.Value;

        #region Fields

        private VideoCapabilities liveResolution;
        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoDevice;
        private VideoCapabilities[] videoCapabilities;

        /// <summary>
        /// Guards currentFrame and snapshotFrame, which the capture thread replaces while TakePhoto
        /// reads them.
        /// </summary>
        private readonly object frameLock = new object();
        /// <summary>
        /// Latest frame, already rotated to portrait; it is owned here and disposed when it is
        /// replaced or on Disconnect.
        /// </summary>
        private Bitmap currentFrame;
        private Bitmap snapshotFrame;

        /// <summary>
        /// Handlers receive a new Bitmap each time, and this class never disposes it.
        /// </summary>
        public event Action<Bitmap> OnFrameReceived;
        public event Action<Bitmap> OnSnapshot;

        #endregion

        private LogitechCameraHandler() { }

        #region Methods
        public CameraHandlerResult Connect()
        {
            videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);

            if (videoDevices.Count == 0)
                return new CameraHandlerResult { Success = false, Message = "Webcam bulunamadı" };

            videoDevice = new VideoCaptureDevice(videoDevices[0].MonikerString);
            videoCapabilities = videoDevice.VideoCapabilities;

            // Only an exact 640x360 capability is accepted; there is no fallback size.
            liveResolution = videoCapabilities.FirstOrDefault(f => f.FrameSize.Width == 640 && f.FrameSize.Height == 360);

            if (liveResolution == null)
            {
                // Lists what the device offers, one size per line, e.g. "1280x720" then "640x480".
                var allOptions = string.Join("\n", videoCapabilities.Select(f => $"{f.FrameSize.Width}x{f.FrameSize.Height}"));
                return new CameraHandlerResult { Success = false, Message = "İstenen çözünürlükler bulunamadı. Mevcut çözünürlükler:\n" + allOptions };
            }

            videoDevice.VideoResolution = liveResolution;
            videoDevice.NewFrame += VideoSource_NewFrame;

            return new CameraHandlerResult { Success = true };
        }

        public CameraHandlerResult Disconnect()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = true, Message = "Webcam bağlı değil" };

            // Stops capture and waits for the capture thread before unhooking the handler, so no
            // frame arrives after currentFrame is cleared.
            try
            {
                videoDevice.SignalToStop();
                videoDevice.WaitForStop();
                videoDevice.Source = null;
                videoDevice.NewFrame -= VideoSource_NewFrame;
                // The last frame goes too, so TakePhoto cannot hand it out after the disconnect.
                lock (frameLock) { currentFrame?.Dispose(); currentFrame = null; }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Disconnect hata: " + ex.Message);
            }

            // Reports success even when stopping threw; the error only goes to debug output.
            return new CameraHandlerResult { Success = true };
        }

        public CameraHandlerResult StartLiveView()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = false, Message = "Webcam bağlı değil" };

            try
            {
                videoDevice.Start();
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = "Kamera başlatılamadı: " + ex.Message };
            }

            return new CameraHandlerResult { Success = true, Message = "Canlı görüntü başlatıldı" };
        }

        public CameraHandlerResult StopLiveView()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = false, Message = "Webcam bağlı değil" };

            try
            {
                videoDevice.Stop();
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = "Canlı görüntü durdurulamadı: " + ex.Message };
            }

            return new CameraHandlerResult { Success = true, Message = "Canlı görüntü durduruldu" };
        }

        public CameraHandlerResult TakePhoto()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = false, Message = "Webcam bağlı değil" };

            Bitmap snapshot = null;
            lock (frameLock)
            {
                if (currentFrame == null)
                    return new CameraHandlerResult { Success = false, Message = "Henüz görüntü alınamadı" };

                // The copy is made under the lock, so the capture thread can dispose or replace
                // currentFrame without touching the snapshot.
                snapshot = (Bitmap)currentFrame.Clone();
            }

            try
            {
                // Stored frames are already rotated, so this turns only a frame that is still
                // landscape.
                if (snapshot.Width > snapshot.Height)
                    snapshot.RotateFlip(RotateFlipType.Rotate90FlipNone);

                // Ownership of the copy passes to the OnSnapshot subscribers.
                OnSnapshot?.Invoke(snapshot);
                return new CameraHandlerResult { Success = true, Message = "Fotoğraf çekildi" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = "Fotoğraf alınırken hata: " + ex.Message };
            }
        }

        #endregion


        #region Video Process
        public void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            Bitmap frame = null;

            try
            {
                // Copies the event's frame so the stored Bitmap stays independent of the one the
                // video source passes in.
                frame = (Bitmap)eventArgs.Frame.Clone();

                lock (frameLock)
                {
                    currentFrame?.Dispose();
                    currentFrame = frame;

                    // Landscape frames turn 90° clockwise, so a 640x360 frame is stored as
                    // 360x640.
                    if (currentFrame.Width > currentFrame.Height)
                        currentFrame.RotateFlip(RotateFlipType.Rotate90FlipNone);

                    snapshotFrame?.Dispose();
                    snapshotFrame = (Bitmap)currentFrame.Clone();
                }

                OnFrameReceived?.Invoke((Bitmap)snapshotFrame.Clone());
            }
            catch (Exception ex)
            {
                // A failed frame is only logged; if the first clone failed, the previously stored
                // frames stay in place.
                Debug.WriteLine("Frame işlenirken hata: " + ex.Message);
            }
        }
        #endregion
    }
}
