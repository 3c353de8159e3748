// Stand-in for UnityEngine.Playables.PlayableDirector and UnityEngine.Timeline.TimelineAsset: nothing is played;
// a director holds its asset, its time and whether it is playing.
namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject { }

    public class PlayableDirector : Behaviour
    {
        PlayableAsset m_PlayableAsset;
        double m_Time;
        bool m_Playing;

        public PlayableAsset playableAsset { get { return m_PlayableAsset; } set { m_PlayableAsset = value; } }
        public double time { get { return m_Time; } set { m_Time = value; } }

        public void Play() { m_Playing = true; }

        // Stopping returns the director to the start, as Unity does.
        public void Stop() { m_Playing = false; m_Time = 0; }

        public void RebuildGraph() { }
    }
}

namespace UnityEngine.Timeline
{
    public class TimelineAsset : Playables.PlayableAsset
    {
        EditorSettings m_EditorSettings = new EditorSettings();

        public EditorSettings editorSettings { get { return m_EditorSettings; } }

        public class EditorSettings
        {
            float m_Fps = 60f;

            public float fps { get { return m_Fps; } }
        }
    }
}
