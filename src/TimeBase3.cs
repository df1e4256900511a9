/*
 * Shared timeline state: whether it is playing, and a frame rate of 25 by default.
 */
namespace VirtualStudio3.Timing3 {
    public static class TimeBase3 {
        public static bool isPlaying;
        public static int frameRate = 25;
    }
}
