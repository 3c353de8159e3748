// Stand-in for Rewired (input system): no device presses anything and no joystick is connected.
// Players 0-3 hold no controllers, "Keyboard Player" (id 4) holds the keyboard and mouse, and the
// System player is listed only where it is asked for. No input data is loaded, so there are no
// controller maps and no controller templates.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public abstract class Controller
    {
        internal Controller(ControllerType type, string name) { this.type = type; this.name = name; }

        public ControllerType type { get; private set; }
        public string name { get; private set; }
        public Guid hardwareTypeGuid { get { return Guid.Empty; } }
        public int templateCount { get { return 0; } }
        public bool ImplementsTemplate<T>() where T : IControllerTemplate { return false; }
        public T GetTemplate<T>() where T : IControllerTemplate { return default(T); }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard, "Keyboard") { }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(string name) : base(ControllerType.Joystick, name) { }

        public bool supportsVibration { get { return false; } }
        public int vibrationMotorCount { get { return 0; } }
        public void SetVibration(int motorIndex, float motorLevel, float duration) { }
        public void StopVibration() { }
    }

    public interface IControllerTemplate
    {
        int GetElementTargets(ControllerElementTarget target, IList<ControllerTemplateElementTarget> results);
    }

    public interface IGamepadTemplate : IControllerTemplate { }

    // One binding of an action to a controller element.
    public class ActionElementMap
    {
        public string elementIdentifierName { get; internal set; }
        public KeyCode keyCode { get; internal set; }
    }

    public struct ControllerElementTarget
    {
        internal ActionElementMap map;
        public static implicit operator ControllerElementTarget(ActionElementMap map) { return new ControllerElementTarget { map = map }; }
    }

    public struct ControllerTemplateElementTarget
    {
        public string descriptiveName { get; internal set; }
    }

    public class ControllerStatusChangedEventArgs : EventArgs { }

    public sealed class Player
    {
        internal readonly string name;

        internal Player(int id, string name, bool keyboardAndMouse)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper { hasKeyboard = keyboardAndMouse, hasMouse = keyboardAndMouse };
        }

        public int id { get; private set; }
        public ControllerHelper controllers { get; private set; }

        // Nothing is ever pressed.
        public bool GetButton(string actionName) { return false; }
        public bool GetButtonDown(string actionName) { return false; }
        public bool GetButtonSinglePressDown(string actionName) { return false; }
        public bool GetButtonDoublePressDown(string actionName, float speed) { return false; }
        public bool GetAnyButtonDown() { return false; }
        public float GetAxis(string actionName) { return 0f; }

        public sealed class ControllerHelper
        {
            readonly MapHelper mapHelper = new MapHelper();

            public bool hasKeyboard { get; set; }
            public bool hasMouse { get; set; }
            public IList<Joystick> Joysticks { get { return new Joystick[0]; } }
            public int joystickCount { get { return 0; } }
            public MapHelper maps { get { return mapHelper; } }

            // The keyboard counts as last active when the player has it; nothing else is ever used.
            public Controller GetLastActiveController() { return hasKeyboard ? ReInput.controllers.Keyboard : null; }
            public Controller GetLastActiveController(ControllerType controllerType) { return controllerType == ControllerType.Keyboard ? GetLastActiveController() : null; }

            public bool ContainsController(Controller controller)
            {
                return controller != null && controller.type == ControllerType.Keyboard && hasKeyboard;
            }

            // Only joysticks carry templates, and the player has none.
            public Controller GetFirstControllerWithTemplate<T>() where T : IControllerTemplate { return null; }

            // No controller maps are loaded, so no action is bound to any element.
            public sealed class MapHelper
            {
                public IEnumerable<ActionElementMap> ButtonMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) { return new ActionElementMap[0]; }
                public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps) { return null; }
            }
        }
    }

    public static class ReInput
    {
        static PlayerHelper playerHelper;
        static ControllerHelper controllerHelper;

        static ReInput() { EngineLoop.Resetting += Clear; Clear(); }

        static void Clear()
        {
            playerHelper = new PlayerHelper();
            controllerHelper = new ControllerHelper();
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        public static PlayerHelper players { get { return playerHelper; } }
        public static ControllerHelper controllers { get { return controllerHelper; } }

        // Raised when a device is plugged in or out; none ever is here.
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public sealed class PlayerHelper
        {
            const int SystemPlayerId = 9999999;
            readonly List<Player> players = new List<Player>();
            readonly Player system = new Player(SystemPlayerId, "System", false);

            internal PlayerHelper()
            {
                for (int i = 0; i < 4; i++) players.Add(new Player(i, "Player" + i, false));
                players.Add(new Player(4, "Keyboard Player", true));
            }

            public int playerCount { get { return players.Count; } }
            public int allPlayerCount { get { return players.Count + 1; } }
            public IList<Player> AllPlayers { get { return GetPlayers(true); } }

            public IList<Player> GetPlayers(bool includeSystemPlayer)
            {
                List<Player> list = new List<Player>(players);
                if (includeSystemPlayer) list.Add(system);
                return list.AsReadOnly();
            }

            public Player GetPlayer(int playerId)
            {
                if (playerId == SystemPlayerId) return system;
                return players.Find(p => p.id == playerId);
            }

            public Player GetPlayer(string name)
            {
                foreach (Player p in GetPlayers(true)) if (p.name == name) return p;
                return null;
            }
        }

        public sealed class ControllerHelper
        {
            readonly Keyboard keyboard = new Keyboard();

            public Keyboard Keyboard { get { return keyboard; } }
            public IList<Joystick> Joysticks { get { return new Joystick[0]; } }
            public int joystickCount { get { return 0; } }
            public bool IsJoystickAssigned(int joystickId) { return false; }

            // Nothing is ever used, so the keyboard, which is always present, counts as last active.
            public Controller GetLastActiveController() { return keyboard; }

            public Controller[] GetControllers(ControllerType type)
            {
                return type == ControllerType.Keyboard ? new Controller[] { keyboard } : new Controller[0];
            }
        }
    }

    // Saves and loads the players' controller maps.
    public abstract class UserDataStore : MonoBehaviour
    {
        public abstract void Save();
    }
}

namespace Rewired.Data
{
    // Controller maps go to PlayerPrefs; no maps are loaded or changed here, so there is nothing to write.
    public class UserDataStore_PlayerPrefs : UserDataStore
    {
        public override void Save() { }
    }
}

// Namespaces the game imports without using anything from them.
namespace Rewired.Utils { public static class Placeholder { } }
namespace Rewired.UI.ControlMapper { public static class Placeholder { } }
namespace Rewired.Integration.UnityUI { public static class Placeholder { } }
namespace Rewired.ControllerExtensions { public static class Placeholder { } }
