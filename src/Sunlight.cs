/*
 * Models one collectible sun token. Initialize drops it straight down to groundY and starts a
 * timer that collects it if no click comes first. Collection, by click or timer, happens once: it
 * stops the timer and tweens, disables the collider and lets SunlightManager animate the token
 * away. The animation's completion adds the value and releases the token to the manager.
 * ResetState clears flags and visuals so a pooled token can be initialized again.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class Sunlight : MonoBehaviour
{
    [Header("管理器引用")]
    [SerializeField] private SunlightManager sunlightManager; // 阳光管理器引用
    
    [Header("阳光设置")]
    [SerializeField] private int sunValue = 25;           // 阳光增加的数值
    /// <summary>
    /// Used as the fall tween's duration in seconds, not as a speed: the drop takes this long
    /// whatever its height, and a larger value means a slower fall.
    /// </summary>
    [SerializeField] private float fallSpeed = 1f;        // 阳光下落速度
    /// <summary>
    /// Extra wait after the fall margin. With the defaults, the token is collected 1 + 0.2 + 5 =
    /// 6.2 seconds after the fall starts.
    /// </summary>
    [SerializeField] private float autoCollectTime = 5f;  // 阳光自动收集时间
    /// <summary>
    /// World Y the token falls to; only y is replaced, so x and z stay fixed during the fall.
    /// </summary>
    [SerializeField] private float groundY = -3.5f;       // 地面Y坐标

    private bool _isCollected = false;      // 是否已被收集
    private bool _isInitialized = false;    // 是否已初始化
    private Vector3 _targetPosition;        // 目标位置（地面）
    private Coroutine _autoCollectCoroutine; // 自动收集协程引用
    
    /// <summary>
    /// 设置阳光管理器引用
    /// </summary>
    public void SetSunlightManager(SunlightManager manager)
    {
        sunlightManager = manager;
    }

    /// <summary>
    /// 初始化阳光
    /// </summary>
    public void Initialize()
    {
        // 确保获取阳光管理器引用
        if (sunlightManager == null)
        {
            // This lookup runs on every call, before the repeat guard below.
            sunlightManager = FindObjectOfType<SunlightManager>();
        }

        // 防止重复初始化
        if (_isInitialized) return;
        
        // Stays set until ResetState clears it, so further Initialize calls start no second fall.
        // OnEnable also reads it to decide whether to restart the timer.
        _isInitialized = true;
        _isCollected = false;
        
        // 计算目标位置（地面）
        _targetPosition = new Vector3(transform.position.x, groundY, transform.position.z);
        
        // 启动阳光下落动画
        StartFallingAnimation();
    }

    void OnEnable()
    {
        // 确保在启用时能正确开始自动收集计时
        if (_isInitialized)
        {
            // Only after initialisation. The timer is mainly started when the fall begins; this
            // covers re-enabling after a disable has stopped it.
            StartAutoCollectTimer();
        }
    }

    void OnDisable()
    {
        // 停止自动收集计时
        if (_autoCollectCoroutine != null)
        {
            // Clearing the reference keeps the next start from trying to stop a coroutine that has
            // already ended.
            StopCoroutine(_autoCollectCoroutine);
            _autoCollectCoroutine = null;
        }
    }
    
    /// <summary>
    /// 启动自动收集计时器
    /// </summary>
    private void StartAutoCollectTimer()
    {
        // 停止可能已存在的计时器
        if (_autoCollectCoroutine != null)
        {
            // Stopping first keeps only one timer running; each restart counts the full wait again
            // from now.
            StopCoroutine(_autoCollectCoroutine);
        }
        
        // 启动新的计时器
        _autoCollectCoroutine = StartCoroutine(AutoCollectRoutine());
    }
    
    /// <summary>
    /// 自动收集协程
    /// </summary>
    private IEnumerator AutoCollectRoutine()
    {
        // 等待下落完成
        yield return new WaitForSeconds(fallSpeed + 0.2f);
        
        // 额外等待自动收集时间
        yield return new WaitForSeconds(autoCollectTime);
        
        // 如果还未被收集，则自动收集
        if (!_isCollected)
        {
            CollectSunlight();
        }
    }

    /// <summary>
    /// 阳光下落动画
    /// </summary>
    private void StartFallingAnimation()
    {
        // 获取当前位置
        Vector3 currentPos = transform.position;
        
        // 计算目标位置（地面）- 确保是当前位置的y坐标为实际地面
        _targetPosition = new Vector3(currentPos.x, groundY, currentPos.z);

        // 启动自动收集计时（计时先等待下落完成）
        StartAutoCollectTimer();

        // 下落动画 - 使用DoTween实现匀速下落
        transform.DOMove(_targetPosition, fallSpeed)
            .SetEase(Ease.Linear)
            .OnComplete(() => {
                // 添加轻微的弹跳效果表示阳光已落地
                transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.3f, 2, 0.5f);
            });
    }

    // 切换阳光的显示状态
    private void ToggleVisibility(bool isVisible)
    {
        // 兼容处理：如果有SpriteRenderer，切换其enabled属性
        SpriteRenderer sprRenderer = GetComponent<SpriteRenderer>();
        // A SpriteRenderer on the root takes precedence. Only without one are all direct children
        // switched on or off.
        if (sprRenderer != null)
        {
            sprRenderer.enabled = isVisible;
            return;
        }
        
        // 如果没有SpriteRenderer，尝试切换子对象
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(isVisible);
        }
    }

    /// <summary>
    /// 点击收集阳光
    /// </summary>
    private void OnMouseDown()
    {
        // Unity sends OnMouseDown only to objects with a collider, and CollectSunlight disables
        // it, so a second click can't arrive mid-animation.
        if (!_isCollected)
        {
            CollectSunlight();
        }
    }

    /// <summary>
    /// 收集阳光逻辑
    /// </summary>
    private void CollectSunlight()
    {
        // This flag makes collection one-time for click and timer alike, until ResetState clears
        // it.
        if (_isCollected) return;
        _isCollected = true;

        // 播放收集音效
        AudioManager.Instance.PlaySFX("points");

        // 停止自动收集计时
        if (_autoCollectCoroutine != null)
        {
            // Stopped so the timer can't call back in after a click has already collected.
            StopCoroutine(_autoCollectCoroutine);
            _autoCollectCoroutine = null;
        }

        // 停止所有Dotween动画
        DOTween.Kill(transform, false);
        
        // 获取SunlightManager引用
        if (sunlightManager == null)
        {
            sunlightManager = FindObjectOfType<SunlightManager>();
            if (sunlightManager == null)
            {
                Debug.LogError("找不到SunlightManager，无法收集阳光");
                // With no manager at all, the token is hidden and its value is never added.
                gameObject.SetActive(false);
                return;
            }
        }

        // 收集阳光的动画效果
        // 使用局部变量确保安全的回调
        Transform targetTransform = transform;
        // Captured for the completion callback, which runs only after the manager's animation.
        int localSunValue = sunValue;
        SunlightManager localManager = sunlightManager;
        GameObject localGameObject = gameObject;
        
        // 禁用碰撞器，防止在动画过程中再次被点击
        Collider2D collider2D = GetComponent<Collider2D>();
        if (collider2D != null)
        {
            collider2D.enabled = false;
        }
        
        // The value is added only when this callback runs. The token is released only if it is
        // still active in the hierarchy at that moment.
        localManager.PlaySunlightCollectAnimation(
            localGameObject,
            () => {
                // 动画完成后执行
                if (localManager != null)
                {
                    // 增加阳光数量
                    localManager.AddSunlight(localSunValue);
                    
                    // 确保对象仍然有效再释放
                    if (targetTransform != null && localGameObject != null && localGameObject.activeInHierarchy)
                    {
                        localManager.ReleaseSunlight(this);
                    }
                }
            }
        );
    }

    /// <summary>
    /// 将阳光返回对象池
    /// </summary>
    private void ReturnToPool()
    {
        // Hands the token back to the manager when one is known, otherwise just deactivates it.
        if (sunlightManager != null)
        {
            sunlightManager.ReleaseSunlight(this);
        }
        else
        {
            // 如果没有对象池引用，直接禁用
            gameObject.SetActive(false);
        }
    }

    // 重置状态，用于对象池复用
    public void ResetState()
    {
        // Clearing _isInitialized lets the next Initialize start a new fall. The scale is restored
        // because a punch tween killed partway can leave it changed.
        _isCollected = false;
        _isInitialized = false;
        transform.localScale = Vector3.one;
        
        // 重新启用碰撞器
        Collider2D collider2D = GetComponent<Collider2D>();
        if (collider2D != null)
        {
            // Re-enabled because CollectSunlight turned it off.
            collider2D.enabled = true;
        }

        // 重置显示状态
        ToggleVisibility(true);

        // 杀死所有动画，确保下次使用时不会有残留动画
        DOTween.Kill(transform, false);
    }
}
