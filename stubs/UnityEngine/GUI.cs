// Stand-in for Unity's immediate-mode GUI (Unity is not available here); compile-only, nothing is drawn.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool enabled { get; set; } = true;
        public static bool Button(Rect position, string text) => false;
        public static void Box(Rect position, string text) { }
        public static string TextField(Rect position, string text, int maxLength) => text;
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) => selected;
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
    }
}
