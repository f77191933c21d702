/*
 * While the plant is alive and neither frozen nor sleeping, each Update refreshes canShoot from
 * the cooldown and casts a ray to the right from detectionPoint to look for a zombie. It copies
 * that result into the animator's IsAttacking bool and may then fire. Fire is the one gate for
 * shooting: it rechecks canShoot, stamps lastAttackTime, plays the throw sound, and spawns either
 * one projectile heading right or a fan of them in shotgun mode. Shots can come from Update or
 * from OnFireAnimationEvent, and the shared cooldown allows only one shot per cooldown window
 * across both paths.
 */
using UnityEngine;

public class ShooterPlant : BasePlant
{
    [Header("射击设置")]
    [SerializeField] private string projectileType = "Default"; // 子弹类型
    [SerializeField] private LayerMask zombieLayer; // 僵尸层
    [SerializeField] private float attackRange = 10f; // 射程
    [SerializeField] private Transform shootPoint; // 射击点
    [SerializeField] private float attackCooldown = 1.5f; // 相对于BasePlant的攻击间隔
    [SerializeField] private Transform detectionPoint; // 检测点，用于射线检测

    [Header("开火设置")]
    private const string FIRE_SOUND_EFFECT = "throw"; // 开火音效名称

    [Header("散弹设置")]
    [SerializeField] private bool shotgunMode = false; // 散弹模式开关
    [SerializeField] private int bulletsPerShot = 3; // 一轮生产的子弹数量
    [SerializeField] private float spreadAngle = 30f; // 子弹扩散角度
    [SerializeField] private float visualizationRange = 8f; // 可视化散弹范围

    // 动画状态相关
    private Animator animator;
    private bool targetDetected = false;
    /// <summary>
    /// Hashed once so SetBool avoids a string lookup every frame.
    /// </summary>
    private static readonly int IsAttacking = Animator.StringToHash("IsAttacking");
    
    // 射击时间管理
    private float lastAttackTime;
    /// <summary>
    /// Recomputed from Time.time at the start of each Update and cleared by Fire, so an animation
    /// event later in the same frame cannot fire again.
    /// </summary>
    private bool canShoot = false;

    protected override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        
        if (shootPoint == null)
        {
            shootPoint = transform; // 如果未设置射击点，则使用植物的位置
        }
        
        if (detectionPoint == null)
        {
            detectionPoint = transform; // 如果未设置检测点，则使用植物的位置
        }
    }

    protected override void Start()
    {
        base.Start();
        
        // 初始时可以立即射击
        lastAttackTime = -attackCooldown;
    }

    private void Update()
    {
        // 如果植物不存活或处于不能攻击的状态，则不执行任何操作
        if (!isAlive || 
            currentState == PlantState.Frozen || 
            currentState == PlantState.Sleeping)
        {
            return;
        }

        // 检查是否可以射击（冷却时间已过）
        canShoot = Time.time >= lastAttackTime + attackCooldown;

        // 检测目标
        DetectZombies();
        
        // 更新动画状态
        UpdateAttackAnimation();
        
        // 如果检测到僵尸且可以射击且没有正在播放射击动画，则发射子弹
        if (targetDetected && canShoot && !HasAnimatorParameter(animator, "IsAttacking"))
        {
            Fire();
        }
    }

    private void DetectZombies()
    {
        // 使用射线检测前方是否有僵尸
        RaycastHit2D hit = Physics2D.Raycast(
            detectionPoint.position, 
            Vector2.right, 
            attackRange, 
            zombieLayer);
            
        targetDetected = hit.collider != null;
        
        // 可视化检测射线(仅在场景视图中可见)
        Debug.DrawRay(
            detectionPoint.position, 
            Vector2.right * attackRange, 
            targetDetected ? Color.red : Color.green);
    }

    private void UpdateAttackAnimation()
    {
        // 更新攻击动画状态
        if (animator != null)
        {
            animator.SetBool(IsAttacking, targetDetected);
        }
    }

    // 检查Animator是否有特定参数
    private bool HasAnimatorParameter(Animator animator, string paramName)
    {
        if (animator == null) return false;
        
        // A linear scan over all parameters, run on every active Update.
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
                return true;
        }
        return false;
    }

    // 动画事件触发的开火方法
    public void OnFireAnimationEvent()
    {
        // Events that arrive during the cooldown are ignored, and Fire rechecks canShoot as well.
        if (canShoot)
        {
            Fire();
        }
    }

    private void Fire()
    {
        if (!canShoot) return;
        
        // 更新最后射击时间
        lastAttackTime = Time.time;
        canShoot = false; // 重置射击能力，直到冷却结束
        
        // 播放射击音效
        PlayFireSound();
        
        // 根据散弹模式决定发射方式
        if (shotgunMode)
        {
            FireShotgun();
        }
        else
        {
            FireSingleShot();
        }
    }
    
    private void PlayFireSound()
    {
        if (!string.IsNullOrEmpty(FIRE_SOUND_EFFECT) && AudioManager.Instance != null)
        {
            // 检查音效是否存在
            if (AudioManager.Instance.HasSFX(FIRE_SOUND_EFFECT))
            {
                AudioManager.Instance.PlaySFX(FIRE_SOUND_EFFECT);
            }
            else
            {
                Debug.LogWarning($"开火音效未找到: {FIRE_SOUND_EFFECT}，请确认音效名称正确且在Resources/Audio/Sounds目录中");
            }
        }
    }
    
    private void FireSingleShot()
    {
        if (ProjectileManager.Instance != null)
        {
            Projectile projectile = ProjectileManager.Instance.GetProjectile(
                projectileType, 
                shootPoint.position, 
                shootPoint.rotation);
                
            if (projectile != null)
            {
                // Single shots always fly along +x; shootPoint.rotation only sets the spawn
                // rotation, which SetDirection then overrides.
                projectile.SetDirection(Vector2.right);
            }
            else
            {
                Debug.LogWarning($"无法获取类型为 {projectileType} 的子弹!");
            }
        }
        else
        {
            Debug.LogError("ProjectileManager实例不存在!");
        }
    }
    
    private void FireShotgun()
    {
        if (ProjectileManager.Instance != null)
        {
            // 计算每颗子弹之间的角度间隔
            float angleStep = spreadAngle / (bulletsPerShot - 1);
            float startAngle = -spreadAngle / 2;
            
            // 如果只有一颗子弹，确保它直接向右
            if (bulletsPerShot == 1)
            {
                startAngle = 0;
                angleStep = 0;
            }
            
            // 生成多颗扇形分布的子弹
            for (int i = 0; i < bulletsPerShot; i++)
            {
                float angle = startAngle + angleStep * i;
                Quaternion rotation = Quaternion.Euler(0, 0, angle);
                
                Projectile projectile = ProjectileManager.Instance.GetProjectile(
                    projectileType, 
                    shootPoint.position, 
                    rotation);
                    
                if (projectile != null)
                {
                    // 根据角度计算方向
                    Vector2 direction = rotation * Vector2.right;
                    projectile.SetDirection(direction);
                }
                else
                {
                    Debug.LogWarning($"无法获取类型为 {projectileType} 的子弹!");
                }
            }
        }
        else
        {
            Debug.LogError("ProjectileManager实例不存在!");
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (detectionPoint == null) return;
        
        // 绘制射程范围
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(
            detectionPoint.position, 
            detectionPoint.position + Vector3.right * attackRange);
        
        // 绘制散弹扇形范围
        if (shotgunMode && shootPoint != null)
        {
            Gizmos.color = Color.red;
            float halfSpreadAngle = spreadAngle / 2;
            
            // Draws the same fan FireShotgun uses, bounded by plus and minus half the spread;
            // visualizationRange only affects this drawing.
            Vector3 upperDirection = Quaternion.Euler(0, 0, halfSpreadAngle) * Vector3.right;
            Vector3 lowerDirection = Quaternion.Euler(0, 0, -halfSpreadAngle) * Vector3.right;
            
            // 绘制扇形边界线
            Gizmos.DrawLine(shootPoint.position, shootPoint.position + upperDirection * visualizationRange);
            Gizmos.DrawLine(shootPoint.position, shootPoint.position + lowerDirection * visualizationRange);
            
            // 连接扇形两端
            Gizmos.DrawLine(shootPoint.position + upperDirection * visualizationRange, 
                          shootPoint.position + lowerDirection * visualizationRange);
        }
    }
    
    /// <summary>
    /// 获取射手植物的攻击冷却时间
    /// </summary>
    /// <returns>攻击冷却时间（秒）</returns>
    public float GetAttackCooldown()
    {
        return attackCooldown;
    }
    
    /// <summary>
    /// 切换散弹模式开关
    /// </summary>
    public void ToggleShotgunMode()
    {
        // Takes effect on the next Fire; projectiles already spawned keep their direction.
        shotgunMode = !shotgunMode;
        Debug.Log($"{gameObject.name} 的散弹模式已{(shotgunMode ? "启用" : "禁用")}");
    }
    
    /// <summary>
    /// 设置散弹模式
    /// </summary>
    /// <param name="enable">是否启用散弹模式</param>
    public void SetShotgunMode(bool enable)
    {
        shotgunMode = enable;
    }
    
    /// <summary>
    /// 检查当前是否为散弹模式
    /// </summary>
    /// <returns>是否为散弹模式</returns>
    public bool IsShotgunModeEnabled()
    {
        return shotgunMode;
    }
}
