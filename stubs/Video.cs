// Stand-in for video playback: MonoGame DesktopGL's Video and VideoPlayer throw in their
// constructors. This Video is a placeholder clip asset holding only a duration and a size, and
// this VideoPlayer "plays" it by letting that duration pass in real time, showing a blank frame.
#pragma warning disable CS0436 // these are meant to take the place of MonoGame's Video and VideoPlayer
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public class Video
    {
        internal TimeSpan Duration;
        internal Texture2D Frame;
    }

    public class VideoPlayer : IDisposable
    {
        private Video m_Video;
        private readonly Stopwatch m_Clock = new Stopwatch();

        public MediaState State
        {
            get
            {
                if (m_Video == null || !m_Clock.IsRunning || m_Clock.Elapsed >= m_Video.Duration)
                    return MediaState.Stopped;
                return MediaState.Playing;
            }
        }

        public void Play(Video video)
        {
            m_Video = video;
            m_Clock.Restart();
        }

        public void Stop()
        {
            m_Clock.Stop();
        }

        public Texture2D GetTexture()
        {
            return m_Video.Frame;
        }

        public void Dispose()
        {
            Stop();
            m_Video = null;
        }
    }

    /// <summary>
    /// Reads the placeholder clip: duration in milliseconds, then width and height.
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = new Video();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadInt32());
            int iWidth = input.ReadInt32();
            int iHeight = input.ReadInt32();
            var graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            video.Frame = new Texture2D(graphics.GraphicsDevice, iWidth, iHeight);
            return video;
        }
    }
}
