// Stand-in for Godot 3.5's own C# API: Object, Reference, signals by name, deferred calls, GD, NodePath, the attributes.
// Written from its callers and Godot's documented behaviour; no engine source.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public enum Error
    {
        Ok = 0,
    }

    public enum PropertyHint
    {
        None = 0,
        GlobalDir = 16,
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "")
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ToolAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Delegate)]
    public class SignalAttribute : Attribute
    {
    }

    public class Object
    {
        public enum ConnectFlags
        {
            Deferred = 1,
        }

        private class Connection
        {
            public Object Target;
            public string Method;
            public object[] Binds;
            public uint Flags;
        }

        private static ulong lastId;
        private static readonly ConcurrentDictionary<ulong, WeakReference<Object>> instances = new ConcurrentDictionary<ulong, WeakReference<Object>>();
        private static readonly ConcurrentQueue<Action> deferred = new ConcurrentQueue<Action>();

        [NonSerialized] private ulong instanceId;
        [NonSerialized] private bool freed;
        [NonSerialized] private Dictionary<string, object> meta = new Dictionary<string, object>();
        [NonSerialized] private Dictionary<string, List<Connection>> connections = new Dictionary<string, List<Connection>>();

        public Object()
        {
            Register();
        }

        private void Register()
        {
            instanceId = System.Threading.Interlocked.Increment(ref lastId);
            instances[instanceId] = new WeakReference<Object>(this);
        }

        internal Object CloneWithNewId()
        {
            var copy = (Object)MemberwiseClone();
            copy.Register();
            copy.meta = new Dictionary<string, object>(meta);
            copy.connections = new Dictionary<string, List<Connection>>();
            return copy;
        }

        public ulong GetInstanceId() => instanceId;

        public static bool IsInstanceValid(Object instance) => instance != null && !instance.freed;

        internal static Object FromId(ulong id) =>
            instances.TryGetValue(id, out var weak) && weak.TryGetTarget(out var obj) && !obj.freed ? obj : null;

        public void SetMeta(string name, object value) => meta[name] = value;

        public object GetMeta(string name) => meta.TryGetValue(name, out var value) ? value : null;

        public virtual void _Notification(int what)
        {
        }

        /// <summary>
        /// The reversed flag is ignored in this stub; in Godot it sets the order in which the
        /// script and its parent classes receive the notification.
        /// </summary>
        public void Notification(int what, bool reversed = false) => _Notification(what);

        /// <summary>
        /// Free in this stub only marks the object freed and drops its id, with no notification
        /// sent; Godot sends NOTIFICATION_PREDELETE and destroys the object at once.
        /// </summary>
        public virtual void Free() => Release();

        internal void Release()
        {
            freed = true;
            instances.TryRemove(instanceId, out _);
        }

        public override string ToString() => $"[{GetType().Name}:{instanceId}]";

        // The script's class takes this object's place: its Godot state is copied over and it answers to the same id.
        public void SetScript(Reference script)
        {
            var replacement = (Object)Activator.CreateInstance(((Script)script).ScriptType);
            CopyGodotState(this, replacement);
            instances.TryRemove(replacement.instanceId, out _);
            replacement.instanceId = instanceId;
            instances[instanceId] = new WeakReference<Object>(replacement);
        }

        // Copies the fields that the engine's own types declare, which stand for an object's Godot properties.
        internal static void CopyGodotState(Object from, Object to)
        {
            for (Type t = from.GetType(); t != null; t = t.BaseType)
            {
                if (t.Assembly != typeof(Object).Assembly || !t.IsAssignableFrom(to.GetType()))
                    continue;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050 // [NonSerialized] marks the engine's own bookkeeping here, not serialization.
                    if (!field.IsNotSerialized)
#pragma warning restore SYSLIB0050
                        field.SetValue(to, field.GetValue(from));
                }
            }
        }

        /// <summary>
        /// This stub accepts any signal name and skips a repeated connection of the same target and
        /// method, still returning Ok; Godot reports an error for a signal the object does not have
        /// and returns an invalid-parameter error for a repeated connection.
        /// </summary>
        public Error Connect(string signal, Object target, string method, Godot.Collections.Array binds = null, uint flags = 0)
        {
            lock (connections)
            {
                if (!connections.TryGetValue(signal, out var list))
                    connections[signal] = list = new List<Connection>();
                if (!list.Any(c => c.Target == target && c.Method == method))
                    list.Add(new Connection { Target = target, Method = method, Binds = binds?.ToArray() ?? new object[0], Flags = flags });
            }
            return Error.Ok;
        }

        public void EmitSignal(string signal, params object[] args)
        {
            Connection[] list;
            lock (connections)
            {
                if (!connections.TryGetValue(signal, out var found))
                    return;
                found.RemoveAll(c => !IsInstanceValid(c.Target));
                list = found.ToArray();
            }
            foreach (var c in list)
            {
                var all = args.Concat(c.Binds).ToArray();
                if ((c.Flags & (uint)ConnectFlags.Deferred) != 0)
                    c.Target.CallDeferred(c.Method, all);
                else if (IsInstanceValid(c.Target))
                    c.Target.CallMethod(c.Method, all);
            }
        }

        public void CallDeferred(string method, params object[] args)
        {
            deferred.Enqueue(() =>
            {
                if (IsInstanceValid(this))
                    CallMethod(method, args);
            });
        }

        internal static void FlushDeferred()
        {
            while (deferred.TryDequeue(out var call))
                call();
        }

        internal object CallMethod(string method, object[] args)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ps = m.GetParameters();
                    if (m.Name != method || ps.Length != args.Length)
                        continue;
                    var values = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++)
                        values[i] = ConvertTo(args[i], ps[i].ParameterType);
                    return m.Invoke(this, values);
                }
            }
            throw new MissingMethodException(GetType().Name, method);
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            return Convert.ChangeType(value, type);
        }
    }

    public class Reference : Object
    {
    }

    public class NodePath
    {
        private readonly string path;

        public NodePath(string path)
        {
            this.path = path ?? "";
        }

        public static implicit operator NodePath(string path) => new NodePath(path);

        public static implicit operator string(NodePath path) => path?.path;

        public override string ToString() => path;
    }

    public static class GD
    {
        private static readonly Random random = new Random();
        private static readonly ConcurrentDictionary<string, Resource> loaded = new ConcurrentDictionary<string, Resource>();

        // Nothing is read from disk: a path gives one placeholder resource of the asked type, or the game's class
        // for a script and a scene for a .tscn.
        public static T Load<T>(string path) where T : class => Load(path, typeof(T)) as T;

        public static Resource Load(string path) => Load(path, typeof(Resource));

        private static Resource Load(string path, Type type)
        {
            return loaded.GetOrAdd(path, p =>
            {
                if (p.EndsWith(".cs"))
                    return new Script { ScriptType = PackedScene.FindGameClass(System.IO.Path.GetFileNameWithoutExtension(p), typeof(Object)) };
                if (p.EndsWith(".tscn") || p.EndsWith(".scn"))
                    return new PackedScene { ScenePath = p };
                return (Resource)Activator.CreateInstance(type);
            });
        }

        public static Object InstanceFromId(ulong instanceId) => Object.FromId(instanceId);

        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));

        public static float Randf()
        {
            lock (random)
                return (float)random.NextDouble();
        }
    }
}

namespace Godot.Collections
{
    public class Array : IEnumerable<object>
    {
        private readonly List<object> items;

        public Array(params object[] array)
        {
            items = new List<object>(array);
        }

        public void Add(object item) => items.Add(item);

        public IEnumerator<object> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
