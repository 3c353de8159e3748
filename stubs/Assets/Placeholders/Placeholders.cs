// Stand-ins for namespaces the game imports without using anything from them (DOTween,
// MoreMountains Tools, Tarodev's controller): one empty type each so the `using` resolves.
namespace DG.Tweening { public static class Placeholder { } }
namespace MoreMountains.Tools { public static class Placeholder { } }
namespace TarodevController { public static class Placeholder { } }
