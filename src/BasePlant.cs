/*
 * Tracks a plant's health and state and handles planting, damage, healing and death. TakeDamage
 * and Heal change currentHealth, raise OnHealthChanged and move the plant between Normal and
 * Damaged at half health. Reaching zero calls Die, which marks the plant dead, switches to Dying,
 * raises OnPlantDestroyed, frees its GridManager cell and hands the object to PlantManager or
 * destroys it. The first SetGridPosition after Awake or ResetPlant plays the planting effect and
 * sound.
 */
using UnityEngine;

public class BasePlant : MonoBehaviour
{
    [Header("基本属性")]
    public string plantName = "基础植物";
    public string description = "这是一个基础植物";
    public float maxHealth = 100f;
    
    [Header("状态")]
    [SerializeField] protected float currentHealth;
    [SerializeField] protected bool isAlive = true;
    /// <summary>
    /// Set only through SetGridPosition; Die passes it to GridManager.RemovePlant, so it has to
    /// hold the cell the plant occupies.
    /// </summary>
    protected Vector2Int gridPosition;
    protected bool isPlanted = false;
    
    // 植物状态
    public enum PlantState
    {
        Normal,     // 正常状态
        Damaged,    // 受损状态
        Dying,      // 濒死状态
        Frozen,     // 冰冻状态
        Sleeping    // 睡眠状态
    }
    
    [SerializeField] protected PlantState currentState = PlantState.Normal;
    
    // 事件
    public event System.Action<PlantState> OnStateChanged;
    public event System.Action<float, float> OnHealthChanged; // (当前生命值, 最大生命值)
    public event System.Action OnPlantDestroyed;
    
    // 植物种植音效和特效
    [Header("特效")]
    [SerializeField] private string plantingEffectType = "rock"; // 种植特效类型
    [Header("音效")]
    [SerializeField] private string plantingSoundName = "plant"; // 种植音效名称
    
    public Vector2Int GridPosition => gridPosition;
    
    /// <summary>
    /// Subclasses that override Awake must call base.Awake, or currentHealth keeps its serialized
    /// value instead of maxHealth.
    /// </summary>
    protected virtual void Awake()
    {
        // 初始化生命值
        currentHealth = maxHealth;
    }
    
    protected virtual void Start()
    {
        // 子类可以实现自己的初始化逻辑
    }
    
    // 设置网格位置
    public void SetGridPosition(Vector2Int position)
    {
        gridPosition = position;
        
        // 如果第一次设置位置（种植），播放种植特效和音效
        if (!isPlanted)
        {
            // After this flag is set, later calls only move the stored cell, so effects play once
            // per planting; ResetPlant clears the flag so the next placement plays them again.
            isPlanted = true;
            PlayPlantingEffect();
            PlayPlantingSound();
        }
    }
    
    // 播放种植特效
    protected virtual void PlayPlantingEffect()
    {
        // 确保ParticleEffectManager实例存在
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(plantingEffectType))
        {
            // 在植物位置播放特效
            ParticleEffectManager.Instance.PlayEffect(plantingEffectType, transform.position);
        }
    }
    
    // 播放种植音效
    protected virtual void PlayPlantingSound()
    {
        // 确保AudioManager实例存在
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(plantingSoundName))
        {
            AudioManager.Instance.PlaySFX(plantingSoundName);
        }
    }
    
    // 改变状态
    public virtual void ChangeState(PlantState newState)
    {
        // Setting the current state again returns here, so OnStateChanged fires only on a real
        // change, and subscribers already see the new value when it fires.
        if (currentState == newState) return;
        
        currentState = newState;
        OnStateChanged?.Invoke(currentState);
        
        switch (newState)
        {
            case PlantState.Normal:
                break;
                
            case PlantState.Damaged:
                break;
                
            case PlantState.Dying:
                break;
                
            case PlantState.Frozen:
                break;
                
            case PlantState.Sleeping:
                break;
        }
    }
    
    // 受到伤害
    public virtual void TakeDamage(float damage)
    {
        if (!isAlive) return;
        
        currentHealth -= damage;
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        
        // 如果血量低于50%，切换到受损状态
        if (currentHealth <= maxHealth * 0.5f && currentState == PlantState.Normal)
        {
            // Only Normal moves to Damaged, so a Frozen or Sleeping plant keeps its state while
            // losing health. With maxHealth 100, a hit taking health from 60 to 45 crosses the 50
            // mark and switches once; later hits find Damaged and skip this.
            ChangeState(PlantState.Damaged);
        }
        
        // 如果血量低于0，死亡
        if (currentHealth <= 0)
        {
            // This runs after the Damaged check, so one lethal hit on a Normal plant raises
            // OnStateChanged twice, Damaged then Dying.
            Die();
        }
    }
    
    // 恢复生命值
    public virtual void Heal(float amount)
    {
        if (!isAlive) return;
        
        // Capped at maxHealth: 90 healed by 30 gives 100. A Damaged plant returns to Normal only
        // above half, so health of exactly 50 stays Damaged.
        currentHealth = Mathf.Min(currentHealth + amount, maxHealth);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        
        // 如果从受损状态恢复，切换回正常状态
        if (currentHealth > maxHealth * 0.5f && currentState == PlantState.Damaged)
        {
            ChangeState(PlantState.Normal);
        }
    }
    
    // 死亡
    protected virtual void Die()
    {
        if (!isAlive) return;
        
        // Cleared before any event fires, so handlers that call TakeDamage or Heal during
        // OnStateChanged or OnPlantDestroyed are ignored.
        isAlive = false;
        ChangeState(PlantState.Dying);
        
        // 触发销毁事件
        OnPlantDestroyed?.Invoke();
        
        // 从网格中移除
        if (GridManager.Instance != null)
        {
            GridManager.Instance.RemovePlant(gridPosition);
        }
        
        // 销毁植物
        DestroyPlant();
    }
    
    // 销毁植物
    protected virtual void DestroyPlant()
    {
        if (PlantManager.Instance != null)
        {
            // PlantManager then takes over removal of the GameObject; this branch does not call
            // Destroy itself.
            PlantManager.Instance.RemovePlant(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    // 检查植物是否处于特定状态
    public bool IsInState(PlantState state)
    {
        return currentState == state;
    }
    
    // 获取当前状态
    public PlantState GetCurrentState()
    {
        return currentState;
    }
    
    // 获取生命值百分比
    public float GetHealthPercentage()
    {
        // Not clamped: TakeDamage lets health drop below zero, so a 100 maximum after a 130 hit
        // gives -0.3.
        return currentHealth / maxHealth;
    }
    
    // 重置植物状态
    public virtual void ResetPlant()
    {
        // 重置基本属性
        currentHealth = maxHealth;
        // Values are restored directly rather than through ChangeState, so neither OnStateChanged
        // nor OnHealthChanged is raised.
        isAlive = true;
        currentState = PlantState.Normal;
        isPlanted = false;
        gridPosition = Vector2Int.zero;
        
        Debug.Log($"重置植物状态: {plantName}");
    }
    
}
