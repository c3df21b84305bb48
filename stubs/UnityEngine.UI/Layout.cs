// Stand-in for UnityEngine.UI layout and scrolling (Unity is not available here): values are held, nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        [SerializeField] int m_ConstraintCount = 2;

        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
    }

    public class VerticalLayoutGroup : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
