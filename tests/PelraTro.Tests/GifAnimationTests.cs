/*
 * Tests GifAnimationRawImage on a GIF built in memory. ReadGifData decodes the bytes into frames
 * and shows the first frame on the attached RawImage. PlayAnimation advances the frames through
 * the frame loop, and UnloadAllFrames destroys the frame textures. Colours are read from each
 * texture's single pixel.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Common.GifAnimation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PelraTro.Tests
{
    public class GifAnimationTests
    {
        /// <summary>A 1x1 GIF of three frames (red, white, blue) over a four-colour palette.</summary>
        private static readonly byte[] ThreeFrames = Gif(10, 0x54, 0x4C, 0x5C);

        /// <summary>
        /// Assembles a GIF: a fixed header, then one frame for every frame code, each carrying the
        /// same delay, then the trailer byte.
        /// </summary>
        private static byte[] Gif(byte delay, params byte[] frameCodes)
        {
            var bytes = new System.Collections.Generic.List<byte>();
            bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
            bytes.AddRange(new byte[] { 1, 0, 1, 0, 0x81, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0xFF });
            foreach (var code in frameCodes)
            {
                bytes.AddRange(new byte[] { 0x21, 0xF9, 4, 0, delay, 0, 0, 0 });
                bytes.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0 });
                bytes.AddRange(new byte[] { 2, 2, code, 1, 0 });
            }

            bytes.Add(0x3B);
            return bytes.ToArray();
        }

        private static (GifAnimationRawImage gif, RawImage rawImage) GifImage()
        {
            var gameObject = new GameObject("Gif");
            var rawImage = gameObject.AddComponent<RawImage>();
            var gif = gameObject.AddComponent<GifAnimationRawImage>();
            // The private rawImage field is set by reflection to the RawImage on the same object.
            typeof(GifAnimationRawImage).GetField("rawImage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gif, rawImage);
            return (gif, rawImage);
        }

        [Fact]
        public async Task GifBytesDecodeIntoEverySecondFrameAndPlay()
        {
            var (gif, rawImage) = GifImage();

            await gif.ReadGifData(ThreeFrames, "intro");

            Assert.True(gif.IsLoadedFrames);
            Assert.Equal((1, 1), (gif.Width, gif.Height));
            Assert.Equal(Color.red, ((Texture2D)rawImage.texture).GetPixel(0, 0));

            // EnsureRunning starts the frame loop that drives PlayAnimation; the poll then waits
            // up to 10 s for the blue frame.
            FrameLoop.EnsureRunning();
            gif.PlayAnimation();
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (((Texture2D)rawImage.texture).GetPixel(0, 0) != Color.blue && DateTime.UtcNow < deadline)
            {
                await Task.Delay(10);
            }

            Assert.Equal(Color.blue, ((Texture2D)rawImage.texture).GetPixel(0, 0));

            await gif.ReadGifData(ThreeFrames, "intro");
            var firstFrame = rawImage.texture;
            gif.UnloadAllFrames();
            // Destroyed Unity objects compare equal to null with ==, so this shows that the
            // texture from the second read was destroyed.
            Assert.True(firstFrame == null);
        }

        [Fact]
        public async Task FramesShowForTheGifsDelay()
        {
            var (gif, rawImage) = GifImage();
            await gif.ReadGifData(Gif(30, 0x54, 0x4C, 0x5C), "slow");

            var started = FrameLoop.Time;
            gif.PlayAnimation();
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (((Texture2D)rawImage.texture).GetPixel(0, 0) != Color.blue && DateTime.UtcNow < deadline)
            {
                await Task.Delay(1);
            }

            // GIF delays count hundredths of a second, so 30 means 0.3 s per frame. At least 0.25
            // s of frame-loop time must pass before blue shows, which shows the delay is honoured.
            Assert.InRange(FrameLoop.Time - started, 0.25f, 10f);
        }
    }
}
