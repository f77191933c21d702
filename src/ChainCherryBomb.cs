/*
 * A timed bomb plant. Update counts the fuse down while the plant is alive, not exploded and not
 * Frozen, and pulses a warning sprite that grows faster and redder as the fuse runs out. When the
 * fuse reaches zero, Explode runs once behind hasExploded: it plays an effect and a sound, damages
 * zombies on zombieLayer within explosionRadius, hands the bullet rings to a new
 * ChainExplosionHandler object, then calls Die. The handler runs its coroutine on its own
 * GameObject, so the rings do not depend on the plant object that Die is called on next. Any
 * damage the bomb survives cuts the remaining fuse to 0.5 seconds.
 */
using UnityEngine;

public class ChainCherryBomb : BasePlant
{
    [Header("爆炸设置")]
    [SerializeField] private float detonationTime = 3.0f;
    [SerializeField] private float explosionDamage = 1.8f;
    [SerializeField] private float explosionRadius = 2f;
    [SerializeField] private string explosionEffectType = "explosion";
    [SerializeField] private string explosionSoundName = "cherry_explosion";
    
    [Header("视觉效果")]
    [SerializeField] private GameObject warningPulse; // 警告光效
    [SerializeField] private float pulseSpeed = 1f;
    [SerializeField] private LayerMask zombieLayer;
    
    [Header("子弹生成设置")]
    [SerializeField] private string bulletType = "Default"; // 子弹类型
    [SerializeField] private int bulletsPerRing = 36; // 每环子弹数量
    [SerializeField] private float bulletSpawnRadius = 1.5f; // 子弹生成半径
    [SerializeField] private int ringsCount = 3; // 环数
    [SerializeField] private float ringDelay = 0.1f; // 每环之间的延迟
    
    // 特有状态
    private Animator animator;
    /// <summary>
    /// Seconds left on the fuse. It is set to detonationTime in Awake and ResetPlant, counts down
    /// in Update, and TakeDamage can lower it to 0.5.
    /// </summary>
    private float currentDetonationTime;
    /// <summary>
    /// Set at the start of Explode so a second call returns at once. It also stops Update from
    /// running the countdown.
    /// </summary>
    private bool hasExploded = false;
    
    // 用于存储碰撞结果的数组
    private Collider2D[] hitColliders = new Collider2D[20];

    protected override void Awake()
    {
        base.Awake();
        
        // 设置植物基础属性
        plantName = "连锁樱桃炸弹";
        description = "爆炸后产生一圈子弹攻击僵尸";
        
        // 获取动画组件
        animator = GetComponent<Animator>();
        
        // 初始化当前引爆时间
        currentDetonationTime = detonationTime;
        
        // 初始化警告光效
        if (warningPulse != null)
        {
            // The pulse is shown from the start, and UpdateWarningEffect animates it each frame
            // after that.
            warningPulse.SetActive(true);
        }
    }
    
    protected override void Start()
    {
        base.Start();
    }
    
    private void Update()
    {
        // Frozen pauses the countdown without resetting it, so the fuse resumes from the same
        // value when the plant thaws.
        if (!isAlive || hasExploded || currentState == PlantState.Frozen)
        {
            return;
        }
        
        // 更新引爆计时器
        currentDetonationTime -= Time.deltaTime;
        
        // 更新警告光效
        UpdateWarningEffect();
        
        // 检查是否需要爆炸
        if (currentDetonationTime <= 0)
        {
            Explode();
        }
    }
    
    private void UpdateWarningEffect()
    {
        // With no pulse object assigned the countdown still runs and only the visuals are skipped.
        if (warningPulse == null) return;
        
        // 计算闪烁频率，随着倒计时接近零而加快
        float progress = Mathf.Clamp01(currentDetonationTime / detonationTime);
        float pulseRate = 2f - progress;
        
        // 闪烁大小随时间变化
        float pulseSize = 1f + 0.2f * Mathf.Sin(Time.time * pulseSpeed * pulseRate * 5f);
        warningPulse.transform.localScale = new Vector3(pulseSize, pulseSize, 1f);
        
        // 颜色随时间变化
        SpriteRenderer renderer = warningPulse.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            // Pure white at a full fuse, a pink half-mix at progress 0.5, and pure red at
            // detonation.
            renderer.color = Color.Lerp(Color.red, Color.white, progress);
        }
    }
    
    private void Explode()
    {
        if (hasExploded) return;
        hasExploded = true;
        
        // 触发爆炸动画 - 直接使用Explode触发器
        if (animator != null)
        {
            // The Explode trigger is set only while layer 0 is in the state named Idle. In any
            // other state no explode animation is requested.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                animator.SetTrigger("Explode");
            }
        }
        
        // 播放爆炸特效
        PlayExplosionEffect(transform.position);
        
        // 播放爆炸音效
        PlayExplosionSound();
        
        // 对范围内的僵尸造成伤害
        DamageZombiesInArea(transform.position, explosionRadius, explosionDamage);
        
        // 用协程逐环创建子弹效果
        StartMultipleRingsEffect(transform.position);
        
        // 植物死亡
        Die();
    }
    
    // 启动多环子弹效果 - 使用协程确保逐环发射
    private void StartMultipleRingsEffect(Vector3 position)
    {
        // 创建一个简单的游戏对象来处理协程
        GameObject explosionHandler = new GameObject("ExplosionHandler");
        // This is a separate GameObject, so the ring coroutine keeps its own lifetime and destroys
        // its object when it finishes.
        ChainExplosionHandler handler = explosionHandler.AddComponent<ChainExplosionHandler>();
        handler.Initialize(position, bulletType, ringDelay, ringsCount, bulletsPerRing, bulletSpawnRadius);
    }
    
    private void PlayExplosionEffect(Vector3 position)
    {
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(explosionEffectType))
        {
            ParticleEffectManager.Instance.PlayEffect(explosionEffectType, position, Quaternion.identity);
        }
    }
    
    private void PlayExplosionSound()
    {
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(explosionSoundName))
        {
            AudioManager.Instance.PlaySFX(explosionSoundName);
        }
    }
    
    private void DamageZombiesInArea(Vector3 center, float radius, float damage)
    {
        // 使用预分配的数组，避免GC
        int hitCount = Physics2D.OverlapCircleNonAlloc(center, radius, hitColliders, zombieLayer);
        
        for (int i = 0; i < hitCount; i++)
        {
            Collider2D hit = hitColliders[i];
            if (hit != null)
            {
                BaseZombie zombie = hit.GetComponent<BaseZombie>();
                // Dead zombies that are still inside the circle are skipped, so they are not
                // damaged again.
                if (zombie != null && zombie.IsAlive())
                {
                    zombie.TakeDamage(damage);
                }
            }
        }
    }
    
    public override void TakeDamage(float damage)
    {
        base.TakeDamage(damage);
        
        // 被攻击时可能提前引爆
        if (isAlive && !hasExploded && currentDetonationTime > 0.5f)
        {
            currentDetonationTime = 0.5f; // 快速引爆
        }
    }
    
    // 重置植物方法覆盖
    public override void ResetPlant()
    {
        base.ResetPlant();
        
        // 重置特有状态
        currentDetonationTime = detonationTime;
        hasExploded = false;
        
        // 重置动画状态
        if (animator != null)
        {
            // Rebind returns the animator to its default state, and Update(0f) applies that state
            // at once instead of waiting for the next frame.
            animator.Rebind();
            animator.Update(0f);
        }
        
        // 重置警告光效
        if (warningPulse != null)
        {
            warningPulse.SetActive(true);
            warningPulse.transform.localScale = Vector3.one;
            SpriteRenderer renderer = warningPulse.GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                renderer.color = Color.white;
            }
        }
        
        Debug.Log("重置连锁樱桃炸弹特有状态");
    }
    
    private void OnDrawGizmosSelected()
    {
        // 在编辑器中绘制爆炸范围
        Gizmos.color = new Color(1, 0.3f, 0.3f, 0.5f);
        // Draws the same radius that DamageZombiesInArea uses.
        Gizmos.DrawWireSphere(transform.position, explosionRadius);
    }
}

// 辅助类，用于正确管理每环攻击之间的延迟
public class ChainExplosionHandler : MonoBehaviour
{
    /// <summary>
    /// These values are copied from the bomb in Initialize and stay fixed for this handler's
    /// lifetime.
    /// </summary>
    private Vector3 position;
    private string bulletType;
    private float ringDelay;
    private int ringsCount;
    private int bulletsPerRing;
    private float spawnRadius;
    
    /// <summary>
    /// This must be called right after AddComponent, because it is the only place the ring
    /// coroutine is started.
    /// </summary>
    public void Initialize(Vector3 pos, string type, float delay, int rings, int bullets, float radius)
    {
        position = pos;
        bulletType = type;
        ringDelay = delay;
        ringsCount = rings;
        bulletsPerRing = bullets;
        spawnRadius = radius;
        
        // 启动协程处理多环攻击
        StartCoroutine(CreateMultipleRings());
    }
    
    private System.Collections.IEnumerator CreateMultipleRings()
    {
        // 逐环创建子弹环，确保环之间有延迟
        for (int ring = 0; ring < ringsCount; ring++)
        {
            CreateBulletRing(position, bulletType, bulletsPerRing, spawnRadius);
            yield return new WaitForSeconds(ringDelay);
        }
        
        // 所有环创建完毕后，销毁处理器对象
        Destroy(gameObject);
    }
    
    // 在特定位置创建子弹环
    private void CreateBulletRing(Vector3 position, string bulletType, int bulletsCount, float radius)
    {
        // 计算子弹之间的角度
        float angleStep = 360f / bulletsCount;
        
        for (int i = 0; i < bulletsCount; i++)
        {
            // 计算当前子弹的角度
            float angle = i * angleStep;
            
            // 计算子弹方向（向四周扩散）
            Vector2 direction = new Vector2(
                Mathf.Cos(angle * Mathf.Deg2Rad),
                Mathf.Sin(angle * Mathf.Deg2Rad)
            );
            
            // 子弹生成在以植物为中心、指定半径的圆周上
            Vector3 spawnPosition = position + new Vector3(
                direction.x * radius,
                direction.y * radius,
                0
            );
            
            // 获取子弹并初始化
            Projectile projectile = ProjectileManager.Instance.GetProjectile(
                bulletType,
                spawnPosition,
                Quaternion.Euler(0, 0, angle)
            );
            
            // 设置子弹方向
            if (projectile != null)
            {
                projectile.SetDirection(direction);
            }
        }
    }
}
