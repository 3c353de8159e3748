/*
 * Wraps one table (meta) of a BGDatabase repository as a typed entity class whose rows hold a name
 * and one string per language. Static getters look up the meta and each field in the shared
 * repository BGRepo.I by a fixed id and cache them in static fields. They fetch again whenever the
 * cached object is null or reports IsDeleted. Each instance property reads or writes its field at
 * the entity's Index, so the object itself stores no values. Static helpers forward searches,
 * lookups and creation to MetaDefault and cast the BGEntity results back to this class, and the
 * nested Factory constructs instances for a given meta.
 */
using System;
using System.Collections.Generic;
using BansheeGz.BGDatabase;

public class BG_LocalizedText:BGEntity 
  { 
    #region public static properties    
     public static BGMetaRow MetaDefault
     { get 
          {
             // The IsDeleted check keeps a removed meta from being handed out again: after
             // deletion the next access looks the meta up anew by the same id instead of returning
             // the stale cached object.
             if(_metaDefault == null || _metaDefault.IsDeleted)
                _metaDefault = BGRepo.I.GetMeta<BGMetaRow> (new BGId(5266639682286068004,17884295433307116457));
             return _metaDefault;
          }
       }
       
      /// <summary>
      /// Not cached: every access reads the events object of the current BGRepo.I.
      /// </summary>
      public static BGRepoEvents Events 
      {
        get { return BGRepo.I.Events; }
      }
      
      /// <summary> Faster, than MetaDefault.Count 
      /// Returns quantity of entities WITHOUT filtering and sorting  (so, other than MetaDefault.Count this property always returns number of entities without regard of any query meta properties). 
      /// Original meta name: LocalizedText . 
      /// Original string id: 5266639682286068004:17884295433307116457
      /// </summary>
      public static int CountEntities 
      { 
        get {return MetaDefault.CountEntities;}
      }
           
    #endregion 
    #region public static static properties    
    /// <summary>
     /// Original BGField field name: name, id:4706967831619753279:4835827733098969742
    /// </summary>
    public static BGFieldEntityName _name 
    {
      get { 
           // Same lazy lookup as MetaDefault, and it goes through MetaDefault, so a refreshed meta
           // leads to a refreshed field once this cache is null or deleted. The explicit cast
           // throws InvalidCastException if the field stored under this id is not a
           // BGFieldEntityName.
           if(_ufle12jhs77_name == null || _ufle12jhs77_name.IsDeleted) 
             _ufle12jhs77_name = (BGFieldEntityName)MetaDefault.GetField(new BGId(4706967831619753279ul, 4835827733098969742ul),true);
           return _ufle12jhs77_name; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: English, id:4875192641960660458:17857803588710450335
    /// </summary>
    public static BGFieldString _English 
    {
      get { 
           // Each language field below follows the same pattern. Adding a language needs three
           // parts: a cached static field, a getter with that field's id, and an instance property
           // that indexes it.
           if(_ufle12jhs77_English == null || _ufle12jhs77_English.IsDeleted) 
             _ufle12jhs77_English = (BGFieldString)MetaDefault.GetField(new BGId(4875192641960660458ul, 17857803588710450335ul),true);
           return _ufle12jhs77_English; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: German, id:5222689146411793134:5468508936663936698
    /// </summary>
    public static BGFieldString _German 
    {
      get { 
           if(_ufle12jhs77_German == null || _ufle12jhs77_German.IsDeleted) 
             _ufle12jhs77_German = (BGFieldString)MetaDefault.GetField(new BGId(5222689146411793134ul, 5468508936663936698ul),true);
           return _ufle12jhs77_German; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: Spanish, id:5168749889409898887:11759210102293323405
    /// </summary>
    public static BGFieldString _Spanish 
    {
      get { 
           if(_ufle12jhs77_Spanish == null || _ufle12jhs77_Spanish.IsDeleted) 
             _ufle12jhs77_Spanish = (BGFieldString)MetaDefault.GetField(new BGId(5168749889409898887ul, 11759210102293323405ul),true);
           return _ufle12jhs77_Spanish; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: Chinese, id:5357963868347798324:1551513949513814686
    /// </summary>
    public static BGFieldString _Chinese 
    {
      get { 
           if(_ufle12jhs77_Chinese == null || _ufle12jhs77_Chinese.IsDeleted) 
             _ufle12jhs77_Chinese = (BGFieldString)MetaDefault.GetField(new BGId(5357963868347798324ul, 1551513949513814686ul),true);
           return _ufle12jhs77_Chinese; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: Russian, id:5691094237551662468:10760146860307360645
    /// </summary>
    public static BGFieldString _Russian 
    {
      get { 
           if(_ufle12jhs77_Russian == null || _ufle12jhs77_Russian.IsDeleted) 
             _ufle12jhs77_Russian = (BGFieldString)MetaDefault.GetField(new BGId(5691094237551662468ul, 10760146860307360645ul),true);
           return _ufle12jhs77_Russian; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: Norwegian, id:4938442981004981569:6193583167423581591
    /// </summary>
    public static BGFieldString _Norwegian 
    {
      get { 
           if(_ufle12jhs77_Norwegian == null || _ufle12jhs77_Norwegian.IsDeleted) 
             _ufle12jhs77_Norwegian = (BGFieldString)MetaDefault.GetField(new BGId(4938442981004981569ul, 6193583167423581591ul),true);
           return _ufle12jhs77_Norwegian; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: Portugese, id:4653414020964264673:14776078553943423902
    /// </summary>
    public static BGFieldString _Portugese 
    {
      get { 
           if(_ufle12jhs77_Portugese == null || _ufle12jhs77_Portugese.IsDeleted) 
             _ufle12jhs77_Portugese = (BGFieldString)MetaDefault.GetField(new BGId(4653414020964264673ul, 14776078553943423902ul),true);
           return _ufle12jhs77_Portugese; 
      }
    }  
        
    #endregion
    
    #region public properties
    
    /// <summary>
    /// Instance properties keep no data of their own. Each one reads or writes the value held by
    /// the matching static field at this entity's Index.
    /// </summary>
    public string name 
    {
      get {return _name[Index];}
      set {_name[Index] = value;}
    }
    
    public string English 
    {
      get {return _English[Index];}
      set {_English[Index] = value;}
    }
    
    public string German 
    {
      get {return _German[Index];}
      set {_German[Index] = value;}
    }
    
    public string Spanish 
    {
      get {return _Spanish[Index];}
      set {_Spanish[Index] = value;}
    }
    
    public string Chinese 
    {
      get {return _Chinese[Index];}
      set {_Chinese[Index] = value;}
    }
    
    public string Russian 
    {
      get {return _Russian[Index];}
      set {_Russian[Index] = value;}
    }
    
    public string Norwegian 
    {
      get {return _Norwegian[Index];}
      set {_Norwegian[Index] = value;}
    }
    
    public string Portugese 
    {
      get {return _Portugese[Index];}
      set {_Portugese[Index] = value;}
    }
    
    #endregion    

    #region helper methods 
    
    /// <summary>
    /// The wrapper accepts every entity when filter is null, so the result is then whatever first
    /// entity the meta reports. The as cast turns a null result, or an entity of another class,
    /// into null instead of throwing.
    /// </summary>
    public static BG_LocalizedText FindEntity(Predicate<BG_LocalizedText> filter)
    {
      return MetaDefault.FindEntity(delegate(BGEntity entity) {return filter==null || filter((BG_LocalizedText) entity);}) as BG_LocalizedText;
    }
    
    /// <summary>
    /// Matches are appended to result, which is never cleared. A list passed in with 2 entries that
    /// meets 3 matches comes back as the same list with 5 entries. A null result gets a new list.
    /// </summary>
    public static List<BG_LocalizedText> FindEntities(Predicate<BG_LocalizedText> filter, List<BG_LocalizedText> result = null, Comparison<BG_LocalizedText> sort=null)
    {
      result = result ?? new List<BG_LocalizedText>();
      // The buffer is one static list shared by every call on this class, so it is emptied before
      // the meta fills it.
      _find_Entities_Result.Clear();
      // A null filter or sort is passed on as null rather than wrapped, so the meta's own handling
      // of null applies. Otherwise each callback casts the BGEntity back to this class before
      // calling the caller's delegate.
      MetaDefault.FindEntities(filter == null ? null : e=> filter((BG_LocalizedText)e), _find_Entities_Result, sort == null ? null : (e1,e2)=> sort((BG_LocalizedText)e1, (BG_LocalizedText)e2) );
      if(_find_Entities_Result.Count != 0) 
          {
              for(int i = 0; i < _find_Entities_Result.Count; i++) 
                 result.Add((BG_LocalizedText)_find_Entities_Result[i]);
             // Emptying the buffer after the copy keeps it from holding entity references between
             // calls.
             _find_Entities_Result.Clear();  
          }          
      return result;   
    }
    
    public static void ForEachEntity(Action<BG_LocalizedText> action, Predicate<BG_LocalizedText> filter = null, Comparison<BG_LocalizedText> sort=null)
    {
      // action is wrapped without a null check, so a null action throws NullReferenceException as
      // soon as the meta invokes it for the first entity.
      MetaDefault.ForEachEntity(entity=> action((BG_LocalizedText) entity), filter == null? null : (entity)=>filter((BG_LocalizedText) entity), sort == null ? null : (e1,e2)=> sort((BG_LocalizedText)e1, (BG_LocalizedText)e2) );
    }
    
    public static BG_LocalizedText GetEntity(BGId entityId)
    {
      // Direct cast: a null result passes through as null, while an entity of another class throws
      // InvalidCastException.
      return (BG_LocalizedText)MetaDefault.GetEntity(entityId);
    }
    
    public static BG_LocalizedText GetEntity(int index)
    {
      return (BG_LocalizedText)MetaDefault[index];
    }
    
    public static BG_LocalizedText GetEntity(string entityName)
    {
      return (BG_LocalizedText)MetaDefault.GetEntity(entityName);
    }
    
    /// <summary>
    /// The constructors are private, so creation goes through MetaDefault.NewEntity and the result
    /// is cast to this class.
    /// </summary>
    public static BG_LocalizedText NewEntity()
    {
      return (BG_LocalizedText)MetaDefault.NewEntity();
    }
    
     static readonly List<BGEntity>   _find_Entities_Result = new List<BGEntity>();
    
    #endregion  
    /// <summary>
    /// For internal use. Factories registry.
    /// </summary>
    public class Factory : BGEntity.EntityFactory
    {
      /// <summary>
      /// The meta passed in goes straight to the constructor, so an instance built here belongs to
      /// that meta, not necessarily to MetaDefault.
      /// </summary>
      public BGEntity NewEntity(BGMetaEntity meta){return new BG_LocalizedText (meta);}
      public BGEntity NewEntity(BGMetaEntity meta, BGId id){return new BG_LocalizedText (meta, id);}
    }
    #region Private fileds & properties
    /// <summary>
    /// One instance of each of the three nested factory classes is created when this class's static
    /// fields are initialized.
    /// </summary>
    static readonly BG_Interactables.Factory _factory0_PFS = new BG_Interactables.Factory();    
    static readonly BG_Upgrades.Factory _factory1_PFS = new BG_Upgrades.Factory();    
    static readonly BG_LocalizedText.Factory _factory2_PFS = new BG_LocalizedText.Factory();  

    
    /// <summary>
    /// Backing cache for MetaDefault; it stays null until the first access.
    /// </summary>
    static BGMetaRow _metaDefault;
    
    //static field values cannot be initialized here due to the C# `feature` which doesn't allow to initialize _ufle12jhs77_aFactory inline without static constructor in generated code. 
    // so we will init manually on demand
    static BGFieldEntityName _ufle12jhs77_name;
    static BGFieldString _ufle12jhs77_English;
    static BGFieldString _ufle12jhs77_German;
    static BGFieldString _ufle12jhs77_Spanish;
    static BGFieldString _ufle12jhs77_Chinese;
    static BGFieldString _ufle12jhs77_Russian;
    static BGFieldString _ufle12jhs77_Norwegian;
    static BGFieldString _ufle12jhs77_Portugese;
    #endregion    
    #region constructors
    /// <summary>
    /// The two constructors without a meta bind to MetaDefault, which triggers the repository
    /// lookup if the meta is not cached yet.
    /// </summary>
    private BG_LocalizedText():base (MetaDefault){}
    private BG_LocalizedText(BGId id):base (MetaDefault, id){}
    private BG_LocalizedText(BGMetaEntity meta):base (meta){}
    private BG_LocalizedText(BGMetaEntity meta, BGId id):base (meta, id){}
    #endregion

}
