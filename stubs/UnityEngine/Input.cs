// Stand-in for UnityEngine.Input and KeyCode (input device): no key is ever pressed; the mouse rests at the screen centre.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Space = 32 }

    public static class Input
    {
        public static Vector3 mousePosition { get { return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f); } }

        public static bool GetKeyDown(KeyCode key) { return false; }
    }
}
