// Stand-in for uGUI's layout pieces (ScrollRect, layout groups, LayoutRebuilder, CanvasScaler): held state; no layout is computed.
using System;

namespace UnityEngine.UI
{
    public class ScrollRect : UnityEngine.EventSystems.UIBehaviour
    {
        public RectTransform content { get; set; }
    }

    public abstract class LayoutGroup : UnityEngine.EventSystems.UIBehaviour
    {
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class CanvasScaler : UnityEngine.EventSystems.UIBehaviour { }
}
