// Stand-in for Godot 3.5's own C# API: Node, Viewport, SceneTree, SceneTreeTimer.
// Written from its callers and Godot's documented behaviour; no engine source. There is no renderer: the tree,
// its callbacks and its frame loop are all there is.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Node : Object
    {
        private static readonly ConcurrentQueue<Node> deleteQueue = new ConcurrentQueue<Node>();

        [NonSerialized] private Node parent;
        [NonSerialized] private List<Node> children = new List<Node>();
        [NonSerialized] private SceneTree tree;
        [NonSerialized] private bool readyNotified;
        [NonSerialized] private bool readyDone;
        [NonSerialized] private bool madeOnLookup;
        [NonSerialized] private bool queuedForDeletion;
        private string name = "";

        public string Name
        {
            get => name;
            set => name = parent == null ? value : parent.UniqueName(this, value);
        }

        public virtual void _EnterTree()
        {
        }

        public virtual void _Ready()
        {
        }

        public virtual void _Process(float delta)
        {
        }

        public virtual void _PhysicsProcess(float delta)
        {
        }

        public virtual void _Input(InputEvent @event)
        {
        }

        public virtual void _UnhandledInput(InputEvent @event)
        {
        }

        internal virtual void ReadyInternal()
        {
        }

        internal virtual void ProcessInternal(float delta)
        {
        }

        // What a scene would have set on a node that it holds.
        internal virtual void MadeByLookup()
        {
        }

        private string UniqueName(Node node, string wanted)
        {
            if (string.IsNullOrEmpty(wanted))
                wanted = node.GetType().Name;
            string unique = wanted;
            for (int i = 2; children.Any(c => c != node && c.name == unique); i++)
                unique = wanted + i;
            return unique;
        }

        /// <summary>
        /// legibleUniqueName is ignored: a clashing name always gets 2, 3 and so on appended, the
        /// form Godot uses only when it is true. A node that already has a parent throws here,
        /// where Godot reports an error and leaves the node where it is.
        /// </summary>
        public void AddChild(Node node, bool legibleUniqueName = false)
        {
            if (node.parent != null)
                throw new InvalidOperationException($"{node} already has a parent");
            node.name = UniqueName(node, node.name);
            node.parent = this;
            children.Add(node);
            if (tree != null)
            {
                node.PropagateEnterTree(tree);
                if (readyNotified)
                    node.PropagateReady();
            }
        }

        /// <summary>
        /// Throws for a node that isn't a child, where Godot reports an error and returns.
        /// </summary>
        public void RemoveChild(Node node)
        {
            if (node.parent != this)
                throw new InvalidOperationException($"{node} is not a child of {this}");
            if (tree != null)
                node.PropagateExitTree();
            children.Remove(node);
            node.parent = null;
        }

        internal void PropagateEnterTree(SceneTree enteringTree)
        {
            var before = children.ToArray();
            tree = enteringTree;
            _EnterTree();
            foreach (var child in before)
            {
                if (child.parent == this && child.tree != enteringTree)
                    child.PropagateEnterTree(enteringTree);
            }
        }

        internal void PropagateReady()
        {
            readyNotified = true;
            foreach (var child in children.ToArray())
            {
                if (child.parent == this && child.tree != null)
                    child.PropagateReady();
            }
            if (!readyDone)
            {
                readyDone = true;
                _Ready();
                ReadyInternal();
            }
        }

        private void PropagateExitTree()
        {
            foreach (var child in children.ToArray().Reverse())
                child.PropagateExitTree();
            EmitSignal("tree_exiting");
            if (tree.CurrentScene == this)
                tree.CurrentScene = null;
            tree = null;
            readyNotified = false;
        }

        public bool IsInsideTree() => tree != null;

        public SceneTree GetTree() => tree;

        public Node GetParent() => parent;

        public T GetParent<T>() where T : class => (T)(object)parent;

        public T GetParentOrNull<T>() where T : class => parent as T;

        public int GetChildCount() => children.Count;

        public Node GetChild(int idx) => children[idx];

        public T GetChild<T>(int idx) where T : class => (T)(object)children[idx];

        public Godot.Collections.Array GetChildren() => new Godot.Collections.Array(children.ToArray());

        /// <summary>
        /// Walks to the topmost ancestor even outside a tree, so a detached node gets a path from
        /// its own top; Godot reports an error for a node that is not inside the tree.
        /// </summary>
        public NodePath GetPath()
        {
            var names = new List<string>();
            for (Node n = this; n != null; n = n.parent)
                names.Insert(0, n.name);
            return "/" + string.Join("/", names);
        }

        public bool HasNode(NodePath path) => Find(path, null) != null;

        public Node GetNodeOrNull(NodePath path) => Find(path, null);

        public T GetNodeOrNull<T>(NodePath path) where T : class => Find(path, null) as T;

        public Node GetNode(NodePath path) => Find(path, typeof(Node));

        public T GetNode<T>(NodePath path) where T : class => (T)(object)Find(path, typeof(T));

        // Scenes are not shipped: a node that a scene would hold is made on its first look-up (when `make` is given),
        // and made again as a subclass when a later look-up asks for one.
        private Node Find(string path, Type make)
        {
            // A leading slash is dropped, so an absolute path is resolved from this node like a
            // relative one, where Godot starts it from the root; a "." part is looked up as a
            // child's name rather than meaning this node.
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            Type lastType = make == null ? null : MadeType(parts.Last(), make);
            Node current = this;
            for (int i = 0; i < parts.Length && current != null; i++)
            {
                if (parts[i] == "..")
                {
                    current = current.parent;
                    continue;
                }
                bool last = i == parts.Length - 1;
                Node next = current.children.FirstOrDefault(c => c.name == parts[i]);
                if (make != null)
                {
                    Type wanted = last ? lastType : MadeType(parts[i], null) ?? WayType(lastType);
                    if (next == null)
                        next = current.Make(parts[i], wanted);
                    else if (next.madeOnLookup && !wanted.IsInstanceOfType(next) && next.GetType().IsAssignableFrom(wanted))
                        next = next.ReplaceWith(wanted);
                }
                current = next;
            }
            return current;
        }

        private static readonly Dictionary<string, Type> nodeClasses = typeof(Node).Assembly.GetTypes()
            .Where(t => typeof(Node).IsAssignableFrom(t) && !t.IsAbstract).ToDictionary(t => t.Name);

        private static Type MadeType(string name, Type asked)
        {
            nodeClasses.TryGetValue(name, out var named);
            if (asked == null || (named != null && asked.IsAssignableFrom(named)))
                return named;
            return asked.IsAbstract || !typeof(Node).IsAssignableFrom(asked) ? typeof(Node) : asked;
        }

        private static Type WayType(Type last)
        {
            if (typeof(Control).IsAssignableFrom(last))
                return typeof(Control);
            return typeof(Spatial).IsAssignableFrom(last) ? typeof(Spatial) : typeof(Node);
        }

        private Node Make(string nodeName, Type type)
        {
            var node = (Node)Activator.CreateInstance(type);
            node.madeOnLookup = true;
            node.name = nodeName;
            node.MadeByLookup();
            AddChild(node);
            return node;
        }

        private Node ReplaceWith(Type type)
        {
            var replacement = (Node)Activator.CreateInstance(type);
            CopyGodotState(this, replacement);
            replacement.madeOnLookup = true;
            replacement.parent = parent;
            parent.children[parent.children.IndexOf(this)] = replacement;
            replacement.children = children;
            foreach (var child in children)
                child.parent = replacement;
            children = new List<Node>();
            parent = null;
            if (tree != null)
            {
                replacement.tree = tree;
                replacement.readyNotified = true;
                tree = null;
                replacement._EnterTree();
                replacement.readyDone = true;
                replacement._Ready();
            }
            Release();
            return replacement;
        }

        /// <summary>
        /// flags are ignored: every copy is made the same way whatever is asked.
        /// </summary>
        public Node Duplicate(int flags = 15)
        {
            var copy = (Node)Activator.CreateInstance(GetType());
            CopyGodotState(this, copy);
            foreach (var child in children)
                copy.AddChild(child.Duplicate(flags));
            return copy;
        }

        public void QueueFree()
        {
            if (!queuedForDeletion)
            {
                queuedForDeletion = true;
                deleteQueue.Enqueue(this);
            }
        }

        public override void Free()
        {
            parent?.RemoveChild(this);
            foreach (var child in children.ToArray())
                child.Free();
            base.Free();
        }

        internal static bool FlushDeletes()
        {
            bool any = false;
            while (deleteQueue.TryDequeue(out var node))
            {
                any = true;
                if (IsInstanceValid(node))
                    node.Free();
            }
            return any;
        }

        public SceneTreeTween CreateTween()
        {
            var tween = new SceneTreeTween(this);
            tree.Add(tween);
            return tween;
        }

        internal IEnumerable<Node> Walk()
        {
            yield return this;
            foreach (var child in children.ToArray())
            {
                foreach (var n in child.Walk())
                    yield return n;
            }
        }
    }

    public class Viewport : Node
    {
        public Vector2 Size { get; set; }
    }

    public class SceneTreeTimer : Reference
    {
        public float TimeLeft { get; set; }
    }

    // The main loop: the host calls _Initialize once, then _Iteration and _Idle each frame, as Godot's does.
    public class SceneTree : Object
    {
        internal static float PhysicsDelta = 1 / 60f;

        private readonly List<SceneTreeTimer> timers = new List<SceneTreeTimer>();
        private readonly List<SceneTreeTween> tweens = new List<SceneTreeTween>();
        private bool inputHandled;

        public SceneTree()
        {
            Root = new Viewport { Name = "root", Size = OS.WindowSize };
        }

        public Viewport Root { get; }

        public Node CurrentScene { get; set; }

        public virtual void _Initialize()
        {
            Root.PropagateEnterTree(this);
            Root.PropagateReady();
        }

        private List<Node> Live() => Root.Walk().ToList();

        public virtual bool _Iteration(float delta)
        {
            PhysicsDelta = delta;
            foreach (var ev in Input.TakeEvents())
            {
                inputHandled = false;
                var nodes = Live();
                nodes.Reverse();
                foreach (var node in nodes.TakeWhile(n => !inputHandled).Where(n => n.GetTree() == this))
                    node._Input(ev);
                // There is no GUI pass between these loops: Control._GuiInput is never called,
                // unlike Godot, which offers the event to controls between _Input and
                // _UnhandledInput.
                foreach (var node in nodes.TakeWhile(n => !inputHandled).Where(n => n.GetTree() == this))
                    node._UnhandledInput(ev);
            }
            foreach (var node in Live().Where(n => n.GetTree() == this))
                node._PhysicsProcess(delta);
            return false;
        }

        public virtual bool _Idle(float delta)
        {
            foreach (var node in Live().Where(n => n.GetTree() == this))
                node._Process(delta);
            foreach (var node in Live().Where(n => n.GetTree() == this))
                node.ProcessInternal(delta);
            foreach (var timer in timers.ToArray())
            {
                timer.TimeLeft -= delta;
                if (timer.TimeLeft <= 0)
                {
                    timers.Remove(timer);
                    timer.EmitSignal("timeout");
                }
            }
            foreach (var tween in tweens.ToArray())
            {
                if (!tween.Step(delta))
                    tweens.Remove(tween);
            }
            foreach (var item in Live().OfType<CanvasItem>().Where(n => n.GetTree() == this))
                item.DrawIfRequested();
            do
            {
                FlushDeferred();
            } while (Node.FlushDeletes());
            return false;
        }

        public void SetInputAsHandled() => inputHandled = true;

        /// <summary>
        /// pauseModeProcess is ignored, as this tree never pauses.
        /// </summary>
        public SceneTreeTimer CreateTimer(float timeSec, bool pauseModeProcess = true)
        {
            var timer = new SceneTreeTimer { TimeLeft = timeSec };
            timers.Add(timer);
            return timer;
        }

        internal void Add(SceneTreeTween tween) => tweens.Add(tween);
    }
}
