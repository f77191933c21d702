/*
 * Ends the level when a zombie reaches this area, detecting it in three ways. Trigger enter and
 * stay callbacks catch it, a coroutine polls an overlap query every activeCheckInterval seconds,
 * and a scan tests every BaseZombie in the scene against the collider's bounds. All paths share
 * hasTriggered, so whichever fires first calls GameManager.LoseLevel and the rest stop. Awake
 * forces the collider into a trigger, adding a BoxCollider2D if none exists, before starting the
 * coroutine.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 僵尸检测区域，用于检测是否有僵尸到达终点
/// </summary>
public class ZombieDetectionZone : MonoBehaviour
{
    /// <summary>
    /// Whichever detection path fires first sets this flag, and only ResetTrigger clears it.
    /// </summary>
    [Tooltip("是否已经触发了游戏失败")]
    private bool hasTriggered = false;
    
    [Tooltip("指定要检测的僵尸层")]
    [SerializeField] private LayerMask zombieLayer;
    
    [Tooltip("是否检测所有层")]
    [SerializeField] private bool detectAllLayers = true;
    
    [Tooltip("是否显示调试日志")]
    [SerializeField] private bool showDebugLogs = true;
    
    [Tooltip("主动检测间隔（秒）")]
    [SerializeField] private float activeCheckInterval = 0.2f;
    
    [Tooltip("检测区域大小")]
    [SerializeField] private Vector2 detectionSize = new Vector2(1f, 5f);
    
    [Tooltip("检测区域偏移")]
    [SerializeField] private Vector2 detectionOffset = Vector2.zero;
    
    private void Awake()
    {
        // 确保此对象有Collider2D
        Collider2D detector = GetComponent<Collider2D>();
        if (detector != null)
        {
            // 确保是触发器
            detector.isTrigger = true;
            
            // 输出检测器信息
            if (showDebugLogs)
            {
                Debug.Log($"僵尸检测区域碰撞器类型: {detector.GetType().Name}, isTrigger: {detector.isTrigger}");
            }
            
            // 如果是盒子碰撞器，确保大小正确
            if (detector is BoxCollider2D boxCollider)
            {
                // An existing box collider has its Inspector size and offset replaced by
                // detectionSize and detectionOffset, while other collider shapes keep their own
                // geometry.
                boxCollider.size = detectionSize;
                boxCollider.offset = detectionOffset;
            }
        }
        else
        {
            // 如果没有找到碰撞器，添加一个
            BoxCollider2D newCollider = gameObject.AddComponent<BoxCollider2D>();
            newCollider.isTrigger = true;
            newCollider.size = detectionSize;
            newCollider.offset = detectionOffset;
            Debug.LogWarning("僵尸检测区域没有Collider2D组件! 已自动添加BoxCollider2D.");
        }
        
        // 启动主动检测协程
        StartCoroutine(ActiveZombieDetection());
    }
    
    // 触发器进入事件，用于检测僵尸
    private void OnTriggerEnter2D(Collider2D other)
    {
        TryDetectZombie(other, "OnTriggerEnter2D");
    }
    
    private void OnTriggerStay2D(Collider2D other)
    {
        // 持续检测 - 僵尸可能一直保持在检测区域内
        TryDetectZombie(other, "OnTriggerStay2D");
    }
    
    // 主动检测协程
    private IEnumerator ActiveZombieDetection()
    {
        // The flag is checked only between waits, so the coroutine ends at the first wake-up that
        // finds it set. ResetTrigger does not start it again.
        while (!hasTriggered)
        {
            // 获取当前碰撞器
            Collider2D detector = GetComponent<Collider2D>();
            if (detector != null)
            {
                // 临时存储碰撞的结果
                Collider2D[] results = new Collider2D[10];
                
                // 创建过滤器设置
                ContactFilter2D filter = new ContactFilter2D();
                
                // 设置图层过滤器
                if (!detectAllLayers && zombieLayer.value != 0)
                {
                    // A zero mask is treated like detectAllLayers and leaves the filter
                    // unrestricted, the same rule TryDetectZombie applies. useTriggers lets
                    // zombies whose own colliders are triggers show up in the query.
                    filter.SetLayerMask(zombieLayer);
                }
                
                // 设置碰撞检测的类型
                filter.useTriggers = true;
                
                // 执行碰撞检测
                int count = 0;
                
                // 根据碰撞器类型选择合适的检测方法
                if (detector is BoxCollider2D boxCollider)
                {
                    // 使用盒子碰撞器的精确检测
                    Vector2 center = (Vector2)transform.position + boxCollider.offset;
                    // The box is sized in world units and rotated by the z Euler angle in degrees.
                    // For example, a size of (1, 5) on an object with lossyScale (2, 1) is queried
                    // as (2, 5).
                    Vector2 size = boxCollider.size * (Vector2)transform.lossyScale;
                    float angle = transform.eulerAngles.z;
                    
                    // Results beyond the 10-slot buffer are dropped, so each pass looks at no more
                    // than 10 overlaps.
                    count = Physics2D.OverlapBox(center, size, angle, filter, results);
                    if (showDebugLogs)
                    {
                        Debug.Log($"主动检测: 使用OverlapBox检测到 {count} 个物体");
                    }
                }
                else
                {
                    // 通用碰撞器检测
                    count = Physics2D.OverlapCollider(detector, filter, results);
                    if (showDebugLogs)
                    {
                        Debug.Log($"主动检测: 使用OverlapCollider检测到 {count} 个物体");
                    }
                }
                
                // 处理检测到的结果
                for (int i = 0; i < count; i++)
                {
                    // The zone's own collider is skipped, since the box query can return it.
                    if (results[i] != null && results[i].gameObject != gameObject)
                    {
                        TryDetectZombie(results[i], "ActiveDetection");
                    }
                }
                
                // 检查场景中所有僵尸
                if (!hasTriggered)
                {
                    // The scene scan runs even when the query found nothing, so it can catch a
                    // zombie by position alone, such as one past the 10-result buffer. It is
                    // skipped once a hit in this pass has set the flag.
                    CheckAllZombiesInScene();
                }
            }
            
            // 等待下一次检查
            yield return new WaitForSeconds(activeCheckInterval);
        }
    }
    
    /// <summary>
    /// 检查场景中所有僵尸的位置
    /// </summary>
    private void CheckAllZombiesInScene()
    {
        // 查找场景中所有僵尸
        BaseZombie[] zombies = FindObjectsOfType<BaseZombie>();
        
        if (showDebugLogs)
        {
            Debug.Log($"场景中找到 {zombies.Length} 个僵尸");
        }
        
        // 检查每个僵尸是否在检测区域内
        foreach (BaseZombie zombie in zombies)
        {
            // Only the zombie's pivot position is tested, and inactive zombies are ignored. The
            // first zombie inside sets the flag, calls LoseLevel and ends the scan.
            if (zombie != null && zombie.gameObject.activeInHierarchy)
            {
                // 获取僵尸位置
                Vector2 zombiePos = zombie.transform.position;
                
                // 检查是否在检测区域内
                if (GetDetectionBounds().Contains(zombiePos))
                {
                    if (showDebugLogs)
                    {
                        Debug.Log($"僵尸 {zombie.name} 位于检测区域内! 位置: {zombiePos}");
                    }
                    
                    // 触发游戏失败
                    hasTriggered = true;
                    if (GameManager.Instance != null)
                    {
                        GameManager.Instance.LoseLevel();
                        Debug.Log("僵尸到达终点，游戏失败！");
                    }
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// 获取检测区域的边界
    /// </summary>
    private Bounds GetDetectionBounds()
    {
        Collider2D collider = GetComponent<Collider2D>();
        // Collider2D.bounds is an axis-aligned world box, so a rotated zone is tested against its
        // enclosing rectangle. Without a collider, the box is centred on the transform with a
        // depth of 1, and detectionOffset is ignored.
        if (collider != null)
        {
            return collider.bounds;
        }
        else
        {
            // 基于预设大小和位置创建边界
            return new Bounds(
                transform.position,
                new Vector3(detectionSize.x, detectionSize.y, 1f)
            );
        }
    }
    
    /// <summary>
    /// 尝试检测僵尸并触发游戏失败
    /// </summary>
    private void TryDetectZombie(Collider2D other, string triggerType)
    {
        // This check means LoseLevel is reached only once until ResetTrigger clears the flag. The
        // layer test below looks at the collider's own object, not the zombie found later, so a
        // child collider must itself sit on the zombie layer.
        if (hasTriggered) return;
        
        if (showDebugLogs)
        {
            Debug.Log($"[{triggerType}] 检测到物体: {other.gameObject.name}, Layer: {LayerMask.LayerToName(other.gameObject.layer)}");
        }
        
        // 检查是否是僵尸层
        if (!detectAllLayers && zombieLayer.value != 0 && !zombieLayer.Contains(other.gameObject.layer))
        {
            if (showDebugLogs)
            {
                Debug.Log($"物体 {other.gameObject.name} 不在指定的僵尸层上，当前层: {LayerMask.LayerToName(other.gameObject.layer)}");
            }
            return;
        }
        
        // 获取僵尸组件
        BaseZombie zombie = other.GetComponent<BaseZombie>();
        if (zombie == null)
        {
            // Searching the parents lets a collider on a child object still count for the zombie
            // that owns it.
            zombie = other.GetComponentInParent<BaseZombie>();
        }
        
        // 如果找到僵尸组件，触发游戏失败
        if (zombie != null)
        {
            hasTriggered = true;
            Debug.Log($"检测到僵尸 {zombie.gameObject.name} 到达终点!");
            
            // 通知游戏管理器游戏失败
            if (GameManager.Instance != null)
            {
                GameManager.Instance.LoseLevel();
                Debug.Log("僵尸到达终点，游戏失败！");
            }
        }
        else if (showDebugLogs)
        {
            Debug.Log($"物体 {other.gameObject.name} 不是僵尸（没有BaseZombie组件）");
        }
    }
    
    private void OnDrawGizmos()
    {
        // 在编辑器中可视化检测区域
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        
        // 尝试获取碰撞器信息
        BoxCollider2D collider = GetComponent<BoxCollider2D>();
        if (collider != null)
        {
            // 使用碰撞器信息绘制
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(collider.offset, collider.size);
            
            // 绘制边框更明显
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(collider.offset, collider.size);
        }
        else
        {
            // 使用预设尺寸绘制
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(detectionOffset, detectionSize);
            
            // 绘制边框更明显
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(detectionOffset, detectionSize);
        }
    }
    
    /// <summary>
    /// 重置检测器
    /// </summary>
    public void ResetTrigger()
    {
        // Clearing the flag lets the trigger callbacks fire again.
        hasTriggered = false;
    }
}

/// <summary>
/// LayerMask扩展方法，用于检查层级
/// </summary>
public static class LayerMaskExtensions
{
    public static bool Contains(this LayerMask mask, int layer)
    {
        // Tests the layer's bit in the mask. Layer 8 gives 1 << 8 = 256, so a mask of 256 | 512
        // contains it and a mask of 512 does not.
        return (mask.value & (1 << layer)) != 0;
    }
}
