/*
 * A mine that zaps nearby zombies with lightning and explodes when a zombie gets very close or
 * when the mine takes damage. A coroutine started in Start polls every 0.1 seconds. It rebuilds
 * the list of live zombies within lightningRadius of the offset center and damages all of them at
 * most once per lightningInterval. While any zombie is in range, it also checks a 0.5-unit circle
 * at the mine's own position for a stomp. Explode runs once behind hasExploded, damages zombies
 * within explosionRadius around explosionOffset and, when destroyAfterExplosion is set, calls Die.
 * The polling loop ends once the mine has exploded or is no longer alive.
 */
using UnityEngine;

public class LightningPotatoMine : BasePlant
{
    [Header("闪电攻击设置")]
    [SerializeField] private float lightningRadius = 2.5f;
    [SerializeField] private float lightningDamage = 0.5f;
    [SerializeField] private float lightningInterval = 0.5f;
    [SerializeField] private LayerMask zombieLayer;
    [SerializeField] private Vector2 detectionOffset = new Vector2(0, 0.5f);
    
    [Header("爆炸设置")]
    [SerializeField] private float explosionRadius = 1.8f;
    [SerializeField] private float explosionDamage = 15f;
    [SerializeField] private bool destroyAfterExplosion = true;
    [SerializeField] private Vector2 explosionOffset = new Vector2(0, 0.5f);
    
    [Header("特效设置")]
    [SerializeField] private string lightningEffectType = "lightning";
    [SerializeField] private string explosionEffectType = "explosion";
    
    [Header("音效设置")]
    [SerializeField] private string lightningSound = "lightning";
    [SerializeField] private string explosionSound = "explosion";
    
    // 特有状态
    private bool hasExploded = false;
    /// <summary>
    /// Starting at 0 means the first zap can happen as soon as Time.time reaches lightningInterval.
    /// </summary>
    private float lastAttackTime = 0f;
    private Animator animator;
    
    // 附近僵尸列表
    private System.Collections.Generic.List<BaseZombie> zombiesInRange = new System.Collections.Generic.List<BaseZombie>();

    protected override void Awake()
    {
        base.Awake();
        
        // 设置植物基础属性
        plantName = "闪电土豆雷";
        description = "检测范围内的僵尸时发出闪电攻击，被踩踏时爆炸";
        
        // 获取动画组件
        animator = GetComponent<Animator>();
        
        // 初始化状态
        hasExploded = false;
    }
    
    protected override void Start()
    {
        base.Start();
        
        // 开始检测周围僵尸
        StartCoroutine(DetectZombiesRoutine());
    }
    
    // 辅助方法：绘制闪电和爆炸范围指示
    private void OnDrawGizmosSelected()
    {
        // 闪电范围
        Vector3 lightningCenter = transform.position + new Vector3(detectionOffset.x, detectionOffset.y, 0);
        Gizmos.color = new Color(0, 0.8f, 1, 0.3f);
        Gizmos.DrawSphere(lightningCenter, lightningRadius);
        
        // 爆炸范围
        Vector3 explosionCenter = transform.position + new Vector3(explosionOffset.x, explosionOffset.y, 0);
        Gizmos.color = new Color(1, 0.3f, 0, 0.3f);
        Gizmos.DrawSphere(explosionCenter, explosionRadius);
    }
    
    // 检测并攻击附近僵尸
    private System.Collections.IEnumerator DetectZombiesRoutine()
    {
        // This loop ends after an explosion or death, so ResetPlant has to start it again.
        while (isAlive && !hasExploded)
        {
            // 检测范围内的僵尸
            DetectZombiesInRange();
            
            if (zombiesInRange.Count > 0)
            {
                // 如果有僵尸在范围内，进行闪电攻击
                if (Time.time >= lastAttackTime + lightningInterval)
                {
                    AttackZombiesWithLightning();
                }
                
                // 检查是否有僵尸踩到地雷
                CheckForZombieStomping();
            }
            
            yield return new WaitForSeconds(0.1f);
        }
    }
    
    // 检测范围内的僵尸
    private void DetectZombiesInRange()
    {
        // Clearing first means zombies that left the range or died drop out of the list.
        zombiesInRange.Clear();
        
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(
            (Vector2)transform.position + detectionOffset, 
            lightningRadius, 
            zombieLayer
        );
        
        foreach (Collider2D hit in hitColliders)
        {
            BaseZombie zombie = hit.GetComponent<BaseZombie>();
            if (zombie != null && zombie.IsAlive())
            {
                zombiesInRange.Add(zombie);
            }
        }
    }
    
    // 使用闪电攻击所有范围内的僵尸
    private void AttackZombiesWithLightning()
    {
        if (!isAlive || hasExploded)
        {
            return;
        }
        
        // The time is recorded here, so a volley that finds no live zombies still starts the
        // cooldown.
        lastAttackTime = Time.time;
        
        // 发出攻击命中音效（只播放一次，而不是每个僵尸播放一次）
        if (zombiesInRange.Count > 0)
        {
            // One sound is played for the whole volley, while each zombie hit gets its own visual
            // effect.
            PlayLightningSound();
            
            // 对所有范围内的僵尸造成伤害
            foreach (BaseZombie zombie in zombiesInRange)
            {
                // Each entry is checked again because a zombie can die between the scan and this
                // volley.
                if (zombie != null && zombie.IsAlive())
                {
                    zombie.TakeDamage(lightningDamage);
                    
                    // 只播放视觉效果
                    PlayLightningEffectAt(zombie.transform.position);
                }
            }
        }
    }
    
    // 检查是否有僵尸踩到地雷
    private void CheckForZombieStomping()
    {
        if (!isAlive || hasExploded)
        {
            return;
        }
        
        // 检查植物位置周围是否有僵尸，小范围检测（模拟踩踏）
        Collider2D[] touchingZombies = Physics2D.OverlapCircleAll(
            transform.position, 
            0.5f, 
            zombieLayer
        );
        
        if (touchingZombies.Length > 0)
        {
            Explode();
        }
    }
    
    // 爆炸
    private void Explode()
    {
        if (hasExploded)
        {
            return;
        }
        
        // The flag is set before any effects, so a later call from TakeDamage or the stomp check
        // returns early.
        hasExploded = true;
        
        // 播放爆炸效果
        PlayExplosionEffect();
        PlayExplosionSound();
        
        // 对爆炸范围内的僵尸造成伤害
        DamageZombiesInExplosionArea();
        
        // 销毁植物
        if (destroyAfterExplosion)
        {
            // When destroyAfterExplosion is false the mine stays alive but inert: the polling loop
            // has ended and TakeDamage no longer explodes it, until ResetPlant.
            Die();
        }
    }
    
    // 对爆炸范围内的僵尸造成伤害
    private void DamageZombiesInExplosionArea()
    {
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(
            (Vector2)transform.position + explosionOffset,
            explosionRadius,
            zombieLayer
        );
        
        foreach (Collider2D hit in hitColliders)
        {
            BaseZombie zombie = hit.GetComponent<BaseZombie>();
            if (zombie != null && zombie.IsAlive())
            {
                zombie.TakeDamage(explosionDamage);
                
                // 检查僵尸是否被击杀
                if (zombie.GetHealthPercentage() <= 0 && !zombie.IsInState(BaseZombie.ZombieState.Dying))
                {
                    zombie.ChangeState(BaseZombie.ZombieState.Dying);
                }
            }
        }
    }
    
    // 播放闪电效果 - 指定位置版本
    private void PlayLightningEffectAt(Vector3 position)
    {
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(lightningEffectType))
        {
            // The effect is raised one unit above the zombie's position.
            Vector3 effectPosition = position + Vector3.up * 1f;
            ParticleEffectManager.Instance.PlayEffect(
                lightningEffectType, 
                effectPosition,
                Quaternion.identity
            );
        }
    }
    
    // 播放爆炸效果
    private void PlayExplosionEffect()
    {
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(explosionEffectType))
        {
            ParticleEffectManager.Instance.PlayEffect(
                explosionEffectType,
                transform.position,
                Quaternion.identity
            );
        }
    }
    
    // 播放闪电声效
    private void PlayLightningSound()
    {
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(lightningSound))
        {
            AudioManager.Instance.PlaySFX(lightningSound);
        }
    }
    
    // 播放爆炸声效
    private void PlayExplosionSound()
    {
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(explosionSound))
        {
            AudioManager.Instance.PlaySFX(explosionSound);
        }
    }
    
    // 重写承受伤害方法
    public override void TakeDamage(float damage)
    {
        base.TakeDamage(damage);
        
        // 受到伤害后如果仍存活，立即爆炸
        if (!hasExploded && isAlive)
        {
            Explode();
        }
    }
    
    // 重置植物方法覆盖
    public override void ResetPlant()
    {
        // 调用基类重置
        base.ResetPlant();
        
        // 重置特有状态
        hasExploded = false;
        zombiesInRange.Clear();
        
        // 重新开始检测周围僵尸（爆炸或死亡后检测协程已结束）
        StopAllCoroutines();
        StartCoroutine(DetectZombiesRoutine());
        
        // 重置动画状态
        if (animator != null)
        {
            // Rebind plus Update(0f) returns the animator to its default state at once.
            animator.Rebind();
            animator.Update(0f);
        }
        
        Debug.Log("重置闪电土豆雷特有状态");
    }
}
