using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class AudioController : MonoBehaviour
{
   /// <summary>
   /// Declaration order is not what FMOD receives. GetMusicParameterID maps each name to its Music
   /// Track value, and none and standard have no case there, so they fall to its error return.
   /// </summary>
   public enum MusicName { none, standard, mainMenu, characterSelect, map, combat, gameOver, boss, shop, combat2, minigame, combat3, tutorial, finalBoss, loading, survival, news, epilogue }

   /// <summary>
   /// Set in Awake to the first instance; the other components reach the audio system through it.
   /// </summary>
   public static AudioController I;

   //MIXERS

   [Header("Mixers")]
   [Range(0f, 1f)]
   [SerializeField] private float musicVolumeOverride = .3f;
   [SerializeField] public string musicBusName = "Bus:/Music"; //No extra space after colon if this is changed
   /// <summary>
   /// The volume setters write these three override fields, and OnValidate pushes them back through
   /// those setters, so editing them in the inspector changes bus volumes.
   /// </summary>
   [Range(0f, 1f)]
   [SerializeField] private float musicOverlaysVolumeOverride = .3f;
   [SerializeField] public string musicOverlaysBusName = "Bus:/MusicOverlays"; //No extra space after colon if this is changed
   [Range(0f, 1f)]
   [SerializeField] private float sfxVolumeOverride = .5f;
   [SerializeField] public string sfxBusName = "Bus:/SFX"; //No extra space after colon if this is changed
   
   /// <summary>
   /// Backing values for the volume properties. Start replaces the music and SFX defaults with
   /// saved settings, and overlays follow music because the musicVolume setter also sets
   /// musicOverlaysVolume.
   /// </summary>
   private float _musicVolume = .5f;
   private float _musicOverlaysVolume = .5f;
   private float _sfxVolume = .5f;

   //MUSIC

   [Header("Music")]
   [EventRef]
   [SerializeField] private string musicSoundLoop = "";
   /// <summary>
   /// Passed to SwitchMusicTrack in Start. Left at none, it equals currentMusicTrack's default, so
   /// the switch is skipped and no Music Track value is written.
   /// </summary>
   [SerializeField] private MusicName startingMusic = MusicName.none;
   /// <summary>
   /// The last track SwitchMusicTrack accepted. It suppresses repeated switches to the same track
   /// and lets PlayGameOverMusic see that the epilogue is playing.
   /// </summary>
   [ReadOnly]
   [SerializeField] private MusicName currentMusicTrack = MusicName.none;

   private Bus musicBus;
   private Bus musicOverlaysBus;
   private Bus sfxBus;
   /// <summary>
   /// The single music instance is created in Start and afterwards driven only by parameter
   /// changes; a track change never creates a new instance.
   /// </summary>
   private EventInstance musicInstance;
   //The origin of the sound is attached to the ship, but the instance is non-directional (_origin = 0)
   private Rigidbody rb;
   /// <summary>
   /// SetUpParameterIDs fills each description and copies its id beside it. The Health description
   /// is also kept because UpdateMusicToHeartbeat reads its maximum.
   /// </summary>
   private PARAMETER_DESCRIPTION originShipParameterDesc;
   private PARAMETER_ID originShipParameterID;
   private PARAMETER_DESCRIPTION musicTrackParameterDesc;
   private PARAMETER_ID musicTrackParameterID;
   private PARAMETER_DESCRIPTION shipHealthParameterDesc;
   private PARAMETER_ID shipHealthParameterID;
   private PARAMETER_DESCRIPTION endTrackParameterDesc;
   private PARAMETER_ID endTrackParameterID;

   //DEBUG

   [Header("Debug")]
   [Tooltip("The sound that is played when FMOD can't find the correct loop for a specific event")]
   [EventRef]
   [SerializeField] private string noSoundFoundSoundLoop = "";

   //SETUP METHODS
   #region

   void Awake()
   {
      if (I != this && I != null)
      {
         Destroy(gameObject);
      }
      else
      {
         I = this;
         // Keeps the object, and with it the playing music instance, through scene loads.
         DontDestroyOnLoad(gameObject);
      }

      // Passed with each attach call so attached instances can follow this body's motion; it stays
      // null if the object has no Rigidbody.
      rb = GetComponent<Rigidbody>();
   }

   void Start()
   {
      // Must run before SwitchMusicTrack below, which writes through the Music Track and End Track
      // IDs this fills.
      SetUpParameterIDs();

      RuntimeManager.AttachInstanceToGameObject(musicInstance, transform, rb);
      musicInstance = RuntimeManager.CreateInstance(musicSoundLoop);
      // The track is chosen before start, so the instance begins on it rather than switching after
      // playback has begun.
      SwitchMusicTrack(startingMusic);
      musicInstance.start();

      // Only the music and SFX volumes come from the saved settings; overlays take the music value
      // through the musicVolume setter.
      SettingsPersistentData sd = SaveController.I.LoadSettings();
      musicVolume = sd.musicVolume;    //Replace default values set by prefab with what is saved in settings data
      sfxVolume = sd.sfxVolume;

      // The buses are resolved from the path strings here, after the saved volumes are stored, and
      // then given those stored values.
      musicBus = RuntimeManager.GetBus(musicBusName);
      musicBus.setVolume(_musicVolume);
      musicOverlaysBus = RuntimeManager.GetBus(musicOverlaysBusName);
      musicOverlaysBus.setVolume(_musicOverlaysVolume);
      sfxBus = RuntimeManager.GetBus(sfxBusName);
      sfxBus.setVolume(_sfxVolume);
   }

   /// <summary>
   /// Pairs each mission or game-end event with a music handler; completing a mission and opening
   /// the map both lead to map music. The subscribe branch has no null checks, so GameController.I
   /// and its missionC must exist when this is called with true.
   /// </summary>
   public void ToggleListeningToMissionController(bool on)
   {
      if (on)
      {
         GameController.I.missionC.completeMissionEvent.AddListener(PlayMapMusic);
         GameController.I.missionC.openMap.AddListener(PlayMapMusic);
         GameController.I.missionC.startMinigameMission.AddListener(PlayMinigameMusic);
         GameController.I.missionC.startCombatMission.AddListener(PlayCombatMusic);
         GameController.I.missionC.startSurvivalMission.AddListener(PlaySurvivalMusic);
         GameController.I.missionC.startBossMission.AddListener(PlayBossMusic);
         GameController.I.gameEnded.AddListener(PlayGameOverMusic);
      }
      else
      {
         if (GameController.I != null && GameController.I.missionC != null)    //Prevent errors when switching scenes
         {
            GameController.I.missionC.completeMissionEvent.RemoveListener(PlayMapMusic);
            GameController.I.missionC.openMap.RemoveListener(PlayMapMusic);
            GameController.I.missionC.startMinigameMission.RemoveListener(PlayMinigameMusic);
            GameController.I.missionC.startCombatMission.RemoveListener(PlayCombatMusic);
            GameController.I.missionC.startSurvivalMission.RemoveListener(PlaySurvivalMusic);
            GameController.I.missionC.startBossMission.RemoveListener(PlayBossMusic);
            GameController.I.gameEnded.RemoveListener(PlayGameOverMusic);
         }
      }
   }
   #endregion

   //MUSIC CONTROL
   #region
   public void UpdateMusicToHeartbeat(float musicToHeartbeatPercent)
   {
      // Scales the 0 to 1 input to the Health parameter's range by its maximum. With a maximum of
      // 100, an input of 0.25 writes 25 and an input of 1 writes 100.
      float maxHealth = shipHealthParameterDesc.maximum;
      //Between 0 and 1 - 1 is original music, 0 is full heartbeat
      float musicToHeartbeatAmount = maxHealth * musicToHeartbeatPercent;
      musicInstance.setParameterByID(shipHealthParameterID, musicToHeartbeatAmount);
   }

   public void SwitchMusicTrack(MusicName toTrack)
   {
      // A request for the current track does nothing, so calling this again neither clears End
      // Track nor resets the heartbeat.
      if (toTrack != currentMusicTrack)
      {
         // Clears any End Track value left by TriggerEndOfTrack so the new track plays instead of
         // ending.
         musicInstance.setParameterByID(endTrackParameterID, 0);
         musicInstance.setParameterByID(musicTrackParameterID, GetMusicParameterID(toTrack));
         // These tracks force the Health parameter to its maximum, so they never start with a
         // heartbeat level left over from gameplay.
         if (toTrack == MusicName.mainMenu || toTrack == MusicName.characterSelect || toTrack == MusicName.gameOver || toTrack == MusicName.loading || toTrack == MusicName.news || toTrack == MusicName.none)
         {
            UpdateMusicToHeartbeat(1);
         }
         currentMusicTrack = toTrack;
      }
   }

   /// <summary>
   /// Maps each track to the integer the Music Track parameter expects. Unlisted names log an error
   /// and return -1, which SwitchMusicTrack still writes.
   /// </summary>
   private int GetMusicParameterID(MusicName musicName)
   {
      switch (musicName)
      {
         case MusicName.mainMenu:
            return 0;
         case MusicName.characterSelect:
            return 1;
         case MusicName.map:
            return 2;
         case MusicName.combat:
            return 3;
         case MusicName.boss:
            return 4;
         case MusicName.shop:
            return 5;
         case MusicName.gameOver:
            return 6;
         case MusicName.combat2:
            return 7;
         case MusicName.minigame:
            return 8;
         case MusicName.combat3:
            return 9;
         case MusicName.tutorial:
            return 10;
         case MusicName.finalBoss:
            return 11;
         case MusicName.loading:
            return 12;
         case MusicName.survival:
            return 13;
         case MusicName.news:
            return 14;
         case MusicName.epilogue:
            return 15;
      }
      
      Debug.LogError("Music track name not recognized: " + musicName);
      return -1;
   }

   private void PlayMapMusic()
   {
      SwitchMusicTrack(MusicName.map);
   }
   public void PlayTutorialMusic()
   {
      SwitchMusicTrack(MusicName.tutorial);
   }

   private void PlayCombatMusic() //Random chance to play combat2 or combat3 music instead of combat
   {
      // Random.Range with int arguments excludes the upper bound, so each of the three combat
      // tracks has a one in three chance.
      int newTrack = Random.Range(0, 3);  //Values from 0 to 2

      if (newTrack == 0)
      {
         SwitchMusicTrack(MusicName.combat);

      }
      else if (newTrack == 1)
      {
         SwitchMusicTrack(MusicName.combat2);
      }
      else if (newTrack == 2)
      {
         SwitchMusicTrack(MusicName.combat3);
      }
      else 
      {
         // Only reachable if the range above is widened past three values.
         Debug.LogError("Combat music track selection out of range");
      }
   }


   private void PlayGameOverMusic()
   {
      if (currentMusicTrack != MusicName.epilogue)   //Don't switch to game over if you triumphed over the game
      {
         SwitchMusicTrack(MusicName.gameOver);
      }
   }

   private void PlayBossMusic()
   {
      // Only the last world gets the final boss track. With totalNumberOfWorlds of 4, indices 0 to
      // 2 play boss and index 3 plays finalBoss.
      if (WorldController.I.currentWorldIndex < (WorldController.I.totalNumberOfWorlds - 1))
      {
         SwitchMusicTrack(MusicName.boss);
      }
      else
      {
         SwitchMusicTrack(MusicName.finalBoss); 
      }
   }

   private void PlaySurvivalMusic()
   {
      SwitchMusicTrack(MusicName.survival);
   }

   private void PlayMinigameMusic()
   {
      SwitchMusicTrack(MusicName.minigame);
   }

   /// <summary>
   /// Sets End Track to 1. It stays set until the next SwitchMusicTrack call that changes track
   /// resets it to 0.
   /// </summary>
   public void TriggerEndOfTrack()
   {
      //Used after the player dies, or when an epilogue is triggered
      musicInstance.setParameterByID(endTrackParameterID, 1f);
   }

   private void SetUpParameterIDs()
   {
      // The IDs are read from one event that holds every parameter, then used on the music
      // instance and on sound instances created later, so those events' parameters must share
      // these IDs.
      EventDescription musicInstanceDescription = RuntimeManager.GetEventDescription("event:/EmptyEventToStoreAllParameters");
      musicInstanceDescription.getParameterDescriptionByName("Origin Ship", out originShipParameterDesc);
      originShipParameterID = originShipParameterDesc.id;
      //0 means origin is at this ship. 1 means origin is at the enemy ship. All ship sound events use this parameter, but only Weapon and Ing Release (under Weapons) events actually change their sound based on it.
      //Also used by the Music event to turn off low pass effect if origin is this ship
      musicInstanceDescription.getParameterDescriptionByName("Music Track", out musicTrackParameterDesc);
      musicTrackParameterID = musicTrackParameterDesc.id;
      musicInstanceDescription.getParameterDescriptionByName("Health", out shipHealthParameterDesc);
      shipHealthParameterID = shipHealthParameterDesc.id;
      musicInstanceDescription.getParameterDescriptionByName("End Track", out endTrackParameterDesc);
      endTrackParameterID = endTrackParameterDesc.id;
   }
   #endregion

   //MIXER CONTROL
   #region
   public float musicVolume  //OptionsMenuController calls this to set musicVolume to value user selects
   {
      get
      {
         return _musicVolume;
      }
      set
      {
         _musicVolume = value;
         musicBus.setVolume(_musicVolume);
         // Writing the override back keeps OnValidate from restoring an older inspector value.
         musicVolumeOverride = _musicVolume;
         musicOverlaysVolume = value;  //Sets all music together
      }
   }

   public float musicOverlaysVolume
   {
      get
      {
         return _musicOverlaysVolume;
      }
      set
      {
         _musicOverlaysVolume = value;
         musicOverlaysBus.setVolume(_musicOverlaysVolume);
         musicOverlaysVolumeOverride = _musicOverlaysVolume;
      }
   }

   public float sfxVolume
   {
      get
      {
         return _sfxVolume;
      }
      set
      {
         _sfxVolume = value;
         sfxBus.setVolume(_sfxVolume);
         sfxVolumeOverride = _sfxVolume;
      }
   }
   #endregion

   //SOUND PLAYING METHODS
   #region


   public EventInstance AssignLoopInstance(Transform transformToAttach, string soundLoopEvent, EventInstance instance, Ship.Type originShipType = Ship.Type.none, bool playOnAssign = false)   //Does NOT stop sound
   {
      // An empty event path skips everything and returns the passed instance unchanged. Otherwise
      // a new instance replaces it, and the passed one is neither stopped nor released, so a loop
      // still playing in it keeps playing.
      if (soundLoopEvent != "")
      {
         EventDescription eventDescription = new EventDescription();
         RuntimeManager.StudioSystem.getEvent(soundLoopEvent, out eventDescription);
         if (!eventDescription.isValid())
         {
            Debug.LogError("Couldn't find sound event: " + soundLoopEvent);
            instance = RuntimeManager.CreateInstance(noSoundFoundSoundLoop);  //Play music as error sound instead
         }
         else
         {
            instance = RuntimeManager.CreateInstance(soundLoopEvent);
         }
        
         if (originShipType != Ship.Type.none)   //Not all events have an origin direction parameter
         {
            float originValue = 0;    //Player
            // Any type other than none and enemyShip counts as the player and keeps 0.
            if (originShipType == Ship.Type.enemyShip)
            {
               originValue = 1;       //Enemy
            }
            instance.setParameterByID(originShipParameterID, originValue);
         }

         RuntimeManager.AttachInstanceToGameObject(instance, transformToAttach, rb);
         
         // Without playOnAssign the instance is only prepared, and PlayLoop starts it later.
         if (playOnAssign)
         {
            instance.start();
         }
      }
      return instance;
   }

   public void PlayOneShot(string sound, Transform origin, Ship.Type originShipType = Ship.Type.none)
   {
      // Empty paths are ignored, and unknown paths log an error and return before any instance is
      // created.
      if (sound != "")
      {
         EventDescription eventDescription = new EventDescription();
         RuntimeManager.StudioSystem.getEvent(sound, out eventDescription);
         if (!eventDescription.isValid())
         {
            Debug.LogError("Couldn't find sound event: " + sound);
            return;
         }

         EventInstance instance = RuntimeManager.CreateInstance(sound);
         
         instance.getDescription(out eventDescription);
         bool isOneShot = false;
         eventDescription.isOneshot(out isOneShot);   //Determines whether it is a one shot or a looping sound
         // A looping event is only warned about and is still started. Because it is released at
         // once, the caller holds no handle to stop it.
         if (!isOneShot)
         {
            Debug.LogWarning("Trying to play looped sound as one shot: " + sound);
         }

         if (originShipType != Ship.Type.none)
         {
            float originValue = 0;  //Player
            if (originShipType == Ship.Type.enemyShip)
            {
               originValue = 1;     //Enemy
            }
            instance.setParameterByID(originShipParameterID, originValue);
         }

         RuntimeManager.AttachInstanceToGameObject(instance, origin, rb);
         
         instance.start();
         // Releasing right after start lets FMOD free the instance by itself once playback ends,
         // so no cleanup is needed here.
         instance.release();
      }
   }

   /// <summary>
   /// Starts an instance already made, for example by AssignLoopInstance; description is used only
   /// in log messages.
   /// </summary>
   public void PlayLoop(EventInstance instance, string description)
   {
      EventDescription eventDescription = new EventDescription();
      instance.getDescription(out eventDescription);
      // The error return is taken only for a valid instance whose description cannot be read; in
      // every other case the code goes on to start the instance.
      if (instance.isValid() && !eventDescription.isValid())
      {
         Debug.LogError("Couldn't find sound event: " + description);
         return;
      }

      bool isOneShot = false;
      eventDescription.isOneshot(out isOneShot);   //Determines whether it is a one shot or a looping sound
      // A one-shot event only produces a warning and is still started.
      if (isOneShot)
      {
         Debug.LogWarning("Trying to play one shot sound as a loop: " + description);
      }

      instance.start();
   }
   public void StopLoop(EventInstance instance, bool releaseOnStop = false)
   {
      // ALLOWFADEOUT lets the event's own fade or release finish instead of cutting the sound off.
      instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

      // Without release the instance stays usable and can be started again with PlayLoop.
      if (releaseOnStop)
      {
         instance.release();
      }
   }
   #endregion

   //OTHER METHODS
   #region
   void OnValidate()
   {
      //Allows adjustment of mixer settings debug overrides in inspector WHILE playing (normally, OnValidate is only called if a member variable is changed in inspector)
      musicVolume = musicVolumeOverride;
      // The musicVolume setter above has already copied the music value to overlays. This line
      // then replaces it with the overlays override, so the two can differ when set in the
      // inspector.
      musicOverlaysVolume = musicOverlaysVolumeOverride;
      sfxVolume = sfxVolumeOverride;
   }

   void OnDisable()
   {
      ToggleListeningToMissionController(false);  //Prevent error if switching in Unity editor
   }
   #endregion
}
