// Stand-in for the Unity engine's Entities, Collections and Jobs packages (Unity.Entities, Unity.Collections, Unity.Jobs): plain maps of entity -> component data; jobs run inline.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Entities
{
    public interface IComponentData { }
    public interface ISharedComponentData { }

    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;
        public static Entity Null => default;
        public bool Equals(Entity other) => Index == other.Index && Version == other.Version;
        public static bool operator ==(Entity a, Entity b) => a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
    }

    public struct ComponentType
    {
        public Type Type;
        public ComponentType(Type type) { Type = type; }
        public static ComponentType Create<T>() => new ComponentType(typeof(T));
        public static implicit operator ComponentType(Type type) => new ComponentType(type);
    }

    /// <summary>Owned by a World, which makes one of each kind on demand (the stand-in's world does not update systems).</summary>
    public abstract class ScriptBehaviourManager
    {
        internal void Create(World world) { World = world; OnCreateManager(); }
        public World World { get; private set; }
        protected virtual void OnCreateManager() { }
        protected virtual void OnDestroyManager() { }
        internal void Destroy() => OnDestroyManager();
    }

    /// <summary>Entities and their components: each entity keeps a map from component type to its value.</summary>
    public sealed class EntityManager : ScriptBehaviourManager
    {
        readonly Dictionary<int, Dictionary<Type, object>> m_Data = new Dictionary<int, Dictionary<Type, object>>();
        int m_Next;

        public bool IsCreated => World != null && World.IsCreated;

        public Entity CreateEntity(params ComponentType[] types)
        {
            // Unity.Entities hands a destroyed entity's index out again with a raised Version.
            // Here m_Next only grows, so the first entity is (1,1) and the next (2,1), and
            // Entity.Null (0,0) never matches one.
            var e = new Entity { Index = ++m_Next, Version = 1 };
            var map = new Dictionary<Type, object>();
            foreach (ComponentType t in types) map[t.Type] = t.Type.IsValueType ? Activator.CreateInstance(t.Type) : null;
            m_Data[e.Index] = map;
            return e;
        }

        /// <summary>Indices are never reused, so every entity has version 1.</summary>
        public bool Exists(Entity entity) => entity.Version == 1 && m_Data.ContainsKey(entity.Index);
        public void DestroyEntity(Entity entity) { if (Exists(entity)) m_Data.Remove(entity.Index); }

        Dictionary<Type, object> Map(Entity entity)
        {
            if (!Exists(entity)) throw new ArgumentException("The entity does not exist: " + entity);
            return m_Data[entity.Index];
        }

        public bool HasComponent<T>(Entity entity) => Exists(entity) && m_Data[entity.Index].ContainsKey(typeof(T));

        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData => Get<T>(entity);
        public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData => Set(entity, componentData);
        public void AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData => Add(entity, componentData);
        public void SetSharedComponentData<T>(Entity entity, T componentData) where T : struct, ISharedComponentData => Set(entity, componentData);
        public void AddSharedComponentData<T>(Entity entity, T componentData) where T : struct, ISharedComponentData => Add(entity, componentData);

        public void AddComponent(Entity entity, ComponentType componentType)
        {
            var map = Map(entity);
            if (map.ContainsKey(componentType.Type)) throw new ArgumentException("The entity already has the component " + componentType);
            map[componentType.Type] = componentType.Type.IsValueType ? Activator.CreateInstance(componentType.Type) : null;
        }

        public void RemoveComponent<T>(Entity entity) => RemoveComponent(entity, typeof(T));
        public void RemoveComponent(Entity entity, ComponentType componentType) { if (Exists(entity)) m_Data[entity.Index].Remove(componentType.Type); }

        T Get<T>(Entity entity)
        {
            if (!Map(entity).TryGetValue(typeof(T), out object v)) throw new ArgumentException("The entity has no component " + typeof(T).Name);
            return (T)v;
        }

        void Set<T>(Entity entity, T value)
        {
            var map = Map(entity);
            if (!map.ContainsKey(typeof(T))) throw new ArgumentException("The entity has no component " + typeof(T).Name);
            map[typeof(T)] = value;
        }

        void Add<T>(Entity entity, T value)
        {
            var map = Map(entity);
            if (map.ContainsKey(typeof(T))) throw new ArgumentException("The entity already has the component " + typeof(T).Name);
            map[typeof(T)] = value;
        }
    }

    public abstract class ComponentSystem : ScriptBehaviourManager
    {
        public bool Enabled { get; set; } = true;
        protected abstract void OnUpdate();
    }

    public class World : IDisposable
    {
        static World s_Active;
        readonly Dictionary<Type, ScriptBehaviourManager> m_Managers = new Dictionary<Type, ScriptBehaviourManager>();

        /// <summary>The default world, made on first use as Unity makes it at start-up.</summary>
        public static World Active
        {
            get => s_Active ?? (s_Active = new World("Default World"));
            set => s_Active = value;
        }

        public World(string name) { Name = name; IsCreated = true; }
        public string Name { get; }
        public bool IsCreated { get; private set; }

        public T GetOrCreateManager<T>() where T : ScriptBehaviourManager
        {
            if (m_Managers.TryGetValue(typeof(T), out var m)) return (T)m;
            m = (ScriptBehaviourManager)Activator.CreateInstance(typeof(T), true);
            m_Managers[typeof(T)] = m;
            m.Create(this);
            return (T)m;
        }

        public void Dispose()
        {
            foreach (var m in m_Managers.Values) m.Destroy();
            m_Managers.Clear();
            IsCreated = false;
            if (s_Active == this) s_Active = null;
        }
    }

    /// <summary>Gives its GameObject an entity in the active world while enabled.</summary>
    [DisallowMultipleComponent]
    public class GameObjectEntity : MonoBehaviour
    {
        public EntityManager EntityManager { get; private set; }
        public Entity Entity { get; private set; }

        protected virtual void OnEnable()
        {
            EntityManager = World.Active.GetOrCreateManager<EntityManager>();
            Entity = EntityManager.CreateEntity();
        }

        protected virtual void OnDisable()
        {
            if (EntityManager != null && EntityManager.IsCreated) EntityManager.DestroyEntity(Entity);
            EntityManager = null;
            Entity = Entity.Null;
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    /// <summary>Backed by a managed array.</summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] m_Array;
        /// <summary>
        /// The allocator is ignored and the storage is a managed array, so Invalid and None are
        /// accepted here, where Unity throws an ArgumentException.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { m_Array = new T[length]; }
        public bool IsCreated => m_Array != null;
        public int Length => m_Array?.Length ?? 0;
        public T this[int index] { get => m_Array[index]; set => m_Array[index] = value; }
        /// <summary>
        /// Only drops the array, so a second Dispose does nothing and a later index read fails with
        /// a NullReferenceException; Unity's safety checks throw their own exceptions in both
        /// cases.
        /// </summary>
        public void Dispose() => m_Array = null;
    }
}

namespace Unity.Jobs
{
    /// <summary>Jobs run when scheduled, so a handle is always complete.</summary>
    public struct JobHandle
    {
        public void Complete() { }
    }
}
