/*
 * Keeps one UnityEngine.Pool ObjectPool of zombies per configured type and spawns and recycles
 * zombies through them. Awake maps each type to its prefab, builds the pools and prewarms them.
 * The pool callbacks activate and reset a zombie on Get and deactivate it on Release, and they are
 * what add to and remove from activeZombies. Spawn methods pick a row's spawn point and give the
 * zombie a cell in the last grid column, while ReturnZombieToPool finds a zombie's pool from its
 * object name. The query and area-effect methods scan activeZombies by GridPosition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Random = UnityEngine.Random;

public class ZombieManager : MonoBehaviour
{
    /// <summary>
    /// spawnPoints is indexed by row; GetSpawnPointForRow clamps indexes outside the array to the
    /// nearest end.
    /// </summary>
    [Header("僵尸生成点配置")]
    [Tooltip("僵尸生成点数组，按行排列")]
    [SerializeField] private Transform[] spawnPoints;
    
    [Header("管理器引用")]
    [SerializeField] private GridManager gridManager;
    
    [Header("僵尸预制体配置")]
    [SerializeField] private List<ZombiePrefabData> zombiePrefabs = new List<ZombiePrefabData>();
    
    [System.Serializable]
    public class ZombiePrefabData
    {
        /// <summary>
        /// Key for both zombiePools and zombiePrefabsDict; if two entries share a type, the later
        /// one replaces the earlier in each.
        /// </summary>
        public string zombieType;
        public GameObject zombiePrefab;
        [Tooltip("对象池的默认容量")]
        public int defaultCapacity = 10;
        /// <summary>
        /// maxPoolSize caps how many inactive zombies the pool keeps; a Release beyond that goes to
        /// OnZombieDestroyed and the object is destroyed.
        /// </summary>
        [Tooltip("对象池的最大容量")]
        public int maxPoolSize = 20;
        [Tooltip("预热僵尸数量")]
        public int preWarmCount = 5;
    }
    
    // 对象池字典，键为僵尸类型，值为对应的对象池
    private Dictionary<string, ObjectPool<BaseZombie>> zombiePools = new Dictionary<string, ObjectPool<BaseZombie>>();
    
    // 活跃僵尸列表
    private List<BaseZombie> activeZombies = new List<BaseZombie>();
    
    // 僵尸预制体的字典引用
    private Dictionary<string, GameObject> zombiePrefabsDict = new Dictionary<string, GameObject>();
    
    // 当前波次配置
    private LevelConfig currentLevelConfig;
    
    /// <summary>
    /// The prefab dictionary must be filled before InitializePools, because each pool's createFunc
    /// looks its prefab up there and PreWarmPool calls it at once.
    /// </summary>
    private void Awake()
    {
        // 初始化僵尸预制体字典
        foreach (var data in zombiePrefabs)
        {
            if (data.zombiePrefab != null)
            {
                // Entries without a prefab get no pool, so spawning that type logs an error in
                // SpawnZombie.
                zombiePrefabsDict[data.zombieType] = data.zombiePrefab;
            }
        }
        
        // 初始化僵尸对象池
        InitializePools();
        
        // 验证生成点是否存在
        ValidateSpawnPoints();
    }
    
    private void Start()
    {
        // 如果没有指定GridManager，则自动查找
        if (gridManager == null)
        {
            // Only SpawnZombieInRow reads gridManager, and it falls back to 8 columns when this
            // lookup fails.
            gridManager = FindObjectOfType<GridManager>();
            if (gridManager == null)
            {
                Debug.LogWarning("ZombieManager无法找到GridManager，某些功能可能无法正常工作");
            }
        }
    }
    
    // 设置当前波次配置
    public void SetWaveConfig(LevelConfig levelConfig)
    {
        currentLevelConfig = levelConfig;
    }
    
    // 验证生成点
    private void ValidateSpawnPoints()
    {
        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            Debug.LogWarning("没有配置僵尸生成点，请确保在Inspector中设置生成点数组");
        }
    }
    
    // 初始化对象池
    private void InitializePools()
    {
        foreach (var zombieData in zombiePrefabs)
        {
            // Each pool's createFunc lambda captures this entry's type. collectionCheck makes
            // Release throw InvalidOperationException for an object already in the pool, which
            // ReturnZombieToPool catches.
            if (zombieData.zombiePrefab != null)
            {
                // 创建对象池
                var pool = new ObjectPool<BaseZombie>(
                    createFunc: () => CreateZombie(zombieData.zombieType),
                    actionOnGet: OnZombieRetrieved,
                    actionOnRelease: OnZombieReleased,
                    actionOnDestroy: OnZombieDestroyed,
                    collectionCheck: true, // 开启集合检查，防止重复回收同一对象
                    defaultCapacity: zombieData.defaultCapacity,
                    maxSize: zombieData.maxPoolSize
                );
                
                // 将对象池添加到字典
                zombiePools[zombieData.zombieType] = pool;
                
                // 预加载对象
                PreWarmPool(pool, zombieData.preWarmCount, zombieData.zombieType);
            }
        }
    }
    
    // 预热对象池，预先创建一定数量的僵尸对象
    private void PreWarmPool(ObjectPool<BaseZombie> pool, int count, string zombieType)
    {
        Debug.Log($"预热僵尸对象池: {zombieType}, 数量: {count}");
        List<BaseZombie> preWarmZombies = new List<BaseZombie>();
        
        // All zombies are taken before any is released; releasing each right after Get would hand
        // back the same instance every time and create only one. With preWarmCount 5 and
        // maxPoolSize 20, five inactive zombies end up stored.
        for (int i = 0; i < count; i++)
        {
            // Each Get runs OnZombieRetrieved, activating the zombie and adding it to
            // activeZombies; the Release loop below undoes both.
            BaseZombie zombie = pool.Get();
            if (zombie != null)
            {
                preWarmZombies.Add(zombie);
            }
        }
        
        foreach (var zombie in preWarmZombies)
        {
            pool.Release(zombie);
        }
    }
    
    // 创建僵尸
    private BaseZombie CreateZombie(string zombieType)
    {
        if (zombiePrefabsDict.TryGetValue(zombieType, out GameObject prefab))
        {
            // Instances are parented under this manager. Instantiate names the copy with a (Clone)
            // suffix; resetting it to the prefab name lets GetZombieType match the object to its
            // type.
            GameObject zombieObj = Instantiate(prefab, transform);
            // 确保实例化的对象名称与预制体名称一致
            zombieObj.name = prefab.name;
            
            BaseZombie zombie = zombieObj.GetComponent<BaseZombie>();
            if (zombie != null)
            {
                // 确保僵尸启用射线检测功能
                ConfigureZombieForRaycastDetection(zombie);
                return zombie;
            }
            
            // 没有BaseZombie组件的实例无法使用，销毁它
            Destroy(zombieObj);
        }
        
        Debug.LogError($"无法创建僵尸类型: {zombieType}，预制体不存在或没有BaseZombie组件");
        // A null return reaches OnZombieRetrieved, which skips it, and then pool.Get() callers,
        // and both PreWarmPool and SpawnZombie check for it.
        return null;
    }
    
    // 配置僵尸射线检测
    private void ConfigureZombieForRaycastDetection(BaseZombie zombie)
    {
        // 反射访问并修改private字段
        var useRaycastField = typeof(BaseZombie).GetField("useRaycastDetection", 
            System.Reflection.BindingFlags.Instance | 
            System.Reflection.BindingFlags.NonPublic | 
            System.Reflection.BindingFlags.Public);
        
        // GetField returns null when BaseZombie has no such field, so each write is skipped rather
        // than failing.
        if (useRaycastField != null)
        {
            useRaycastField.SetValue(zombie, true);
        }
        
        // 确保植物层掩码正确设置
        var plantLayerMaskField = typeof(BaseZombie).GetField("plantLayerMask", 
            System.Reflection.BindingFlags.Instance | 
            System.Reflection.BindingFlags.NonPublic | 
            System.Reflection.BindingFlags.Public);
        
        if (plantLayerMaskField != null)
        {
            // 检查是否已有"Plants"层
            LayerMask plantLayer = LayerMask.GetMask("Plants");
            // GetMask returns 0 when no layer named "Plants" exists; writing that mask would make
            // the zombie's plant detection match nothing, so the field is left as it was.
            if (plantLayer.value == 0)
            {
                Debug.LogWarning("未找到Plants层，请确保项目中定义了Plants层");
                return;
            }
            
            plantLayerMaskField.SetValue(zombie, plantLayer);
        }
    }
    
    // 从对象池获取僵尸时
    private void OnZombieRetrieved(BaseZombie zombie)
    {
        // 创建失败时对象池传入null
        if (zombie == null) return;
        
        // Activated before ResetZombieState so the Animator is active when it is rebound and
        // updated.
        zombie.gameObject.SetActive(true);
        
        // 重置僵尸状态
        ResetZombieState(zombie);
        
        // 确保僵尸已添加到活跃列表
        if (!activeZombies.Contains(zombie))
        {
            // The Contains check stops duplicates; SpawnZombie and PreWarmPool rely on this
            // callback alone to register zombies.
            activeZombies.Add(zombie);
        }
    }
    

    // 重置僵尸状态
    private void ResetZombieState(BaseZombie zombie)
    {
        // 获取僵尸的动画控制器并重置状态
        Animator animator = zombie.GetComponent<Animator>();
        if (animator != null)
        {
            // 清空所有参数
            animator.Rebind();
            // Update(0) right after Rebind evaluates the default state at once, so the zombie does
            // not show the pose it had when released.
            animator.Update(0f);
            
            // 重置为初始状态
            foreach (var param in animator.parameters)
            {
                // Only Bool parameters and a Float named SpeedMultiplier are set here; triggers,
                // ints and other floats keep what Rebind left.
                if (param.type == AnimatorControllerParameterType.Bool)
                {
                    animator.SetBool(param.name, false);
                }
                else if (param.type == AnimatorControllerParameterType.Float && param.name == "SpeedMultiplier")
                {
                    animator.SetFloat(param.name, 1.0f);
                }
            }
        }
        
        // 重置碰撞体状态
        var colliders = zombie.GetComponents<Collider2D>();
        // GetComponents looks only at the zombie's own GameObject, so colliders on child objects
        // are not re-enabled here.
        foreach (var collider in colliders)
        {
            collider.enabled = true;
        }
        
        // 重置视觉表现
        var renderers = zombie.GetComponentsInChildren<SpriteRenderer>();
        // Renderers are searched through child objects too, unlike the colliders above. The
        // CancelInvoke after this only affects Invoke calls scheduled on the BaseZombie component.
        foreach (var renderer in renderers)
        {
            // 重置颜色
            renderer.color = Color.white;
        }
        
        // 确保没有延迟激活的协程
        zombie.CancelInvoke();
        
        Debug.Log($"从对象池重新激活僵尸: {zombie.zombieName}，已重置所有组件状态");
    }
    
    // 放回对象池时
    private void OnZombieReleased(BaseZombie zombie)
    {
        // 确保所有协程都已停止
        zombie.StopAllCoroutines();
        
        // 移除活跃僵尸
        activeZombies.Remove(zombie);
        
        // 禁用对象
        zombie.gameObject.SetActive(false);
    }
    
    // 销毁对象时
    private void OnZombieDestroyed(BaseZombie zombie)
    {
        // 确保从活跃列表移除
        activeZombies.Remove(zombie);
        
        // Runs when a Release exceeds maxPoolSize or the pool is cleared, so the zombie is dropped
        // from tracking and destroyed rather than kept.
        Destroy(zombie.gameObject);
    }
    
    /// <summary>
    /// 获取指定行的生成点
    /// </summary>
    /// <param name="row">行索引（0到spawnPoints.Length-1）</param>
    /// <returns>该行的生成点Transform</returns>
    public Transform GetSpawnPointForRow(int row)
    {
        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            Debug.LogError("没有配置僵尸生成点");
            return null;
        }
        
        // With five spawn points, row 7 uses index 4 and row -1 uses index 0.
        int safeRow = Mathf.Clamp(row, 0, spawnPoints.Length - 1);
        return spawnPoints[safeRow];
    }
    
    // 从指定行的生成点生成僵尸
    public BaseZombie SpawnZombieInRow(string zombieType, int row)
    {
        Transform spawnPoint = GetSpawnPointForRow(row);
        
        if (spawnPoint == null)
        {
            return null;
        }
        
        // 获取网格列数
        int gridColumns = gridManager != null ? gridManager.columns : 8;
        
        // 在网格右侧的y=row位置生成僵尸，确保从网格右侧开始行走
        Vector2Int gridPosition = new Vector2Int(gridColumns - 1, row);
        
        // 使用生成点的位置和旋转
        return SpawnZombie(zombieType, spawnPoint.position, spawnPoint.rotation, gridPosition);
    }
    
    // 在随机行的生成点生成僵尸
    public BaseZombie SpawnZombieInRandomRow(string zombieType)
    {
        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            Debug.LogError("没有配置僵尸生成点");
            return null;
        }
        
        // The int overload excludes the upper bound, so five spawn points give rows 0 to 4.
        int randomRow = Random.Range(0, spawnPoints.Length);
        return SpawnZombieInRow(zombieType, randomRow);
    }
    
    // 获取生成点数量
    public int GetSpawnPointCount()
    {
        return spawnPoints != null ? spawnPoints.Length : 0;
    }
    
    // 生成僵尸
    public BaseZombie SpawnZombie(string zombieType, Vector3 position, Quaternion rotation, Vector2Int gridPosition)
    {
        if (zombiePools.TryGetValue(zombieType, out ObjectPool<BaseZombie> pool))
        {
            // Get runs OnZombieRetrieved, so the zombie is already active and reset before it is
            // moved here; Get returns null if CreateZombie failed.
            BaseZombie zombie = pool.Get();
            if (zombie != null)
            {
                // 设置僵尸位置和旋转
                zombie.transform.position = position;
                zombie.transform.rotation = rotation;
                
                // 设置僵尸所在网格位置
                zombie.SetGridPosition(gridPosition);
                
                // 注意：活跃列表在OnZombieRetrieved中处理，保证所有从池中获取的僵尸都被添加
                
                return zombie;
            }
        }
        else
        {
            Debug.LogError($"僵尸类型不存在于对象池: {zombieType}");
        }
        
        return null;
    }
    
    // 将僵尸放回对象池
    public void ReturnZombieToPool(BaseZombie zombie)
    {
        // Released zombies are inactive, so returning the same zombie twice stops at the next
        // check before Release; its gameObject test relies on Unity's destroyed-object comparison.
        if (zombie == null) return;
        
        // 检查对象是否已经被销毁的更安全方式
        if (zombie == null || !zombie.gameObject || !zombie.gameObject.activeInHierarchy)
        {
            Debug.LogWarning("尝试回收已经被销毁或非活动的僵尸对象");
            return;
        }
        
        try
        {
            // 根据僵尸类型确定所属对象池
            string zombieType = GetZombieType(zombie);
            
            // 将僵尸放回对象池
            if (!string.IsNullOrEmpty(zombieType) && zombiePools.TryGetValue(zombieType, out ObjectPool<BaseZombie> pool))
            {
                // 确保对象源自对象池，而不是直接实例化的
                if (activeZombies.Contains(zombie))
                {
                    // Only listed zombies are released, which keeps objects never taken from this
                    // pool out of it.
                    pool.Release(zombie);
                }
                else
                {
                    Debug.LogWarning($"僵尸 {zombie.zombieName} 不在活跃列表中，可能已被回收");
                }
            }
            else
            {
                // 找不到对应的对象池，直接销毁
                activeZombies.Remove(zombie);
                // Without a matching pool the zombie is destroyed instead of stored.
                Destroy(zombie.gameObject);
            }
        }
        catch (System.InvalidOperationException e)
        {
            // 捕获并处理可能的对象池相关异常
            Debug.LogError($"对象池错误: {e.Message}");
            
            // 确保对象不会留在场景中
            if (activeZombies.Contains(zombie))
            {
                activeZombies.Remove(zombie);
            }
            if (zombie.gameObject)
            {
                Destroy(zombie.gameObject);
            }
        }
    }
    
    // 获取僵尸类型
    private string GetZombieType(BaseZombie zombie)
    {
        // When no prefab name matches, zombieName is returned instead, which only finds a pool if
        // it equals a configured zombieType.
        foreach (var pair in zombiePrefabsDict)
        {
            // 判断名称时要考虑可能的"(Clone)"后缀
            string prefabName = pair.Value.name;
            // An object named BasicZombie(Clone) becomes BasicZombie and is compared with each
            // prefab's name; the first dictionary entry that matches wins.
            string zombieGameObjectName = zombie.gameObject.name.Replace("(Clone)", "").Trim();
            if (prefabName == zombieGameObjectName)
            {
                return pair.Key;
            }
        }
        
        // 如果通过名称找不到，则尝试通过zombieName属性匹配
        return zombie.zombieName;
    }
    
    // 清理所有活跃僵尸
    public void ClearAllZombies()
    {
        // 创建当前活跃僵尸列表的副本进行遍历
        List<BaseZombie> zombiesToRemove = new List<BaseZombie>(activeZombies);
        
        // Iterates a copy because each return releases the zombie and OnZombieReleased removes it
        // from activeZombies, which would break a loop over the live list. The Clear afterwards
        // drops any entries that ReturnZombieToPool skipped, such as inactive ones.
        foreach (var zombie in zombiesToRemove)
        {
            ReturnZombieToPool(zombie);
        }
        
        // 清空活跃僵尸列表
        activeZombies.Clear();
    }
    
    // 获取指定类型的活跃僵尸
    public List<BaseZombie> GetActiveZombiesOfType(string zombieType)
    {
        List<BaseZombie> result = new List<BaseZombie>();
        
        foreach (var zombie in activeZombies)
        {
            // GetZombieType scans every configured prefab for each zombie, so this costs zombies
            // times types.
            if (GetZombieType(zombie) == zombieType)
            {
                result.Add(zombie);
            }
        }
        
        return result;
    }
    
    // 获取所有活跃的僵尸
    public List<BaseZombie> GetAllActiveZombies()
    {
        // Returns a copy, so callers can change it without touching the tracked list.
        return new List<BaseZombie>(activeZombies);
    }
    
    // 获取特定行的僵尸
    public List<BaseZombie> GetZombiesInRow(int row)
    {
        List<BaseZombie> result = new List<BaseZombie>();
        
        foreach (var zombie in activeZombies)
        {
            // GridPosition.y is the row, matching the y that SpawnZombieInRow sets.
            if (zombie.GridPosition.y == row)
            {
                result.Add(zombie);
            }
        }
        
        return result;
    }
    
    // 获取特定网格位置的僵尸
    public BaseZombie GetZombieAt(Vector2Int gridPosition)
    {
        // Returns the first match in the order zombies were added, and null when the cell is
        // empty.
        foreach (var zombie in activeZombies)
        {
            if (zombie.GridPosition == gridPosition)
            {
                return zombie;
            }
        }
        
        return null;
    }
    
    // 获取特定区域内的僵尸
    public List<BaseZombie> GetZombiesInArea(Vector2Int center, int radius)
    {
        List<BaseZombie> result = new List<BaseZombie>();
        
        foreach (var zombie in activeZombies)
        {
            // 计算曼哈顿距离
            int distance = Mathf.Abs(zombie.GridPosition.x - center.x) + Mathf.Abs(zombie.GridPosition.y - center.y);
            
            // Manhattan distance: center (3, 2) with radius 1 covers (3, 2), (2, 2), (4, 2), (3,
            // 1) and (3, 3); (4, 3) is 2 away and left out.
            if (distance <= radius)
            {
                result.Add(zombie);
            }
        }
        
        return result;
    }
    
    // 对区域内的僵尸造成伤害
    public void ApplyAreaDamage(Vector2Int center, int radius, float damage)
    {
        // The area list is a separate copy, so changes to activeZombies during TakeDamage do not
        // disturb this loop.
        List<BaseZombie> zombiesInArea = GetZombiesInArea(center, radius);
        
        foreach (var zombie in zombiesInArea)
        {
            zombie.TakeDamage(damage);
        }
    }
    
    // 对区域内的僵尸施加眩晕效果
    public void ApplyAreaStun(Vector2Int center, int radius, float duration)
    {
        List<BaseZombie> zombiesInArea = GetZombiesInArea(center, radius);
        
        foreach (var zombie in zombiesInArea)
        {
            zombie.ApplyStun(duration);
        }
    }
    
    // 对区域内的僵尸施加减速效果
    public void ApplyAreaSlow(Vector2Int center, int radius, float duration)
    {
        List<BaseZombie> zombiesInArea = GetZombiesInArea(center, radius);
        
        foreach (var zombie in zombiesInArea)
        {
            // The second argument is fixed at 0.5 for every area slow.
            zombie.ApplySlow(duration, 0.5f);
        }
    }
    
    // 对区域内的僵尸施加冰冻效果
    public void ApplyAreaFreeze(Vector2Int center, int radius, float duration)
    {
        List<BaseZombie> zombiesInArea = GetZombiesInArea(center, radius);
        
        foreach (var zombie in zombiesInArea)
        {
            zombie.ApplyFreeze(duration);
        }
    }
}
