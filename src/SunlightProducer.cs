/*
 * Spawns sunAmount sunlight through SunlightManager at sunSpawnPoint every sunProductionInterval
 * seconds. It only produces while the attached BasePlant is alive and neither frozen nor sleeping,
 * and adds a sound and a particle cue when these are set. StartSunProduction stops any running
 * routine before starting a new one, so Start, OnEnable and SetProductionInterval can all call it
 * without stacking routines. The manager is found by scene search in Start and searched again at
 * spawn time if still missing.
 */
using System.Collections;
using UnityEngine;

// 阳光生产控制器脚本，可以附加到任何植物上
[RequireComponent(typeof(BasePlant))]
public class SunlightProducer : MonoBehaviour
{
    [Header("阳光生产设置")]
    [SerializeField] private float sunProductionInterval = 24f; // 默认24秒生产一次
    [SerializeField] private int sunAmount = 25; // 默认生产25个阳光
    [SerializeField] private Transform sunSpawnPoint; // 阳光生成点，默认为植物位置
    [SerializeField] private string sunProductionSoundEffect = "points"; // 阳光生产音效
    
    [Header("视觉提示设置")]
    [SerializeField] private bool showProductionVisualCue = true; // 是否显示生产提示
    [SerializeField] private string visualCueEffectType = "shine"; // 使用闪光效果
    
    private BasePlant basePlant;
    private SunlightManager sunlightManager;
    private Coroutine sunProductionCoroutine;
    
    private void Awake()
    {
        basePlant = GetComponent<BasePlant>();
        
        // 如果没有设置阳光生成点，则使用植物的位置
        if (sunSpawnPoint == null)
        {
            sunSpawnPoint = transform;
        }
    }
    
    private void Start()
    {
        // 获取SunlightManager实例
        sunlightManager = FindObjectOfType<SunlightManager>();
        if (sunlightManager == null)
        {
            Debug.LogWarning("未找到SunlightManager，阳光生产功能可能无法正常工作");
        }
        
        // 开始生产阳光
        StartSunProduction();
    }
    
    private void OnEnable()
    {
        // 当组件启用时重新开始生产阳光
        if (basePlant != null && basePlant.isActiveAndEnabled)
        {
            // On the first enable this runs before Start, so the routine starts here and Start
            // then restarts it, replacing it rather than adding a second.
            if (sunProductionCoroutine == null)
            {
                StartSunProduction();
            }
        }
    }
    
    private void OnDisable()
    {
        // 当组件禁用时停止生产阳光
        StopSunProduction();
    }
    
    public void StartSunProduction()
    {
        StopSunProduction(); // 确保没有已存在的协程
        sunProductionCoroutine = StartCoroutine(ProduceSunlightRoutine());
    }
    
    public void StopSunProduction()
    {
        if (sunProductionCoroutine != null)
        {
            StopCoroutine(sunProductionCoroutine);
            sunProductionCoroutine = null;
        }
    }
    
    // 修改生产间隔
    public void SetProductionInterval(float interval)
    {
        // Intervals below 0.1 s are clamped, so 0 or a negative input gives 0.1; the restart also
        // draws a new random start delay.
        sunProductionInterval = Mathf.Max(0.1f, interval);
        // 如果已经在生产阳光，重新开始协程以应用新的间隔
        if (gameObject.activeInHierarchy)
        {
            StartSunProduction();
        }
    }
    
    private IEnumerator ProduceSunlightRoutine()
    {
        // 添加随机延迟，避免所有向日葵同时生产阳光
        yield return new WaitForSeconds(Random.Range(0f, 2f));
        
        while (true)
        {
            // 只有在植物存活且未被冻结或休眠的情况下才生产阳光
            if (IsPlantOperational())
            {
                // 等待指定的生产间隔时间
                yield return new WaitForSeconds(sunProductionInterval);
                
                // 再次检查状态，因为可能在等待期间状态发生了变化
                if (IsPlantOperational())
                {
                    ProduceSunlight();
                }
            }
            else
            {
                // 如果植物当前不能生产，等待短时间后再次检查
                yield return new WaitForSeconds(1f);
            }
        }
    }
    
    private bool IsPlantOperational()
    {
        if (basePlant == null) return false;
        
        // 检查植物是否存活且不处于冻结或休眠状态
        bool isAlive = basePlant.GetHealthPercentage() > 0;
        bool isNotFrozen = !basePlant.IsInState(BasePlant.PlantState.Frozen);
        bool isNotSleeping = !basePlant.IsInState(BasePlant.PlantState.Sleeping);
        
        return isAlive && isNotFrozen && isNotSleeping;
    }
    
    private void ProduceSunlight()
    {
        if (sunlightManager == null)
        {
            sunlightManager = FindObjectOfType<SunlightManager>();
            if (sunlightManager == null)
            {
                Debug.LogError("无法找到SunlightManager，无法生产阳光");
                return;
            }
        }
        
        // 确定阳光生成位置
        Vector3 spawnPosition = sunSpawnPoint != null ? sunSpawnPoint.position : transform.position;
        
        // 使用SunlightManager生成阳光
        sunlightManager.SpawnSunlightAtPosition(spawnPosition, sunAmount);
        
        // 播放阳光生产音效
        if (!string.IsNullOrEmpty(sunProductionSoundEffect))
        {
            // 直接使用AudioManager播放音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX(sunProductionSoundEffect);
            }
        }
        
        // 显示视觉提示
        if (showProductionVisualCue && !string.IsNullOrEmpty(visualCueEffectType))
        {
            // 在阳光生成位置播放提示特效
            if (ParticleEffectManager.Instance != null)
            {
                ParticleEffectManager.Instance.PlayEffect(visualCueEffectType, spawnPosition);
            }
        }
    }
    
    // 公共方法用于调整生产的阳光数量
    public void SetSunAmount(int amount)
    {
        // Amounts below 1 become 1, so each production yields at least one unit.
        sunAmount = Mathf.Max(1, amount);
    }
    
    // 公共方法用于获取当前设置的阳光数量
    public int GetSunAmount()
    {
        return sunAmount;
    }
    
    // 公共方法用于获取生产间隔时间
    public float GetProductionInterval()
    {
        return sunProductionInterval;
    }
}
