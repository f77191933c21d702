/*
 * Gives a zombie two armor sprite slots, a road cone and a bucket, which hang from a head anchor
 * and are switched by the armor type the base class reports. Awake first resolves the anchor
 * through a fallback chain: the Inspector value, then a child named Head, then the Animator head
 * bone or a name match, then the root. It then finds or creates both renderers and syncs their
 * visibility. TakeDamage records the armor state before delegating, so it can tell a hit that
 * damaged armor from one that removed it. Subclasses reach the renderers through the two getters.
 */
using UnityEngine;

/// <summary>
/// 普通僵尸类 - 继承自基础僵尸，实现普通僵尸特有功能
/// </summary>
public class NormalZombie : BaseZombie
{
    [Header("防具设置")]
    [Tooltip("防具附着点 - 通常应该是僵尸的头部")]
    [SerializeField] private Transform armorAttachPoint;
    
    /// <summary>
    /// Armor objects created under the anchor use this as their localPosition, so it is measured in
    /// the anchor's local space. The default puts them 0.1 units up from the anchor.
    /// </summary>
    [Tooltip("防具与僵尸头部的偏移量")]
    [SerializeField] private Vector3 armorOffset = new Vector3(0f, 0.1f, 0f);
    
    // 防具视觉效果
    protected SpriteRenderer roadConeSpriteRenderer;
    /// <summary>
    /// Both renderers stay null until SetupArmorRenderers runs in Awake, and UpdateArmorVisuals
    /// checks for that.
    /// </summary>
    protected SpriteRenderer bucketSpriteRenderer;
    
    // 辅助方法：在编辑器中可视化防具挂载点
    private void OnDrawGizmosSelected()
    {
        if (armorAttachPoint != null)
        {
            // 绘制防具挂载点和偏移
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(armorAttachPoint.position + armorOffset, 0.1f);
            
            // 绘制从挂载点到实际防具位置的线
            Gizmos.color = Color.red;
            Gizmos.DrawLine(armorAttachPoint.position, armorAttachPoint.position + armorOffset);
        }
    }
    
    /// <summary>
    /// 重写基础初始化 - 查找防具挂载点并创建防具渲染器
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        // 如果没有指定防具挂载点，尝试自动寻找合适的挂载点
        if (armorAttachPoint == null)
        {
            // 优先尝试寻找专用的防具挂载点
            armorAttachPoint = transform.Find("Head");
            
            // 如果没有找到，尝试从骨骼动画中获取头部
            if (armorAttachPoint == null)
            {
                // 尝试从Animator中获取头部骨骼
                Animator animator = GetComponent<Animator>();
                if (animator != null)
                {
                    // 尝试查找常见的头部骨骼名称
                    Transform headBone = animator.GetBoneTransform(HumanBodyBones.Head);
                    // When a humanoid head bone exists, the loop sees only that bone and takes it.
                    // Otherwise it walks every Transform in the hierarchy, the root included, and
                    // keeps the first whose name matches.
                    foreach (var bone in headBone != null ? 
                        new Transform[] { headBone } :
                        GetComponentsInChildren<Transform>())
                    {
                        // The Animator's head bone is taken whatever its name. Other names match
                        // case-sensitively only on the first letter, so "HEAD" or "hEad" would not.
                        if (bone == headBone || bone.name.Contains("head") || bone.name.Contains("Head"))
                        {
                            armorAttachPoint = bone;
                            break;
                        }
                    }
                }
            }
            
            // 如果还是没找到，回退到根变换
            if (armorAttachPoint == null)
            {
                // This last fallback guarantees a non-null anchor, which SetupArmorRenderers
                // relies on when it calls Find on it and parents new objects to it.
                armorAttachPoint = transform;
                Debug.LogWarning($"僵尸[{zombieName}]未找到合适的防具挂载点，使用根变换");
            }
        }
        
        // 创建防具渲染器
        SetupArmorRenderers();
        
        // 初始化防具视觉表现
        UpdateArmorVisuals();
    }
    
    /// <summary>
    /// 设置防具渲染器
    /// </summary>
    private void SetupArmorRenderers()
    {
        // 尝试查找预先创建的路障渲染器（根下或挂载点下）
        Transform roadConeTransform = transform.Find("RoadCone");
        // The lookup is by direct child name under the root, then under armorAttachPoint, where a
        // created object is parented.
        if (roadConeTransform == null)
        {
            roadConeTransform = armorAttachPoint.Find("RoadCone");
        }
        // A new object is created only when neither lookup found one. A prefab that already
        // carries a RoadCone child keeps its own position and sorting order.
        if (roadConeTransform == null)
        {
            // 如果没有预先创建，则动态创建
            GameObject roadConeObj = new GameObject("RoadCone");
            roadConeObj.transform.SetParent(armorAttachPoint);
            roadConeObj.transform.localPosition = armorOffset;
            roadConeObj.transform.localRotation = Quaternion.identity;
            roadConeObj.transform.localScale = Vector3.one;
            roadConeSpriteRenderer = roadConeObj.AddComponent<SpriteRenderer>();
            roadConeSpriteRenderer.sortingOrder = 10; // 确保显示在僵尸身体上方
        }
        else
        {
            // A found object without a SpriteRenderer gets one added, so both fields end up
            // non-null whichever branch runs.
            roadConeSpriteRenderer = roadConeTransform.GetComponent<SpriteRenderer>();
            if (roadConeSpriteRenderer == null)
            {
                roadConeSpriteRenderer = roadConeTransform.gameObject.AddComponent<SpriteRenderer>();
                roadConeSpriteRenderer.sortingOrder = 10;
            }
        }
        
        // 尝试查找预先创建的铁桶渲染器（根下或挂载点下）
        Transform bucketTransform = transform.Find("Bucket");
        if (bucketTransform == null)
        {
            bucketTransform = armorAttachPoint.Find("Bucket");
        }
        if (bucketTransform == null)
        {
            // 如果没有预先创建，则动态创建
            GameObject bucketObj = new GameObject("Bucket");
            bucketObj.transform.SetParent(armorAttachPoint);
            bucketObj.transform.localPosition = armorOffset;
            bucketObj.transform.localRotation = Quaternion.identity;
            bucketObj.transform.localScale = Vector3.one;
            bucketSpriteRenderer = bucketObj.AddComponent<SpriteRenderer>();
            bucketSpriteRenderer.sortingOrder = 10;
        }
        else
        {
            bucketSpriteRenderer = bucketTransform.GetComponent<SpriteRenderer>();
            if (bucketSpriteRenderer == null)
            {
                bucketSpriteRenderer = bucketTransform.gameObject.AddComponent<SpriteRenderer>();
                bucketSpriteRenderer.sortingOrder = 10;
            }
        }
        
        // 默认隐藏所有防具
        roadConeSpriteRenderer.enabled = false;
        // Hiding both here sets the starting state, and Awake calls UpdateArmorVisuals right after
        // to re-enable the one that matches the current armor type. Swapping those two calls in
        // Awake would hit the null guard and log an error.
        bucketSpriteRenderer.enabled = false;
    }
    
    /// <summary>
    /// 重写防具视觉更新方法
    /// </summary>
    protected override void UpdateArmorVisuals()
    {
        if (roadConeSpriteRenderer == null || bucketSpriteRenderer == null)
        {
            Debug.LogError($"僵尸[{zombieName}]的防具渲染器为空，无法更新视觉效果");
            return;
        }
        
        // 根据防具类型显示相应的外观
        switch (GetArmorType())
        {
            // At most one armor sprite is visible at a time, and any other armor type hides both.
            case ArmorType.RoadCone:
                roadConeSpriteRenderer.enabled = true;
                bucketSpriteRenderer.enabled = false;
                break;
                
            case ArmorType.Bucket:
                roadConeSpriteRenderer.enabled = false;
                bucketSpriteRenderer.enabled = true;
                break;
                
            default:
                roadConeSpriteRenderer.enabled = false;
                bucketSpriteRenderer.enabled = false;
                break;
        }
    }
    
    /// <summary>
    /// 重写伤害方法 - 增加防具受损效果
    /// </summary>
    public override void TakeDamage(float damage)
    {
        // 记录防具状态
        bool hadArmor = HasArmor();
        // These values are read before base.TakeDamage because that call is what changes the armor
        // state compared below.
        ArmorType armorType = GetArmorType();
        float armorPercentageBefore = GetArmorHealthPercentage();
        
        // 调用基础受伤方法
        base.TakeDamage(damage);
        
        // 如果有防具且防具仍在但受到了损伤，播放防具损伤特效
        if (hadArmor)
        {
            // The effect runs only when the armor survived and its percentage fell. A drop from
            // 0.8 to 0.5 runs it, while a hit that removes the armor makes HasArmor false and
            // skips it.
            if (HasArmor() && armorPercentageBefore > GetArmorHealthPercentage())
            {
                // 防具还在但受损了
                PlayArmorDamageEffect(armorType);
            }
        }
    }
    
    /// <summary>
    /// 播放防具受损特效
    /// </summary>
    private void PlayArmorDamageEffect(ArmorType armorType)
    {
    }
    
    /// <summary>
    /// 获取路障防具渲染器
    /// </summary>
    public SpriteRenderer GetRoadConeSpriteRenderer() { return roadConeSpriteRenderer; }
    
    /// <summary>
    /// 获取铁桶防具渲染器
    /// </summary>
    public SpriteRenderer GetBucketSpriteRenderer() { return bucketSpriteRenderer; }
}
