// Stand-in for Unity's display and quality settings (UnityEngine.Screen, Resolution, FullScreenMode,
// QualitySettings), ScreenCapture and the system clipboard (GUIUtility.systemCopyBuffer). There is no
// window: the settings keep the values set on them (back to their start values on FrameDriver.Reset),
// and a screenshot is a blank 1x1 image file.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Values 0 to 3 in this order (the options screen casts dropdown indices to it).</summary>
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    /// <summary>The screen of a stand-in display: 1920 x 1080 at 60 Hz to start with, and whatever size,
    /// rate and mode are set after.</summary>
    public static class Screen
    {
        private static readonly int[][] s_supportedSizes = { new[] { 1280, 720 }, new[] { 1600, 900 }, new[] { 1920, 1080 }, new[] { 2560, 1440 } };
        private static readonly int[] s_supportedRates = { 60, 144 };

        private static Resolution s_current;
        private static FullScreenMode s_fullScreenMode;

        static Screen()
        {
            ResetState();
            FrameDriver.Resetting += ResetState;
        }

        private static void ResetState()
        {
            s_current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
            s_fullScreenMode = FullScreenMode.FullScreenWindow;
        }

        public static int width => s_current.width;

        public static int height => s_current.height;

        public static Resolution currentResolution => s_current;

        /// <summary>Every supported size, once per refresh rate.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                var result = new Resolution[s_supportedSizes.Length * s_supportedRates.Length];
                int index = 0;
                foreach (int[] size in s_supportedSizes)
                {
                    foreach (int rate in s_supportedRates)
                    {
                        result[index++] = new Resolution { width = size[0], height = size[1], refreshRate = rate };
                    }
                }
                return result;
            }
        }

        public static FullScreenMode fullScreenMode
        {
            get => s_fullScreenMode;
            set => s_fullScreenMode = value;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) =>
            SetResolution(width, height, fullscreenMode, s_current.refreshRate);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            s_current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
            s_fullScreenMode = fullscreenMode;
        }
    }

    /// <summary>Quality levels by name, the current one (the highest to start with) and the LOD bias.</summary>
    public static class QualitySettings
    {
        private static readonly string[] s_names = { "Low", "Medium", "High", "Ultra" };
        private static int s_level;
        private static float s_lodBias;

        static QualitySettings()
        {
            ResetState();
            FrameDriver.Resetting += ResetState;
        }

        private static void ResetState()
        {
            s_level = s_names.Length - 1;
            s_lodBias = 1f;
        }

        public static string[] names => (string[]) s_names.Clone();

        public static float lodBias
        {
            get => s_lodBias;
            set => s_lodBias = value;
        }

        public static int GetQualityLevel() => s_level;

        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_level = Math.Max(0, Math.Min(s_names.Length - 1, index));
        }
    }

    /// <summary>Writes what the screen shows to a PNG file: nothing is drawn, so a blank 1x1 image.</summary>
    public static class ScreenCapture
    {
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mNgYGAAAAAEAAHI6uv5AAAAAElFTkSuQmCC";

        public static void CaptureScreenshot(string filename)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllBytes(filename, Convert.FromBase64String(BlankPng));
        }
    }

    /// <summary>The system clipboard: the text last copied (empty again after FrameDriver.Reset).</summary>
    public class GUIUtility
    {
        private static string s_copyBuffer = "";

        static GUIUtility()
        {
            FrameDriver.Resetting += () => s_copyBuffer = "";
        }

        public static string systemCopyBuffer
        {
            get => s_copyBuffer;
            set => s_copyBuffer = value ?? "";
        }
    }

    /// <summary>The CRC-32 of PNG and zip, for Animator's parameter ids.</summary>
    internal static class Crc32
    {
        private static readonly uint[] s_table = BuildTable();

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        internal static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = s_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
