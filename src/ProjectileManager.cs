/*
 * Recycles projectile objects through one Unity ObjectPool per projectile type string. EnsurePools
 * builds every pool on its first call, from Start or from GetProjectile, so a request made before
 * Start still finds its pool. GetProjectile places and activates a pooled object and hands it the
 * pool it came from. ReleaseProjectile returns a projectile to the pool it is given, or destroys
 * it when the pool is null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

/// <summary>
/// One pool per projectile prefab, keyed by the prefab's Projectile.ProjectileType. Pools are
/// built on first use.
/// </summary>
public class ProjectileManager : MonoBehaviour
{
    public static ProjectileManager Instance { get; private set; }

    [Header("子弹预制体")]
    [SerializeField] private List<GameObject> projectilePrefabs = new List<GameObject>(); // 每个预制体需带Projectile组件

    [Header("对象池设置")]
    [SerializeField] private int defaultPoolCapacity = 20;
    [SerializeField] private int maxPoolSize = 200;

    private Dictionary<string, ObjectPool<Projectile>> pools;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        EnsurePools();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void EnsurePools()
    {
        if (pools != null)
        {
            return;
        }

        pools = new Dictionary<string, ObjectPool<Projectile>>();
        // Skips null prefabs, prefabs without a Projectile, and prefabs whose type is already
        // added, so the first prefab of each type wins.
        foreach (GameObject prefab in projectilePrefabs)
        {
            if (prefab == null)
            {
                continue;
            }

            Projectile prefabProjectile = prefab.GetComponent<Projectile>();
            if (prefabProjectile == null)
            {
                Debug.LogWarning($"子弹预制体 {prefab.name} 没有Projectile组件");
                continue;
            }

            string type = prefabProjectile.ProjectileType;
            if (pools.ContainsKey(type))
            {
                Debug.LogWarning($"重复的子弹类型: {type}");
                continue;
            }

            // The arguments are, in order: create a fresh instance; no get action, since
            // GetProjectile activates the object itself; deactivate on release; destroy the
            // objects the pool drops once it already holds maxPoolSize; no check for double
            // release; initial capacity; maximum size.
            pools.Add(type, new ObjectPool<Projectile>(
                () => Instantiate(prefab).GetComponent<Projectile>(),
                null,
                projectile => projectile.gameObject.SetActive(false),
                projectile =>
                {
                    if (projectile != null)
                    {
                        Destroy(projectile.gameObject);
                    }
                },
                false,
                defaultPoolCapacity,
                maxPoolSize));
        }
    }

    public Projectile GetProjectile(string type, Vector3 position, Quaternion rotation)
    {
        EnsurePools();

        ObjectPool<Projectile> pool;
        // A null, empty or unregistered type logs a warning and returns null.
        if (string.IsNullOrEmpty(type) || !pools.TryGetValue(type, out pool))
        {
            Debug.LogWarning($"未找到子弹类型: {type}");
            return null;
        }

        Projectile projectile = pool.Get();
        if (projectile == null)
        {
            return null;
        }

        projectile.transform.position = position;
        projectile.transform.rotation = rotation;
        // The position and rotation are set before activation, so anything that runs on enable
        // already sees the new pose.
        projectile.gameObject.SetActive(true);
        // Hands over the pool this object came from, which ReleaseProjectile takes as its second
        // argument to return it there.
        projectile.Initialize(pool);
        return projectile;
    }

    public void ReleaseProjectile(Projectile projectile, ObjectPool<Projectile> pool)
    {
        if (projectile == null)
        {
            return;
        }

        if (pool != null)
        {
            // If the pool already holds maxPoolSize inactive objects, the pool destroys the
            // projectile through the destroy action instead of keeping it.
            pool.Release(projectile);
        }
        else
        {
            Destroy(projectile.gameObject);
        }
    }
}
