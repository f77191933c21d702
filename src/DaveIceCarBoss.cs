/*
 * Moves a boss enemy through a six-state machine that Update advances once per frame. The states
 * cover steady leftward travel with vertical drift, timed dashes that slide a fixed distance left
 * and damage plants inside a circle, a slower cooling phase, a one-second stop after crushing a
 * plant, and a reverse-then-pause routine at the left boundary. Fields such as verticalDirection,
 * currentVerticalOffset and lastDashTime are written by several methods, so their values carry
 * across state changes. Once health drops to a threshold, a one-time rage step scales the dash,
 * movement and wave settings. Ordinary attack targets come from an overridden nearest-plant circle
 * search, and damage taken is halved while dashing.
 */
using UnityEngine;

/// <summary>
/// 戴夫冰车Boss，代表了游戏中的终极Boss
/// 具有更高的血量、更强的攻击力，以及冰车特有的冲刺能力
/// </summary>
public class DaveIceCarBoss : BaseZombie
{
    // 冰车特有参数
    [Header("冰车Boss特殊属性")]
    [Tooltip("冰车移动速度")]
    [SerializeField] private float moveSpeed = 1.5f;
    
    /// <summary>
    /// Multiplies moveSpeed to give dash speed, so dash duration is dashDistance / (moveSpeed *
    /// dashSpeedMultiplier); with the defaults that is 5 / (1.5 * 3), about 1.11 s.
    /// </summary>
    [Tooltip("冰车冲刺速度倍率")]
    [SerializeField] private float dashSpeedMultiplier = 3f;
    
    [Tooltip("冰车冲刺距离")]
    [SerializeField] private float dashDistance = 5f;
    
    /// <summary>
    /// Read by Moving, which compares it with time since lastDashTime, and by Cooling, which
    /// compares it with dashCooldownTimer; rage halves it.
    /// </summary>
    [Tooltip("冰车冲刺冷却时间")]
    [SerializeField] private float dashCooldown = 10f;
    
    /// <summary>
    /// Dealt by CrushPlant to each collider entry found in the dash circle, not once per dash.
    /// </summary>
    [Tooltip("冰车撞击伤害")]
    [SerializeField] private float crashDamage = 100f;

    /// <summary>
    /// Compared with GetHealthPercentage() using &lt;=, and acted on only once, guarded by
    /// hasTriggeredSpecialAttack.
    /// </summary>
    [Tooltip("冰车特殊攻击触发血量阈值(百分比)")]
    [SerializeField] private float specialAttackHealthThreshold = 0.5f;
    
    /// <summary>
    /// Passed to ParticleEffectManager at the position of each crushed plant.
    /// </summary>
    [Tooltip("冰车撞击特效名称")]
    [SerializeField] private string crashEffectName = "car_crash";
    
    [Tooltip("冰车移动音效名称")]
    [SerializeField] private string moveAudioName = "car_engine";
    
    [Tooltip("冰车冲刺音效名称")]
    [SerializeField] private string dashAudioName = "car_dash";
    
    [Tooltip("冰车撞击音效名称")]
    [SerializeField] private string crashAudioName = "car_crash";
    
    // 碰撞检测图层掩码
    [Header("碰撞检测设置")]
    [Tooltip("用于检测植物的图层掩码")]
    [SerializeField] private LayerMask plantDetectionLayerMask;
    
    // 冰车状态
    private enum IceCarState
    {
        /// <summary>
        /// Moving is the state set on enable and re-entered after Cooling, Crashed and Paused end.
        /// </summary>
        Moving,     // 正常移动
        Dashing,    // 冲刺中
        Cooling,    // 冲刺冷却
        Crashed,    // 撞击后的停顿
        Reversing,  // 倒车调头
        Paused      // 边界暂停
    }
    
    // 移动状态
    [Header("移动轨迹设置")]
    [Tooltip("是否启用上下移动")]
    [SerializeField] private bool enableVerticalMovement = true;
    
    /// <summary>
    /// Used only when enableSinMovement is false; otherwise the sine wave sets vertical speed.
    /// </summary>
    [Tooltip("垂直移动速度")]
    [SerializeField] private float verticalMoveSpeed = 0.8f;
    
    /// <summary>
    /// Offset is measured from initialYPosition, so the default 1.5 allows drift from 1.5 below to
    /// 1.5 above the starting height.
    /// </summary>
    [Tooltip("垂直移动范围（最大偏移距离）")]
    [SerializeField] private float verticalMoveRange = 1.5f;
    
    [Tooltip("方向变化频率（秒）")]
    [SerializeField] private float directionChangeInterval = 2f;
    
    [Tooltip("冲刺后是否改变方向")]
    [SerializeField] private bool changeDirectionAfterDash = true;
    
    /// <summary>
    /// Can be flipped at runtime by RandomizeBehavior after each boundary pause.
    /// </summary>
    [Tooltip("是否启用蛇形移动")]
    [SerializeField] private bool enableSinMovement = true;
    
    [Tooltip("蛇形移动频率")]
    [SerializeField] private float sinFrequency = 1.5f;
    
    [Tooltip("蛇形移动幅度")]
    [SerializeField] private float sinAmplitude = 0.8f;
    
    // 边界行为设置
    [Header("边界行为设置")]
    [Tooltip("是否启用边界碰撞检测")]
    [SerializeField] private bool enableBoundaryCheck = true;
    
    /// <summary>
    /// The top and bottom values only flip verticalDirection; only the left value changes state, to
    /// Reversing.
    /// </summary>
    [Tooltip("上边界位置")]
    [SerializeField] private float topBoundary = 4.5f;
    
    [Tooltip("下边界位置")]
    [SerializeField] private float bottomBoundary = -4.5f;
    
    [Tooltip("左边界位置")]
    [SerializeField] private float leftBoundary = -8f;
    
    /// <summary>
    /// World units moved right when reversing, over reverseDistance / (moveSpeed *
    /// reverseSpeedMultiplier) seconds.
    /// </summary>
    [Tooltip("碰到边界后的倒车距离")]
    [SerializeField] private float reverseDistance = 2f;
    
    [Tooltip("倒车速度倍率")]
    [SerializeField] private float reverseSpeedMultiplier = 2f;
    
    [Tooltip("碰到边界后的暂停时间(秒)")]
    [SerializeField] private float boundaryPauseTime = 5f;
    
    // 内部状态变量
    private IceCarState iceCarState;
    private float dashTimer;
    private float dashCooldownTimer;
    /// <summary>
    /// Time.time when the last Cooling or Crashed phase ended; Moving starts a dash once
    /// dashCooldown has passed since then.
    /// </summary>
    private float lastDashTime;
    private float crashRecoveryTimer;
    /// <summary>
    /// Start and end points are fixed when the dash begins, so the dash path ignores vertical
    /// drift.
    /// </summary>
    private Vector3 dashStartPosition;
    private Vector3 dashTargetPosition;
    private bool hasTriggeredSpecialAttack;
    
    // 移动音效控制
    private AudioSource moveAudioSource;
    
    // 上下移动相关变量
    private float directionChangeTimer;
    private float verticalDirection = 1.0f;
    private float initialYPosition;
    /// <summary>
    /// In sine mode this is recomputed from the actual y each frame; in linear mode it is
    /// integrated from the intended speed, so the two modes track different things.
    /// </summary>
    private float currentVerticalOffset;
    /// <summary>
    /// Phase input for the sine wave; it keeps increasing across state changes, so the wave
    /// continues where it left off.
    /// </summary>
    private float timeSinceSpawn;
    
    // 倒车相关变量
    private Vector3 reverseStartPosition;
    private Vector3 reverseTargetPosition;
    private float reverseTimer;
    private float pauseTimer;
    private bool isReverseComplete;
    
    // 攻击相关
    [Header("攻击范围设置")]
    [Tooltip("圆形攻击检测半径")]
    [SerializeField] private float attackRadius = 3f;
    
    [Tooltip("冲刺时的检测半径")]
    [SerializeField] private float dashAttackRadius = 2f;
    
    [Tooltip("攻击检测中心的偏移量")]
    [SerializeField] private Vector2 attackRaycastOffset = new Vector2(-1f, 0f);
    
    private RaycastHit2D[] plantHits = new RaycastHit2D[10];
    /// <summary>
    /// Shared result buffer for both overlap checks; OverlapCircleNonAlloc fills at most its
    /// length, so only 10 colliders are seen per check.
    /// </summary>
    private Collider2D[] plantColliders = new Collider2D[10]; // 用于圆形检测的结果
    
    protected override void Awake()
    {
        // Runs after base.Awake so these stats replace the base values; currentHealth is set again
        // below so it matches the new maxHealth.
        base.Awake();
        
        // 冰车Boss特有的初始化
        zombieName = "戴夫冰车";
        description = "挥舞着冰车的戴夫，会不断冲刺并碾压植物。被碾压的植物会受到严重伤害。";
        maxHealth = 300000f;
        attackDamage = 10000f;
        attackInterval = 1.5f;
        
        // 强制设置当前血量为最大血量
        currentHealth = maxHealth;
        
        // 确保有移动音效组件
        if (moveAudioSource == null)
        {
            // moveAudioSource is private and not serialized, so it is null on the first Awake and
            // a looping, non-autoplay source is added here.
            moveAudioSource = gameObject.AddComponent<AudioSource>();
            moveAudioSource.loop = true;
            moveAudioSource.playOnAwake = false;
            moveAudioSource.volume = 0.5f;
        }
        
        // 默认设置图层掩码为Plants图层
        if (plantDetectionLayerMask.value == 0)
        {
            // Falls back to the layer named "Plants" when the inspector mask is empty; GetMask
            // returns 0 if no such layer exists.
            plantDetectionLayerMask = LayerMask.GetMask("Plants");
        }
        
        // 初始化垂直移动参数
        verticalDirection = Random.value > 0.5f ? 1f : -1f;
    }
    
    /// <summary>
    /// initialYPosition captured here is the anchor for the vertical offset and for the range
    /// gizmo.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        
        // 初始化移动参数
        initialYPosition = transform.position.y;

        // A random starting value gives each instance its own phase, so direction flips are not in
        // step.
        directionChangeTimer = Random.Range(0f, directionChangeInterval);
        
        // 播放移动音效
        PlayMoveSound();
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        
        // 重置冰车状态
        ResetIceCarState();
    }
    
    // 重置冰车状态
    private void ResetIceCarState()
    {
        iceCarState = IceCarState.Moving;
        dashTimer = 0f;
        dashCooldownTimer = 0f;
        // Makes Time.time - lastDashTime >= dashCooldown true immediately; with a cooldown of 10
        // at Time.time 3 the check is 13 >= 10, so the first Moving frame starts a dash.
        lastDashTime = -dashCooldown; // 确保一开始就可以冲刺
        crashRecoveryTimer = 0f;
        hasTriggeredSpecialAttack = false;
        
        // 播放移动音效
        PlayMoveSound();
    }
    
    /// <summary>
    /// Rage runs before movement so scaled values apply this frame. The boundary check is skipped
    /// while reversing or paused because the boss is still past the left boundary at that point and
    /// would restart reversing every frame.
    /// </summary>
    protected override void Update()
    {
        if (!isAlive)
            return;
            
        // 记录存在时间，用于sin函数计算
        timeSinceSpawn += Time.deltaTime;
            
        // 检查是否需要触发狂暴状态
        CheckHealthForSpecialAttack();
        
        // 更新方向计时器
        UpdateDirectionTimer();
        
        // 边界检测 - 如果启用
        if (enableBoundaryCheck && iceCarState != IceCarState.Reversing && 
            iceCarState != IceCarState.Paused)
        {
            // May switch the state to Reversing, and the switch below then runs UpdateReversing in
            // the same frame.
            CheckBoundaryCollision();
        }
        
        // 根据冰车状态执行不同逻辑
        switch (iceCarState)
        {
            case IceCarState.Moving:
                UpdateMoving();
                break;
                
            case IceCarState.Dashing:
                UpdateDashing();
                break;
                
            case IceCarState.Cooling:
                UpdateCooling();
                break;
                
            case IceCarState.Crashed:
                UpdateCrashed();
                break;
                
            case IceCarState.Reversing:
                UpdateReversing();
                break;
                
            case IceCarState.Paused:
                UpdatePaused();
                break;
        }
        
        // 只有在需要攻击植物时才执行父类的Update方法
        if (iceCarState != IceCarState.Dashing && 
            iceCarState != IceCarState.Reversing && 
            iceCarState != IceCarState.Paused)
        {
            base.Update();
        }
    }
    
    // 检查血量是否低于阈值以触发狂暴模式
    private void CheckHealthForSpecialAttack()
    {
        // The flag makes the multipliers apply once. With the defaults, cooldown goes from 10 to
        // 5, moveSpeed from 1.5 to 1.95 and the multiplier from 3 to 4.5, so a dash takes 5 /
        // (1.95 * 4.5), about 0.57 s.
        if (!hasTriggeredSpecialAttack && GetHealthPercentage() <= specialAttackHealthThreshold)
        {
            hasTriggeredSpecialAttack = true;
            
            // 增加冰车狂暴状态参数
            dashCooldown *= 0.5f; // 冷却时间减半
            dashSpeedMultiplier *= 1.5f; // 冰车速度增加50%
            moveSpeed *= 1.3f; // 冰车移动速度增加30%
            verticalMoveSpeed *= 1.5f; // 垂直移动速度增加50%
            sinFrequency *= 1.3f; // sin波频率增加30%
            sinAmplitude *= 1.2f; // sin波幅度增加20%
            
            // 触发特效
            if (ParticleEffectManager.Instance != null)
            {
                ParticleEffectManager.Instance.PlayEffect("boss_rage", transform.position, Quaternion.identity);
            }
            
            // 触发音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX("boss_rage");
            }
        }
    }
    
    // 更新方向计时器
    private void UpdateDirectionTimer()
    {
        // Only the linear mode reads verticalDirection for movement, but the timer also runs in
        // sine mode.
        if (!enableVerticalMovement)
            return;
            
        // 方向变化计时器
        directionChangeTimer += Time.deltaTime;
        
        // 如果计时器到期，可能改变方向
        if (directionChangeTimer >= directionChangeInterval)
        {
            // 改变垂直方向
            ChangeVerticalDirection();
            
            // 重置定时器
            directionChangeTimer = 0f;
        }
        
        // 根据当前偏移量限制方向
        if (Mathf.Abs(currentVerticalOffset) >= verticalMoveRange)
        {
            // 确保不会超出最大偏移
            verticalDirection = -Mathf.Sign(currentVerticalOffset);
        }
    }
    
    // 改变垂直方向
    private void ChangeVerticalDirection()
    {
        // 一定几率保持原方向，使移动更自然
        if (Random.value < 0.2f)
        {
            // A 20% chance leaves the direction unchanged for this interval.
            return;
        }
        
        // 根据当前偏移量改变方向
        if (currentVerticalOffset > verticalMoveRange * 0.7f)
        {
            verticalDirection = -1f; // 朝下移动
        }
        else if (currentVerticalOffset < -verticalMoveRange * 0.7f)
        {
            verticalDirection = 1f;  // 朝上移动
        }
        else
        {
            // 随机决定新方向
            verticalDirection = Random.value > 0.5f ? 1f : -1f;
        }
    }
    
    // 冰车状态更新方法
    private void UpdateMoving()
    {
        // 计算基础水平移动方向
        float horizontalDirection = -1f;
        
        // 计算垂直移动
        float verticalMovement = CalculateVerticalMovement();
        
        // 应用移动
        MoveInDirection(horizontalDirection, verticalMovement, moveSpeed);
        
        // 检查是否可以冲刺
        if (Time.time - lastDashTime >= dashCooldown)
        {
            StartDash();
        }
    }
    
    // 计算垂直移动量
    private float CalculateVerticalMovement()
    {
        float verticalMovement = 0f;
        
        // 只有当允许垂直移动时才应用
        if (enableVerticalMovement)
        {
            if (enableSinMovement)
            {
                // 使用sin函数实现更自然的蛇形移动
                verticalMovement = Mathf.Sin(timeSinceSpawn * sinFrequency) * sinAmplitude;
                
                // 限制偏移范围
                currentVerticalOffset = transform.position.y - initialYPosition;
                if (Mathf.Abs(currentVerticalOffset) > verticalMoveRange)
                {
                    // The correction points back toward the start height on either side, and its
                    // magnitude is capped at 0.05 per second.
                    float correction = (verticalMoveRange - Mathf.Abs(currentVerticalOffset)) * 0.1f * Mathf.Sign(currentVerticalOffset); // 平滑回归
                    // Worked case: offset 1.8 with range 1.5 gives (1.5 - 1.8) * 0.1 * 1 = -0.03,
                    // which is under the cap and stays -0.03.
                    correction = Mathf.Sign(correction) * Mathf.Min(Mathf.Abs(correction), 0.05f); // 限制回归速度
                    verticalMovement += correction;
                }
            }
            else
            {
                // 使用基础垂直移动
                verticalMovement = verticalDirection * verticalMoveSpeed;
                currentVerticalOffset += verticalMovement * Time.deltaTime;
                
                // 检查是否超出最大范围
                if (Mathf.Abs(currentVerticalOffset) > verticalMoveRange)
                {
                    // 调整到最大范围内
                    currentVerticalOffset = Mathf.Sign(currentVerticalOffset) * verticalMoveRange;
                    // 反转方向
                    verticalDirection = -verticalDirection;
                }
            }
        }
        
        return verticalMovement;
    }
    
    /// <summary>
    /// Progress is elapsed time divided by dash duration, recomputed each frame from the current
    /// speeds, so a rage trigger during a dash shortens the rest of it.
    /// </summary>
    private void UpdateDashing()
    {
        // 冲刺逻辑
        dashTimer += Time.deltaTime;
        
        // 计算当前位置比例
        float progress = Mathf.Clamp01(dashTimer / (dashDistance / (moveSpeed * dashSpeedMultiplier)));
        
        // 平滑移动
        transform.position = Vector3.Lerp(dashStartPosition, dashTargetPosition, progress);
        
        // 检测碾过的植物
        DetectPlantsInDashPath();
        
        // 检查冲刺是否完成
        if (progress >= 1f)
        {
            iceCarState = IceCarState.Cooling;
            // dashCooldownTimer counts time spent in Cooling; lastDashTime is left unchanged until
            // Cooling ends.
            dashCooldownTimer = 0f;
            
            // 停止冲刺音效
            StopDashSound();
            
            // 恢复移动音效
            PlayMoveSound();
            
            // 冲刺后可变换方向（如果启用）
            if (changeDirectionAfterDash && enableVerticalMovement)
            {
                ChangeVerticalDirection();
            }
        }
    }
    
    /// <summary>
    /// Cooling keeps moving left at 0.7 times moveSpeed (1.05 units/s by default) with half the
    /// vertical speed.
    /// </summary>
    private void UpdateCooling()
    {
        // 计算垂直移动
        float verticalMovement = CalculateVerticalMovement() * 0.5f; // 冷却阶段垂直移动减半
        
        // 向左移动，但速度较慢
        MoveInDirection(-1f, verticalMovement, moveSpeed * 0.7f);
        
        // 更新冷却计时器
        dashCooldownTimer += Time.deltaTime;
        
        // 冷却完成
        if (dashCooldownTimer >= dashCooldown)
        {
            iceCarState = IceCarState.Moving;
            // Stamping Time.time here makes the next dash wait another full dashCooldown in
            // Moving.
            lastDashTime = Time.time;
        }
    }
    
    private void UpdateCrashed()
    {
        // 撞击后短暂停顿
        crashRecoveryTimer += Time.deltaTime;
        
        // The boss does not move during Crashed; the one-second stop is fixed and does not depend
        // on any field.
        if (crashRecoveryTimer >= 1f)
        {
            // Crashed goes straight back to Moving, skipping the Cooling phase; lastDashTime is
            // stamped here so the next dash still waits a full dashCooldown.
            iceCarState = IceCarState.Moving;
            lastDashTime = Time.time;
            
            // 撞击后可变换方向（如果启用）
            if (enableVerticalMovement)
            {
                ChangeVerticalDirection();
            }
        }
    }
    
    private void StartDash()
    {
        iceCarState = IceCarState.Dashing;
        dashTimer = 0f;
        dashStartPosition = transform.position;
        // The target is dashDistance straight left of the start, with the same y and z.
        dashTargetPosition = dashStartPosition + Vector3.left * dashDistance;
        
        // 停止移动音效，开始冲刺音效
        StopMoveSound();
        PlayDashSound();
    }
    
    // 通用移动方法，支持水平和垂直移动
    private void MoveInDirection(float horizontalDirection, float verticalMovement, float speed)
    {
        // 计算移动向量
        Vector3 moveVector = new Vector3(
            horizontalDirection * speed * Time.deltaTime,
            verticalMovement * Time.deltaTime,
            0f
        );
        
        // 应用移动
        transform.Translate(moveVector);
        
        // 更新网格位置
        if (GridManager.Instance != null)
        {
            // SetGridPosition is called only when the world position falls in a different cell
            // from the stored gridPosition.
            Vector2Int newGridPos = GridManager.Instance.WorldToGridPosition(transform.position);
            if (newGridPos != gridPosition)
            {
                SetGridPosition(newGridPos);
            }
        }
    }
    
    // 水平移动，附带垂直移动
    private void MoveHorizontal(float direction, float speed)
    {
        // Same movement step as UpdateMoving, without the dash check.
        MoveInDirection(direction, CalculateVerticalMovement(), speed);
    }
    
    // 检测冲刺路径上的植物
    private void DetectPlantsInDashPath()
    {
        // 使用圆形碰撞检测
        Vector2 spherePosition = (Vector2)transform.position + attackRaycastOffset;

        // 使用圆形检测潜在的植物
        int hitCount = Physics2D.OverlapCircleNonAlloc(spherePosition, dashAttackRadius, plantColliders, plantDetectionLayerMask);
        
        // Debug绘制圆形范围
        DrawCircleGizmo(spherePosition, dashAttackRadius, hitCount > 0 ? Color.red : Color.yellow, 0.1f);
        
        // 处理碰撞结果
        for (int i = 0; i < hitCount; i++)
        {
            // 检查是否有效并获取植物
            if (plantColliders[i] != null)
            {
                BasePlant plant = plantColliders[i].GetComponent<BasePlant>();
                
                // 如果在当前对象上没找到植物组件，尝试在父对象上查找
                if (plant == null)
                {
                    // Looks at parents when the plant component sits above the collider in the
                    // hierarchy.
                    plant = plantColliders[i].GetComponentInParent<BasePlant>();
                }
                
                // 检查植物是否有效
                if (plant != null && plant.gameObject.activeInHierarchy)
                {
                    CrushPlant(plant);
                }
            }
        }
    }
    
    // 碾压植物
    private void CrushPlant(BasePlant plant)
    {
        // 对植物造成伤害
        plant.TakeDamage(crashDamage);
        
        // 播放碾压特效
        if (ParticleEffectManager.Instance != null)
        {
            ParticleEffectManager.Instance.PlayEffect(crashEffectName, plant.transform.position, Quaternion.identity);
        }
        
        // 播放碾压音效
        PlayCrashSound();
        
        // 如果是冲刺中碰撞植物，切换到撞击状态
        if (iceCarState == IceCarState.Dashing)
        {
            iceCarState = IceCarState.Crashed;
            crashRecoveryTimer = 0f;
            
            // 停止冲刺音效，恢复移动音效
            StopDashSound();
            PlayMoveSound();
        }
    }
    
    // 播放移动音效
    private void PlayMoveSound()
    {
        // 使用AudioManager播放音效
        if (moveAudioSource != null && AudioManager.Instance != null && !string.IsNullOrEmpty(moveAudioName))
        {
            // Requires the local source, AudioManager and a name; the engine sound is routed
            // through AudioManager.PlaySFX and the local looping source is stopped if it is
            // playing.
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX(moveAudioName);
                if (moveAudioSource.isPlaying)
                {
                    moveAudioSource.Stop();
                }
            }
            else if (moveAudioSource.clip != null && !moveAudioSource.isPlaying)
            {
                moveAudioSource.Play();
            }
        }
    }
    
    // 停止移动音效
    private void StopMoveSound()
    {
        // Stops only the local AudioSource.
        if (moveAudioSource != null && moveAudioSource.isPlaying)
        {
            moveAudioSource.Stop();
        }
    }
    
    // 播放冲刺音效
    private void PlayDashSound()
    {
        // Plays once through AudioManager when it exists and the name is set.
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(dashAudioName))
        {
            AudioManager.Instance.PlaySFX(dashAudioName);
        }
    }
    
    // 停止冲刺音效
    private void StopDashSound()
    {
    }
    
    // 播放撞击音效
    private void PlayCrashSound()
    {
        // 使用AudioManager播放音效
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(crashAudioName))
        {
            // Called once for each crushed plant, so several plants in one frame give several
            // sounds.
            AudioManager.Instance.PlaySFX(crashAudioName);
        }
    }
    
    /// <summary>
    /// Replaces the base attack and applies attackDamage (10000 after Awake) directly to the stored
    /// target.
    /// </summary>
    protected override void AttackPlant()
    {
        if (targetPlant == null)
            return;
        
        // 播放攻击音效
        PlayAttackSound();
        
        // 对植物造成伤害
        targetPlant.TakeDamage(attackDamage);
    }
    
    protected override void Die()
    {
        // The isAlive guard means the explosion effect and sound play once; base.Die runs last so
        // they appear at the current position.
        if (!isAlive)
            return;

        // 停止所有音效
        StopMoveSound();
        StopDashSound();

        // 播放死亡特效
        if (ParticleEffectManager.Instance != null)
        {
            ParticleEffectManager.Instance.PlayEffect("car_explosion", transform.position, Quaternion.identity);
        }
        
        // 播放爆炸音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("car_explosion");
        }
        
        base.Die();
    }
    
    // 重写伤害方法，冰车冲刺时可能有不同的减伤
    public override void TakeDamage(float damage)
    {
        // 冰车冲刺时护甲增强
        if (iceCarState == IceCarState.Dashing)
        {
            // For example, a hit of 200 arrives as 100 while in Dashing; in every other state
            // damage passes through unchanged.
            damage *= 0.5f; // 冲刺时受到50%伤害
        }
        
        base.TakeDamage(damage);
    }
    
    // 清理函数
    private void OnDisable()
    {
        StopMoveSound();
        // CancelInvoke stops any pending Invoke calls on this component.
        CancelInvoke();
    }
    
    // 绘制调试图形
    private void OnDrawGizmos()
    {
        // 绘制攻击范围
        Gizmos.color = new Color(1f, 0f, 0f, 0.2f);
        // Both spheres are centred on the boss, not on the offset centre the overlap checks use.
        Gizmos.DrawSphere(transform.position, attackRadius);
        
        Gizmos.color = new Color(1f, 0.3f, 0f, 0.3f);
        Gizmos.DrawSphere(transform.position, dashAttackRadius);
        
        // 绘制垂直移动范围
        if (enableVerticalMovement && Application.isPlaying)
        {
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.2f);
            // The box spans verticalMoveRange above and below initialYPosition and follows the
            // boss horizontally; it is drawn only in play mode, after Start has set the anchor.
            Vector3 rangeCenter = new Vector3(transform.position.x, initialYPosition, transform.position.z);
            Vector3 size = new Vector3(3f, verticalMoveRange * 2, 0.1f);
            Gizmos.DrawCube(rangeCenter, size);
        }
        
        // 绘制边界检测线
        if (enableBoundaryCheck)
        {
            // The lines have a fixed span of -10 to 10 units and are only a visual guide.
            Gizmos.color = Color.red;
            // 上边界
            Gizmos.DrawLine(new Vector3(-10f, topBoundary, 0), new Vector3(10f, topBoundary, 0));
            // 下边界
            Gizmos.DrawLine(new Vector3(-10f, bottomBoundary, 0), new Vector3(10f, bottomBoundary, 0));
            // 左边界
            Gizmos.DrawLine(new Vector3(leftBoundary, -10f, 0), new Vector3(leftBoundary, 10f, 0));
        }
    }
    
    // 检查是否碰到边界
    private void CheckBoundaryCollision()
    {
        // Vertical limits are checked first so verticalDirection is updated even when the left
        // boundary also triggers.
        Vector3 position = transform.position;
        bool verticalBoundaryHit = false;
        
        // 检查上下边界并改变垂直方向
        if (position.y >= topBoundary)
        {
            verticalDirection = -1f; // 改为向下
            verticalBoundaryHit = true;
        }
        else if (position.y <= bottomBoundary)
        {
            verticalDirection = 1f; // 改为向上
            verticalBoundaryHit = true;
        }
        
        // 检查左边界，开始倒车
        if (position.x <= leftBoundary)
        {
            // Left takes precedence: the method returns before the offset adjustment below.
            StartReversing();
            return;
        }
        
        // 如果只碰到垂直边界，调整垂直偏移
        if (verticalBoundaryHit)
        {
            // 调整垂直偏移，使其不超过边界
            currentVerticalOffset = Mathf.Sign(verticalDirection) * verticalMoveRange * 0.8f;
            
            // 重置方向变化计时器
            directionChangeTimer = 0f;
        }
    }
    
    // 开始倒车
    private void StartReversing()
    {
        // 设置倒车状态
        iceCarState = IceCarState.Reversing;
        reverseTimer = 0f;
        isReverseComplete = false;
        
        // 记录起始和目标位置
        reverseStartPosition = transform.position;
        // The reverse target is reverseDistance to the right at the same height; with the defaults
        // it takes 2 / (1.5 * 2), about 0.67 s.
        reverseTargetPosition = reverseStartPosition + Vector3.right * reverseDistance;
        
        // 停止移动音效
        StopMoveSound();
    }
    
    // 更新倒车状态
    private void UpdateReversing()
    {
        // 更新计时器
        reverseTimer += Time.deltaTime;
        
        // 计算当前位置比例，使用较快的倒车速度
        float progress = Mathf.Clamp01(reverseTimer / (reverseDistance / (moveSpeed * reverseSpeedMultiplier)));
        
        // 平滑移动
        transform.position = Vector3.Lerp(reverseStartPosition, reverseTargetPosition, progress);
        
        // 检查倒车是否完成
        if (progress >= 1f)
        {
            // The engine sound stopped when reversing began stays off until the pause ends.
            iceCarState = IceCarState.Paused;
            pauseTimer = 0f;
        }
    }
    
    // 更新暂停状态
    private void UpdatePaused()
    {
        // 更新计时器
        pauseTimer += Time.deltaTime;
        
        // 暂停完成，恢复正常移动
        if (pauseTimer >= boundaryPauseTime)
        {
            // lastDashTime is not updated here, so if the cooldown has already passed, the first
            // Moving frame starts a dash.
            iceCarState = IceCarState.Moving;
            
            // 随机改变一些行为参数，增加行为多样性
            RandomizeBehavior();
            
            // 恢复移动音效
            PlayMoveSound();
        }
    }
    
    // 随机化行为参数，增加移动模式的多样性
    private void RandomizeBehavior()
    {
        // 有一定几率改变移动模式
        if (Random.value < 0.3f)
        {
            // There is a 30% chance of switching between sine and linear vertical movement.
            enableSinMovement = !enableSinMovement;
        }
        
        // 有几率改变上下移动方向
        if (enableVerticalMovement)
        {
            ChangeVerticalDirection();
        }
        
        // 如果Boss已经进入狂暴模式，随机调整移动参数
        if (hasTriggeredSpecialAttack)
        {
            // 随机调整sin函数的参数
            sinFrequency = Mathf.Clamp(sinFrequency + Random.Range(-0.3f, 0.5f), 1f, 3f);
            sinAmplitude = Mathf.Clamp(sinAmplitude + Random.Range(-0.2f, 0.3f), 0.5f, 1.2f);
            directionChangeInterval = Mathf.Clamp(directionChangeInterval + Random.Range(-0.5f, 0.5f), 1f, 3f);
        }
    }
    
    // 重写射线检测，使用圆形碰撞检测
    protected override void RaycastForPlants()
    {
        if (!isAlive)
            return;
            
        // 只在未攻击状态下查找新目标，或者原目标已失效时才查找
        if (currentState == ZombieState.Attacking && targetPlant != null && targetPlant.gameObject.activeInHierarchy)
            return;
        
        // 使用圆形检测潜在的植物
        Vector2 spherePosition = (Vector2)transform.position + attackRaycastOffset;

        // 使用圆形碰撞检测
        int hitCount = Physics2D.OverlapCircleNonAlloc(spherePosition, attackRadius, plantColliders, plantDetectionLayerMask);
        
        // Debug信息
        Debug.Log($"戴夫冰车 圆形范围检测: 位置={spherePosition}, 半径={attackRadius}, 命中数量={hitCount}");
        
        if (hitCount > 0)
        {
            // 找到最近的植物
            BasePlant nearestPlant = null;
            // Distances are measured from the circle centre, not from the boss position.
            float nearestDistance = float.MaxValue;
            
            for (int i = 0; i < hitCount; i++)
            {
                // 尝试获取植物组件
                BasePlant hitPlant = plantColliders[i].GetComponent<BasePlant>();
                if (hitPlant == null)
                {
                    hitPlant = plantColliders[i].GetComponentInParent<BasePlant>();
                }
                
                // 检查植物是否有效且激活
                if (hitPlant != null && hitPlant.gameObject.activeInHierarchy)
                {
                    float distance = Vector2.Distance(spherePosition, hitPlant.transform.position);
                    if (distance < nearestDistance)
                    {
                        nearestPlant = hitPlant;
                        nearestDistance = distance;
                    }
                }
            }
            
            if (nearestPlant != null)
            {
                // 设置动画参数
                if (animator != null)
                {
                    animator.SetBool("IsAttacking", true);
                }
                
                // 设置目标并改变状态
                targetPlant = nearestPlant;
                // ChangeState comes from the base class; the animator flag is set first so the
                // attack animation starts in the same frame.
                ChangeState(ZombieState.Attacking);
                
                Debug.Log("戴夫冰车 发现最近的植物 " + nearestPlant.plantName + "，开始攻击!");
            }
        }
    }
    
    // 绘制圆形Gizmo
    private void DrawCircleGizmo(Vector3 center, float radius, Color color, float duration = 0f)
    {
        // 绘制圆形 - 使用32个点模拟圆形
        int segments = 32;
        // 32 segments give 11.25 degrees per segment; each chord is drawn with Debug.DrawLine,
        // which shows only in the scene view.
        float angleStep = 360f / segments;
        
        for (int i = 0; i < segments; i++)
        {
            float startAngle = i * angleStep * Mathf.Deg2Rad;
            float endAngle = (i + 1) * angleStep * Mathf.Deg2Rad;
            
            Vector3 start = center + new Vector3(Mathf.Cos(startAngle) * radius, Mathf.Sin(startAngle) * radius, 0);
            Vector3 end = center + new Vector3(Mathf.Cos(endAngle) * radius, Mathf.Sin(endAngle) * radius, 0);
            
            Debug.DrawLine(start, end, color, duration);
        }
    }
} 
