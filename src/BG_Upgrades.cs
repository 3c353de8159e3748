/*
 * Wraps another BGDatabase meta as a typed entity class. Its rows carry a name, a nameKey string,
 * and a pair of float values, an effect and a variance, for each of five tiers from common to
 * legendary. MetaDefault and the field getters resolve their objects from BGRepo.I by fixed ids on
 * first use. They resolve them again whenever the cached copy is null or IsDeleted, and every
 * field lookup first passes through MetaDefault. Instance properties index the shared field
 * objects by the entity's Index. The static helpers delegate queries, lookups and creation to
 * MetaDefault, passing FindEntities results through one static buffer and casting BGEntity back to
 * this class.
 */
using System;
using System.Collections.Generic;
using BansheeGz.BGDatabase;

public class BG_Upgrades:BGEntity 
  { 
    #region public static properties    
     public static BGMetaRow MetaDefault
     { get 
          {
             // A null or deleted cache triggers a fresh lookup by the same id, so code holding
             // MetaDefault after the meta is removed gets the repository's current answer instead
             // of the stale object.
             if(_metaDefault == null || _metaDefault.IsDeleted)
                _metaDefault = BGRepo.I.GetMeta<BGMetaRow> (new BGId(4738233005517201204,276500535465801609));
             return _metaDefault;
          }
       }
       
      public static BGRepoEvents Events 
      {
        // Read from BGRepo.I on every access rather than cached.
        get { return BGRepo.I.Events; }
      }
      
      /// <summary> Faster, than MetaDefault.Count 
      /// Returns quantity of entities WITHOUT filtering and sorting  (so, other than MetaDefault.Count this property always returns number of entities without regard of any query meta properties). 
      /// Original meta name: Upgrades . 
      /// Original string id: 4738233005517201204:276500535465801609
      /// </summary>
      public static int CountEntities 
      { 
        get {return MetaDefault.CountEntities;}
      }
           
    #endregion 
    #region public static static properties    
    /// <summary>
     /// Original BGField field name: name, id:4904067147662895454:3571473910743676324
    /// </summary>
    public static BGFieldEntityName _name 
    {
      get { 
           // Resolved through MetaDefault, so if the meta was refreshed this field is looked up in
           // the new meta once its own cache is null or deleted.
           if(_ufle12jhs77_name == null || _ufle12jhs77_name.IsDeleted) 
             _ufle12jhs77_name = (BGFieldEntityName)MetaDefault.GetField(new BGId(4904067147662895454ul, 3571473910743676324ul),true);
           return _ufle12jhs77_name; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: nameKey, id:4736869257927604872:6824178080803185793
    /// </summary>
    public static BGFieldString _nameKey 
    {
      get { 
           // nameKey is a plain string field, stored per row like every other field here; the cast
           // throws InvalidCastException if the field under this id is not a BGFieldString.
           if(_ufle12jhs77_nameKey == null || _ufle12jhs77_nameKey.IsDeleted) 
             _ufle12jhs77_nameKey = (BGFieldString)MetaDefault.GetField(new BGId(4736869257927604872ul, 6824178080803185793ul),true);
           return _ufle12jhs77_nameKey; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: commonEffect, id:5339657069276184017:4343863244548467365
    /// </summary>
    public static BGFieldFloat _commonEffect 
    {
      get { 
           // The ten float getters from here on share one pattern: a BGFieldFloat cache, refilled
           // by id when null or deleted, and an explicit cast that throws InvalidCastException on
           // a field of another type.
           if(_ufle12jhs77_commonEffect == null || _ufle12jhs77_commonEffect.IsDeleted) 
             _ufle12jhs77_commonEffect = (BGFieldFloat)MetaDefault.GetField(new BGId(5339657069276184017ul, 4343863244548467365ul),true);
           return _ufle12jhs77_commonEffect; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: uncommonEffect, id:5003509732729021612:11600162452752011937
    /// </summary>
    public static BGFieldFloat _uncommonEffect 
    {
      get { 
           if(_ufle12jhs77_uncommonEffect == null || _ufle12jhs77_uncommonEffect.IsDeleted) 
             _ufle12jhs77_uncommonEffect = (BGFieldFloat)MetaDefault.GetField(new BGId(5003509732729021612ul, 11600162452752011937ul),true);
           return _ufle12jhs77_uncommonEffect; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: rareEffect, id:5488968552678309513:16662297915229628591
    /// </summary>
    public static BGFieldFloat _rareEffect 
    {
      get { 
           if(_ufle12jhs77_rareEffect == null || _ufle12jhs77_rareEffect.IsDeleted) 
             _ufle12jhs77_rareEffect = (BGFieldFloat)MetaDefault.GetField(new BGId(5488968552678309513ul, 16662297915229628591ul),true);
           return _ufle12jhs77_rareEffect; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: epicEffect, id:4616234023660214692:10587652168975298492
    /// </summary>
    public static BGFieldFloat _epicEffect 
    {
      get { 
           if(_ufle12jhs77_epicEffect == null || _ufle12jhs77_epicEffect.IsDeleted) 
             _ufle12jhs77_epicEffect = (BGFieldFloat)MetaDefault.GetField(new BGId(4616234023660214692ul, 10587652168975298492ul),true);
           return _ufle12jhs77_epicEffect; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: legendaryEffect, id:5674974094834156331:13646326589998983100
    /// </summary>
    public static BGFieldFloat _legendaryEffect 
    {
      get { 
           if(_ufle12jhs77_legendaryEffect == null || _ufle12jhs77_legendaryEffect.IsDeleted) 
             _ufle12jhs77_legendaryEffect = (BGFieldFloat)MetaDefault.GetField(new BGId(5674974094834156331ul, 13646326589998983100ul),true);
           return _ufle12jhs77_legendaryEffect; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: commonVariance, id:5142778554142174659:10474663814460519553
    /// </summary>
    public static BGFieldFloat _commonVariance 
    {
      get { 
           // Variance fields mirror the effect fields tier by tier. Each tier has its own cache
           // and getter, so adding a tier means adding both members to each group plus matching
           // instance properties.
           if(_ufle12jhs77_commonVariance == null || _ufle12jhs77_commonVariance.IsDeleted) 
             _ufle12jhs77_commonVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5142778554142174659ul, 10474663814460519553ul),true);
           return _ufle12jhs77_commonVariance; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: uncommonVariance, id:5154878075280363412:1055546433624783761
    /// </summary>
    public static BGFieldFloat _uncommonVariance 
    {
      get { 
           if(_ufle12jhs77_uncommonVariance == null || _ufle12jhs77_uncommonVariance.IsDeleted) 
             _ufle12jhs77_uncommonVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5154878075280363412ul, 1055546433624783761ul),true);
           return _ufle12jhs77_uncommonVariance; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: rareVariance, id:5601084161107908439:5377489597497570457
    /// </summary>
    public static BGFieldFloat _rareVariance 
    {
      get { 
           if(_ufle12jhs77_rareVariance == null || _ufle12jhs77_rareVariance.IsDeleted) 
             _ufle12jhs77_rareVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5601084161107908439ul, 5377489597497570457ul),true);
           return _ufle12jhs77_rareVariance; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: epicVariance, id:5388518949733414761:13521140195868305543
    /// </summary>
    public static BGFieldFloat _epicVariance 
    {
      get { 
           if(_ufle12jhs77_epicVariance == null || _ufle12jhs77_epicVariance.IsDeleted) 
             _ufle12jhs77_epicVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5388518949733414761ul, 13521140195868305543ul),true);
           return _ufle12jhs77_epicVariance; 
      }
    }  
    
    /// <summary>
     /// Original BGField field name: legendaryVariance, id:5280598903582276666:2953528331583282304
    /// </summary>
    public static BGFieldFloat _legendaryVariance 
    {
      get { 
           if(_ufle12jhs77_legendaryVariance == null || _ufle12jhs77_legendaryVariance.IsDeleted) 
             _ufle12jhs77_legendaryVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5280598903582276666ul, 2953528331583282304ul),true);
           return _ufle12jhs77_legendaryVariance; 
      }
    }  
        
    #endregion
    
    #region public properties
    
    /// <summary>
    /// Every instance property reads or writes the matching static field at this entity's Index;
    /// nothing is stored on the object itself.
    /// </summary>
    public string name 
    {
      get {return _name[Index];}
      set {_name[Index] = value;}
    }
    
    public string nameKey 
    {
      get {return _nameKey[Index];}
      set {_nameKey[Index] = value;}
    }
    
    /// <summary>
    /// Writing commonEffect = 1.5f stores 1.5 in the common-effect field at this row's Index.
    /// Reading it back returns whatever that field holds for the row.
    /// </summary>
    public float commonEffect 
    {
      get {return _commonEffect[Index];}
      set {_commonEffect[Index] = value;}
    }
    
    public float uncommonEffect 
    {
      get {return _uncommonEffect[Index];}
      set {_uncommonEffect[Index] = value;}
    }
    
    public float rareEffect 
    {
      get {return _rareEffect[Index];}
      set {_rareEffect[Index] = value;}
    }
    
    public float epicEffect 
    {
      get {return _epicEffect[Index];}
      set {_epicEffect[Index] = value;}
    }
    
    public float legendaryEffect 
    {
      get {return _legendaryEffect[Index];}
      set {_legendaryEffect[Index] = value;}
    }
    
    /// <summary>
    /// Same indexing as the effect properties; the variance for a tier and the effect for that tier
    /// live in separate fields, so each must be set on its own.
    /// </summary>
    public float commonVariance 
    {
      get {return _commonVariance[Index];}
      set {_commonVariance[Index] = value;}
    }
    
    public float uncommonVariance 
    {
      get {return _uncommonVariance[Index];}
      set {_uncommonVariance[Index] = value;}
    }
    
    public float rareVariance 
    {
      get {return _rareVariance[Index];}
      set {_rareVariance[Index] = value;}
    }
    
    public float epicVariance 
    {
      get {return _epicVariance[Index];}
      set {_epicVariance[Index] = value;}
    }
    
    public float legendaryVariance 
    {
      get {return _legendaryVariance[Index];}
      set {_legendaryVariance[Index] = value;}
    }
    
    #endregion    

    #region helper methods 
    
    /// <summary>
    /// A null filter makes the wrapper accept every entity, so the call then yields the first
    /// entity the meta reports. The as cast gives null for a null result or an entity of another
    /// class.
    /// </summary>
    public static BG_Upgrades FindEntity(Predicate<BG_Upgrades> filter)
    {
      return MetaDefault.FindEntity(delegate(BGEntity entity) {return filter==null || filter((BG_Upgrades) entity);}) as BG_Upgrades;
    }
    
    /// <summary>
    /// Appends matches to the caller's list without clearing it. An empty list given in with 4
    /// matching rows comes back holding those 4, while a null result gets a new list.
    /// </summary>
    public static List<BG_Upgrades> FindEntities(Predicate<BG_Upgrades> filter, List<BG_Upgrades> result = null, Comparison<BG_Upgrades> sort=null)
    {
      result = result ?? new List<BG_Upgrades>();
      // Cleared before use because this static buffer is shared by every call on this class.
      _find_Entities_Result.Clear();
      // A null filter or sort goes to the meta as null. Otherwise each callback casts the BGEntity
      // arguments to BG_Upgrades before calling the caller's delegate, which runs in the meta's
      // order after sorting.
      MetaDefault.FindEntities(filter == null ? null : e=> filter((BG_Upgrades)e), _find_Entities_Result, sort == null ? null : (e1,e2)=> sort((BG_Upgrades)e1, (BG_Upgrades)e2) );
      // When the meta finds nothing, the copy and the second Clear are skipped and result is
      // returned as it came in, or as the new empty list.
      if(_find_Entities_Result.Count != 0) 
          {
              for(int i = 0; i < _find_Entities_Result.Count; i++) 
                 result.Add((BG_Upgrades)_find_Entities_Result[i]);
             // Emptying the buffer after copying keeps it from holding entity references between
             // calls.
             _find_Entities_Result.Clear();  
          }          
      return result;   
    }
    
    public static void ForEachEntity(Action<BG_Upgrades> action, Predicate<BG_Upgrades> filter = null, Comparison<BG_Upgrades> sort=null)
    {
      // There is no null check on action, so a null action throws NullReferenceException when the
      // meta invokes it for the first entity.
      MetaDefault.ForEachEntity(entity=> action((BG_Upgrades) entity), filter == null? null : (entity)=>filter((BG_Upgrades) entity), sort == null ? null : (e1,e2)=> sort((BG_Upgrades)e1, (BG_Upgrades)e2) );
    }
    
    public static BG_Upgrades GetEntity(BGId entityId)
    {
      // Direct cast: null passes through, but an entity of another class throws
      // InvalidCastException.
      return (BG_Upgrades)MetaDefault.GetEntity(entityId);
    }
    
    public static BG_Upgrades GetEntity(int index)
    {
      // Position-based lookup through the meta's indexer, with the same direct cast as the id
      // lookup.
      return (BG_Upgrades)MetaDefault[index];
    }
    
    public static BG_Upgrades GetEntity(string entityName)
    {
      // Lookup by the entity's name, the value also exposed by the name property, followed by a
      // direct cast.
      return (BG_Upgrades)MetaDefault.GetEntity(entityName);
    }
    
    public static BG_Upgrades NewEntity()
    {
      // The constructors are private, so new rows are made through the meta and cast back to this
      // class.
      return (BG_Upgrades)MetaDefault.NewEntity();
    }
    
     /// <summary>
     /// Scratch list that FindEntities hands to the meta and then drains into the caller's list.
     /// </summary>
     static readonly List<BGEntity>   _find_Entities_Result = new List<BGEntity>();
    
    #endregion  
    /// <summary>
    /// For internal use. Factories registry.
    /// </summary>
    public class Factory : BGEntity.EntityFactory
    {
      /// <summary>
      /// Each overload builds an instance bound to the meta it receives, with or without a given
      /// id.
      /// </summary>
      public BGEntity NewEntity(BGMetaEntity meta){return new BG_Upgrades (meta);}
      public BGEntity NewEntity(BGMetaEntity meta, BGId id){return new BG_Upgrades (meta, id);}
    }
    #region Private fileds & properties
    /// <summary>
    /// One instance of each of the three nested factory classes is created during this class's
    /// static initialization.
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
    static BGFieldString _ufle12jhs77_nameKey;
    /// <summary>
    /// Each cache below is filled by its public getter and stays null until that getter first runs.
    /// </summary>
    static BGFieldFloat _ufle12jhs77_commonEffect;
    static BGFieldFloat _ufle12jhs77_uncommonEffect;
    static BGFieldFloat _ufle12jhs77_rareEffect;
    static BGFieldFloat _ufle12jhs77_epicEffect;
    static BGFieldFloat _ufle12jhs77_legendaryEffect;
    static BGFieldFloat _ufle12jhs77_commonVariance;
    static BGFieldFloat _ufle12jhs77_uncommonVariance;
    static BGFieldFloat _ufle12jhs77_rareVariance;
    static BGFieldFloat _ufle12jhs77_epicVariance;
    static BGFieldFloat _ufle12jhs77_legendaryVariance;
    #endregion    
    #region constructors
    /// <summary>
    /// The overloads without a meta bind to MetaDefault, which resolves the meta if it is not
    /// cached yet.
    /// </summary>
    private BG_Upgrades():base (MetaDefault){}
    private BG_Upgrades(BGId id):base (MetaDefault, id){}
    /// <summary>
    /// These overloads are the ones Factory calls, letting an instance belong to whichever meta is
    /// passed in.
    /// </summary>
    private BG_Upgrades(BGMetaEntity meta):base (meta){}
    private BG_Upgrades(BGMetaEntity meta, BGId id):base (meta, id){}
    #endregion

}
