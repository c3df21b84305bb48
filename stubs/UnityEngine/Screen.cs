// Stand-in for UnityEngine.Screen (Unity is not available here): a window of the size the host sets.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        internal static void SetSize(int w, int h)
        {
            if (w > 0) width = w;
            if (h > 0) height = h;
        }
    }
}
