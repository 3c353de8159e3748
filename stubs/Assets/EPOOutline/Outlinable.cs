// Stand-in for EPO Outline (EPOOutline): an outline component that holds its colours; nothing is drawn.
using UnityEngine;

namespace EPOOutline
{
    public class Outlinable : MonoBehaviour
    {
        public class OutlineProperties
        {
            public Color Color { get; set; }
        }

        readonly OutlineProperties outline = new OutlineProperties();
        readonly OutlineProperties front = new OutlineProperties();
        readonly OutlineProperties back = new OutlineProperties();

        public OutlineProperties OutlineParameters { get { return outline; } }
        public OutlineProperties FrontParameters { get { return front; } }
        public OutlineProperties BackParameters { get { return back; } }
    }
}
