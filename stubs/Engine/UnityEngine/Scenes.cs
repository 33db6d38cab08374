// Stand-in for UnityEngine.SceneManagement (Unity): scenes built by host-registered builders, additive loads, moves, unloads. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

internal sealed class SceneData
{
    public int handle;
    public string name;
    public string path;
    public bool loaded;
    public readonly List<GameObject> roots = new List<GameObject>();
}

public struct Scene : IEquatable<Scene>
{
    readonly SceneData data;

    internal Scene(SceneData data) => this.data = data;

    public int handle => data?.handle ?? 0;
    public string name => data?.name;
    public string path => data?.path;
    public bool isLoaded => data != null && data.loaded;
    public bool IsValid() => data != null && SceneManager.scenes.Contains(data);
    public GameObject[] GetRootGameObjects() => data?.roots.ToArray() ?? new GameObject[0];

    public static bool operator ==(Scene a, Scene b) => a.data == b.data;
    public static bool operator !=(Scene a, Scene b) => a.data != b.data;
    public bool Equals(Scene other) => data == other.data;
    public override bool Equals(object obj) => obj is Scene s && Equals(s);
    public override int GetHashCode() => handle;
    public override string ToString() => name ?? "(no scene)";
}

public enum LoadSceneMode
{
    Single,
    Additive
}

public enum LocalPhysicsMode
{
    None,
    Physics2D,
    Physics3D
}

public struct LoadSceneParameters
{
    public LoadSceneMode loadSceneMode;
    /// <summary>
    /// This stub stores localPhysicsMode but never reads it, so Physics2D or Physics3D creates no
    /// separate physics scene, as Unity does for those modes.
    /// </summary>
    public LocalPhysicsMode localPhysicsMode;

    public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode = LocalPhysicsMode.None)
    {
        loadSceneMode = mode;
        localPhysicsMode = physicsMode;
    }
}

public static class SceneManager
{
    sealed class Pending
    {
        public SceneData scene;
        public Action<Scene> build;
        public LoadSceneMode mode;
        public AsyncOperation op;
    }

    internal static readonly List<SceneData> scenes = new List<SceneData>();
    static readonly Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();
    static readonly List<Pending> pending = new List<Pending>();
    static SceneData active;
    static SceneData building;
    static SceneData dontDestroy;
    static int nextHandle;

    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    public static event UnityAction<Scene> sceneUnloaded;

    static SceneManager() => ResetAll();

    // Host-facing: the code that fills a scene (what the .unity file holds in Unity).
    public static void RegisterSceneBuilder(string scenePath, Action<Scene> build) => builders[scenePath] = build;

    internal static SceneData CreationScene => building ?? active;

    public static Scene GetActiveScene() => new Scene(active);

    public static Scene GetSceneByName(string name) => new Scene(Find(s => s.name == name));
    public static Scene GetSceneByPath(string path) => new Scene(Find(s => s.path == path));

    static SceneData Find(Predicate<SceneData> match) => scenes.Find(s => s != dontDestroy && match(s));

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
        LoadSceneAsync(sceneName, new LoadSceneParameters(mode));

    // The builder runs at the start of the next frame; then sceneLoaded and completed are raised.
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters)
    {
        string key = null;
        foreach (string k in builders.Keys)
        {
            if (k == sceneName || Path.ChangeExtension(k, null) == sceneName || Path.GetFileNameWithoutExtension(k) == sceneName)
            {
                key = k;
                break;
            }
        }
        if (key == null)
        {
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }
        var data = new SceneData { handle = ++nextHandle, name = Path.GetFileNameWithoutExtension(key), path = key };
        var p = new Pending { scene = data, build = builders[key], mode = parameters.loadSceneMode, op = new AsyncOperation() };
        pending.Add(p);
        return p.op;
    }

    internal static void ProcessPending()
    {
        foreach (Pending p in pending.ToArray())
        {
            if (!p.op.allowSceneActivation)
            {
                p.op.progress = 0.9f;
                continue;
            }
            pending.Remove(p);
            scenes.Add(p.scene);
            if (p.mode == LoadSceneMode.Single)
            {
                active = p.scene;
                foreach (SceneData s in scenes.ToArray())
                {
                    if (s != dontDestroy && s != p.scene)
                    {
                        Unload(s);
                    }
                }
            }
            SceneData previous = building;
            building = p.scene;
            try
            {
                p.build(new Scene(p.scene));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = previous;
            }
            p.scene.loaded = true;
            sceneLoaded?.Invoke(new Scene(p.scene), p.mode);
            p.op.Complete();
        }
    }

    public static AsyncOperation UnloadSceneAsync(string sceneName)
    {
        Scene s = GetSceneByName(sceneName);
        return UnloadSceneAsync(s.IsValid() ? s : GetSceneByPath(sceneName));
    }

    public static AsyncOperation UnloadSceneAsync(Scene scene)
    {
        SceneData d = Find(s => s.handle == scene.handle);
        if (d == null)
        {
            Debug.LogError("Scene to unload is invalid");
            return null;
        }
        // This stub unloads at once and hands back an operation that is already complete, whereas
        // Unity spreads an unload over later frames.
        Unload(d);
        var op = new AsyncOperation();
        op.Complete();
        return op;
    }

    static void Unload(SceneData d)
    {
        foreach (GameObject go in d.roots.ToArray())
        {
            Object.DestroyNow(go);
        }
        scenes.Remove(d);
        d.loaded = false;
        if (active == d)
        {
            // If no other scene is left, this stub makes an empty "Untitled" scene and makes it
            // active. Unity instead refuses to unload the last loaded scene and logs an error.
            active = scenes.Find(s => s != dontDestroy);
            if (active == null)
            {
                active = new SceneData { handle = ++nextHandle, name = "Untitled", path = "", loaded = true };
                scenes.Add(active);
            }
        }
        sceneUnloaded?.Invoke(new Scene(d));
    }

    public static void MoveGameObjectToScene(GameObject go, Scene scene)
    {
        SceneData d = scenes.Find(s => s.handle == scene.handle);
        if (go == null || d == null || go.transform.parent != null)
        {
            Debug.LogError("MoveGameObjectToScene: needs a root GameObject and a valid scene");
            return;
        }
        RemoveRoot(go);
        AddRoot(go, d);
    }

    internal static void MoveToDontDestroy(GameObject root)
    {
        if (root.sceneData == null)
        {
            return;
        }
        if (dontDestroy == null)
        {
            dontDestroy = new SceneData { handle = ++nextHandle, name = "DontDestroyOnLoad", path = "", loaded = true };
            scenes.Add(dontDestroy);
        }
        RemoveRoot(root);
        AddRoot(root, dontDestroy);
    }

    internal static void AddRoot(GameObject go, SceneData scene)
    {
        if (go.isPrefabAsset || scene == null)
        {
            return;
        }
        go.sceneData = scene;
        scene.roots.Add(go);
    }

    internal static void RemoveRoot(GameObject go)
    {
        go.sceneData?.roots.Remove(go);
        go.sceneData = null;
    }

    internal static IEnumerable<GameObject> AllLiveObjects()
    {
        var stack = new Stack<Transform>();
        foreach (SceneData s in scenes.ToArray())
        {
            foreach (GameObject root in s.roots.ToArray())
            {
                stack.Push(root.transform);
                while (stack.Count > 0)
                {
                    Transform t = stack.Pop();
                    if (t.gameObject.isDestroyed)
                    {
                        continue;
                    }
                    yield return t.gameObject;
                    for (int i = t.children.Count - 1; i >= 0; i--)
                    {
                        stack.Push(t.children[i]);
                    }
                }
            }
        }
    }

    internal static void ResetAll()
    {
        foreach (SceneData s in scenes.ToArray())
        {
            foreach (GameObject go in s.roots.ToArray())
            {
                Object.DestroyNow(go);
            }
        }
        scenes.Clear();
        builders.Clear();
        pending.Clear();
        building = null;
        dontDestroy = null;
        active = new SceneData { handle = ++nextHandle, name = "Boot", path = "Boot", loaded = true };
        scenes.Add(active);
    }
}
