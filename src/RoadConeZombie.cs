/*
 * Makes a NormalZombie that always wears a road cone and swaps the cone sprite through three
 * damage stages as armor health falls. Awake and ResetZombieState both force the armor type back
 * to RoadCone. Every damage or visual refresh picks the sprite again from
 * GetArmorHealthPercentage. When a hit removes the cone, a particle effect and a sound play at the
 * cone's position.
 */
using UnityEngine;

/// <summary>
/// 路障僵尸类 - 继承自普通僵尸，实现路障僵尸特有功能
/// </summary>
public class RoadConeZombie : NormalZombie
{
    [Header("路障防具状态")]
    [Tooltip("完好状态的路障精灵")]
    [SerializeField] private Sprite intactConeSprite;
    
    [Tooltip("轻度破损状态的路障精灵")]
    [SerializeField] private Sprite slightlyDamagedConeSprite;
    
    [Tooltip("严重破损状态的路障精灵")]
    [SerializeField] private Sprite heavilyDamagedConeSprite;
    
    // 防具损伤阈值
    private const float SLIGHTLY_DAMAGED_THRESHOLD = 0.66f;
    private const float HEAVILY_DAMAGED_THRESHOLD = 0.33f;
    
    /// <summary>
    /// 初始化 - 路障僵尸总是拿着路障
    /// </summary>
    protected override void Awake()
    {
        // base.Awake builds the renderers first. The type is then set and the sprite picked, since
        // the sprite step returns early unless the armor type is RoadCone.
        base.Awake();
        
        // 设置初始防具为路障
        SetArmorType(ArmorType.RoadCone);
        
        // 确保精灵都已经设置，否则给出警告
        EnsureSpritesAssigned();
        
        // 立即更新视觉状态
        UpdateConeVisualState();
    }
    
    /// <summary>
    /// 从对象池重用时恢复完整防具
    /// </summary>
    protected override void ResetZombieState()
    {
        base.ResetZombieState();
        // The type is set again after the base reset, so a reused zombie starts with a cone
        // whatever the reset left behind.
        SetArmorType(ArmorType.RoadCone);
    }
    
    /// <summary>
    /// 确保精灵都已经设置
    /// </summary>
    private void EnsureSpritesAssigned()
    {
        if (intactConeSprite == null)
        {
            Debug.LogWarning("路障僵尸的完好状态精灵未设置！请在Inspector中设置正确的精灵。");
        }
        
        if (slightlyDamagedConeSprite == null)
        {
            Debug.LogWarning("路障僵尸的轻度破损状态精灵未设置！请在Inspector中设置正确的精灵。");
            // Missing stages fall back down a chain: slight takes the intact sprite, and heavy
            // takes slight, which may itself already be the intact one.
            slightlyDamagedConeSprite = intactConeSprite;
        }
        
        if (heavilyDamagedConeSprite == null)
        {
            Debug.LogWarning("路障僵尸的严重破损状态精灵未设置！请在Inspector中设置正确的精灵。");
            heavilyDamagedConeSprite = slightlyDamagedConeSprite;
        }
    }
    
    /// <summary>
    /// 更新路障视觉状态
    /// </summary>
    private void UpdateConeVisualState()
    {
        SpriteRenderer coneRenderer = GetRoadConeSpriteRenderer();
        // Only the sprite is chosen here, while NormalZombie.UpdateArmorVisuals decides whether
        // the renderer is shown.
        if (coneRenderer == null || !HasArmor() || GetArmorType() != ArmorType.RoadCone)
        {
            return;
        }
        
        float healthPercent = GetArmorHealthPercentage();
        
        // 根据防具血量百分比切换不同精灵
        if (healthPercent > SLIGHTLY_DAMAGED_THRESHOLD)
        {
            // 满血状态
            coneRenderer.sprite = intactConeSprite;
        }
        else if (healthPercent > HEAVILY_DAMAGED_THRESHOLD)
        {
            // 轻度损伤状态
            coneRenderer.sprite = slightlyDamagedConeSprite;
        }
        else
        {
            // 重度损伤状态
            coneRenderer.sprite = heavilyDamagedConeSprite;
        }
    }
    
    /// <summary>
    /// 重写受伤方法 - 增加路障特有效果
    /// </summary>
    public override void TakeDamage(float damage)
    {
        // 记录当前是否有防具
        bool hadArmor = HasArmor();
        // Both values are read before the hit, so the destruction check below compares the armor
        // as it was with the armor now.
        ArmorType armorType = GetArmorType();
        
        // 调用基类受伤方法
        base.TakeDamage(damage);
        
        // 受伤后更新视觉状态
        UpdateConeVisualState();
        
        // 检查防具是否被摧毁
        if (hadArmor && !HasArmor() && armorType == ArmorType.RoadCone)
        {
            // 播放路障摧毁效果
            PlayConeDestroyEffect();
        }
    }
    
    /// <summary>
    /// 播放路障摧毁效果
    /// </summary>
    private void PlayConeDestroyEffect()
    {
        // An empty coneDestroyEffectType or a missing effect manager skips both the particle
        // effect and the sound.
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(coneDestroyEffectType))
        {
            // 计算路障位置（这里假设路障在僵尸头部上方）
            Vector3 effectPosition = transform.position + new Vector3(0f, 1.5f, 0f);
            
            // 尝试获取防具精灵渲染器的位置
            Transform coneTransform = transform.Find("RoadCone");
            // Only a direct child of the root named RoadCone is looked up. When none is found, the
            // fixed 1.5-unit lift above the root stays.
            if (coneTransform != null)
            {
                effectPosition = coneTransform.position;
            }
            
            // 播放粒子效果
            ParticleEffectManager.Instance.PlayEffect(coneDestroyEffectType, effectPosition, Quaternion.identity, null);
            
            // 播放音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX("limbs_pop");
            }
        }
    }
    
    /// <summary>
    /// 重写防具视觉更新方法
    /// </summary>
    protected override void UpdateArmorVisuals()
    {
        // 先调用基类的视觉更新方法
        base.UpdateArmorVisuals();
        
        // 然后更新路障状态
        UpdateConeVisualState();
    }
    
    /// <summary>
    /// 路障破坏效果类型
    /// </summary>
    [Tooltip("路障防具破坏时的粒子特效类型")]
    [SerializeField] private string coneDestroyEffectType = "cone_break";
}
