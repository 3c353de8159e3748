/*
 * Gives typed access to one table of a BGDatabase repository. Each row holds tiered stats: health
 * and capacity as ints, and damage, cooldown and armor as floats, each with a base value and a
 * variance for the common, uncommon, rare, epic and legendary tiers, plus a name, two string keys
 * and three more floats. Each instance is one row, and its properties read and write a column by
 * passing the row's Index to a static column accessor. Those accessors, like MetaDefault, find
 * their object in the repository by a fixed BGId on first use and cache it. They fetch it again
 * once the cached object reports IsDeleted. The static helpers forward lookups, iteration,
 * searches and row creation to MetaDefault and cast each BGEntity back to BG_Interactables. Every
 * constructor is private, so rows come from the table or from the nested Factory.
 */
using BansheeGz.BGDatabase;
using System;

/// <summary>
/// Derives from BGEntity, which supplies the Index every row property below passes to its column
/// accessor; the same class serves as both the row type and the home of the static table helpers.
/// </summary>
public class BG_Interactables : BGEntity {
	/// <summary>
	/// Cached table descriptor behind MetaDefault; it stays null until the first access and is
	/// replaced whenever the cached object reports IsDeleted.
	/// </summary>
	private static BGMetaRow _metaDefault;
	/// <summary>
	/// One private cache slot per column starts here; each is filled lazily by the matching
	/// underscore-named public static property in the Fields code region, and the row properties
	/// read only through those properties, never these slots.
	/// </summary>
	private static BGFieldEntityName _ufle12jhs77_name;
	private static BGFieldString _ufle12jhs77_nameKey;
	private static BGFieldString _ufle12jhs77_descKey;
	/// <summary>
	/// Integer health columns, one per rarity tier, from common up to legendary; every tier is a
	/// separate column with its own cache slot.
	/// </summary>
	private static BGFieldInt _ufle12jhs77_commonHealth;
	private static BGFieldInt _ufle12jhs77_uncommonHealth;
	private static BGFieldInt _ufle12jhs77_rareHealth;
	private static BGFieldInt _ufle12jhs77_epicHealth;
	private static BGFieldInt _ufle12jhs77_legendaryHealth;
	/// <summary>
	/// Health variance columns are also ints, one per tier, kept apart from the base health columns
	/// above.
	/// </summary>
	private static BGFieldInt _ufle12jhs77_commonHealthVariance;
	private static BGFieldInt _ufle12jhs77_uncommonHealthVariance;
	private static BGFieldInt _ufle12jhs77_rareHealthVariance;
	private static BGFieldInt _ufle12jhs77_epicHealthVariance;
	private static BGFieldInt _ufle12jhs77_legendaryHealthVariance;
	/// <summary>
	/// Base capacity columns: ints, one per tier, in the same tier order as health.
	/// </summary>
	private static BGFieldInt _ufle12jhs77_commonBaseCapacity;
	private static BGFieldInt _ufle12jhs77_uncommonBaseCapacity;
	private static BGFieldInt _ufle12jhs77_rareBaseCapacity;
	private static BGFieldInt _ufle12jhs77_epicBaseCapacity;
	private static BGFieldInt _ufle12jhs77_legendaryBaseCapacity;
	/// <summary>
	/// Capacity variance columns, ints per tier, matching the capacity columns above by tier name.
	/// </summary>
	private static BGFieldInt _ufle12jhs77_commonCapacityVariance;
	private static BGFieldInt _ufle12jhs77_uncommonCapacityVariance;
	private static BGFieldInt _ufle12jhs77_rareCapacityVariance;
	private static BGFieldInt _ufle12jhs77_epicCapacityVariance;
	private static BGFieldInt _ufle12jhs77_legendaryCapacityVariance;
	/// <summary>
	/// From here on the tiered columns are floats, starting with base damage for each tier.
	/// </summary>
	private static BGFieldFloat _ufle12jhs77_commonBaseDamage;
	private static BGFieldFloat _ufle12jhs77_uncommonBaseDamage;
	private static BGFieldFloat _ufle12jhs77_rareBaseDamage;
	private static BGFieldFloat _ufle12jhs77_epicBaseDamage;
	private static BGFieldFloat _ufle12jhs77_legendaryBaseDamage;
	/// <summary>
	/// Damage variance columns: floats, one per tier.
	/// </summary>
	private static BGFieldFloat _ufle12jhs77_commonDamageVariance;
	private static BGFieldFloat _ufle12jhs77_uncommonDamageVariance;
	private static BGFieldFloat _ufle12jhs77_rareDamageVariance;
	private static BGFieldFloat _ufle12jhs77_epicDamageVariance;
	private static BGFieldFloat _ufle12jhs77_legendaryDamageVariance;
	/// <summary>
	/// Base cooldown columns: floats, one per tier.
	/// </summary>
	private static BGFieldFloat _ufle12jhs77_commonBaseCooldown;
	private static BGFieldFloat _ufle12jhs77_uncommonBaseCooldown;
	private static BGFieldFloat _ufle12jhs77_rareBaseCooldown;
	private static BGFieldFloat _ufle12jhs77_epicBaseCooldown;
	private static BGFieldFloat _ufle12jhs77_legendaryBaseCooldown;
	/// <summary>
	/// Cooldown variance columns: floats, one per tier.
	/// </summary>
	private static BGFieldFloat _ufle12jhs77_commonCooldownVariance;
	private static BGFieldFloat _ufle12jhs77_uncommonCooldownVariance;
	private static BGFieldFloat _ufle12jhs77_rareCooldownVariance;
	private static BGFieldFloat _ufle12jhs77_epicCooldownVariance;
	private static BGFieldFloat _ufle12jhs77_legendaryCooldownVariance;
	/// <summary>
	/// These three float columns hold a single value per row rather than one per tier.
	/// </summary>
	private static BGFieldFloat _ufle12jhs77_overheatPerClip;
	private static BGFieldFloat _ufle12jhs77_chargeDuration;
	private static BGFieldFloat _ufle12jhs77_firingDuration;
	/// <summary>
	/// Base armor columns: floats, one per tier.
	/// </summary>
	private static BGFieldFloat _ufle12jhs77_commonBaseArmor;
	private static BGFieldFloat _ufle12jhs77_uncommonBaseArmor;
	private static BGFieldFloat _ufle12jhs77_rareBaseArmor;
	private static BGFieldFloat _ufle12jhs77_epicBaseArmor;
	private static BGFieldFloat _ufle12jhs77_legendaryBaseArmor;
	/// <summary>
	/// Armor variance columns close the list: floats, one per tier.
	/// </summary>
	private static BGFieldFloat _ufle12jhs77_commonArmorVariance;
	private static BGFieldFloat _ufle12jhs77_uncommonArmorVariance;
	private static BGFieldFloat _ufle12jhs77_rareArmorVariance;
	private static BGFieldFloat _ufle12jhs77_epicArmorVariance;
	private static BGFieldFloat _ufle12jhs77_legendaryArmorVariance;



	#region Meta 
	
	/// <summary>
	/// Looks up the table in the global repository BGRepo.I by its fixed two-part BGId. Because of
	/// the null-or-IsDeleted test, the first read fetches and caches, later reads reuse the cache,
	/// and any read after the cached table is deleted fetches again. The assignment inside the
	/// conditional both stores the new value and returns it.
	/// </summary>
	public static BGMetaRow MetaDefault =>_metaDefault == null || _metaDefault.IsDeleted? _metaDefault=BGRepo.I.GetMeta<BGMetaRow>(new BGId(5472098722375380601L, 8516113416383311546L)) : _metaDefault;
	
	#endregion
	#region Repo 
	
	/// <summary>
	/// Passes through the repository's event hub so callers can subscribe without naming BGRepo.I;
	/// it is read from BGRepo.I on every access and not cached here.
	/// </summary>
	public static BGRepoEvents Events =>BGRepo.I.Events;
	
	#endregion


	#region Redirects


	#region Meta 
	/// <summary>Shortcut for <see cref="MetaDefault"/>[index] </summary>
	public static BG_Interactables GetEntity(int index) {
		// The MetaDefault indexer yields a BGEntity. The explicit cast throws InvalidCastException
		// if that row is of another type, whereas FindEntity uses as and yields null instead.
		return (BG_Interactables)MetaDefault[index];
	}

	/// <summary>Shortcut for <see cref="MetaDefault"/>.GetEntity </summary>
	public static BG_Interactables GetEntity(BGId entityId) =>(BG_Interactables)MetaDefault.GetEntity(entityId);

	/// <summary>Shortcut for <see cref="MetaDefault"/>.GetEntity </summary>
	public static BG_Interactables GetEntity(string entityName) =>(BG_Interactables)MetaDefault.GetEntity(entityName);

 
	/// <summary>Shortcut for <see cref="MetaDefault"/>.forEachEntity </summary>
	public static void ForEachEntity(Action<BG_Interactables> action, Predicate<BG_Interactables> filter = null, Comparison<BG_Interactables> sort = null) {
		// Each non-null delegate is wrapped in a lambda that casts the BGEntity to
		// BG_Interactables before calling it. A null filter or sort is passed on as null rather
		// than wrapped, leaving the missing argument to MetaDefault.ForEachEntity. The action
		// itself is wrapped without a null check, so a null action fails when the first row is
		// visited.
		MetaDefault.ForEachEntity(entity => action((BG_Interactables)entity), filter == null ? (Predicate<BGEntity>)null : entity => filter((BG_Interactables)entity), sort == null ? (Comparison<BGEntity>)null : (e1,e2)=> sort((BG_Interactables)e1,(BG_Interactables)e2));
	}	
	

 
	/// <summary>Shortcut for <see cref="MetaDefault"/>.FindEntity </summary>
	public static BG_Interactables FindEntity(Predicate<BG_Interactables> filter) => MetaDefault.FindEntity(entity => filter == null || filter((BG_Interactables)entity)) as BG_Interactables;







	/// <summary>Shortcut for <see cref="MetaDefault"/>.FindEntities(filter, result). Fills up result (if null, new List is created).</summary>
	public static System.Collections.Generic.List<BG_Interactables> FindEntities(Predicate<BG_Interactables> filter, System.Collections.Generic.List<BG_Interactables> result = null, Comparison<BG_Interactables> sort = null) {
		// A list passed in by the caller is appended to, not cleared: a list already holding 2
		// rows, given a search that matches 3, comes back as the same list with 5 entries.
		if (result == null) result = new System.Collections.Generic.List<BG_Interactables>();

		// The shared static buffer is emptied first, so rows left behind by an earlier call that
		// threw before its own Clear cannot leak into this result.
		_find_Entities_Result.Clear();
		// MetaDefault.FindEntities fills the untyped buffer. Filter and sort get the same
		// cast-wrapping as in ForEachEntity, and a null filter or sort is passed through as null.
		MetaDefault.FindEntities(filter == null ? (Predicate<BGEntity>)null : (entity) => filter((BG_Interactables)entity),  _find_Entities_Result, sort==null?(Comparison<BGEntity>)null:(e1,e2)=>sort((BG_Interactables)e1,(BG_Interactables)e2));
		// Copying runs only when something matched; a search with no hits skips both the loop and
		// the second Clear and returns the result list unchanged.
		if (_find_Entities_Result.Count != 0) {
			// Rows are cast one at a time and added in the order the buffer holds them.
			for (int i = 0; i < _find_Entities_Result.Count; i++) result.Add((BG_Interactables)_find_Entities_Result[i]);
			// Clearing after the copy means the static buffer keeps no references to rows between
			// calls.
			_find_Entities_Result.Clear();
		}

		// Returns the caller's list when one was passed, or else the list created at the top, so
		// the result is never null, even with zero matches.
		return result;
	}
	
	 
	/// <summary>
	/// Scratch list reused by FindEntities so each search does not allocate its own BGEntity list.
	/// It is static, so every call on every thread shares this one instance.
	/// </summary>
	private static readonly System.Collections.Generic.List<BGEntity> _find_Entities_Result = new System.Collections.Generic.List<BGEntity>();


	/// <summary>Shortcut for <see cref="MetaDefault"/>.NewEntity() </summary>
	public static BG_Interactables NewEntity() {
		// The row is created through the table and then cast; no constructor of this class is
		// reachable from outside it.
		return (BG_Interactables)MetaDefault.NewEntity();
	}
	

	/// <summary>Shortcut for <see cref="MetaDefault"/>.CountEntities</summary>
	public static int CountEntities => MetaDefault.CountEntities;
	
	#endregion
		#endregion



 
	/**
	* Name
	*/
	public new string name {
		// The new modifier hides the inherited member called name, so which member a caller
		// reaches depends on the static type. A BG_Interactables reference reads this column,
		// while a BGEntity reference reaches the base member.
		get{
			return _name[Index];
		}
		set{
			// Writes store the value in the BGFieldEntityName column at this row's Index.
			_name[Index] = value;
		}
	}


	/**
	* NameKey
	*/
	public string nameKey {
		get{
			// Every column property below follows this pattern: the static accessor returns the
			// column object, and its indexer is read or written at Index. A row at Index 3 reads
			// nameKey from _nameKey[3].
			return _nameKey[Index];
		}
		set{
			_nameKey[Index] = value;
		}
	}


	/**
	* DescKey
	*/
	public string descKey {
		get{
			// descKey is a plain BGFieldString like nameKey; nothing here checks that the key
			// refers to anything.
			return _descKey[Index];
		}
		set{
			_descKey[Index] = value;
		}
	}


	/**
	* CommonHealth
	*/
	public int commonHealth {
		get{
			// Reading commonHealth and then legendaryHealth on the same row touches two separate
			// columns, each looked up and cached on its own first use.
			return _commonHealth[Index];
		}
		set{
			// Setters write straight into the column with no range check, so zero or negative
			// health is stored as given.
			_commonHealth[Index] = value;
		}
	}


	/**
	* UncommonHealth
	*/
	public int uncommonHealth {
		get{
			return _uncommonHealth[Index];
		}
		set{
			_uncommonHealth[Index] = value;
		}
	}


	/**
	* RareHealth
	*/
	public int rareHealth {
		get{
			return _rareHealth[Index];
		}
		set{
			_rareHealth[Index] = value;
		}
	}


	/**
	* EpicHealth
	*/
	public int epicHealth {
		get{
			return _epicHealth[Index];
		}
		set{
			_epicHealth[Index] = value;
		}
	}


	/**
	* LegendaryHealth
	*/
	public int legendaryHealth {
		get{
			return _legendaryHealth[Index];
		}
		set{
			_legendaryHealth[Index] = value;
		}
	}


	/**
	* CommonHealthVariance
	*/
	public int commonHealthVariance {
		get{
			// The health variance values are ints like their base health columns; this class only
			// stores and returns them and applies them to nothing.
			return _commonHealthVariance[Index];
		}
		set{
			_commonHealthVariance[Index] = value;
		}
	}


	/**
	* UncommonHealthVariance
	*/
	public int uncommonHealthVariance {
		get{
			return _uncommonHealthVariance[Index];
		}
		set{
			_uncommonHealthVariance[Index] = value;
		}
	}


	/**
	* RareHealthVariance
	*/
	public int rareHealthVariance {
		get{
			return _rareHealthVariance[Index];
		}
		set{
			_rareHealthVariance[Index] = value;
		}
	}


	/**
	* EpicHealthVariance
	*/
	public int epicHealthVariance {
		get{
			return _epicHealthVariance[Index];
		}
		set{
			_epicHealthVariance[Index] = value;
		}
	}


	/**
	* LegendaryHealthVariance
	*/
	public int legendaryHealthVariance {
		get{
			return _legendaryHealthVariance[Index];
		}
		set{
			_legendaryHealthVariance[Index] = value;
		}
	}


	/**
	* CommonBaseCapacity
	*/
	public int commonBaseCapacity {
		get{
			// Every access goes through the cached-field check in the Fields code region, so the
			// first read of each column costs one lookup by BGId, and later reads reuse the cached
			// column object.
			return _commonBaseCapacity[Index];
		}
		set{
			_commonBaseCapacity[Index] = value;
		}
	}


	/**
	* UncommonBaseCapacity
	*/
	public int uncommonBaseCapacity {
		get{
			return _uncommonBaseCapacity[Index];
		}
		set{
			_uncommonBaseCapacity[Index] = value;
		}
	}


	/**
	* RareBaseCapacity
	*/
	public int rareBaseCapacity {
		get{
			return _rareBaseCapacity[Index];
		}
		set{
			_rareBaseCapacity[Index] = value;
		}
	}


	/**
	* EpicBaseCapacity
	*/
	public int epicBaseCapacity {
		get{
			return _epicBaseCapacity[Index];
		}
		set{
			_epicBaseCapacity[Index] = value;
		}
	}


	/**
	* LegendaryBaseCapacity
	*/
	public int legendaryBaseCapacity {
		get{
			return _legendaryBaseCapacity[Index];
		}
		set{
			_legendaryBaseCapacity[Index] = value;
		}
	}


	/**
	* CommonCapacityVariance
	*/
	public int commonCapacityVariance {
		get{
			// Capacity variance is read per tier exactly like base capacity; the two are
			// independent columns, so changing one never touches the other.
			return _commonCapacityVariance[Index];
		}
		set{
			_commonCapacityVariance[Index] = value;
		}
	}


	/**
	* UncommonCapacityVariance
	*/
	public int uncommonCapacityVariance {
		get{
			return _uncommonCapacityVariance[Index];
		}
		set{
			_uncommonCapacityVariance[Index] = value;
		}
	}


	/**
	* RareCapacityVariance
	*/
	public int rareCapacityVariance {
		get{
			return _rareCapacityVariance[Index];
		}
		set{
			_rareCapacityVariance[Index] = value;
		}
	}


	/**
	* EpicCapacityVariance
	*/
	public int epicCapacityVariance {
		get{
			return _epicCapacityVariance[Index];
		}
		set{
			_epicCapacityVariance[Index] = value;
		}
	}


	/**
	* LegendaryCapacityVariance
	*/
	public int legendaryCapacityVariance {
		get{
			return _legendaryCapacityVariance[Index];
		}
		set{
			_legendaryCapacityVariance[Index] = value;
		}
	}


	/**
	* CommonBaseDamage
	*/
	public float commonBaseDamage {
		get{
			// Damage properties are floats, so assigning an int such as 12 widens implicitly to
			// 12f before it is stored.
			return _commonBaseDamage[Index];
		}
		set{
			_commonBaseDamage[Index] = value;
		}
	}


	/**
	* UncommonBaseDamage
	*/
	public float uncommonBaseDamage {
		get{
			return _uncommonBaseDamage[Index];
		}
		set{
			_uncommonBaseDamage[Index] = value;
		}
	}


	/**
	* RareBaseDamage
	*/
	public float rareBaseDamage {
		get{
			return _rareBaseDamage[Index];
		}
		set{
			_rareBaseDamage[Index] = value;
		}
	}


	/**
	* EpicBaseDamage
	*/
	public float epicBaseDamage {
		get{
			return _epicBaseDamage[Index];
		}
		set{
			_epicBaseDamage[Index] = value;
		}
	}


	/**
	* LegendaryBaseDamage
	*/
	public float legendaryBaseDamage {
		get{
			return _legendaryBaseDamage[Index];
		}
		set{
			_legendaryBaseDamage[Index] = value;
		}
	}


	/**
	* CommonDamageVariance
	*/
	public float commonDamageVariance {
		get{
			// Damage variance is a float per tier, read and written at the row's Index like the
			// base damage.
			return _commonDamageVariance[Index];
		}
		set{
			_commonDamageVariance[Index] = value;
		}
	}


	/**
	* UncommonDamageVariance
	*/
	public float uncommonDamageVariance {
		get{
			return _uncommonDamageVariance[Index];
		}
		set{
			_uncommonDamageVariance[Index] = value;
		}
	}


	/**
	* RareDamageVariance
	*/
	public float rareDamageVariance {
		get{
			return _rareDamageVariance[Index];
		}
		set{
			_rareDamageVariance[Index] = value;
		}
	}


	/**
	* EpicDamageVariance
	*/
	public float epicDamageVariance {
		get{
			return _epicDamageVariance[Index];
		}
		set{
			_epicDamageVariance[Index] = value;
		}
	}


	/**
	* LegendaryDamageVariance
	*/
	public float legendaryDamageVariance {
		get{
			return _legendaryDamageVariance[Index];
		}
		set{
			_legendaryDamageVariance[Index] = value;
		}
	}


	/**
	* CommonBaseCooldown
	*/
	public float commonBaseCooldown {
		get{
			// Base cooldown is a float per tier.
			return _commonBaseCooldown[Index];
		}
		set{
			_commonBaseCooldown[Index] = value;
		}
	}


	/**
	* UncommonBaseCooldown
	*/
	public float uncommonBaseCooldown {
		get{
			return _uncommonBaseCooldown[Index];
		}
		set{
			_uncommonBaseCooldown[Index] = value;
		}
	}


	/**
	* RareBaseCooldown
	*/
	public float rareBaseCooldown {
		get{
			return _rareBaseCooldown[Index];
		}
		set{
			_rareBaseCooldown[Index] = value;
		}
	}


	/**
	* EpicBaseCooldown
	*/
	public float epicBaseCooldown {
		get{
			return _epicBaseCooldown[Index];
		}
		set{
			_epicBaseCooldown[Index] = value;
		}
	}


	/**
	* LegendaryBaseCooldown
	*/
	public float legendaryBaseCooldown {
		get{
			return _legendaryBaseCooldown[Index];
		}
		set{
			_legendaryBaseCooldown[Index] = value;
		}
	}


	/**
	* CommonCooldownVariance
	*/
	public float commonCooldownVariance {
		get{
			// Cooldown variance is a float per tier, stored separately from the base cooldown.
			return _commonCooldownVariance[Index];
		}
		set{
			_commonCooldownVariance[Index] = value;
		}
	}


	/**
	* UncommonCooldownVariance
	*/
	public float uncommonCooldownVariance {
		get{
			return _uncommonCooldownVariance[Index];
		}
		set{
			_uncommonCooldownVariance[Index] = value;
		}
	}


	/**
	* RareCooldownVariance
	*/
	public float rareCooldownVariance {
		get{
			return _rareCooldownVariance[Index];
		}
		set{
			_rareCooldownVariance[Index] = value;
		}
	}


	/**
	* EpicCooldownVariance
	*/
	public float epicCooldownVariance {
		get{
			return _epicCooldownVariance[Index];
		}
		set{
			_epicCooldownVariance[Index] = value;
		}
	}


	/**
	* LegendaryCooldownVariance
	*/
	public float legendaryCooldownVariance {
		get{
			return _legendaryCooldownVariance[Index];
		}
		set{
			_legendaryCooldownVariance[Index] = value;
		}
	}


	/**
	* OverheatPerClip
	*/
	public float overheatPerClip {
		get{
			// This value has no tier variants; every row holds exactly one, as do chargeDuration
			// and firingDuration.
			return _overheatPerClip[Index];
		}
		set{
			_overheatPerClip[Index] = value;
		}
	}


	/**
	* ChargeDuration
	*/
	public float chargeDuration {
		get{
			return _chargeDuration[Index];
		}
		set{
			_chargeDuration[Index] = value;
		}
	}


	/**
	* FiringDuration
	*/
	public float firingDuration {
		get{
			return _firingDuration[Index];
		}
		set{
			_firingDuration[Index] = value;
		}
	}


	/**
	* CommonBaseArmor
	*/
	public float commonBaseArmor {
		get{
			// Base armor is a float per tier.
			return _commonBaseArmor[Index];
		}
		set{
			_commonBaseArmor[Index] = value;
		}
	}


	/**
	* UncommonBaseArmor
	*/
	public float uncommonBaseArmor {
		get{
			return _uncommonBaseArmor[Index];
		}
		set{
			_uncommonBaseArmor[Index] = value;
		}
	}


	/**
	* RareBaseArmor
	*/
	public float rareBaseArmor {
		get{
			return _rareBaseArmor[Index];
		}
		set{
			_rareBaseArmor[Index] = value;
		}
	}


	/**
	* EpicBaseArmor
	*/
	public float epicBaseArmor {
		get{
			return _epicBaseArmor[Index];
		}
		set{
			_epicBaseArmor[Index] = value;
		}
	}


	/**
	* LegendaryBaseArmor
	*/
	public float legendaryBaseArmor {
		get{
			return _legendaryBaseArmor[Index];
		}
		set{
			_legendaryBaseArmor[Index] = value;
		}
	}


	/**
	* CommonArmorVariance
	*/
	public float commonArmorVariance {
		get{
			// Armor variance is a float per tier, with the same access pattern as every other
			// column.
			return _commonArmorVariance[Index];
		}
		set{
			_commonArmorVariance[Index] = value;
		}
	}


	/**
	* UncommonArmorVariance
	*/
	public float uncommonArmorVariance {
		get{
			return _uncommonArmorVariance[Index];
		}
		set{
			_uncommonArmorVariance[Index] = value;
		}
	}


	/**
	* RareArmorVariance
	*/
	public float rareArmorVariance {
		get{
			return _rareArmorVariance[Index];
		}
		set{
			_rareArmorVariance[Index] = value;
		}
	}


	/**
	* EpicArmorVariance
	*/
	public float epicArmorVariance {
		get{
			return _epicArmorVariance[Index];
		}
		set{
			_epicArmorVariance[Index] = value;
		}
	}


	/**
	* LegendaryArmorVariance
	*/
	public float legendaryArmorVariance {
		get{
			return _legendaryArmorVariance[Index];
		}
		set{
			_legendaryArmorVariance[Index] = value;
		}
	}

#region Fields code

	/// <summary>
	/// Each accessor in this region returns its cached column while that column is non-null and not
	/// IsDeleted. Otherwise it asks MetaDefault.GetField for the column with a fixed BGId, casts it
	/// to the expected column type and stores it back. The cast is explicit, so a column of another
	/// type under that id throws InvalidCastException on first access.
	/// </summary>
	public static BGFieldEntityName _name => _ufle12jhs77_name!=null && !_ufle12jhs77_name.IsDeleted ? _ufle12jhs77_name : (_ufle12jhs77_name = (BGFieldEntityName)MetaDefault.GetField(new BGId(5008223593252734550ul, 18408826037426149272ul), true));




	/// <summary>
	/// The lookup goes through MetaDefault, so the first access to any column also looks up and
	/// caches the table if that has not happened yet.
	/// </summary>
	public static BGFieldString _nameKey => _ufle12jhs77_nameKey!=null && !_ufle12jhs77_nameKey.IsDeleted ? _ufle12jhs77_nameKey : (_ufle12jhs77_nameKey = (BGFieldString)MetaDefault.GetField(new BGId(5746556619640629250L, 7662302306782747802L), true));




	public static BGFieldString _descKey => _ufle12jhs77_descKey!=null && !_ufle12jhs77_descKey.IsDeleted ? _ufle12jhs77_descKey : (_ufle12jhs77_descKey = (BGFieldString)MetaDefault.GetField(new BGId(4983637656184804191L, 7548384147321145472L), true));




	/// <summary>
	/// Some ids are written as ulong literals and others as long; the suffix only decides which
	/// BGId constructor overload is chosen. Either way, the pair must match the column's id in the
	/// repository exactly.
	/// </summary>
	public static BGFieldInt _commonHealth => _ufle12jhs77_commonHealth!=null && !_ufle12jhs77_commonHealth.IsDeleted ? _ufle12jhs77_commonHealth : (_ufle12jhs77_commonHealth = (BGFieldInt)MetaDefault.GetField(new BGId(4820542382999358313ul, 16845431799557586598ul), true));




	public static BGFieldInt _uncommonHealth => _ufle12jhs77_uncommonHealth!=null && !_ufle12jhs77_uncommonHealth.IsDeleted ? _ufle12jhs77_uncommonHealth : (_ufle12jhs77_uncommonHealth = (BGFieldInt)MetaDefault.GetField(new BGId(5597022860065471266L, 7414426495535496862L), true));




	public static BGFieldInt _rareHealth => _ufle12jhs77_rareHealth!=null && !_ufle12jhs77_rareHealth.IsDeleted ? _ufle12jhs77_rareHealth : (_ufle12jhs77_rareHealth = (BGFieldInt)MetaDefault.GetField(new BGId(5239614673170709660L, 7610724256783150493L), true));




	public static BGFieldInt _epicHealth => _ufle12jhs77_epicHealth!=null && !_ufle12jhs77_epicHealth.IsDeleted ? _ufle12jhs77_epicHealth : (_ufle12jhs77_epicHealth = (BGFieldInt)MetaDefault.GetField(new BGId(4657235061834019968L, 3568432268889698980L), true));




	public static BGFieldInt _legendaryHealth => _ufle12jhs77_legendaryHealth!=null && !_ufle12jhs77_legendaryHealth.IsDeleted ? _ufle12jhs77_legendaryHealth : (_ufle12jhs77_legendaryHealth = (BGFieldInt)MetaDefault.GetField(new BGId(5560124074706251458ul, 12026580875503754646ul), true));




	/// <summary>
	/// Variance columns for health and capacity are cast to BGFieldInt, matching the int row
	/// properties they back.
	/// </summary>
	public static BGFieldInt _commonHealthVariance => _ufle12jhs77_commonHealthVariance!=null && !_ufle12jhs77_commonHealthVariance.IsDeleted ? _ufle12jhs77_commonHealthVariance : (_ufle12jhs77_commonHealthVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4708235070647872147L, 5057574769253181621L), true));




	public static BGFieldInt _uncommonHealthVariance => _ufle12jhs77_uncommonHealthVariance!=null && !_ufle12jhs77_uncommonHealthVariance.IsDeleted ? _ufle12jhs77_uncommonHealthVariance : (_ufle12jhs77_uncommonHealthVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4687261960242820694L, 4926054707699480988L), true));




	public static BGFieldInt _rareHealthVariance => _ufle12jhs77_rareHealthVariance!=null && !_ufle12jhs77_rareHealthVariance.IsDeleted ? _ufle12jhs77_rareHealthVariance : (_ufle12jhs77_rareHealthVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4879579253123888728L, 3671215086105847433L), true));




	public static BGFieldInt _epicHealthVariance => _ufle12jhs77_epicHealthVariance!=null && !_ufle12jhs77_epicHealthVariance.IsDeleted ? _ufle12jhs77_epicHealthVariance : (_ufle12jhs77_epicHealthVariance = (BGFieldInt)MetaDefault.GetField(new BGId(5404468353326392618ul, 12521826987547029127ul), true));




	public static BGFieldInt _legendaryHealthVariance => _ufle12jhs77_legendaryHealthVariance!=null && !_ufle12jhs77_legendaryHealthVariance.IsDeleted ? _ufle12jhs77_legendaryHealthVariance : (_ufle12jhs77_legendaryHealthVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4722195686604252421ul, 14053949437976257424ul), true));




	/// <summary>
	/// Capacity accessors repeat the same cache-or-lookup shape; each keeps its own slot, so
	/// deleting one column forces a fresh lookup only for that column.
	/// </summary>
	public static BGFieldInt _commonBaseCapacity => _ufle12jhs77_commonBaseCapacity!=null && !_ufle12jhs77_commonBaseCapacity.IsDeleted ? _ufle12jhs77_commonBaseCapacity : (_ufle12jhs77_commonBaseCapacity = (BGFieldInt)MetaDefault.GetField(new BGId(5542224831949866388ul, 9525522154884173723ul), true));




	public static BGFieldInt _uncommonBaseCapacity => _ufle12jhs77_uncommonBaseCapacity!=null && !_ufle12jhs77_uncommonBaseCapacity.IsDeleted ? _ufle12jhs77_uncommonBaseCapacity : (_ufle12jhs77_uncommonBaseCapacity = (BGFieldInt)MetaDefault.GetField(new BGId(5270389536878300813ul, 13676269901943167626ul), true));




	public static BGFieldInt _rareBaseCapacity => _ufle12jhs77_rareBaseCapacity!=null && !_ufle12jhs77_rareBaseCapacity.IsDeleted ? _ufle12jhs77_rareBaseCapacity : (_ufle12jhs77_rareBaseCapacity = (BGFieldInt)MetaDefault.GetField(new BGId(5607203045999100177ul, 15041401922924875954ul), true));




	public static BGFieldInt _epicBaseCapacity => _ufle12jhs77_epicBaseCapacity!=null && !_ufle12jhs77_epicBaseCapacity.IsDeleted ? _ufle12jhs77_epicBaseCapacity : (_ufle12jhs77_epicBaseCapacity = (BGFieldInt)MetaDefault.GetField(new BGId(5687580194166364897ul, 12722782222102896564ul), true));




	public static BGFieldInt _legendaryBaseCapacity => _ufle12jhs77_legendaryBaseCapacity!=null && !_ufle12jhs77_legendaryBaseCapacity.IsDeleted ? _ufle12jhs77_legendaryBaseCapacity : (_ufle12jhs77_legendaryBaseCapacity = (BGFieldInt)MetaDefault.GetField(new BGId(4875137429278310026ul, 12759059296907418765ul), true));




	public static BGFieldInt _commonCapacityVariance => _ufle12jhs77_commonCapacityVariance!=null && !_ufle12jhs77_commonCapacityVariance.IsDeleted ? _ufle12jhs77_commonCapacityVariance : (_ufle12jhs77_commonCapacityVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4943662210539859648ul, 12480594502605235637ul), true));




	public static BGFieldInt _uncommonCapacityVariance => _ufle12jhs77_uncommonCapacityVariance!=null && !_ufle12jhs77_uncommonCapacityVariance.IsDeleted ? _ufle12jhs77_uncommonCapacityVariance : (_ufle12jhs77_uncommonCapacityVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4681684037821326795ul, 17005966675083536038ul), true));




	public static BGFieldInt _rareCapacityVariance => _ufle12jhs77_rareCapacityVariance!=null && !_ufle12jhs77_rareCapacityVariance.IsDeleted ? _ufle12jhs77_rareCapacityVariance : (_ufle12jhs77_rareCapacityVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4946604564006076188ul, 13559059216430395790ul), true));




	public static BGFieldInt _epicCapacityVariance => _ufle12jhs77_epicCapacityVariance!=null && !_ufle12jhs77_epicCapacityVariance.IsDeleted ? _ufle12jhs77_epicCapacityVariance : (_ufle12jhs77_epicCapacityVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4907210821601078801L, 5019274078161495473L), true));




	public static BGFieldInt _legendaryCapacityVariance => _ufle12jhs77_legendaryCapacityVariance!=null && !_ufle12jhs77_legendaryCapacityVariance.IsDeleted ? _ufle12jhs77_legendaryCapacityVariance : (_ufle12jhs77_legendaryCapacityVariance = (BGFieldInt)MetaDefault.GetField(new BGId(4777995433880207783L, 6314131278018249364L), true));




	/// <summary>
	/// From damage onward the accessors cast to BGFieldFloat, matching the float row properties; a
	/// column stored with another type under one of these ids would make the cast fail.
	/// </summary>
	public static BGFieldFloat _commonBaseDamage => _ufle12jhs77_commonBaseDamage!=null && !_ufle12jhs77_commonBaseDamage.IsDeleted ? _ufle12jhs77_commonBaseDamage : (_ufle12jhs77_commonBaseDamage = (BGFieldFloat)MetaDefault.GetField(new BGId(5235813887344572634ul, 13580930001897887648ul), true));




	public static BGFieldFloat _uncommonBaseDamage => _ufle12jhs77_uncommonBaseDamage!=null && !_ufle12jhs77_uncommonBaseDamage.IsDeleted ? _ufle12jhs77_uncommonBaseDamage : (_ufle12jhs77_uncommonBaseDamage = (BGFieldFloat)MetaDefault.GetField(new BGId(5049560288501930515ul, 10155142414233795211ul), true));




	public static BGFieldFloat _rareBaseDamage => _ufle12jhs77_rareBaseDamage!=null && !_ufle12jhs77_rareBaseDamage.IsDeleted ? _ufle12jhs77_rareBaseDamage : (_ufle12jhs77_rareBaseDamage = (BGFieldFloat)MetaDefault.GetField(new BGId(5195882807341463535L, 4616612390078174125L), true));




	public static BGFieldFloat _epicBaseDamage => _ufle12jhs77_epicBaseDamage!=null && !_ufle12jhs77_epicBaseDamage.IsDeleted ? _ufle12jhs77_epicBaseDamage : (_ufle12jhs77_epicBaseDamage = (BGFieldFloat)MetaDefault.GetField(new BGId(4837140517007121499ul, 11241667417371690387ul), true));




	public static BGFieldFloat _legendaryBaseDamage => _ufle12jhs77_legendaryBaseDamage!=null && !_ufle12jhs77_legendaryBaseDamage.IsDeleted ? _ufle12jhs77_legendaryBaseDamage : (_ufle12jhs77_legendaryBaseDamage = (BGFieldFloat)MetaDefault.GetField(new BGId(4873822912622509144L, 8051922811120312994L), true));




	public static BGFieldFloat _commonDamageVariance => _ufle12jhs77_commonDamageVariance!=null && !_ufle12jhs77_commonDamageVariance.IsDeleted ? _ufle12jhs77_commonDamageVariance : (_ufle12jhs77_commonDamageVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4625931430518519749L, 3228246970781602717L), true));




	public static BGFieldFloat _uncommonDamageVariance => _ufle12jhs77_uncommonDamageVariance!=null && !_ufle12jhs77_uncommonDamageVariance.IsDeleted ? _ufle12jhs77_uncommonDamageVariance : (_ufle12jhs77_uncommonDamageVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5379767977048188385L, 1261837845524330164L), true));




	public static BGFieldFloat _rareDamageVariance => _ufle12jhs77_rareDamageVariance!=null && !_ufle12jhs77_rareDamageVariance.IsDeleted ? _ufle12jhs77_rareDamageVariance : (_ufle12jhs77_rareDamageVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5134056757815795947ul, 15037279586282729375ul), true));




	public static BGFieldFloat _epicDamageVariance => _ufle12jhs77_epicDamageVariance!=null && !_ufle12jhs77_epicDamageVariance.IsDeleted ? _ufle12jhs77_epicDamageVariance : (_ufle12jhs77_epicDamageVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4856613519230201936ul, 12158437094024168064ul), true));




	public static BGFieldFloat _legendaryDamageVariance => _ufle12jhs77_legendaryDamageVariance!=null && !_ufle12jhs77_legendaryDamageVariance.IsDeleted ? _ufle12jhs77_legendaryDamageVariance : (_ufle12jhs77_legendaryDamageVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5363161028773629179ul, 12573072236750949527ul), true));




	public static BGFieldFloat _commonBaseCooldown => _ufle12jhs77_commonBaseCooldown!=null && !_ufle12jhs77_commonBaseCooldown.IsDeleted ? _ufle12jhs77_commonBaseCooldown : (_ufle12jhs77_commonBaseCooldown = (BGFieldFloat)MetaDefault.GetField(new BGId(4692990582616207859L, 5705032605926596518L), true));




	public static BGFieldFloat _uncommonBaseCooldown => _ufle12jhs77_uncommonBaseCooldown!=null && !_ufle12jhs77_uncommonBaseCooldown.IsDeleted ? _ufle12jhs77_uncommonBaseCooldown : (_ufle12jhs77_uncommonBaseCooldown = (BGFieldFloat)MetaDefault.GetField(new BGId(4650264343601113845ul, 14463471151444237741ul), true));




	public static BGFieldFloat _rareBaseCooldown => _ufle12jhs77_rareBaseCooldown!=null && !_ufle12jhs77_rareBaseCooldown.IsDeleted ? _ufle12jhs77_rareBaseCooldown : (_ufle12jhs77_rareBaseCooldown = (BGFieldFloat)MetaDefault.GetField(new BGId(5071384849561853397ul, 17624985028901961647ul), true));




	public static BGFieldFloat _epicBaseCooldown => _ufle12jhs77_epicBaseCooldown!=null && !_ufle12jhs77_epicBaseCooldown.IsDeleted ? _ufle12jhs77_epicBaseCooldown : (_ufle12jhs77_epicBaseCooldown = (BGFieldFloat)MetaDefault.GetField(new BGId(5045801102274777899L, 2076232268643877022L), true));




	public static BGFieldFloat _legendaryBaseCooldown => _ufle12jhs77_legendaryBaseCooldown!=null && !_ufle12jhs77_legendaryBaseCooldown.IsDeleted ? _ufle12jhs77_legendaryBaseCooldown : (_ufle12jhs77_legendaryBaseCooldown = (BGFieldFloat)MetaDefault.GetField(new BGId(5354146066652988381L, 715086803548970412L), true));




	public static BGFieldFloat _commonCooldownVariance => _ufle12jhs77_commonCooldownVariance!=null && !_ufle12jhs77_commonCooldownVariance.IsDeleted ? _ufle12jhs77_commonCooldownVariance : (_ufle12jhs77_commonCooldownVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5395809016136254004ul, 12542127091082452890ul), true));




	public static BGFieldFloat _uncommonCooldownVariance => _ufle12jhs77_uncommonCooldownVariance!=null && !_ufle12jhs77_uncommonCooldownVariance.IsDeleted ? _ufle12jhs77_uncommonCooldownVariance : (_ufle12jhs77_uncommonCooldownVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5566824282773627472L, 5282381760681090689L), true));




	public static BGFieldFloat _rareCooldownVariance => _ufle12jhs77_rareCooldownVariance!=null && !_ufle12jhs77_rareCooldownVariance.IsDeleted ? _ufle12jhs77_rareCooldownVariance : (_ufle12jhs77_rareCooldownVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4708945215563406229ul, 16378948388763973510ul), true));




	public static BGFieldFloat _epicCooldownVariance => _ufle12jhs77_epicCooldownVariance!=null && !_ufle12jhs77_epicCooldownVariance.IsDeleted ? _ufle12jhs77_epicCooldownVariance : (_ufle12jhs77_epicCooldownVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4888010347663508160ul, 15024071093812473228ul), true));




	public static BGFieldFloat _legendaryCooldownVariance => _ufle12jhs77_legendaryCooldownVariance!=null && !_ufle12jhs77_legendaryCooldownVariance.IsDeleted ? _ufle12jhs77_legendaryCooldownVariance : (_ufle12jhs77_legendaryCooldownVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4768915696775244208ul, 10914944405251400334ul), true));




	/// <summary>
	/// The three single-valued columns use the same lookup-and-cache rule as the tiered ones.
	/// </summary>
	public static BGFieldFloat _overheatPerClip => _ufle12jhs77_overheatPerClip!=null && !_ufle12jhs77_overheatPerClip.IsDeleted ? _ufle12jhs77_overheatPerClip : (_ufle12jhs77_overheatPerClip = (BGFieldFloat)MetaDefault.GetField(new BGId(4652890220315419026L, 3128796222420729534L), true));




	public static BGFieldFloat _chargeDuration => _ufle12jhs77_chargeDuration!=null && !_ufle12jhs77_chargeDuration.IsDeleted ? _ufle12jhs77_chargeDuration : (_ufle12jhs77_chargeDuration = (BGFieldFloat)MetaDefault.GetField(new BGId(5525009575804388130L, 5520171633294411434L), true));




	public static BGFieldFloat _firingDuration => _ufle12jhs77_firingDuration!=null && !_ufle12jhs77_firingDuration.IsDeleted ? _ufle12jhs77_firingDuration : (_ufle12jhs77_firingDuration = (BGFieldFloat)MetaDefault.GetField(new BGId(5471627390514683178L, 3931056917284710822L), true));




	/// <summary>
	/// Armor accessors resolve floats per tier, like damage and cooldown.
	/// </summary>
	public static BGFieldFloat _commonBaseArmor => _ufle12jhs77_commonBaseArmor!=null && !_ufle12jhs77_commonBaseArmor.IsDeleted ? _ufle12jhs77_commonBaseArmor : (_ufle12jhs77_commonBaseArmor = (BGFieldFloat)MetaDefault.GetField(new BGId(4801938807718164889ul, 15168376466112006017ul), true));




	public static BGFieldFloat _uncommonBaseArmor => _ufle12jhs77_uncommonBaseArmor!=null && !_ufle12jhs77_uncommonBaseArmor.IsDeleted ? _ufle12jhs77_uncommonBaseArmor : (_ufle12jhs77_uncommonBaseArmor = (BGFieldFloat)MetaDefault.GetField(new BGId(5392063603489102199ul, 11451265422477668783ul), true));




	public static BGFieldFloat _rareBaseArmor => _ufle12jhs77_rareBaseArmor!=null && !_ufle12jhs77_rareBaseArmor.IsDeleted ? _ufle12jhs77_rareBaseArmor : (_ufle12jhs77_rareBaseArmor = (BGFieldFloat)MetaDefault.GetField(new BGId(4736429253160771381L, 3213815455208190110L), true));




	public static BGFieldFloat _epicBaseArmor => _ufle12jhs77_epicBaseArmor!=null && !_ufle12jhs77_epicBaseArmor.IsDeleted ? _ufle12jhs77_epicBaseArmor : (_ufle12jhs77_epicBaseArmor = (BGFieldFloat)MetaDefault.GetField(new BGId(4840193041256484118ul, 12339138931580302007ul), true));




	public static BGFieldFloat _legendaryBaseArmor => _ufle12jhs77_legendaryBaseArmor!=null && !_ufle12jhs77_legendaryBaseArmor.IsDeleted ? _ufle12jhs77_legendaryBaseArmor : (_ufle12jhs77_legendaryBaseArmor = (BGFieldFloat)MetaDefault.GetField(new BGId(5679464869767295275ul, 13165728162676311439ul), true));




	public static BGFieldFloat _commonArmorVariance => _ufle12jhs77_commonArmorVariance!=null && !_ufle12jhs77_commonArmorVariance.IsDeleted ? _ufle12jhs77_commonArmorVariance : (_ufle12jhs77_commonArmorVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4748197241058391933L, 5486767105657875086L), true));




	public static BGFieldFloat _uncommonArmorVariance => _ufle12jhs77_uncommonArmorVariance!=null && !_ufle12jhs77_uncommonArmorVariance.IsDeleted ? _ufle12jhs77_uncommonArmorVariance : (_ufle12jhs77_uncommonArmorVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4823998987999075051ul, 17696665007210752935ul), true));




	public static BGFieldFloat _rareArmorVariance => _ufle12jhs77_rareArmorVariance!=null && !_ufle12jhs77_rareArmorVariance.IsDeleted ? _ufle12jhs77_rareArmorVariance : (_ufle12jhs77_rareArmorVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4945851681364372975ul, 15306605631309956489ul), true));




	public static BGFieldFloat _epicArmorVariance => _ufle12jhs77_epicArmorVariance!=null && !_ufle12jhs77_epicArmorVariance.IsDeleted ? _ufle12jhs77_epicArmorVariance : (_ufle12jhs77_epicArmorVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(5661718082333890679L, 1471975909006531479L), true));




	/// <summary>
	/// Last accessor in the region; it resolves the legendary armor variance column the same way as
	/// all the others.
	/// </summary>
	public static BGFieldFloat _legendaryArmorVariance => _ufle12jhs77_legendaryArmorVariance!=null && !_ufle12jhs77_legendaryArmorVariance.IsDeleted ? _ufle12jhs77_legendaryArmorVariance : (_ufle12jhs77_legendaryArmorVariance = (BGFieldFloat)MetaDefault.GetField(new BGId(4693819530190944996L, 7634756174890541952L), true));

#endregion

	#region Entity constructors and factory
	
	/// <summary>
	/// The parameterless and id-taking constructors bind the new row to MetaDefault; being private,
	/// they can be called only from inside this class.
	/// </summary>
	private BG_Interactables():base(MetaDefault){}
	private BG_Interactables(BGId id):base(MetaDefault,id){}
	

	/// <summary>
	/// These overloads accept any table descriptor rather than MetaDefault; they are the ones the
	/// nested Factory calls.
	/// </summary>
	private BG_Interactables(BGMetaEntity meta) : base(meta) {
	}

	private BG_Interactables(BGMetaEntity meta, BGId id) : base(meta,id) {
	}

	/// <summary>
	/// Implements EntityFactory so that code holding a Factory can create BG_Interactables rows for
	/// a given table, with or without a preset BGId.
	/// </summary>
	public class Factory : EntityFactory {
		public BGEntity NewEntity(BGMetaEntity meta) {
			// The row belongs to whichever table is passed in, not necessarily MetaDefault.
			return new BG_Interactables(meta);
		}

		public BGEntity NewEntity(BGMetaEntity meta, BGId id) {
			// Keeps the supplied BGId, so a row can be created under an id already known to the
			// caller.
			return new BG_Interactables(meta, id);
		}
	}
	
	#endregion

	#region PREFIX FIELD LIST SECTION
	/// <summary>
	/// Creates one Factory for this table and one each for BG_Upgrades and BG_LocalizedText when
	/// the class's static fields are initialized, and holds them in readonly fields.
	/// </summary>
	private static readonly Factory _factory0_PFS = new Factory();
	private static readonly BG_Upgrades.Factory _factory1_PFS = new BG_Upgrades.Factory();
	private static readonly BG_LocalizedText.Factory _factory2_PFS = new BG_LocalizedText.Factory();
	#endregion
	
}
