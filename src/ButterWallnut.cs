/*
 * Adds a stun on top of BasePlant's damage handling. Each hit first looks within 0.5 units for a
 * live zombie to remember as the attacker, then applies base damage and, if the plant survives,
 * adds the damage to a running total. Once the total reaches damageThreshold outside cooldown, a
 * roll against stunChance stuns either the remembered attacker or up to maxZombiesToStun zombies
 * within 2.5 units. A successful stun freezes each target's Animator, calls ApplyStun, plays the
 * butter effect and stun sound, clears the total and starts StunCooldown; a failed roll or no
 * target keeps the total for the next hit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ButterWallnut : BasePlant
{
    // 定身效果属性
    [Header("定身效果设置")]
    [SerializeField] private float stunDuration = 3f; // 定身持续时间
    [SerializeField] private float stunChance = 0.7f; // 定身触发概率
    [SerializeField] private string butterEffectType = "butter"; // 黄油特效类型
    [SerializeField] private string stunSoundName = "butter_stun"; // 定身音效名称
    
    // 黄油坚果特性
    [Header("特性设置")]
    [SerializeField] private float damageThreshold = 20f; // 累计多少伤害触发一次效果
    [SerializeField] private float cooldownTime = 5f; // 每个僵尸被定身后的冷却时间
    [SerializeField] private int maxZombiesToStun = 3; // 一次最多定身几个僵尸
    [Tooltip("如果启用，则只对正在啃食的僵尸造成定身效果")]
    [SerializeField] private bool onlyStunEatingZombies = true; // 只对正在啃食的僵尸定身
    
    // 跟踪触发缓存
    private List<BaseZombie> nearbyZombies = new List<BaseZombie>();
    /// <summary>
    /// Holds at most the remembered attacker, replaced on each trigger when onlyStunEatingZombies
    /// is set.
    /// </summary>
    private List<BaseZombie> attackingZombies = new List<BaseZombie>(); // 正在啃食的僵尸
    private float damageAccumulated = 0f;
    /// <summary>
    /// Set only after a successful stun; StunCooldown or ResetStunAbility clears it.
    /// </summary>
    private bool stunOnCooldown = false;

    // 记录最近一次攻击本植物的僵尸
    private BaseZombie lastAttackingZombie;

    // 记录当前正在攻击这个植物的僵尸
    private void SetLastAttackingZombie(BaseZombie zombie)
    {
        lastAttackingZombie = zombie;
    }

    protected override void Awake()
    {
        base.Awake();
        // Assigned after base.Awake, so these replace any values set in the Inspector.
        plantName = "黄油坚果";
        description = "受到攻击时有几率让周围僵尸定身";
        damageAccumulated = 0f;
    }
    
    protected override void Start()
    {
        base.Start();
    }
    
    // 受到伤害时触发定身效果的概率
    public override void TakeDamage(float damage)
    {
        // 在处理伤害前，先尝试识别是哪个僵尸在攻击
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, 0.5f);
        
        // 循环查找触碰到的僵尸
        foreach (var collider in hitColliders)
        {
            BaseZombie zombie = collider.GetComponent<BaseZombie>();
            // The first live zombie in the order OverlapCircleAll returns wins; if none is found,
            // lastAttackingZombie keeps the zombie from an earlier hit.
            if (zombie != null && zombie.IsAlive())
            {
                // 记录是哪个僵尸在攻击
                SetLastAttackingZombie(zombie);
                break; // 找到第一个有效僵尸就退出循环
            }
        }
        
        base.TakeDamage(damage);
        
        // base.TakeDamage may already have run Die and removed the plant, so no stun is tried from
        // a dead plant.
        if (!isAlive) return;
        
        // 累计伤害
        damageAccumulated += damage;
        
        // 如果累计伤害达到阈值且未在冷却中，触发定身效果
        if (damageAccumulated >= damageThreshold && !stunOnCooldown)
        {
            // 如果只对啃食的僵尸有效，则记录当前攻击植物的僵尸
            if (onlyStunEatingZombies && lastAttackingZombie != null && lastAttackingZombie.IsAlive())
            {
                // Cleared first so only the current attacker is targeted.
                attackingZombies.Clear();
                attackingZombies.Add(lastAttackingZombie);
            }
            
            TryApplyStunEffect();
        }
    }
    
    // 尝试应用定身效果
    private void TryApplyStunEffect()
    {
        // Random.value lies between 0 and 1, so 0.7 succeeds about 70 percent of the time and 1
        // always succeeds.
        if (Random.value <= stunChance)
        {
            if (onlyStunEatingZombies)
            {
                // 只对正在啃食的僵尸造成定身
                if (attackingZombies.Count > 0)
                {
                    ApplyStunToSpecificZombies(attackingZombies);
                    PlayStunSound();
                    // Reset only on success. With threshold 20 and hits of 8, the third hit
                    // reaches 24 and rolls; if that roll fails, the fourth hit reaches 32 and
                    // rolls again.
                    damageAccumulated = 0f; // 重置累计伤害
                    stunOnCooldown = true;
                    // Cooldown runs from the moment of the stun: with stunDuration 3 and
                    // cooldownTime 5, a stunned zombie moves for about 2 seconds before another
                    // stun can trigger.
                    StartCoroutine(StunCooldown());
                }
            }
            else
            {
                // 常规方式：查找并定身周围的僵尸
                FindNearbyZombies();
                // With no zombie in range nothing is reset and no cooldown starts, so the next hit
                // past the threshold rolls again.
                if (nearbyZombies.Count > 0)
                {
                    ApplyStunToZombies();
                    PlayStunSound();
                    damageAccumulated = 0f; // 重置累计伤害
                    stunOnCooldown = true;
                    StartCoroutine(StunCooldown());
                }
            }
        }
    }
    
    // 查找周围的僵尸
    private void FindNearbyZombies()
    {
        nearbyZombies.Clear();
        // 查找半径为2.5的范围内的所有僵尸
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, 2.5f);
        
        foreach (var collider in hitColliders)
        {
            BaseZombie zombie = collider.GetComponent<BaseZombie>();
            if (zombie != null && zombie.IsAlive())
            {
                // The list stops at the cap in collider order: with maxZombiesToStun 3 and five
                // zombies in range, only the first three returned are stunned.
                nearbyZombies.Add(zombie);
                
                // 如果达到最大定身数量，停止查找
                if (nearbyZombies.Count >= maxZombiesToStun)
                    break;
            }
        }
    }
    
    // 对附近的僵尸应用定身效果
    private void ApplyStunToZombies()
    {
        foreach (var zombie in nearbyZombies)
        {
            if (zombie != null && zombie.IsAlive())
            {
                // 获取当前动画速度，以便在定身解除后恢复
                Animator zombieAnimator = zombie.GetComponent<Animator>();
                
                // 应用临时动画暂停
                if (zombieAnimator != null)
                {
                    // Speed 0 freezes the animation separately from whatever ApplyStun does to the
                    // zombie.
                    zombieAnimator.speed = 0f;
                    // 定身结束后恢复动画速度
                    StartCoroutine(RecoverZombieAnimationSpeed(zombieAnimator, stunDuration));
                }
                
                // 通知僵尸被定身
                zombie.ApplyStun(stunDuration);
                
                // 在僵尸位置显示黄油特效
                PlayButterEffect(zombie.transform.position);
            }
        }
    }
    
    // 只对特定的僵尸应用定身效果
    private void ApplyStunToSpecificZombies(List<BaseZombie> zombies)
    {
        foreach (var zombie in zombies)
        {
            if (zombie != null && zombie.IsAlive())
            {
                // 获取当前动画速度，以便在定身解除后恢复
                Animator zombieAnimator = zombie.GetComponent<Animator>();
                
                // 应用临时动画暂停
                if (zombieAnimator != null)
                {
                    zombieAnimator.speed = 0f;
                    // 定身结束后恢复动画速度
                    StartCoroutine(RecoverZombieAnimationSpeed(zombieAnimator, stunDuration));
                }
                
                // 通知僵尸被定身
                zombie.ApplyStun(stunDuration);
                
                // 在僵尸位置显示黄油特效
                PlayButterEffect(zombie.transform.position);
                
                Debug.Log($"黄油坚果对啃食的僵尸{zombie.zombieName}施加定身效果，持续{stunDuration}秒");
            }
        }
    }
    
    // 恢复僵尸动画速度的协程
    private IEnumerator RecoverZombieAnimationSpeed(Animator zombieAnimator, float delay)
    {
        // The delay is stunDuration, the same span passed to ApplyStun.
        yield return new WaitForSeconds(delay);
        // Skips zombies that were pooled or disabled meanwhile; ResetZombieState sets
        // Animator.speed back to 1 when the pool reuses one.
        if (zombieAnimator != null && zombieAnimator.gameObject.activeInHierarchy)
        {
            // Restored to a fixed speed of 1, not a value saved before the stun.
            zombieAnimator.speed = 1f;
        }
    }
    
    // 播放黄油效果
    private void PlayButterEffect(Vector3 position)
    {
        if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(butterEffectType))
        {
            // The effect is placed 0.35 units left of and 1.8 units above the zombie's position.
            ParticleEffectManager.Instance.PlayEffect(butterEffectType, position + new Vector3(-0.35f, 1.8f, 0));
        }
    }
    
    // 播放定身音效
    private void PlayStunSound()
    {
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(stunSoundName))
        {
            AudioManager.Instance.PlaySFX(stunSoundName);
        }
    }
    
    // 定身效果冷却
    private IEnumerator StunCooldown()
    {
        yield return new WaitForSeconds(cooldownTime);
        stunOnCooldown = false;
    }
    
    // 重置定身能力，清除冷却标记和累计伤害
    public void ResetStunAbility()
    {
        // A StunCooldown coroutine still running will later clear stunOnCooldown again, which
        // changes nothing further.
        damageAccumulated = 0f;
        stunOnCooldown = false;
        nearbyZombies.Clear();
        attackingZombies.Clear();
    }
    
    // 在Scene视图中可视化影响范围
    private void OnDrawGizmosSelected()
    {
        // Draws the 2.5 radius used by FindNearbyZombies, not the 0.5 radius used to find the
        // attacker.
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, 2.5f);
    }
}
