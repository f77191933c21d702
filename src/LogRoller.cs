/*
 * A one-shot plant that rolls in rollDirection after a 0.5-second delay. It moves rollSpeed units
 * per second until it has covered rollDistance, then calls Die. On every frame of the roll it
 * checks a box of attackSize at its position. Each live zombie not yet in hitZombies takes damage
 * once, is pushed knockbackForce units along the roll, and is moved to Dying if its health is
 * gone. Any damage the log survives also ends in Die, which stops the roll coroutine first.
 * ResetPlant clears the roll state before the base reset so a pooled log can roll again.
 */
using UnityEngine;
using System.Collections;

public class LogRoller : BasePlant
{
    [Header("滚木设置")]
    [SerializeField] private float rollSpeed = 5f;
    [SerializeField] private float rollDistance = 15f;
    [SerializeField] private float damage = 20f;
    [SerializeField] private float knockbackForce = 2f;
    [SerializeField] private LayerMask zombieLayer;
    [SerializeField] private Vector2 attackSize = new Vector2(1.6f, 0.8f);
    
    // 音效设置
    [Header("音效设置")]
    [SerializeField] private string startRollingSoundEffect = "thud";
    [SerializeField] private string rollingSoundEffect = "rolling";
    [SerializeField] private float soundInterval = 1.0f;
    
    // 滚动相关状态
    private bool isRolling = false;
    /// <summary>
    /// The roll direction is only read, never changed during a roll. ResetPlant sets it back to
    /// right.
    /// </summary>
    private Vector2 rollDirection = Vector2.right;
    private float distanceTraveled = 0f;
    private Coroutine rollCoroutine;
    private float lastSoundTime = 0f;
    // 本次滚动已经撞过的僵尸，每个只伤害和击退一次
    private System.Collections.Generic.HashSet<BaseZombie> hitZombies = new System.Collections.Generic.HashSet<BaseZombie>();

    protected override void Awake()
    {
        base.Awake();
        plantName = "滚木";
        description = "放置后向前滚动穿透伤害敌人的一次性植物";
    }
    
    protected override void Start()
    {
        base.Start();
        if (!isRolling)
        {
            StartCoroutine(DelayedRollStart(0.5f));
            Debug.Log("滚木Start: 开始延迟滚动");
        }
    }
    
    private void Update()
    {
        // 安全检查，确保滚木一定会开始滚动
        if (isAlive && !isRolling && isPlanted)
        {
            Debug.Log("滚木Update: 检测到未滚动状态，开始延迟滚动");
            StopAllCoroutines(); // 清除可能卡住的协程
            StartCoroutine(DelayedRollStart(0.5f));
            isRolling = true; // 标记为已滚动，避免重复执行
        }
    }
    
    private IEnumerator DelayedRollStart(float delay)
    {
        Debug.Log("滚木DelayedRollStart: 延迟" + delay + "秒");
        yield return new WaitForSeconds(delay);
        StartRolling();
    }
    
    private void StartRolling()
    {
        isRolling = true;
        Debug.Log("滚木StartRolling: 开始滚动");
        
        // 播放开始滚动音效
        if (!string.IsNullOrEmpty(startRollingSoundEffect) && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(startRollingSoundEffect);
        }
        
        // 开始滚动
        if (rollCoroutine != null)
        {
            // A previous roll is stopped first so two rolls never move the log at once.
            StopCoroutine(rollCoroutine);
        }
        rollCoroutine = StartCoroutine(RollRoutine());
    }
    
    private IEnumerator RollRoutine()
    {
        Debug.Log("滚木RollRoutine: 开始滚动协程");
        distanceTraveled = 0f;
        
        // With speed 5 and distance 15 the roll lasts about 3 s. The final distance can overshoot
        // by up to one frame's movement.
        while (isRolling && distanceTraveled < rollDistance)
        {
            // 如果植物被摧毁，停止滚动
            if (!isAlive)
            {
                break;
            }
            
            // 计算本帧移动距离
            float moveDistance = rollSpeed * Time.deltaTime;
            distanceTraveled += moveDistance;
            
            // 移动滚木
            transform.Translate(rollDirection * moveDistance, Space.World);
            
            // 按时间间隔播放滚动音效
            if (Time.time >= lastSoundTime + soundInterval)
            {
                PlayRollingSound();
                lastSoundTime = Time.time;
            }
            
            // 检测并伤害碰撞的僵尸
            DetectAndDamageZombies();
            
            yield return null;
        }
        
        // 滚木滚动完成，自毁
        Debug.Log("滚木RollRoutine: 滚动结束，已滚动距离: " + distanceTraveled);
        // This is reached when the distance is covered or the loop breaks. Die returns at once if
        // the log is already dead.
        Die();
    }
    
    private void PlayRollingSound()
    {
        if (!string.IsNullOrEmpty(rollingSoundEffect) && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(rollingSoundEffect);
        }
    }
    
    private void DetectAndDamageZombies()
    {
        // 检测碰撞范围内的僵尸
        Collider2D[] hitColliders = Physics2D.OverlapBoxAll(
            transform.position, 
            attackSize, 
            0, 
            zombieLayer
        );
        
        if (hitColliders.Length > 0)
        {
            Debug.Log("滚木DetectAndDamageZombies: 发现" + hitColliders.Length + "个碰撞体");
        }
        
        foreach (Collider2D hitCollider in hitColliders)
        {
            BaseZombie zombie = hitCollider.GetComponent<BaseZombie>();
            // HashSet.Add returns false for zombies already hit in this roll, so each zombie gets
            // damage and knockback only once.
            if (zombie != null && zombie.IsAlive() && hitZombies.Add(zombie))
            {
                Debug.Log("滚木: 对僵尸造成伤害 " + damage);
                
                // 造成伤害
                zombie.TakeDamage(damage);
                
                // 应用击退
                ApplyKnockback(zombie);
                
                // 检查僵尸是否死亡
                if (zombie.GetHealthPercentage() <= 0 && !zombie.IsInState(BaseZombie.ZombieState.Dying))
                {
                    zombie.ChangeState(BaseZombie.ZombieState.Dying);
                }
            }
        }
    }
    
    private void ApplyKnockback(BaseZombie zombie)
    {
        // 向滚动方向应用击退力
        zombie.transform.position += (Vector3)(rollDirection * knockbackForce);
    }
    
    // 重写承受伤害方法
    public override void TakeDamage(float damage)
    {
        base.TakeDamage(damage);
        
        // 滚木受到伤害后立即销毁
        if (isAlive)
        {
            Die();
        }
    }
    
    // 重写死亡方法
    protected override void Die()
    {
        // The guard makes repeated calls, from TakeDamage and from the end of the roll, run the
        // teardown only once.
        if (!isAlive)
        {
            return;
        }
        
        // 确保停止滚动
        isRolling = false;
        
        // 停止滚动协程
        if (rollCoroutine != null)
        {
            StopCoroutine(rollCoroutine);
            rollCoroutine = null;
        }
        
        // 调用基类的死亡方法
        base.Die();
    }
    
    // 重置植物方法覆盖
    public override void ResetPlant()
    {
        Debug.Log("滚木ResetPlant: 开始重置");
        // 确保所有协程都被停止
        StopAllCoroutines();
        
        // 重置特有状态
        isRolling = false;
        distanceTraveled = 0f;
        hitZombies.Clear();
        rollDirection = Vector2.right; // 默认向右滚动
        lastSoundTime = 0f;
        
        // 重置旋转
        transform.rotation = Quaternion.identity;
        
        // 确保停止可能正在运行的滚动协程
        if (rollCoroutine != null)
        {
            StopCoroutine(rollCoroutine);
            rollCoroutine = null;
        }
        
        // 调用基类的重置方法（包括池化相关逻辑）
        base.ResetPlant();
        
        Debug.Log("滚木ResetPlant: 重置完成");
        Debug.Log("重置滚木特有状态");
    }
    
    // 辅助方法：绘制攻击范围
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position, attackSize);
        
        // 绘制预期滚动路径
        Gizmos.color = Color.yellow;
        // The yellow line shows the full path from the current position, not the distance still
        // left to roll.
        Gizmos.DrawLine(transform.position, transform.position + (Vector3)(rollDirection * rollDistance));
    }
} 
