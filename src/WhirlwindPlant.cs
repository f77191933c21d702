/*
 * While the plant is alive and neither frozen nor sleeping, a coroutine starts every
 * attractCooldown seconds. It collects the zombie-layer colliders within attractRadius once and
 * drags living BaseZombies toward the plant for attractDuration seconds. It then waits half a
 * second before another pull is allowed. Update and the coroutine share isAttracting and
 * lastAttractTime, so only one pull runs at a time.
 */
using System.Collections;
using UnityEngine;

public class WhirlwindPlant : BasePlant
{
    [Header("旋风设置")]
    [SerializeField] private float attractRadius = 5f; // 吸引范围
    [SerializeField] private float attractCooldown = 6f; // 吸引冷却时间
    [SerializeField] private float attractDuration = 1f; // 吸引持续时间
    [SerializeField] private float forceMagnitude = 10f; // 吸引力大小

    [Header("音效")]
    [SerializeField] private string attractSoundName = "whoosh"; // 吸引音效名
    
    [SerializeField] private LayerMask zombieLayer; // 僵尸层

    private float lastAttractTime;
    private bool isAttracting;

    protected override void Awake()
    {
        base.Awake();
        
        plantName = "旋风";
        description = "定期将周围的僵尸吸引到自己身边";
        // Placing the last pull one cooldown in the past lets the first pull start on the first
        // active Update.
        lastAttractTime = -attractCooldown;
    }

    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        // 检查植物状态
        if (!isAlive || 
            currentState == PlantState.Frozen || 
            currentState == PlantState.Sleeping)
        {
            return;
        }

        // 检查是否可以吸引僵尸
        if (Time.time >= lastAttractTime + attractCooldown && !isAttracting)
        {
            StartCoroutine(AttractZombies());
        }
    }

    private IEnumerator AttractZombies()
    {
        isAttracting = true;
        // The cooldown counts from the start of a pull, so with the defaults (1 s pull, 0.5 s
        // pause, 6 s cooldown) pulls begin 6 s apart.
        lastAttractTime = Time.time;
        
        // 播放旋风音效
        PlayAttractSound();
        
        // 查找范围内所有僵尸
        Collider2D[] zombieColliders = Physics2D.OverlapCircleAll(
            transform.position, 
            attractRadius, 
            zombieLayer);
            
        if (zombieColliders.Length > 0)
        {
            float elapsedTime = 0;
            
            // 在持续时间内持续吸引僵尸
            while (elapsedTime < attractDuration)
            {
                foreach (Collider2D col in zombieColliders)
                {
                    // 跳过已被其他植物消灭并销毁的僵尸
                    if (col == null) continue;
                    BaseZombie zombie = col.GetComponent<BaseZombie>();
                    if (zombie != null && zombie.IsAlive())
                    {
                        // 将僵尸位置向中心移动
                        zombie.transform.position = Vector2.Lerp(
                            zombie.transform.position, 
                            transform.position, 
                            Time.deltaTime * forceMagnitude * 0.1f);
                    }
                }
                
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }
        
        // 旋风结束后的冷却
        yield return new WaitForSeconds(0.5f); // 短暂延迟以模拟旋风停止后的平静
        
        isAttracting = false;
    }
    
    private void PlayAttractSound()
    {
        // 使用现有的AudioManager播放音效
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(attractSoundName))
        {
            AudioManager.Instance.PlaySFX(attractSoundName);
        }
    }

    private void OnDrawGizmosSelected()
    {
        // 绘制吸引范围
        Gizmos.color = new Color(0.2f, 0.6f, 1f, 0.3f); // 蓝色半透明
        Gizmos.DrawSphere(transform.position, attractRadius);
        Gizmos.color = new Color(0.2f, 0.6f, 1f, 1f); // 蓝色不透明
        Gizmos.DrawWireSphere(transform.position, attractRadius);
    }
    
    // 重置吸引能力（例如用于游戏重新开始时）
    public void ResetAttractAbility()
    {
        isAttracting = false;
        lastAttractTime = -attractCooldown;
        // Stops a pull in progress along with every other coroutine this component started, and
        // lets the next active Update begin a new pull at once.
        StopAllCoroutines();
    }
}
