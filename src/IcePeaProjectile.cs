/*
 * A hit on a target layer first looks for a living BaseZombie on the collider or its parent. Such
 * a zombie is damaged, its animation is slowed by speedReductionFactor (half speed by default),
 * its own ApplySlow is called, it is tinted through ColorManager, and hit feedback plays at the
 * closest point. The projectile is pooled whether or not a living zombie was found.
 */
using UnityEngine;

public class IcePeaProjectile : Projectile
{
    [Header("寒冰效果设置")]
    [SerializeField] private float slowDuration = 5f; // 减速持续时间
    [SerializeField] private float colorEffectDuration = 5f; // 颜色效果持续时间
    [SerializeField] private float speedReductionFactor = 0.5f; // 速度降低系数

    protected void Start()
    {
    }

    protected override void HandleCollision(Collider2D other)
    {
        // 检查layer是否在目标层中
        int otherLayerMask = 1 << other.gameObject.layer;
        if ((otherLayerMask & targetLayers) == 0) 
        {
            // 不是僵尸，交由基类处理
            base.HandleCollision(other);
            return;
        }
        
        // 获取僵尸组件
        BaseZombie zombie = other.GetComponent<BaseZombie>();
        if (zombie == null) 
        {
            // 尝试从父物体获取
            zombie = other.GetComponentInParent<BaseZombie>();
        }

        if (zombie != null && zombie.IsAlive())
        {
            // 造成伤害
            zombie.TakeDamage(damage);
            
            // 应用寒冰效果
            ApplySlowEffect(zombie);

            // 应用颜色效果 - 使用ColorManager
            ApplyColorEffect(zombie.gameObject);
            
            // 播放撞击特效和声音
            Vector3 hitPosition = other.ClosestPoint(transform.position);
            PlayHitEffect(hitPosition);
            PlayHitSound();
        }

        // 回收子弹
        ReturnToPool();
    }
    
    private void ApplySlowEffect(BaseZombie zombie)
    {
        // 获取动画组件并直接应用减速效果
        Animator animator = zombie.GetComponent<Animator>();
        if (animator != null)
        {
            // 直接设置动画速度而不是速度系数
            animator.speed = speedReductionFactor;
        }
        
        // 调用僵尸自身的减速方法
        zombie.ApplySlow(slowDuration, speedReductionFactor);
    }

    private void ApplyColorEffect(GameObject zombieObj)
    {
        // 使用ColorManager处理颜色效果
        if (ColorManager.Instance != null)
        {
            ColorManager.Instance.ApplyFreezeEffect(zombieObj, colorEffectDuration);
        }
    }
}
