/*
 * Gives a zombie bucket armor that is set to full on Awake and on every reuse from the pool. The
 * bucket sprite switches among three damage stages by the fraction of armor health left.
 * TakeDamage compares the armor before and after the base handling to play a break effect and
 * sound on the hit that destroys the bucket.
 */
using UnityEngine;

/// <summary>
/// 铁桶僵尸 - 头戴铁桶的僵尸
/// </summary>
public class BucketZombie : NormalZombie
{
    [Header("铁桶防具状态")]
    [Tooltip("完好状态的铁桶精灵")]
    [SerializeField] private Sprite intactBucketSprite;
    
    [Tooltip("轻度破损状态的铁桶精灵")]
    [SerializeField] private Sprite slightlyDamagedBucketSprite;
    
    [Tooltip("严重破损状态的铁桶精灵")]
    [SerializeField] private Sprite heavilyDamagedBucketSprite;
    
    // 防具破损阈值常量
    private const float SLIGHTLY_DAMAGED_THRESHOLD = 0.66f;
    /// <summary>
    /// Fractions of armor health: above 0.66 shows the intact sprite, above 0.33 the slightly
    /// damaged one, otherwise the heavily damaged one.
    /// </summary>
    private const float HEAVILY_DAMAGED_THRESHOLD = 0.33f;
    
    /// <summary>
    /// 初始化铁桶僵尸
    /// </summary>
    protected override void Awake()
    {
        // Base Awake sets health and the animator first. The armor set next is set again by
        // ResetZombieState when OnEnable runs.
        base.Awake();
        
        // 初始化铁桶为首次出生状态
        SetArmorType(ArmorType.Bucket);
        
        // 确保精灵已被分配
        EnsureSpritesAssigned();
        
        // 确保铁桶僵尸状态正确
        UpdateBucketVisualState();
    }
    
    /// <summary>
    /// 从对象池重用时恢复完整防具
    /// </summary>
    protected override void ResetZombieState()
    {
        base.ResetZombieState();
        // The base reset leaves armor as it was, so the bucket is restored to a full 150 here on
        // every enable.
        SetArmorType(ArmorType.Bucket);
    }
    
    /// <summary>
    /// 确保所有精灵已被正确分配
    /// </summary>
    private void EnsureSpritesAssigned()
    {
        // 检查所有精灵是否已分配
        if (intactBucketSprite == null)
        {
            Debug.LogWarning($"铁桶僵尸的完好状态精灵未设置！请在Inspector中设置正确的精灵。");
        }
            
        // 如果轻度破损精灵未设置，使用完好精灵
        if (slightlyDamagedBucketSprite == null)
        {
            Debug.LogWarning($"铁桶僵尸的轻度破损状态精灵未设置！请在Inspector中设置正确的精灵。");
            // The fallbacks chain: the heavy sprite falls back to the slight one, which may
            // already be the intact one, so a single assigned sprite covers all three stages.
            slightlyDamagedBucketSprite = intactBucketSprite;
        }
        
        // 如果严重破损精灵未设置，使用轻度破损精灵
        if (heavilyDamagedBucketSprite == null)
        {
            Debug.LogWarning($"铁桶僵尸的严重破损状态精灵未设置！请在Inspector中设置正确的精灵。");
            heavilyDamagedBucketSprite = slightlyDamagedBucketSprite;
        }
    }
    
    /// <summary>
    /// 更新铁桶视觉效果
    /// </summary>
    private void UpdateBucketVisualState()
    {
        // For example, 90 of 150 armor is 0.6 and shows slightly damaged, and 45 of 150 is 0.3 and
        // shows heavily damaged.
        SpriteRenderer renderer = GetBucketSpriteRenderer();
        
        // 如果没有找到铁桶渲染器或没有装备铁桶，直接返回
        if (renderer == null || !HasArmor() || GetArmorType() != ArmorType.Bucket)
            return;
            
        // 根据防具生命值比例选择适当的铁桶精灵
        float healthPercentage = GetArmorHealthPercentage();
        
        // 根据不同健康度阶段选择对应的精灵
        if (healthPercentage > SLIGHTLY_DAMAGED_THRESHOLD)
        {
            // 完好状态
            renderer.sprite = intactBucketSprite;
        }
        else if (healthPercentage > HEAVILY_DAMAGED_THRESHOLD)
        {
            // 轻度破损
            renderer.sprite = slightlyDamagedBucketSprite;
        }
        else
        {
            // 严重破损
            renderer.sprite = heavilyDamagedBucketSprite;
        }
    }
    
    /// <summary>
    /// 受到伤害时处理
    /// </summary>
    public override void TakeDamage(float damage)
    {
        // 记录受伤前的防具状态，用于判断铁桶是否刚被破坏
        bool hadArmor = HasArmor();
        // Captured before base.TakeDamage because DestroyArmor resets the type to None.
        ArmorType armorType = GetArmorType();
        
        base.TakeDamage(damage);
        
        // 更新精灵状态
        UpdateBucketVisualState();
        
        // 检查是否铁桶刚被破坏
        if (hadArmor && !HasArmor() && armorType == ArmorType.Bucket)
        {
            // Fires only on the hit that breaks the bucket, since later hits start with no armor.
            PlayBucketDestroyEffect();
        }
    }
    
    /// <summary>
    /// 播放铁桶摧毁特效
    /// </summary>
    private void PlayBucketDestroyEffect()
    {
        // The break sound is played only inside this check, so it also needs the particle manager
        // and a non-empty effect type.
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(bucketDestroyEffectType))
        {
            // 获取特效位置(在铁桶位置)
            Vector3 effectPosition = transform.position + new Vector3(0, 1.5f, 0);
            
            // 尝试查找桶对象获取更精确位置
            Transform bucket = transform.Find("Bucket");
            if (bucket != null)
            {
                // A child named Bucket gives the exact spot. Otherwise the effect is placed 1.5
                // units above the pivot.
                effectPosition = bucket.position;
            }
            
            // 播放铁桶摧毁特效
            ParticleEffectManager.Instance.PlayEffect(bucketDestroyEffectType, effectPosition, Quaternion.identity, null);
            
            // 播放铁桶摧毁音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX("bucket_break");
            }
        }
    }
    
    /// <summary>
    /// 重写防具视觉更新方法
    /// </summary>
    protected override void UpdateArmorVisuals()
    {
        // 调用基类方法
        base.UpdateArmorVisuals();
        
        // 更新铁桶视觉效果
        UpdateBucketVisualState();
    }
    
    // 铁桶摧毁特效的序列化字段
    [Tooltip("铁桶防具破坏时的粒子特效类型")]
    [SerializeField] private string bucketDestroyEffectType = "bucket_break";
}
