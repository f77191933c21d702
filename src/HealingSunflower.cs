/*
 * Heals nearby plants and produces sunlight on two independent coroutines. They are started in
 * Start, restarted in OnEnable for pooled reuse, and stopped together in OnDisable. Each loop
 * continues only while the plant is alive and neither Frozen nor Sleeping, so entering those
 * states ends it at its next check, and ChangeState restarts both loops when the plant leaves
 * them. The heal loop refreshes a cached list of plants on plantLayer within healRadius, at most
 * every detectionInterval seconds, then heals every plant below 99% health. The sun loop waits
 * before each spawn, so the first sunlight arrives one full interval after the loop starts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class HealingSunflower : BasePlant
{
    [Header("治疗设置")]
    [SerializeField] private float healAmount = 5f;                   // 每次治疗量
    [SerializeField] private float healInterval = 5f;                 // 治疗间隔(秒)
    [SerializeField] private float healRadius = 2f;                   // 治疗范围
    [SerializeField] private string healEffectType = "heal";          // 治疗特效类型
    
    [Header("阳光生产设置")]
    [SerializeField] private float sunProductionInterval = 20f;       // 阳光生产间隔(秒)
    [SerializeField] private int sunAmount = 25;                      // 产生的阳光数量
    [SerializeField] private LayerMask plantLayer;                    // 植物层
    [SerializeField] private Transform sunSpawnPoint;                 // 阳光生成点（通常是植物位置）
    
    // 协程引用
    private Coroutine healCoroutine;
    private Coroutine sunProductionCoroutine;
    
    // 植物检测缓存
    private List<BasePlant> nearbyPlants = new List<BasePlant>();
    private float detectionInterval = 2f; // 每2秒刷新附近植物列表
    private float lastDetectionTime = 0f;

    protected override void Awake()
    {
        base.Awake();
        
        // 设置植物基础属性
        plantName = "医花葵";
        description = "能够治疗周围植物并产生阳光的向日葵";
        
        // 确保阳光生成点存在
        if (sunSpawnPoint == null)
        {
            // With this fallback, ProduceSunlight can read sunSpawnPoint.position without a null
            // check.
            sunSpawnPoint = transform;
        }
    }
    
    protected override void Start()
    {
        base.Start();
        
        // 开始治疗和阳光生产
        StartHealingRoutine();
        // OnEnable runs before Start and may already have started the loops. The helpers stop
        // those handles first, so each loop runs only once.
        StartSunProduction();
    }
    
    // 在启用时也启动协程（可能在池中被重用）
    private void OnEnable()
    {
        if (isAlive && healCoroutine == null)
        {
            StartHealingRoutine();
        }
        
        if (isAlive && sunProductionCoroutine == null)
        {
            StartSunProduction();
        }
    }
    
    // 在禁用时停止协程
    private void OnDisable()
    {
        // This stops both loops, and clearing the handles lets OnEnable restart them when the
        // pooled plant is enabled again.
        StopAllCoroutines();
        healCoroutine = null;
        sunProductionCoroutine = null;
    }

    // 开始周期性治疗
    private void StartHealingRoutine()
    {
        if (healCoroutine != null)
        {
            StopCoroutine(healCoroutine);
        }
        healCoroutine = StartCoroutine(HealNearbyPlantsRoutine());
    }
    
    // 开始阳光生产
    private void StartSunProduction()
    {
        if (sunProductionCoroutine != null)
        {
            StopCoroutine(sunProductionCoroutine);
        }
        sunProductionCoroutine = StartCoroutine(ProduceSunlightRoutine());
    }
    
    // 周期性治疗附近植物的协程
    private IEnumerator HealNearbyPlantsRoutine()
    {
        // The condition is checked after each wait, so a plant that freezes during the wait ends
        // the loop before the next heal.
        while (isAlive && currentState != PlantState.Frozen && currentState != PlantState.Sleeping)
        {
            // 更新附近植物列表
            UpdateNearbyPlants();
            
            // 对附近的植物进行治疗
            if (nearbyPlants.Count > 0)
            {
                HealNearbyPlants();
            }
            
            yield return new WaitForSeconds(healInterval);
        }
    }
    
    // 更新附近植物列表
    private void UpdateNearbyPlants()
    {
        // 限制检测频率
        if (Time.time - lastDetectionTime < detectionInterval)
        {
            return;
        }
        
        lastDetectionTime = Time.time;
        
        // 清空现有列表
        nearbyPlants.Clear();
        
        // 使用Physics2D检测附近的植物
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, healRadius, plantLayer);
        
        foreach (Collider2D collider in colliders)
        {
            // 排除自身
            if (collider.gameObject == this.gameObject)
            {
                continue;
            }
            
            BasePlant plant = collider.GetComponent<BasePlant>();
            // Plants whose component is disabled or inactive are not added.
            if (plant != null && plant.isActiveAndEnabled)
            {
                nearbyPlants.Add(plant);
            }
        }
    }
    
    // 对附近的植物进行治疗
    private void HealNearbyPlants()
    {
        foreach (BasePlant plant in nearbyPlants)
        {
            // 如果植物血量未满，则进行治疗
            if (plant.GetHealthPercentage() < 0.99f)
            {
                plant.Heal(healAmount);
                
                // 播放治疗特效
                PlayHealEffect(plant.transform.position);
            }
        }
    }
    
    // 播放治疗特效
    private void PlayHealEffect(Vector3 position)
    {
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(healEffectType))
        {
            ParticleEffectManager.Instance.PlayEffect(healEffectType, position, Quaternion.identity);
        }
    }
    
    // 周期性生产阳光的协程
    private IEnumerator ProduceSunlightRoutine()
    {
        while (isAlive && currentState != PlantState.Frozen && currentState != PlantState.Sleeping)
        {
            // The wait comes before the spawn, and isAlive can change during it, so it is checked
            // again below.
            yield return new WaitForSeconds(sunProductionInterval);
            
            if (isAlive)  // 再次检查，确保植物未死亡
            {
                ProduceSunlight();
            }
        }
    }
    
    // 生产阳光
    private void ProduceSunlight()
    {
        // 查找阳光管理器
        SunlightManager sunlightManager = FindObjectOfType<SunlightManager>();
        if (sunlightManager != null)
        {
            // 在植物位置生成阳光
            sunlightManager.SpawnSunlightAtPosition(sunSpawnPoint.position, sunAmount);
            
            // 播放阳光生产音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX("points");
            }
        }
    }
    
    // 可视化治疗范围
    private void OnDrawGizmosSelected()
    {
        // 绘制治疗范围
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, healRadius);
    }
    
    // 在状态改变时重新启动/停止协程
    public override void ChangeState(PlantState newState)
    {
        // The old state must be read before base.ChangeState replaces it.
        PlantState oldState = currentState;
        base.ChangeState(newState);
        
        // 如果从冰冻或睡眠状态恢复，重新启动协程
        if ((oldState == PlantState.Frozen || oldState == PlantState.Sleeping) && 
            (newState != PlantState.Frozen && newState != PlantState.Sleeping))
        {
            StartHealingRoutine();
            StartSunProduction();
        }
    }
}
