/*
 * Drives a zombie as a small state machine: Update dispatches on currentState, walking states
 * refresh the grid cell and cast a ray to the left for a plant, and finding one switches to
 * Attacking, which bites the target every attackInterval seconds until it disappears or moves.
 * Incoming damage drains armor first and spills the rest into health. Reaching zero health runs
 * Die, which disables colliders and schedules DestroyZombie to hand the object to ZombieManager's
 * pool or destroy it. Stun, slow and freeze are timed states ended by Invoke callbacks, and
 * OnEnable resets everything so a pooled zombie starts fresh.
 */
using UnityEngine;

public class BaseZombie : MonoBehaviour, IZombie
{
    [Header("基本属性")]
    public string zombieName = "基础僵尸";
    public string description = "这是一个基础僵尸";
    
    public float maxHealth = 100f;
    public float attackDamage = 10f;
    public float attackInterval = 1f;
    
    [Header("防具设置")]
    [SerializeField] protected ArmorType armorType = ArmorType.None; // 防具类型
    [SerializeField] protected float maxArmorHealth = 50f;           // 防具最大生命值
    [SerializeField] protected float currentArmorHealth = 0f;        // 当前防具生命值
    [SerializeField] protected bool hasArmor = false;                // 是否携带防具
    
    [Header("状态")]
    [SerializeField] protected float currentHealth;
    [SerializeField] protected bool isAlive = true;
    /// <summary>
    /// Only Update's switch reads this to pick per-frame work. Spawning, Special and Dying have no
    /// case there and do nothing per frame.
    /// </summary>
    [SerializeField] protected ZombieState currentState = ZombieState.Walking;
    /// <summary>
    /// Seconds counted toward the next bite. It is reset on entering Attacking and after each bite.
    /// </summary>
    protected float attackTimer = 0f;
    
    [Header("管理器引用")]
    [SerializeField] private ZombieManager zombieManager;  // 僵尸管理器引用
    
    [Header("特效")]
    [SerializeField] private string deathEffectType = "zombiedeath"; // 死亡特效类型
    
    [Header("音效")]
    [SerializeField] private string attackSoundName = "bite";     // 攻击音效名称
    [SerializeField] private string deathSoundName = "limbs_pop"; // 死亡音效名称
    
    [Header("射线检测设置")]
    [Tooltip("射线检测距离")]
    [SerializeField] private float raycastDistance = 1.5f;
    
    [Tooltip("是否显示射线")]
    [SerializeField] private bool showRaycastGizmos = true;
    
    [Tooltip("射线起点偏移")]
    [SerializeField] private Vector2 raycastOffset = new Vector2(0.3f, 0f);
    
    [Tooltip("射线检测图层")]
    [SerializeField] private LayerMask plantLayerMask;
    
    [Tooltip("是否使用射线检测代替网格检测")]
    [SerializeField] private bool useRaycastDetection = true;
    
    protected Vector2Int gridPosition;
    protected Animator animator;
    protected BasePlant targetPlant;
    /// <summary>
    /// Compared for exact equality every attacking frame, so any change in the target's position
    /// ends the attack.
    /// </summary>
    private Vector3 targetPlantPosition; // 开始攻击时目标植物的位置
    
    // 属性访问
    public Vector2Int GridPosition => gridPosition;
    
    // 事件
    public event System.Action<ZombieState> OnStateChanged;
    /// <summary>
    /// The arguments are current health and max health. The event is also raised when armor absorbs
    /// a hit, with health unchanged.
    /// </summary>
    public event System.Action<float, float> OnHealthChanged;
    /// <summary>
    /// Raised from DestroyZombie, before the object is pooled or destroyed.
    /// </summary>
    public event System.Action OnZombieDestroyed;
    /// <summary>
    /// Raised after each bite has already dealt its damage to the plant.
    /// </summary>
    public event System.Action<BasePlant> OnAttackPlant;
    
    // 僵尸状态枚举
    public enum ZombieState
    {
        Spawning,       // 出生动画
        Walking,        // 行走
        Attacking,      // 攻击
        Special,        // 特殊状态
        Stunned,        // 被击晕
        Slowed,         // 被减速
        Frozen,         // 被冰冻
        Dying           // 濒死
    }
    
    // 生命周期方法
    protected virtual void Awake()
    {
        currentHealth = maxHealth;
        // Awake runs before the first OnEnable, so the animator is cached before ResetZombieState
        // uses it.
        animator = GetComponent<Animator>();
        
        // 获取或查找僵尸管理器
        if (zombieManager == null)
        {
            // FindObjectOfType returns the first active ZombieManager, or null if none exists yet,
            // in which case Start tries again.
            zombieManager = FindObjectOfType<ZombieManager>();
        }
    }
    
    protected virtual void Start()
    {
        // 如果之前没有获取到ZombieManager，再次尝试
        if (zombieManager == null)
        {
            zombieManager = FindObjectOfType<ZombieManager>();
            Debug.Log($"僵尸 {zombieName} 在Start中查找ZombieManager: {(zombieManager != null ? "成功" : "失败")}");
        }
        
        // 自动设置植物层掩码，如果为0
        if (plantLayerMask.value == 0)
        {
            // GetMask returns 0 if no layer is named Plants.
            plantLayerMask = LayerMask.GetMask("Plants");
            Debug.LogWarning($"僵尸 {zombieName} 没有设置植物层掩码，已自动设置为Plants层");
        }
        
        // 强制使用射线检测
        useRaycastDetection = true;
    }
    
    /// <summary>
    /// Runs on first activation and each time a pooled zombie is reactivated, so per-life state is
    /// reset here and not only in Awake.
    /// </summary>
    protected virtual void OnEnable()
    {
        // 重置僵尸状态
        ResetZombieState();
        
        // 激活时可以播放特定动画或效果
        PlaySpawnEffect();
        // Both hooks are empty in this class and exist to be overridden.
        PlaySpawnSound();
    }
    
    protected virtual void Update()
    {
        // Dead zombies do no per-frame work. Die has already set isAlive to false while the death
        // animation plays.
        if (!isAlive) return;
        
        switch (currentState)
        {
            case ZombieState.Walking:
                UpdateWalking();
                break;
                
            case ZombieState.Attacking:
                UpdateAttacking();
                break;
                
            case ZombieState.Stunned:
                // 眩晕状态中不执行任何操作，等待恢复
                break;
                
            case ZombieState.Slowed:
                // 减慢状态处理
                UpdateWalking(); // 继续使用行走逻辑，但速度已被减慢
                // Slowed differs from Walking only in the animator speed set on entry.
                // UpdateWalking itself uses no speed factor.
                break;
                
            case ZombieState.Frozen:
                // 冰冻状态中不执行任何操作，等待恢复
                break;
        }
    }
    
    // 设置网格位置
    public void SetGridPosition(Vector2Int position)
    {
        gridPosition = position;
    }
    
    // 状态改变处理
    public virtual void ChangeState(ZombieState newState)
    {
        // Changing to the current state does nothing: no exit or enter work runs and no event is
        // raised.
        if (currentState == newState) return;
        
        // 退出当前状态
        ExitState(currentState);
        
        // 进入新状态
        currentState = newState;
        // Exit runs for the old state before currentState changes, then enter runs for the new
        // one, so animator flags cleared on exit can be set again on entry.
        EnterState(newState);
        
        // 通知状态变更
        OnStateChanged?.Invoke(currentState);
    }
    
    // 进入状态处理
    protected virtual void EnterState(ZombieState state)
    {
        switch (state)
        {
            case ZombieState.Walking:
                if (animator != null)
                {
                    animator.SetBool("IsAttacking", false);
                    // Restores the speed left at 0 or 0.5 by Stunned, Frozen or Slowed.
                    animator.speed = 1f;
                }
                break;
                
            case ZombieState.Attacking:
                // A new attack waits a full attackInterval before the first bite, for example 1
                // second with the default value.
                attackTimer = 0f;
                // 记录目标位置，目标移走后（滚动的滚木、被手套拿起的植物）不再隔空啃食
                if (targetPlant != null) targetPlantPosition = targetPlant.transform.position;
                if (animator != null)
                {
                    animator.SetBool("IsAttacking", true);
                }
                break;
                
            case ZombieState.Stunned:
                // 僵尸被击晕时的视觉反馈 - 冻结动画
                if (animator != null)
                {
                    animator.SetBool("IsAttacking", false);
                    // Stunned has no exit case, so the speed stays 0 until the next state's entry
                    // sets it. Walking sets it back to 1.
                    animator.speed = 0; // 完全冻结动画
                }
                break;
                
            case ZombieState.Slowed:
                // 僵尸被减速时的视觉反馈
                if (animator != null)
                {
                    // 减慢动画速度
                    animator.speed = 0.5f;
                }
                break;
                
            case ZombieState.Frozen:
                // 僵尸被冰冻时的视觉反馈
                if (animator != null)
                {
                    animator.SetBool("IsAttacking", false);
                    animator.SetBool("IsFrozen", true);
                    animator.speed = 0; // 完全冻结动画
                }
                break;
                
            case ZombieState.Dying:
                if (animator != null)
                {
                    // Die sets currentState directly and fires the Die trigger itself, so this
                    // case runs only when a caller passes Dying to ChangeState.
                    animator.SetTrigger("Die");
                }
                break;
        }
    }
    
    // 退出状态处理
    protected virtual void ExitState(ZombieState state)
    {
        // Only Attacking, Slowed and Frozen need cleanup. For other states, the next state's
        // EnterState sets the animator.
        switch (state)
        {
            case ZombieState.Attacking:
                if (animator != null)
                {
                    animator.SetBool("IsAttacking", false);
                }
                break;
                
            case ZombieState.Slowed:
                // 退出减速状态时恢复动画速度
                if (animator != null)
                {
                    animator.speed = 1f;
                }
                break;
                
            case ZombieState.Frozen:
                // 退出冰冻状态时恢复动画
                if (animator != null)
                {
                    animator.SetBool("IsFrozen", false);
                }
                break;
        }
    }
    
    // 进入行走状态
    protected void EnterWalkingState()
    {
        ChangeState(ZombieState.Walking);
    }
    
    // 行走状态更新
    protected virtual void UpdateWalking()
    {
        // 更新网格位置
        if (GridManager.Instance != null)
        {
            // The grid cell is recomputed from the world position every walking frame, so
            // gridPosition follows the transform before the plant check reads it.
            SetGridPosition(GridManager.Instance.WorldToGridPosition(transform.position));
        }
        
        // 检查前方是否有植物
        CheckForPlantInFront();
    }
    
    // 攻击状态更新
    protected virtual void UpdateAttacking()
    {
        // 确保有目标，且目标仍在原位
        if (targetPlant == null || !targetPlant.gameObject.activeInHierarchy || targetPlant.transform.position != targetPlantPosition)
        {
            // 目标已死亡、不可用或已被移走
            ChangeState(ZombieState.Walking);
            // Returning skips the timer, so no bite lands on the frame the target is lost.
            return;
        }
        
        // 计时器增加
        attackTimer += Time.deltaTime;
        
        // 到达攻击间隔，执行攻击
        if (attackTimer >= attackInterval)
        {
            // Resetting to zero instead of subtracting discards any time past the interval, so
            // bites are always at least attackInterval apart.
            attackTimer = 0f;
            AttackPlant();
        }
    }
    
    // 检查前方是否有植物
    protected virtual void CheckForPlantInFront()
    {
        // 如果启用射线检测，使用射线替代网格检测
        if (useRaycastDetection)
        {
            // The raycast path returns here, so the grid lookup below runs only when
            // useRaycastDetection is false.
            RaycastForPlants();
            return;
        }
        
        // 获取前方格子信息
        if (GridManager.Instance != null)
        {
            // Checks the zombie's own cell, which UpdateWalking refreshed just before calling this
            // method.
            GameObject plantObject = GridManager.Instance.GetPlantAt(gridPosition);
            Debug.Log($"僵尸 {zombieName} 在网格位置 ({gridPosition.x}, {gridPosition.y}) 检测植物: {(plantObject != null ? plantObject.name : "无")}");
            
            if (plantObject != null && plantObject.activeInHierarchy)
            {
                BasePlant plant = plantObject.GetComponent<BasePlant>();
                if (plant != null)
                {
                    targetPlant = plant;
                    ChangeState(ZombieState.Attacking);
                }
            }
        }
    }
    
    // 使用射线检测前方植物
    protected virtual void RaycastForPlants()
    {
        // Skipping while Attacking stops a found target from being picked up again each frame.
        // When called from Update, this method is only reached in Walking or Slowed.
        if (!isAlive || currentState == ZombieState.Attacking) return;
        
        // 应用射线偏移
        Vector2 rayOrigin = (Vector2)transform.position + raycastOffset;
        
        // 强制向左检测
        RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.left, raycastDistance, plantLayerMask);
        
        // 显示射线
        Debug.Log($"僵尸 {zombieName} 射线检测: 起点={rayOrigin}, 方向={Vector2.left}, 距离={raycastDistance}, 图层掩码={plantLayerMask.value}, 命中结果={hit.collider != null}");
        
        if (showRaycastGizmos)
        {
            // The ray is drawn green on a hit and red on a miss, and stays in the Scene view for
            // 0.1 seconds.
            Debug.DrawRay(rayOrigin, Vector2.left * raycastDistance, 
                hit.collider != null ? Color.green : Color.red, 0.1f);
        }
        
        // Physics2D.Raycast reports the first collider in the mask along the ray. On a miss,
        // hit.collider is null.
        if (hit.collider != null)
        {
            Debug.Log($"僵尸 {zombieName} 射线命中: {hit.collider.gameObject.name}, Layer: {LayerMask.LayerToName(hit.collider.gameObject.layer)}");
            
            // 检测到植物
            if (animator != null)
            {
                animator.SetBool("IsAttacking", true);
            }
            
            // 检查是否有BasePlant组件
            BasePlant plant = hit.collider.GetComponent<BasePlant>();
            // Lets the plant component sit on a parent of the object whose collider was hit.
            if (plant == null)
            {
                // 尝试从父对象获取
                plant = hit.collider.GetComponentInParent<BasePlant>();
                Debug.Log($"尝试从父对象获取植物组件: {(plant != null ? "成功" : "失败")}");
            }
            
            // Only an active plant becomes the target. Otherwise the zombie stays in its current
            // state.
            if (plant != null && plant.gameObject.activeInHierarchy)
            {
                // 设置为目标并切换状态
                targetPlant = plant;
                // Entering Attacking records the plant's position, which UpdateAttacking then
                // watches.
                ChangeState(ZombieState.Attacking);
                Debug.Log($"僵尸 {zombieName} 发现植物 {plant.plantName}，开始攻击!");
            }
            else
            {
                Debug.Log($"僵尸 {zombieName} 命中的对象没有植物组件，不会攻击");
            }
        }
    }
    
    // 在编辑器中绘制射线
    private void OnDrawGizmosSelected()
    {
        // Unity calls this only while the object is selected in the editor. It uses the same
        // origin, direction and length as the runtime ray.
        if (!showRaycastGizmos) return;
        
        Vector2 rayOrigin = (Vector2)transform.position + raycastOffset;
        // 与射线检测一致，向左绘制
        Vector2 direction = Vector2.left;
        
        // 绘制射线
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(rayOrigin, rayOrigin + direction * raycastDistance);
        
        // 绘制射线终点
        Gizmos.color = Color.red;
        // The sphere marks the far end of the ray, where detection stops.
        Gizmos.DrawWireSphere(rayOrigin + direction * raycastDistance, 0.1f);
    }
    
    // 攻击植物
    protected virtual void AttackPlant()
    {
        if (targetPlant == null) return;
        
        // 播放攻击音效
        PlayAttackSound();
        
        // 攻击植物
        targetPlant.TakeDamage(attackDamage);
        
        // 触发攻击植物事件
        OnAttackPlant?.Invoke(targetPlant);
    }
    
    // 受到伤害处理
    public virtual void TakeDamage(float damage)
    {
        // Damage to a dead zombie is ignored, so hits during the death animation cannot run Die
        // again.
        if (!isAlive) return;
        
        // 优先攻击防具
        if (HasArmor())
        {
            // Damage larger than the remaining armor spills over. With 30 armor and 50 damage,
            // armor is destroyed and the remaining 20 is taken from health.
            currentArmorHealth -= damage;
            
            // 防具被破坏
            if (currentArmorHealth <= 0)
            {
                // 只有超出防具的部分由本体承受
                damage = -currentArmorHealth;
                // After the armor breaks, the spillover falls through to the health code below.
                // Damage exactly equal to the armor, such as 50 against 50, spills over as 0.
                DestroyArmor();
            }
            else
            {
                // 更新防具视觉效果
                UpdateArmorVisuals();
                // Health is unchanged here, but the event still fires so listeners see the hit.
                // For example, 150 armor hit for 20 leaves 130 armor.
                OnHealthChanged?.Invoke(currentHealth, maxHealth);
                return; // 伤害被防具吸收，不扣本体生命值
            }
        }
        
        // 扣除生命值
        currentHealth -= damage;
        
        // 生命值变化事件
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        
        // 检查是否死亡
        if (currentHealth <= 0)
        {
            // Zero counts as death, for example 10 health taking 10 damage.
            Die();
        }
    }
    
    // 死亡处理
    protected virtual void Die()
    {
        // Stops a second call. TakeDamage also checks isAlive.
        if (!isAlive) return;
        
        isAlive = false;
        // Set directly instead of through ChangeState, so ExitState for the previous state and
        // EnterState for Dying do not run.
        currentState = ZombieState.Dying;
        
        // 停止所有动画，准备播放死亡动画
        if (animator != null)
        {
            // 先停止可能正在播放的攻击动画
            animator.SetBool("IsAttacking", false);
            
            // 停止可能的眩晕和冻结状态动画
            if (HasAnimatorParameter("IsStunned"))
            {
                animator.SetBool("IsStunned", false);
            }
            
            if (HasAnimatorParameter("IsFrozen"))
            {
                animator.SetBool("IsFrozen", false);
            }
            
            // 完整播放死亡动画
            animator.SetTrigger("Die");
            
            // 获取死亡动画的长度
            AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
            // Uses the first clip playing on layer 0 at the moment of the call, or 2 seconds if
            // there is none. A 1.2 second clip means removal after 1.7 seconds.
            float animationLength = clipInfo.Length > 0 ? clipInfo[0].clip.length : 2f;
            
            Debug.Log($"僵尸[{zombieName}]触发死亡动画 - 动画长度: {animationLength}秒");
            
            // 只有等动画播放完毕后才删除
            Invoke("DestroyZombie", animationLength + 0.5f); // 动画时间加上0.5秒缓冲
        }
        else
        {
            // 如果没有动画组件，按默认时间销毁
            Invoke("DestroyZombie", 2f);
        }
        
        // 触发状态改变事件
        OnStateChanged?.Invoke(currentState);
        
        // 播放死亡音效
        PlayDeathSound();
        
        // 播放死亡粒子效果
        PlayDeathEffect();
        
        // 禁用碰撞体
        Collider2D[] colliders = GetComponents<Collider2D>();
        // Disabling colliders keeps the dying body out of physics queries and collisions.
        // ResetZombieState turns them back on.
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = false;
        }
    }
    
    // 销毁僵尸
    protected virtual void DestroyZombie()
    {
        // 取消可能的其他销毁调用
        CancelInvoke("DestroyZombie");
        
        // 触发僵尸被销毁事件
        OnZombieDestroyed?.Invoke();
        
        // 检查是否已经被销毁或收回对象池
        if (gameObject != null && gameObject.activeInHierarchy)
        {
            // 如果有ZombieManager引用，返还到对象池
            if (zombieManager != null)
            {
                // Only an active object is pooled or destroyed. An object that is already inactive
                // is left alone after the event fires.
                Debug.Log($"僵尸[{zombieName}]死亡动画播放完毕，准备回收到对象池");
                zombieManager.ReturnZombieToPool(this);
            }
            else if (gameObject != null) // 最后的检查
            {
                // 否则直接销毁游戏对象
                Destroy(gameObject);
            }
        }
    }
    
    // 眩晕效果
    public virtual void ApplyStun(float duration)
    {
        // Like ApplyFreeze, stun refuses dead zombies. A second stun cancels the earlier timer,
        // so the stun lasts the new duration.
        if (!isAlive || currentState == ZombieState.Dying) return;
        
        // Stun replaces Walking, Attacking, Slowed or Frozen. A pending slow or freeze recovery
        // timer stays scheduled, but when it fires it finds the state no longer matches and does
        // nothing.
        ChangeState(ZombieState.Stunned);
        
        // 计时器恢复
        CancelInvoke("RecoverFromStun");
        Invoke("RecoverFromStun", duration);
    }
    
    // 眩晕恢复
    protected virtual void RecoverFromStun()
    {
        // If another state replaced the stun before the timer ends, this leaves that state alone.
        if (currentState == ZombieState.Stunned)
        {
            ChangeState(ZombieState.Walking);
        }
    }
    
    // 减速效果
    public virtual void ApplySlow(float duration, float speedFactor = 0.5f)
    {
        // 如果已经被冰冻，不应用减速效果
        if (currentState == ZombieState.Frozen)
        {
            // Freeze takes priority: a slow that hits a frozen zombie is dropped, not queued.
            return;
        }
        
        // 如果被眩晕，只更新持续时间
        if (currentState == ZombieState.Stunned)
        {
            // A stunned zombie has its stun extended instead of being slowed. For example, a 3
            // second slow keeps it stunned for 3 seconds from now.
            CancelInvoke("RecoverFromStun");
            Invoke("RecoverFromStun", duration);
            return;
        }
        
        // 进入减速状态
        ChangeState(ZombieState.Slowed);
        
        // 设置速度倍数为参数值
        if (animator != null)
        {
            // Overrides the 0.5 set by EnterState. ChangeState skips EnterState when the zombie is
            // already Slowed, so repeated slows only update the speed and restart the timer.
            animator.speed = speedFactor;
        }
        
        // 计时器恢复
        CancelInvoke("RecoverFromSlow");
        Invoke("RecoverFromSlow", duration);
        
        // 应用颜色效果 (如果有ColorManager)
        if (ColorManager.Instance != null)
        {
            // The colour tint lasts as long as the slow timer.
            ColorManager.Instance.ApplyFreezeEffect(gameObject, duration);
        }
    }
    
    // 减速恢复
    protected virtual void RecoverFromSlow()
    {
        if (currentState == ZombieState.Slowed)
        {
            // 恢复动画速度
            if (animator != null)
            {
                animator.speed = 1f;
            }
            
            ChangeState(ZombieState.Walking);
        }
    }
    
    // 冻结效果
    public virtual void ApplyFreeze(float duration)
    {
        if (!isAlive || currentState == ZombieState.Dying) return;
        
        // 取消所有可能的恢复计时器
        CancelInvoke("RecoverFromStun");
        CancelInvoke("RecoverFromSlow");
        // All three recovery timers are cleared, so only the freeze timer scheduled below can end
        // this state.
        CancelInvoke("RecoverFromFreeze");
        
        // 进入冰冻状态
        ChangeState(ZombieState.Frozen);
        
        // 设置冻结视觉效果
        if (animator != null)
        {
            // Set again here because ChangeState skips EnterState when the zombie is already
            // Frozen. This way a repeated freeze still reapplies the visuals and restarts the
            // timer.
            animator.SetBool("IsFrozen", true);
            animator.speed = 0; // 完全冻结动画
        }
        
        // 计时器恢复
        Invoke("RecoverFromFreeze", duration);
        
        // 应用冰冻颜色效果 (如果有ColorManager)
        if (ColorManager.Instance != null)
        {
            // RGBA components in the range 0 to 1.
            Color freezeColor = new Color(0.3f, 0.7f, 1.0f, 1.0f); // 冰冻蓝色
            ColorManager.Instance.ApplyCustomColorEffect(
                gameObject, 
                freezeColor, 
                duration
            );
        }
    }
    
    // 冰冻恢复
    protected virtual void RecoverFromFreeze()
    {
        if (currentState == ZombieState.Frozen)
        {
            ChangeState(ZombieState.Walking);
        }
    }
    
    // 播放出场特效
    protected virtual void PlaySpawnEffect()
    {
    }
    
    // 播放死亡特效
    protected virtual void PlayDeathEffect()
    {
        // 播放死亡粒子效果
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(deathEffectType))
        {
            // Spawns the effect at the zombie's position with no rotation and null as the last
            // argument.
            ParticleEffectManager.Instance.PlayEffect(deathEffectType, transform.position, Quaternion.identity, null);
        }
    }
    
    // 播放出场音效
    protected virtual void PlaySpawnSound()
    {
    }
    
    // 播放攻击音效
    protected virtual void PlayAttackSound()
    {
        // 播放音效
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(attackSoundName))
        {
            AudioManager.Instance.PlaySFX(attackSoundName);
        }
    }
    
    protected virtual void PlayDeathSound()
    {
        // 播放音效
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(deathSoundName))
        {
            AudioManager.Instance.PlaySFX(deathSoundName);
        }
    }
    
    // 获取当前状态
    public bool IsInState(ZombieState state)
    {
        return currentState == state;
    }
    
    public ZombieState GetCurrentState()
    {
        return currentState;
    }
    
    public float GetHealthPercentage()
    {
        // Health fraction, for example 40 of 100 gives 0.4. Health can go below zero, so after a
        // lethal hit the result can be negative.
        return currentHealth / maxHealth;
    }
    
    // 检查Animator是否包含特定参数
    protected bool HasAnimatorParameter(string paramName)
    {
        // Scans animator.parameters one by one on each call, so callers can skip parameters the
        // controller does not define.
        if (animator == null) return false;
        
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
                return true;
        }
        return false;
    }
    
    // 播放死亡粒子效果
    public void PlayDeathParticles()
    {
        // Public entry point to the overridable death effect, so outside callers get a subclass's
        // override.
        PlayDeathEffect();
    }
    
    // 重置僵尸状态
    protected virtual void ResetZombieState()
    {
        // 重置状态
        currentHealth = maxHealth;
        // Restores every field Die changed. Timers are cleared at the end, so no stun, slow or
        // freeze recovery and no pending DestroyZombie from the previous life can fire.
        isAlive = true;
        attackTimer = 0f;
        targetPlant = null;
        // Set directly, so no state event and no EnterState animator changes run during the reset.
        currentState = ZombieState.Walking;
        
        // 重置动画状态 - 通过Animator参数而不是直接控制GameObject激活状态
        if (animator != null)
        {
            // 重置为行走状态
            if (HasAnimatorParameter("IsAttacking"))
            {
                animator.SetBool("IsAttacking", false);
            }
            
            // 确保不处于冻结状态
            if (HasAnimatorParameter("IsFrozen"))
            {
                animator.SetBool("IsFrozen", false);
            }
            
            // 确保速度为正常
            if (HasAnimatorParameter("SpeedMultiplier"))
            {
                animator.SetFloat("SpeedMultiplier", 1f);
            }
            
            animator.speed = 1f;
            
            // 确保不处于死亡动画状态
            animator.ResetTrigger("Die");
        }
        
        // 重新启用碰撞体
        Collider2D[] colliders = GetComponents<Collider2D>();
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = true;
        }
        
        // 重置视觉效果
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer renderer in renderers)
        {
            // White removes any tint left on child sprites from the previous life.
            renderer.color = Color.white;
        }
        
        // 取消所有可能的计时器
        CancelInvoke();
    }
    
    // 获取目标植物
    public BasePlant GetTargetPlant()
    {
        return targetPlant;
    }
    
    // 接口方法实现
    public void SetTargetPlant(BasePlant plant)
    {
        // 如果僵尸已经死亡或处于冰冻/死亡状态，不再设置目标
        if (!isAlive || currentState == ZombieState.Dying || currentState == ZombieState.Frozen)
        {
            // Frozen zombies ignore new targets, while stunned or slowed ones switch straight to
            // Attacking.
            return;
        }
        
        targetPlant = plant;
        ChangeState(ZombieState.Attacking);
    }
    
    public void ResetTargetPlant()
    {
        targetPlant = null;
        
        // 只有在活着且处于攻击状态的情况下才恢复行走
        if (isAlive && currentState == ZombieState.Attacking)
        {
            // Walking is forced only from Attacking, so a stunned or frozen zombie keeps its state
            // and only loses the target.
            ChangeState(ZombieState.Walking);
        }
    }
    
    public bool IsAlive()
    {
        return isAlive;
    }
    
    // 防具系统接口方法实现
    public ArmorType GetArmorType()
    {
        return armorType;
    }
    
    public virtual void SetArmorType(ArmorType type)
    {
        armorType = type;
        
        // 根据防具类型设置最大防御值
        if (type == ArmorType.None)
        {
            // Armoured subclasses set their type in Awake and again in ResetZombieState, so
            // pooled reuse restores full armor.
            hasArmor = false;
            currentArmorHealth = 0;
        }
        else
        {
            hasArmor = true;
            
            // 根据防具类型设置最大血量
            switch (type)
            {
                // Each armor type maps to a fixed maximum. Any type without a case gets 50.
                case ArmorType.RoadCone:
                    maxArmorHealth = 75f;   // 塑料路障75防御
                    break;
                    
                case ArmorType.Bucket:
                    maxArmorHealth = 150f;  // 铁桶150防御
                    break;
                    
                case ArmorType.FootballHelmet:
                    maxArmorHealth = 200f;  // 橄榄球头盔200防御
                    break;
                    
                case ArmorType.MiningHelmet:
                    maxArmorHealth = 100f;  // 矿工头盔100防御
                    break;
                    
                case ArmorType.ScreenDoor:
                    maxArmorHealth = 180f;  // 铁门板180防御
                    break;
                    
                default:
                    maxArmorHealth = 50f;
                    break;
            }
            
            // Armor starts full whenever a type is assigned, for example Bucket gives 150 of 150.
            currentArmorHealth = maxArmorHealth;
        }
        
        // 更新防具视觉效果
        UpdateArmorVisuals();
    }
    
    public bool HasArmor()
    {
        // Both must hold: armor with 0 health left counts as no armor.
        return hasArmor && currentArmorHealth > 0;
    }
    
    public float GetArmorHealthPercentage()
    {
        if (maxArmorHealth <= 0) return 0f;
        // Clamped to 0 to 1, for example 75 of 150 gives 0.5. A zero or negative maximum returns
        // 0.
        return Mathf.Clamp01(currentArmorHealth / maxArmorHealth);
    }
    
    // 更新防具视觉效果
    protected virtual void UpdateArmorVisuals()
    {
        // 子类应该重写此方法来更新具体的防具视觉效果
    }
    
    // 防具被摧毁
    protected virtual void DestroyArmor()
    {
        hasArmor = false;
        currentArmorHealth = 0;
        // The type is cleared too, so GetArmorType reports None once the armor breaks.
        armorType = ArmorType.None;
        
        // 更新防具视觉效果
        UpdateArmorVisuals();
    }
}
