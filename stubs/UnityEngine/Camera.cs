// Stand-in for UnityEngine.Camera, Screen, FullScreenMode, Cursor and Gizmos: nothing is rendered; cameras project
// with a plain perspective from their transform onto a screen of Screen.width x Screen.height.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal float m_FieldOfView = 60f;
        internal const float NearClipPlane = 0.3f;

        // The first enabled camera tagged "MainCamera", else any enabled camera, else null.
        public static Camera main
        {
            get
            {
                var cameras = Lifecycle.FindObjects(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToList();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        float TanHalfFov { get { return (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); } }
        static float Aspect { get { return (float)Screen.width / Screen.height; } }

        // Viewport: x, y in 0..1 across the view at the point's depth; z is the depth in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = local.z;
            float h = Math.Abs(depth) < 1e-6f ? 1e-6f : depth * TanHalfFov;
            return new Vector3(0.5f + local.x / (h * Aspect) * 0.5f, 0.5f + local.y / h * 0.5f, depth);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float vx = position.x / Screen.width * 2f - 1f, vy = position.y / Screen.height * 2f - 1f;
            float h = position.z * TanHalfFov;
            Vector3 local = new Vector3(vx * h * Aspect, vy * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(pos.x, pos.y, NearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        // Like the player, the chosen mode and resolution are kept across launches (in PlayerPrefs).
        const string WidthKey = "Screen Width", HeightKey = "Screen Height", ModeKey = "Screen Mode";

        public static int width { get { return PlayerPrefs.GetInt(WidthKey, 1920); } }
        public static int height { get { return PlayerPrefs.GetInt(HeightKey, 1080); } }
        public static FullScreenMode fullScreenMode { get { return (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow); } }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            if (width > 0 && height > 0) { PlayerPrefs.SetInt(WidthKey, width); PlayerPrefs.SetInt(HeightKey, height); }
            PlayerPrefs.SetInt(ModeKey, (int)fullscreenMode);
        }
    }

    public static class Cursor
    {
        static bool s_Visible = true;

        static Cursor() { EngineLoop.Resetting += () => s_Visible = true; }

        public static bool visible { get { return s_Visible; } set { s_Visible = value; } }
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
