// Stand-in for BGDatabase (BansheeGz.BGDatabase): an in-memory repository of tables (metas) with typed
// columns (fields), both found by BGId, and rows (entities) created through the generated row classes'
// factories. It loads the data file shipped with the game's code, AppContext.BaseDirectory/Data/bgdatabase.json,
// on first use; EngineLoop.Reset drops it (old metas, fields and rows then report IsDeleted) so it loads again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace BansheeGz.BGDatabase
{
    /// <summary>A 128-bit id written as "a:b" (two unsigned 64-bit numbers).</summary>
    public struct BGId : IEquatable<BGId>
    {
        readonly ulong m_a, m_b;

        public BGId(ulong a, ulong b) { m_a = a; m_b = b; }
        public BGId(long a, long b) : this((ulong)a, (ulong)b) { }

        internal static BGId Parse(string s)
        {
            var parts = s.Split(':');
            if (parts.Length != 2) throw new FormatException("BGId must be \"a:b\": " + s);
            return new BGId(ulong.Parse(parts[0], CultureInfo.InvariantCulture), ulong.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        internal static BGId NewId()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            return new BGId(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
        }

        public bool Equals(BGId other) { return m_a == other.m_a && m_b == other.m_b; }
        public override bool Equals(object obj) { return obj is BGId other && Equals(other); }
        public override int GetHashCode() { return (m_a ^ (m_b * 31)).GetHashCode(); }
        public static bool operator ==(BGId x, BGId y) { return x.Equals(y); }
        public static bool operator !=(BGId x, BGId y) { return !x.Equals(y); }
        public override string ToString() { return m_a.ToString(CultureInfo.InvariantCulture) + ":" + m_b.ToString(CultureInfo.InvariantCulture); }
    }

    public abstract class BGObject
    {
        public BGId Id { get; internal set; }
        public virtual string Name { get; internal set; }
        /// <summary>True once the repository holding this object has been dropped.</summary>
        public bool IsDeleted { get; internal set; }
    }

    /// <summary>
    /// Empty here, so no listener can be added and no change is ever reported, unlike BGDatabase's
    /// repository events, which let code subscribe to changes in tables and rows.
    /// </summary>
    public class BGRepoEvents { }

    public abstract class BGAddon { }

    /// <summary>Live update from an outside sheet: nothing is read from outside, the loaded data stays as it is.</summary>
    public class BGAddonLiveUpdate : BGAddon
    {
        public void Load(bool force) { }
    }

    public class BGAddons
    {
        readonly Dictionary<Type, BGAddon> m_addons = new Dictionary<Type, BGAddon>();

        public T Get<T>() where T : BGAddon, new()
        {
            if (!m_addons.TryGetValue(typeof(T), out var addon)) m_addons[typeof(T)] = addon = new T();
            return (T)addon;
        }
    }

    public class BGRepo
    {
        /// <summary>Where the repository is read from: the Data folder next to the game's assemblies.</summary>
        internal static string DataFilePath { get { return Path.Combine(AppContext.BaseDirectory, "Data", "bgdatabase.json"); } }

        static BGRepo s_instance;
        static bool s_hooked;

        readonly Dictionary<BGId, BGMetaEntity> m_metas = new Dictionary<BGId, BGMetaEntity>();

        public static BGRepo I
        {
            get
            {
                if (!s_hooked) { s_hooked = true; EngineLoop.Resetting += Drop; }
                if (s_instance == null) s_instance = Load(DataFilePath);
                return s_instance;
            }
        }

        public BGRepoEvents Events { get; } = new BGRepoEvents();
        public BGAddons Addons { get; } = new BGAddons();

        public T GetMeta<T>(BGId id) where T : BGMetaEntity
        {
            if (!m_metas.TryGetValue(id, out var meta))
                throw new KeyNotFoundException("BGDatabase: no table with id " + id + " in " + DataFilePath);
            return (T)meta;
        }

        static void Drop()
        {
            if (s_instance == null) return;
            foreach (var meta in s_instance.m_metas.Values) meta.MarkDeleted();
            s_instance = null;
        }

        static BGRepo Load(string path)
        {
            var repo = new BGRepo();
            if (!File.Exists(path))
            {
                Debug.LogError("BGDatabase: data file not found: " + path);
                return repo;
            }
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (var m in doc.RootElement.GetProperty("metas").EnumerateArray())
                {
                    var meta = new BGMetaRow(BGId.Parse(m.GetProperty("id").GetString()), m.GetProperty("name").GetString(),
                        FindFactory(m.TryGetProperty("entityClass", out var cls) ? cls.GetString() : null));
                    foreach (var f in m.GetProperty("fields").EnumerateArray())
                        meta.AddField(BGField.Create(f.GetProperty("type").GetString(), meta, BGId.Parse(f.GetProperty("id").GetString()), f.GetProperty("name").GetString()));
                    if (m.TryGetProperty("rows", out var rows))
                        foreach (var r in rows.EnumerateArray())
                        {
                            var entity = meta.AddEntity(r.TryGetProperty("id", out var rid) ? BGId.Parse(rid.GetString()) : BGId.NewId());
                            foreach (var value in r.EnumerateObject())
                            {
                                if (value.Name == "id") continue;
                                var field = meta.GetField(value.Name);
                                if (field == null) throw new InvalidDataException("BGDatabase: table " + meta.Name + " has no field " + value.Name);
                                field.SetFromJson(entity.Index, value.Value);
                            }
                        }
                    repo.m_metas.Add(meta.Id, meta);
                }
            }
            return repo;
        }

        /// <summary>The factory nested in the generated row class named by the data file (e.g. BG_Upgrades.Factory).</summary>
        static BGEntity.EntityFactory FindFactory(string className)
        {
            if (string.IsNullOrEmpty(className)) return null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = asm.GetType(className, false);
                if (type == null) continue;
                var factory = type.GetNestedTypes().FirstOrDefault(t => !t.IsAbstract && typeof(BGEntity.EntityFactory).IsAssignableFrom(t));
                if (factory != null) return (BGEntity.EntityFactory)Activator.CreateInstance(factory);
            }
            throw new InvalidDataException("BGDatabase: row class " + className + " with a Factory was not found");
        }
    }

    public abstract class BGMetaEntity : BGObject
    {
        readonly List<BGField> m_fields = new List<BGField>();
        readonly List<BGEntity> m_entities = new List<BGEntity>();
        readonly Dictionary<BGId, BGEntity> m_byId = new Dictionary<BGId, BGEntity>();
        readonly BGEntity.EntityFactory m_factory;
        BGFieldEntityName m_nameField;

        protected BGMetaEntity(BGId id, string name, BGEntity.EntityFactory factory)
        {
            Id = id; Name = name; m_factory = factory;
        }

        public int CountEntities { get { return m_entities.Count; } }
        public BGEntity this[int entityIndex] { get { return m_entities[entityIndex]; } }

        public BGField GetField(BGId fieldId, bool errorIfNotFound = true)
        {
            var field = m_fields.FirstOrDefault(f => f.Id == fieldId);
            if (field == null && errorIfNotFound) throw new KeyNotFoundException("BGDatabase: table " + Name + " has no field with id " + fieldId);
            return field;
        }

        internal BGField GetField(string name) { return m_fields.FirstOrDefault(f => f.Name == name); }

        public BGEntity GetEntity(BGId entityId) { return m_byId.TryGetValue(entityId, out var e) ? e : null; }
        public BGEntity GetEntity(string entityName) { return m_entities.FirstOrDefault(e => e.Name == entityName); }

        public BGEntity FindEntity(Predicate<BGEntity> filter)
        {
            return m_entities.FirstOrDefault(e => filter == null || filter(e));
        }

        public List<BGEntity> FindEntities(Predicate<BGEntity> filter, List<BGEntity> result = null, Comparison<BGEntity> sort = null)
        {
            result = result ?? new List<BGEntity>();
            var found = m_entities.Where(e => filter == null || filter(e)).ToList();
            if (sort != null) found.Sort(sort);
            result.AddRange(found);
            return result;
        }

        public void ForEachEntity(Action<BGEntity> action, Predicate<BGEntity> filter = null, Comparison<BGEntity> sort = null)
        {
            foreach (var e in FindEntities(filter, null, sort)) action(e);
        }

        public BGEntity NewEntity() { return AddEntity(BGId.NewId()); }

        internal BGEntity AddEntity(BGId id)
        {
            if (m_byId.ContainsKey(id)) throw new InvalidOperationException("BGDatabase: table " + Name + " already has a row with id " + id);
            var entity = m_factory != null ? m_factory.NewEntity(this, id) : new BGEntity.Plain(this, id);
            entity.Index = m_entities.Count;
            m_entities.Add(entity);
            m_byId.Add(id, entity);
            foreach (var f in m_fields) f.AddRow();
            return entity;
        }

        internal void AddField(BGField field)
        {
            if (m_fields.Any(f => f.Id == field.Id || f.Name == field.Name))
                throw new InvalidDataException("BGDatabase: table " + Name + " has field " + field.Name + " twice");
            m_fields.Add(field);
            for (int i = 0; i < m_entities.Count; i++) field.AddRow();
            if (field is BGFieldEntityName nameField && m_nameField == null) m_nameField = nameField;
        }

        internal string EntityName(int index) { return m_nameField == null ? null : m_nameField[index]; }

        internal void MarkDeleted()
        {
            IsDeleted = true;
            foreach (var f in m_fields) f.IsDeleted = true;
            foreach (var e in m_entities) e.IsDeleted = true;
        }
    }

    public class BGMetaRow : BGMetaEntity
    {
        internal BGMetaRow(BGId id, string name, BGEntity.EntityFactory factory) : base(id, name, factory) { }
    }

    public abstract class BGEntity : BGObject
    {
        /// <summary>Implemented by each generated row class so the repository creates rows of that class.</summary>
        public interface EntityFactory
        {
            BGEntity NewEntity(BGMetaEntity meta);
            BGEntity NewEntity(BGMetaEntity meta, BGId id);
        }

        internal sealed class Plain : BGEntity
        {
            internal Plain(BGMetaEntity meta, BGId id) : base(meta, id) { }
        }

        protected BGEntity(BGMetaEntity meta) : this(meta, BGId.NewId()) { }
        protected BGEntity(BGMetaEntity meta, BGId id) { Meta = meta; Id = id; }

        public BGMetaEntity Meta { get; }
        /// <summary>The row's position in its table; every field's values are read and written at this index.</summary>
        public int Index { get; internal set; }
        public override string Name { get { return Meta.EntityName(Index); } }
    }

    public abstract class BGField : BGObject
    {
        protected BGField(BGMetaEntity meta, BGId id, string name) { Meta = meta; Id = id; Name = name; }

        public BGMetaEntity Meta { get; }

        internal abstract void AddRow();
        internal abstract void SetFromJson(int index, JsonElement value);

        internal static BGField Create(string type, BGMetaEntity meta, BGId id, string name)
        {
            switch (type)
            {
                case "entityName": return new BGFieldEntityName(meta, id, name);
                case "string": return new BGFieldString(meta, id, name);
                case "int": return new BGFieldInt(meta, id, name);
                case "float": return new BGFieldFloat(meta, id, name);
                // Only four field types are known here, and any other type named in the data file
                // throws; BGDatabase itself has many more field types, such as bool.
                default: throw new InvalidDataException("BGDatabase: unknown field type " + type + " for " + name);
            }
        }
    }

    public abstract class BGField<T> : BGField
    {
        readonly List<T> m_values = new List<T>();

        protected BGField(BGMetaEntity meta, BGId id, string name) : base(meta, id, name) { }

        public T this[int entityIndex]
        {
            get { return m_values[entityIndex]; }
            set { m_values[entityIndex] = value; }
        }

        public T this[BGId entityId]
        {
            get { return m_values[IndexOf(entityId)]; }
            set { m_values[IndexOf(entityId)] = value; }
        }

        int IndexOf(BGId entityId)
        {
            var entity = Meta.GetEntity(entityId);
            if (entity == null) throw new KeyNotFoundException("BGDatabase: table " + Meta.Name + " has no row with id " + entityId);
            return entity.Index;
        }

        internal override void AddRow() { m_values.Add(default(T)); }
        internal override void SetFromJson(int index, JsonElement value) { m_values[index] = value.Deserialize<T>(); }
    }

    public class BGFieldEntityName : BGField<string>
    {
        internal BGFieldEntityName(BGMetaEntity meta, BGId id, string name) : base(meta, id, name) { }
    }

    public class BGFieldString : BGField<string>
    {
        internal BGFieldString(BGMetaEntity meta, BGId id, string name) : base(meta, id, name) { }
    }

    public class BGFieldInt : BGField<int>
    {
        internal BGFieldInt(BGMetaEntity meta, BGId id, string name) : base(meta, id, name) { }
    }

    public class BGFieldFloat : BGField<float>
    {
        internal BGFieldFloat(BGMetaEntity meta, BGId id, string name) : base(meta, id, name) { }
    }
}
