/*
 * Base class for pooled projectiles. Initialize binds the owning pool and resets the timer and
 * release flag; Update then moves the projectile in a straight line along its normalized direction
 * until lifeTime runs out. Trigger hits go to the overridable HandleCollision. By default it
 * damages an IZombie on a target layer, forces a dead BaseZombie into Dying, plays hit feedback
 * and releases the projectile. ReturnToPool is the one exit path, and its flag blocks later
 * updates, hits and second releases until the next Initialize.
 */
using UnityEngine;
using UnityEngine.Pool;

public class Projectile : MonoBehaviour
{
    [SerializeField] private string projectileType = "Default"; // 子弹类型标识符
    [SerializeField] private float speed = 10f; // 子弹速度
    [SerializeField] protected float damage = 1f; // 子弹伤害
    [SerializeField] private float lifeTime = 5f; // 子弹生命周期
    /// <summary>
    /// -1 is the everything mask; Awake swaps it for the "Zombie" layer, so leaving this unset in
    /// the inspector limits hits to that layer.
    /// </summary>
    [SerializeField] protected LayerMask targetLayers = -1; // 可以击中的目标层
    
    [Header("特效设置")]
    [SerializeField] private string hitEffectType = ""; // 击中特效类型
    [SerializeField] private string hitSoundEffect = ""; // 击中音效名称

    private ObjectPool<Projectile> ownerPool;
    private float timer = 0f;
    private bool isInitialized = false;
    private Vector2 direction = Vector2.right; // 默认方向向右
    /// <summary>
    /// Position is integrated here and written to the transform every frame, so outside changes to
    /// transform.position are overwritten on the next Update.
    /// </summary>
    private Vector3 worldPosition; // 记录子弹的世界坐标
    
    // 防止重复释放的标志
    private bool isReturningToPool = false;
    
    // 子弹类型的公共属性
    public string ProjectileType => projectileType;

    private void Awake()
    {
        // 确保子弹使用正确的层掩码
        if (targetLayers == -1)
        {
            targetLayers = LayerMask.GetMask("Zombie");
        }
    }

    public void Initialize(ObjectPool<Projectile> pool)
    {
        ownerPool = pool;
        timer = 0f;
        isInitialized = true;
        // Without this reset, a projectile reused from the pool would ignore every update and hit
        // after its first release.
        isReturningToPool = false; // 重置标志

        // 记录初始位置
        worldPosition = transform.position;

        OnInitialize();
    }

    protected virtual void OnInitialize()
    {
        // 子类可以重写此方法来初始化特定的行为
    }

    private void Update()
    {
        // Until Initialize runs, the projectile neither ages nor moves, even if SetDirection was
        // called.
        if (!isInitialized || isReturningToPool) return;

        // 更新计时器
        timer += Time.deltaTime;
        
        // 如果超过生命周期，回收到对象池
        if (timer >= lifeTime)
        {
            ReturnToPool();
            return;
        }

        // 移动逻辑 - 直接修改世界坐标，避免受到父物体变换影响
        Vector3 movement = new Vector3(
            direction.x * speed * Time.deltaTime,
            direction.y * speed * Time.deltaTime,
            0f
        );

        // 更新世界坐标
        worldPosition += movement;
        
        // 直接设置位置
        transform.position = worldPosition;
    }

    public void SetDirection(Vector2 newDirection)
    {
        // Normalizing makes speed alone set the distance per second; the rotation then follows
        // atan2 of the direction, so (0, 1) gives 90 degrees.
        direction = newDirection.normalized;
        
        // 根据方向调整子弹朝向
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }

    public float GetSpeed()
    {
        return speed;
    }

    public void SetDamage(float newDamage)
    {
        damage = newDamage;
    }

    public float GetDamage()
    {
        return damage;
    }

    public void ReturnToPool()
    {
        // 防止重复回收
        if (isReturningToPool) return;
        
        // Both branches set the flag before releasing, so a second call returns early.
        if (ownerPool != null)
        {
            isReturningToPool = true;
            isInitialized = false; // 设置为非初始化状态，防止后续更新
            
            // 确保使用ProjectileManager.Instance.ReleaseProjectile
            ProjectileManager.Instance.ReleaseProjectile(this, ownerPool);
        }
        else
        {
            isReturningToPool = true;
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // 防止回收后的子弹继续处理碰撞
        if (isReturningToPool) return;
        
        HandleCollision(other);
    }

    protected virtual void HandleCollision(Collider2D other)
    {
        // 检查是否击中目标
        int otherLayerMask = 1 << other.gameObject.layer;
        if ((otherLayerMask & targetLayers) != 0)
        {
            IZombie zombie = other.GetComponent<IZombie>();
            if (zombie != null)
            {
                // 应用伤害
                zombie.TakeDamage(damage);
                
                // 检查僵尸是否死亡，如果死亡则确保调用了Die()方法
                BaseZombie baseZombie = other.GetComponent<BaseZombie>();
                // A health percentage at or below zero means this hit killed the zombie; the state
                // change is skipped if it is already Dying.
                if (baseZombie != null && baseZombie.GetHealthPercentage() <= 0)
                {
                    Debug.Log($"僵尸 {baseZombie.zombieName} 生命值为0，确保触发Die动画");
                    // 如果僵尸还没有进入死亡状态，强制进入死亡状态
                    if (!baseZombie.IsInState(BaseZombie.ZombieState.Dying))
                    {
                        baseZombie.ChangeState(BaseZombie.ZombieState.Dying);
                    }
                }
            }
            
            // 播放撞击特效和声音
            PlayHitEffect(transform.position);
            PlayHitSound();

            // 触碰目标后回收子弹
            ReturnToPool();
        }
    }

    // 播放击中特效
    protected void PlayHitEffect(Vector3 position)
    {
        if (!string.IsNullOrEmpty(hitEffectType) && ParticleEffectManager.Instance != null)
        {
            ParticleEffectManager.Instance.PlayEffect(hitEffectType, position);
        }
    }
    
    // 播放击中音效
    protected void PlayHitSound()
    {
        // With the default empty hitSoundEffect, every hit logs a warning here.
        if (!string.IsNullOrEmpty(hitSoundEffect))
        {
            if (AudioManager.Instance != null)
            {
                // 检查音效是否存在
                if (AudioManager.Instance.HasSFX(hitSoundEffect))
                {
                    AudioManager.Instance.PlaySFX(hitSoundEffect);
                    Debug.Log($"正在播放子弹击中音效: {hitSoundEffect}，子弹类型: {projectileType}");
                }
                else
                {
                    Debug.LogWarning($"子弹音效未找到: {hitSoundEffect}，请确认音效名称正确且在Resources/Audio/Sounds目录中");
                }
            }
            else
            {
                Debug.LogError("AudioManager实例未找到，无法播放子弹击中音效");
            }
        }
        else
        {
            Debug.LogWarning($"子弹 {projectileType} 未设置击中音效名称");
        }
    }
}
