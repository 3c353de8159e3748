// Stand-in for FMOD Studio and its Unity integration (FMOD, FMOD.Studio, FMODUnity): silent.
// No banks are loaded: every non-empty event path has a description, every non-empty bus path a bus.
// Event instances are handles to a shared state object, so copies of one instance agree.
// Parameters: any name exists, ranged 0..1, with an id derived from the name (the same in every run).
// An event is a one-shot unless the last segment of its path contains "loop" (no banks tell otherwise).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;

        internal static PARAMETER_ID FromName(string name)
        {
            // FNV-1a over the lower-cased name, twice with different seeds: stable across runs.
            uint a = 2166136261u, b = 2166136261u ^ 0x9E3779B9u;
            foreach (char c in name.ToLowerInvariant())
            {
                a = (a ^ c) * 16777619u;
                b = (b ^ c) * 16777619u;
            }
            return new PARAMETER_ID { data1 = a, data2 = b };
        }
    }

    public struct PARAMETER_DESCRIPTION
    {
        public PARAMETER_ID id;
        public float maximum;
    }

    public struct EventDescription
    {
        internal string path;

        internal EventDescription(string path) { this.path = path; }

        public bool isValid() { return !string.IsNullOrEmpty(path); }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = new PARAMETER_DESCRIPTION();
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            parameter = new PARAMETER_DESCRIPTION { id = PARAMETER_ID.FromName(name), maximum = 1f };
            return RESULT.OK;
        }

        public RESULT isOneshot(out bool oneshot)
        {
            oneshot = false;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            string last = path.Substring(path.LastIndexOf('/') + 1);
            oneshot = last.IndexOf("loop", StringComparison.OrdinalIgnoreCase) < 0;
            return RESULT.OK;
        }
    }

    internal sealed class InstanceState
    {
        public string path;
        public bool released;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public readonly Dictionary<PARAMETER_ID, float> parameters = new Dictionary<PARAMETER_ID, float>();
        public Transform attachedTo;
    }

    public struct EventInstance
    {
        internal InstanceState handle;

        public bool isValid() { return handle != null && !handle.released; }

        public RESULT getDescription(out EventDescription description)
        {
            description = isValid() ? new EventDescription(handle.path) : new EventDescription();
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT start() { return Set(PLAYBACK_STATE.PLAYING); }
        public RESULT stop(STOP_MODE mode) { return Set(PLAYBACK_STATE.STOPPED); }

        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            handle.released = true;
            handle.state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            handle.parameters[id] = value;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return setParameterByID(PARAMETER_ID.FromName(name), value, ignoreseekspeed);
        }

        RESULT Set(PLAYBACK_STATE state)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            handle.state = state;
            return RESULT.OK;
        }
    }

    internal sealed class BusState
    {
        public float volume = 1f;
        public bool paused;
    }

    public struct Bus
    {
        internal BusState handle;

        public RESULT setVolume(float volume) { if (handle == null) return RESULT.ERR_INVALID_HANDLE; handle.volume = volume; return RESULT.OK; }
        public RESULT setPaused(bool paused) { if (handle == null) return RESULT.ERR_INVALID_HANDLE; handle.paused = paused; return RESULT.OK; }
    }

    // The Studio system object: looks events up by path.
    public struct System
    {
        public RESULT getEvent(string path, out EventDescription _event)
        {
            _event = new EventDescription(path);
            return _event.isValid() ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    // Marks a string field as holding an event path.
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, BusState> buses = new Dictionary<string, BusState>(StringComparer.OrdinalIgnoreCase);

        static RuntimeManager() { EngineLoop.Resetting += buses.Clear; }

        public static FMOD.Studio.System StudioSystem { get { return new FMOD.Studio.System(); } }

        public static EventDescription GetEventDescription(string path)
        {
            EventDescription description;
            StudioSystem.getEvent(path, out description);
            return description;
        }

        // An empty path names no event: the instance is invalid and every call on it does nothing.
        public static EventInstance CreateInstance(string path)
        {
            return string.IsNullOrEmpty(path) ? new EventInstance() : new EventInstance { handle = new InstanceState { path = path } };
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody = null)
        {
            if (instance.isValid()) instance.handle.attachedTo = transform;
        }

        public static Bus GetBus(string path)
        {
            if (string.IsNullOrEmpty(path)) return new Bus();
            BusState state;
            if (!buses.TryGetValue(path, out state)) buses[path] = state = new BusState();
            return new Bus { handle = state };
        }
    }
}
