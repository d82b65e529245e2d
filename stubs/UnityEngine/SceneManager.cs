// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode). Scene files are not
// here: the host registers each scene as the root components the game's code shows for it
// (RegisterScene, stand-in only), and loading builds one GameObject per type, named after it. A Single
// load first destroys every root object not marked DontDestroyOnLoad. The first load after start (or
// PlayerLoop.Reset) also runs the [RuntimeInitializeOnLoadMethod] methods, as the player does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        internal int m_Handle;
        internal string m_Name;
        internal int m_BuildIndex;

        internal Scene(int handle, string name, int buildIndex)
        {
            m_Handle = handle;
            m_Name = name;
            m_BuildIndex = buildIndex;
        }

        public string name { get { return m_Name; } }

        public int buildIndex { get { return m_Handle == 0 ? -1 : m_BuildIndex; } }

        public bool IsValid() { return m_Handle != 0; }

        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }

        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }

        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }

        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Type[]> s_Registry = new Dictionary<string, Type[]>();

        static Scene s_Active;
        static int s_NextHandle;
        static bool s_InitializersRun;

        class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }

        static readonly List<Pending> s_Pending = new List<Pending>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // Stand-in only: the scene of that name is these root components, in this order (a build index
        // is given in registration order). Registering a name again replaces its roots.
        public static void RegisterScene(string name, params Type[] rootComponents)
        {
            foreach (Type t in rootComponents)
                if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
                    throw new ArgumentException("RegisterScene: " + t + " is not a concrete Component type");
            if (!s_Registry.ContainsKey(name)) s_Names.Add(name);
            s_Registry[name] = (Type[])rootComponents.Clone();
        }

        // Stand-in only.
        public static bool IsRegistered(string name)
        {
            return name != null && s_Registry.ContainsKey(SceneName(name));
        }

        public static Scene GetActiveScene()
        {
            return s_Active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        // Outside a frame the scene loads at once; during a frame, at the end of it.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            string name = Resolve(sceneName);
            if (name == null) return;
            if (PlayerLoop.InFrame) s_Pending.Add(new Pending { name = name, mode = mode });
            else Load(name, mode);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            string name = NameOf(sceneBuildIndex);
            if (name != null) LoadScene(name, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        // The scene loads at the start of the next frame (once allowSceneActivation is true), then the
        // operation is done.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            string name = Resolve(sceneName);
            if (name == null) return null;
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add(new Pending { name = name, mode = mode, op = op });
            return op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            string name = NameOf(sceneBuildIndex);
            return name == null ? null : LoadSceneAsync(name, mode);
        }

        static string SceneName(string sceneNameOrPath)
        {
            return Path.GetFileNameWithoutExtension(sceneNameOrPath.Replace('\\', '/'));
        }

        static string Resolve(string sceneName)
        {
            string name = sceneName == null ? null : SceneName(sceneName);
            if (name != null && s_Registry.ContainsKey(name)) return name;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }

        static string NameOf(int buildIndex)
        {
            if (buildIndex >= 0 && buildIndex < s_Names.Count) return s_Names[buildIndex];
            Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
            return null;
        }

        // PlayerLoop, at the start of a frame: asynchronous loads asked for before it.
        internal static void ProcessFrameStart()
        {
            foreach (Pending p in s_Pending.ToArray())
            {
                if (p.op == null) continue;
                if (!p.op.allowSceneActivation)
                {
                    p.op.SetProgress(0.9f);
                    continue;
                }
                s_Pending.Remove(p);
                Load(p.name, p.mode);
                p.op.SetDone();
            }
        }

        // PlayerLoop, at the end of a frame: LoadScene calls made during it.
        internal static void ProcessFrameEnd()
        {
            foreach (Pending p in s_Pending.ToArray())
            {
                if (p.op != null) continue;
                s_Pending.Remove(p);
                Load(p.name, p.mode);
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (!s_InitializersRun) RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.s_All.ToArray())
                    if (!go.m_Destroyed && (object)go.transform.m_Parent == null && go.IsLive && !go.m_DontDestroyOnLoad) Object.DestroyImmediate(go);
            }
            Scene old = s_Active;
            Scene scene = new Scene(++s_NextHandle, name, s_Names.IndexOf(name));
            if (mode == LoadSceneMode.Single) s_Active = scene;

            // All roots exist (with their blank fields) before any of them gets Awake, as in a scene file.
            List<GameObject> roots = new List<GameObject>();
            foreach (Type t in s_Registry[name])
            {
                GameObject go = new GameObject(t.Name);
                go.m_IsAsset = true;
                go.AddComponent(t);
                roots.Add(go);
            }
            SerializationStandIn.LinkSceneRoots(roots);
            Lifecycle.GoLive(roots);

            if (mode == LoadSceneMode.Single && activeSceneChanged != null) Raise(() => activeSceneChanged(old, scene));
            if (sceneLoaded != null) Raise(() => sceneLoaded(scene, mode));
            if (!s_InitializersRun)
            {
                s_InitializersRun = true;
                RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
            }
        }

        static void Raise(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // The static [RuntimeInitializeOnLoadMethod] methods of the loaded non-system assemblies.
        static void RunInitializers(RuntimeInitializeLoadType when)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string n = assembly.GetName().Name;
                if (n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard" || n.StartsWith("xunit")) continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type t in types)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (a == null || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                        bool before = a.loadType != RuntimeInitializeLoadType.AfterSceneLoad;
                        if (before != (when == RuntimeInitializeLoadType.BeforeSceneLoad)) continue;
                        Raise(() => m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null));
                    }
                }
            }
        }

        // PlayerLoop.Reset: no scene is loaded; the registry stays.
        internal static void ResetState()
        {
            s_Active = default(Scene);
            s_Pending.Clear();
            s_InitializersRun = false;
        }
    }
}
