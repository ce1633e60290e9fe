// Stand-in for Microsoft.Xna.Framework.Media.Video and VideoPlayer, which MonoGame DesktopGL does not
// have: a plain stand-in for a video decoder. A Video is read from its content file (width, height,
// duration in milliseconds); the player keeps its state and shows a blank frame of the video's size.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        internal GraphicsDevice device;

        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public TimeSpan Duration { get; internal set; }
    }

    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Video
            {
                device = graphics.GraphicsDevice,
                Width = input.ReadInt32(),
                Height = input.ReadInt32(),
                Duration = TimeSpan.FromMilliseconds(input.ReadInt32())
            };
        }
    }

    public sealed class VideoPlayer : IDisposable
    {
        Texture2D frame;

        public Video Video { get; private set; }
        public bool IsLooped { get; set; }
        public bool IsDisposed { get; private set; }

        public void Play(Video video)
        {
            Video = video;
        }

        public Texture2D GetTexture()
        {
            if (frame == null)
                frame = new Texture2D(Video.device, Video.Width, Video.Height);
            return frame;
        }

        public void Dispose()
        {
            if (frame != null)
                frame.Dispose();
            IsDisposed = true;
        }
    }
}
