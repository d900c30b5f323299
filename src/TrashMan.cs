using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of instances of one prefab, known by name. The spawn calls hand out an inactive pooled
/// instance, made active, or a new copy of the prefab when none is left.
/// </summary>
public class TrashManRecycleBin
{
    public GameObject prefab;
    public string name;

    private readonly Stack<GameObject> inactive = new Stack<GameObject>();

    public TrashManRecycleBin(GameObject prefab, string name)
    {
        this.prefab = prefab;
        this.name = name;
    }

    public int InactiveCount => inactive.Count;

    public GameObject spawnInstance()
    {
        GameObject go = null;
        // An instance destroyed while pooled (by a scene change, say) is dropped.
        while (go == null && inactive.Count > 0)
        {
            go = inactive.Pop();
        }
        if (go == null)
        {
            go = Object.Instantiate(prefab);
            go.name = prefab != null ? prefab.name : name;
            TrashMan.Track(go, this);
        }
        go.SetActive(true);
        return go;
    }

    public GameObject spawn() => spawnInstance();

    public GameObject Spawn() => spawnInstance();

    public GameObject SpawnNewOne() => spawnInstance();

    public GameObject InvokeSpawn() => spawnInstance();

    public GameObject RetainGameObject() => spawnInstance();

    public GameObject TakeInstance() => spawnInstance();

    public GameObject nextInstance() => spawnInstance();

    /// <summary>Deactivates go and keeps it for the next spawn.</summary>
    public void despawn(GameObject go)
    {
        go.SetActive(false);
        if (!inactive.Contains(go))
        {
            inactive.Push(go);
        }
    }
}

/// <summary>
/// The game's object pools. Objects spawned from a managed bin go back to it on despawn; any
/// other object is destroyed.
/// </summary>
public class TrashMan : MonoBehaviour
{
    private static TrashMan instance;
    private static readonly Dictionary<string, TrashManRecycleBin> binsByName = new Dictionary<string, TrashManRecycleBin>();
    private static readonly Dictionary<int, TrashManRecycleBin> binsByPrefab = new Dictionary<int, TrashManRecycleBin>();
    private static readonly Dictionary<int, TrashManRecycleBin> binsByInstance = new Dictionary<int, TrashManRecycleBin>();

    private static TrashMan Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("TrashMan");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TrashMan>();
            }
            return instance;
        }
    }

    internal static void Track(GameObject go, TrashManRecycleBin bin)
    {
        binsByInstance[go.GetInstanceID()] = bin;
    }

    /// <summary>Registers bin by its name and prefab. A bin whose name is already taken is ignored.</summary>
    public static void manageRecycleBin(TrashManRecycleBin bin)
    {
        if (bin == null || binsByName.ContainsKey(bin.name))
        {
            return;
        }
        binsByName.Add(bin.name, bin);
        if (bin.prefab != null)
        {
            binsByPrefab[bin.prefab.GetInstanceID()] = bin;
        }
    }

    public static TrashManRecycleBin recycleBinForGameObjectName(string name)
    {
        TrashManRecycleBin bin;
        return name != null && binsByName.TryGetValue(name, out bin) ? bin : null;
    }

    public static TrashManRecycleBin recycleBinForGameObject(GameObject go)
    {
        TrashManRecycleBin bin;
        if (go == null)
        {
            return null;
        }
        int id = go.GetInstanceID();
        return binsByPrefab.TryGetValue(id, out bin) || binsByInstance.TryGetValue(id, out bin) ? bin : null;
    }

    /// <summary>Spawns from the prefab's bin, or copies a prefab that has none.</summary>
    public static GameObject spawn(GameObject prefab, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
        TrashManRecycleBin bin;
        GameObject go;
        if (prefab != null && binsByPrefab.TryGetValue(prefab.GetInstanceID(), out bin))
        {
            go = bin.spawnInstance();
        }
        else
        {
            go = Instantiate(prefab);
        }
        Place(go, position, rotation);
        return go;
    }

    /// <summary>Spawns from the bin of that name; null when there is none.</summary>
    public static GameObject spawn(string gameObjectName, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
    {
        var bin = recycleBinForGameObjectName(gameObjectName);
        if (bin == null)
        {
            Debug.LogWarning("TrashMan: no recycle bin named " + gameObjectName);
            return null;
        }
        var go = bin.spawnInstance();
        Place(go, position, rotation);
        return go;
    }

    private static void Place(GameObject go, Vector3 position, Quaternion rotation)
    {
        go.transform.position = position;
        // default(Quaternion) is all zeros, which stands for no rotation given.
        go.transform.rotation = rotation.x == 0f && rotation.y == 0f && rotation.z == 0f && rotation.w == 0f ? Quaternion.identity : rotation;
    }

    public static void despawn(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        TrashManRecycleBin bin;
        if (binsByInstance.TryGetValue(go.GetInstanceID(), out bin))
        {
            bin.despawn(go);
        }
        else
        {
            Destroy(go);
        }
    }

    public static void despawnAfterDelay(GameObject go, float delay)
    {
        if (go != null)
        {
            Instance.StartCoroutine(DespawnLater(go, delay));
        }
    }

    private static IEnumerator DespawnLater(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        despawn(go);
    }
}
