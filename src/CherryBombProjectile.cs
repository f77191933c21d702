/*
 * A direct zombie hit deals the projectile's own damage and plays the hit effect and sound. It
 * then detonates at the projectile's position and returns the projectile to the pool. The
 * detonation plays its own effect and sound and deals a fixed damage to each target-layer collider
 * within the radius that has an IZombie component. A zombie hit directly can also sit inside that
 * circle and then takes both the impact damage and the blast damage.
 */
using UnityEngine;

public class CherryBombProjectile : Projectile
{
    [Header("爆炸设置")]
    [SerializeField] private float explosionRadius = 1.5f; // 爆炸半径
    [SerializeField] private float explosionDamage = 1.5f; // 爆炸伤害
    [SerializeField] private string explosionEffectType = "cherry_explosion"; // 爆炸特效类型
    [SerializeField] private string explosionSoundEffect = "cherry_explosion"; // 爆炸音效

    [Header("调试设置")]
    [SerializeField] private bool showExplosionRadius = true; // 是否显示爆炸范围
    
    // 用于分配的碰撞体数组
    private Collider2D[] hitColliders = new Collider2D[20]; // 假设不会有超过20个僵尸同时在爆炸范围内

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
            
            // 爆炸逻辑
            Explode(transform.position);
            
            // 回收子弹
            ReturnToPool();
        }
    }

    private void Explode(Vector3 position)
    {
        // 播放爆炸特效
        PlayExplosionEffect(position);
        
        // 播放爆炸音效
        PlayExplosionSound();
        
        // 对爆炸范围内的所有僵尸造成伤害
        DamageZombiesInArea(position, explosionRadius, explosionDamage);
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
    
    private void DamageZombiesInArea(Vector3 center, float radius, float damage)
    {
        // 重用一个数组，避免GC分配
        int hitCount = Physics2D.OverlapCircleNonAlloc(center, radius, hitColliders, targetLayers);
        
        for (int i = 0; i < hitCount; i++)
        {
            Collider2D collider = hitColliders[i];
            if (collider != null)
            {
                IZombie zombie = collider.GetComponent<IZombie>();
                if (zombie != null)
                {
                    zombie.TakeDamage(damage);
                    Debug.Log($"爆炸对僵尸造成伤害: {damage}");
                }
            }
        }
    }

    // 用于调试的方法，显示爆炸半径
    private void OnDrawGizmosSelected()
    {
        if (showExplosionRadius)
        {
            Gizmos.color = new Color(1f, 0.3f, 0.3f, 0.3f); // 半透明红色
            // Drawn in the editor only while the object is selected; the sphere uses the same
            // explosionRadius as the damage query.
            Gizmos.DrawSphere(transform.position, explosionRadius);
        }
    }
}
