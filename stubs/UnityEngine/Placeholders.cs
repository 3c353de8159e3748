// Stand-in for Unity's UnityEngine.Serialization, UnityEngine.Android and UnityEngine.Analytics
// namespaces: the game imports them and uses nothing from them, so each holds one placeholder type.
namespace UnityEngine.Serialization { public static class Placeholder { } }
namespace UnityEngine.Android { public static class Placeholder { } }
namespace UnityEngine.Analytics { public static class Placeholder { } }
