/*
 * On a zombie hit the projectile deals its own damage, plays hit and explosion feedback, and
 * returns to the pool at once. The burst of split projectiles is handed to an
 * ExplosionCoroutineHandler on a new GameObject. That handler spawns ringsCount rings at the hit
 * point, one every ringDelay seconds, and then destroys itself. Each ring draws projectilesPerRing
 * projectiles of splitProjectileType from ProjectileManager and points them outward; with the
 * defaults that is 3 rings of 36, or 108 projectiles.
 */
using System.Collections;
using UnityEngine;

public class ExplodingPeaProjectile : Projectile
{
    [SerializeField] private string splitProjectileType = "Default"; // 分裂后的子弹类型
    [SerializeField] private float ringDelay = 0.1f; // 每环子弹创建的延迟时间
    [SerializeField] private int ringsCount = 3; // 要创建的环数
    [SerializeField] private int projectilesPerRing = 36; // 每环子弹数量
    [SerializeField] private float spawnRadius = 1.5f; // 子弹生成的半径

    [SerializeField] private string explosionEffectType = ""; // 爆炸特效类型
    [SerializeField] private string explosionSoundEffect = ""; // 爆炸音效名称

    protected override void HandleCollision(Collider2D other)
    {
        int otherLayerMask = 1 << other.gameObject.layer;
        
        // 检查是否是僵尸
        if ((otherLayerMask & targetLayers) != 0)
        {
            IZombie zombie = other.GetComponent<IZombie>();
            if (zombie != null)
            {
                zombie.TakeDamage(GetDamage());
            }

            // 播放撞击特效和声音
            PlayHitEffect(transform.position);
            PlayHitSound();
            
            // 播放爆炸特效
            PlayExplosionEffect(transform.position);
            
            // 播放爆炸音效
            PlayExplosionSound();
            
            // 在碰撞点启动爆炸效果
            // A separate GameObject runs the ring coroutine, because this projectile goes back to
            // the pool straight away and could not finish it.
            StartExplosionEffect(transform.position);
            
            // 回收子弹
            ReturnToPool();
        }
    }

    private void PlayExplosionEffect(Vector3 position)
    {
        if (!string.IsNullOrEmpty(explosionEffectType) && ParticleEffectManager.Instance != null)
        {
            ParticleEffectManager.Instance.PlayEffect(explosionEffectType, position);
        }
    }
    
    private void PlayExplosionSound()
    {
        if (!string.IsNullOrEmpty(explosionSoundEffect) && AudioManager.Instance != null)
        {
            // 检查音效是否存在
            if (AudioManager.Instance.HasSFX(explosionSoundEffect))
            {
                AudioManager.Instance.PlaySFX(explosionSoundEffect);
                Debug.Log($"正在播放爆炸音效: {explosionSoundEffect}");
            }
            else
            {
                Debug.LogWarning($"爆炸音效未找到: {explosionSoundEffect}，请确认音效名称正确且在Resources/Audio/Sounds目录中");
            }
        }
    }

    private void StartExplosionEffect(Vector3 position)
    {
        // The new object has no parent, so it outlives the pooled projectile and removes itself
        // when its coroutine ends.
        GameObject handler = new GameObject("ExplosionHandler");
        ExplosionCoroutineHandler coroutineHandler = handler.AddComponent<ExplosionCoroutineHandler>();
        coroutineHandler.Initialize(
            position, 
            splitProjectileType,
            ringDelay,
            ringsCount,
            projectilesPerRing,
            spawnRadius
        );
    }

    // 静态方法处理在指定位置创建一环子弹的逻辑
    public static void CreateProjectileRingAtPosition(
        Vector3 position, 
        string projectileType,
        int projectilesPerRing,
        float radius)
    {
        // Spaces the ring evenly, so 36 projectiles sit 10 degrees apart; with zero projectiles
        // the loop body never runs.
        float angleStep = 360f / projectilesPerRing;
        
        for (int i = 0; i < projectilesPerRing; i++)
        {
            // 计算角度和方向
            float angle = i * angleStep;
            // For i = 9 at 10-degree steps the angle is 90, so the direction is (0, 1) and the
            // spawn point sits spawnRadius above the centre, 1.5 units by default.
            Vector2 direction = new Vector2(
                Mathf.Cos(angle * Mathf.Deg2Rad),
                Mathf.Sin(angle * Mathf.Deg2Rad)
            );
            
            // 计算生成位置 - 在指定位置周围一定距离生成
            Vector3 spawnPos = position + new Vector3(
                direction.x * radius,
                direction.y * radius,
                0
            );
            
            // 获取并设置子弹
            Projectile projectile = ProjectileManager.Instance.GetProjectile(
                projectileType,
                spawnPos,
                Quaternion.Euler(0, 0, angle) // 让子弹朝向正确方向
            );
            
            // When GetProjectile returns null, that slot of the ring is simply left empty.
            if (projectile != null)
            {
                // 设置子弹飞行方向为从爆炸点向外
                projectile.SetDirection(direction);
            }
        }
    }
}

// 协程处理器类 - 处理子弹环的生成
public class ExplosionCoroutineHandler : MonoBehaviour
{
    /// <summary>
    /// Copies of the exploding projectile's settings, taken in Initialize so the rings no longer
    /// read the projectile after it is pooled.
    /// </summary>
    private Vector3 position;
    private string projectileType;
    private float ringDelay;
    private int ringsCount;
    private int projectilesPerRing;
    private float spawnRadius;
    
    public void Initialize(
        Vector3 pos, 
        string type, 
        float delay, 
        int rings, 
        int projectiles, 
        float radius)
    {
        position = pos;
        projectileType = type;
        ringDelay = delay;
        ringsCount = rings;
        projectilesPerRing = projectiles;
        spawnRadius = radius;
        
        // The coroutine starts only here, so Initialize has to be called right after AddComponent.
        StartCoroutine(SplitIntoRings());
    }
    
    IEnumerator SplitIntoRings()
    {
        // Every ring uses the same centre and radius, so later rings repeat the first ring's spawn
        // points, spaced ringDelay apart in time.
        for (int ring = 0; ring < ringsCount; ring++)
        {
            // 创建一环子弹
            ExplodingPeaProjectile.CreateProjectileRingAtPosition(
                position,
                projectileType,
                projectilesPerRing,
                spawnRadius
            );
            
            // 等待下一环
            yield return new WaitForSeconds(ringDelay);
        }
        
        // 处理完成后销毁自己
        Destroy(gameObject);
    }
}
