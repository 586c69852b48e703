// Stand-in for AForge.Video and AForge.Video.DirectShow (not served): a simulated webcam.
// SimulatedWebcam says whether one is attached and which frame sizes it offers; once started,
// the device raises NewFrame on its own thread with frames of the chosen size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }
        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    using AForge.Video;

    public static class SimulatedWebcam
    {
        public static bool Attached { get; set; } = true;
        public static List<Size> FrameSizes { get; set; } = new List<Size> { new Size(1280, 720), new Size(640, 360) };
        public static int FrameInterval { get; set; } = 33;
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string moniker) { Name = name; MonikerString = moniker; }
        public string Name { get; }
        public string MonikerString { get; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
            // Lists only the simulated device, or none when SimulatedWebcam.Attached is false,
            // instead of enumerating the system's DirectShow devices.
            if (category == FilterCategory.VideoInputDevice && SimulatedWebcam.Attached)
                Add(new FilterInfo("Simulated Webcam", @"@device:pnp:\\?\usb#vid_0000&pid_0000#simulated"));
        }
    }

    public class VideoCapabilities
    {
        public VideoCapabilities(Size frameSize) { FrameSize = frameSize; }
        public Size FrameSize { get; }
    }

    public class VideoCaptureDevice
    {
        private Thread thread;
        private volatile bool stopping;

        public VideoCaptureDevice(string moniker) { Source = moniker; }

        public event NewFrameEventHandler NewFrame;
        public string Source { get; set; }
        public VideoCapabilities[] VideoCapabilities => SimulatedWebcam.FrameSizes.Select(s => new VideoCapabilities(s)).ToArray();
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning => thread != null && thread.IsAlive;

        public void Start()
        {
            // Throws when no device is attached. AForge's Start does not throw for this; it
            // reports the failure through its VideoSourceError event.
            if (!SimulatedWebcam.Attached) throw new InvalidOperationException("Video device is not attached");
            if (IsRunning) return;
            stopping = false;
            Size size = (VideoResolution ?? VideoCapabilities[0]).FrameSize;
            thread = new Thread(() => Run(size)) { IsBackground = true };
            thread.Start();
        }

        private void Run(Size size)
        {
            for (int n = 0; !stopping; n++)
            {
                using (var frame = new Bitmap(size.Width, size.Height))
                {
                    using (var g = Graphics.FromImage(frame))
                    using (var brush = new SolidBrush(Color.FromArgb(n * 7 % 256, 96, 160)))
                    {
                        g.Clear(Color.DimGray);
                        g.FillEllipse(brush, size.Width / 4, size.Height / 4, size.Width / 2, size.Height / 2);
                    }
                    NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                }
                Thread.Sleep(SimulatedWebcam.FrameInterval);
            }
        }

        public void SignalToStop() { stopping = true; }

        public void WaitForStop() { thread?.Join(); thread = null; }

        public void Stop() { SignalToStop(); WaitForStop(); }
    }
}
