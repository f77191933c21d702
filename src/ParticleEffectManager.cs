/*
 * Finds an effect entry by name and instantiates its prefab, or creates a bare GameObject with
 * that name when the entry has no prefab. It can parent the result, and schedules its destruction
 * after the entry's lifetime. The shorter PlayEffect overloads pass identity rotation and no
 * parent. FindEffect scans the list in order, so the first entry with a matching name wins over
 * any duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns named effect prefabs and removes them after their lifetime. An entry without a prefab
/// spawns an empty placeholder object.
/// </summary>
public class ParticleEffectManager : MonoBehaviour
{
    public static ParticleEffectManager Instance { get; private set; }

    [System.Serializable]
    public class EffectEntry
    {
        public string effectName;      // 特效名称
        public GameObject prefab;      // 特效预制体
        public float lifetime = 2f;    // 存在时间（秒）
    }

    [Header("特效配置")]
    [SerializeField] private List<EffectEntry> effects = new List<EffectEntry>();
    [SerializeField] private float defaultLifetime = 2f;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public GameObject PlayEffect(string effectName, Vector3 position)
    {
        return PlayEffect(effectName, position, Quaternion.identity, null);
    }

    public GameObject PlayEffect(string effectName, Vector3 position, Quaternion rotation)
    {
        return PlayEffect(effectName, position, rotation, null);
    }

    public GameObject PlayEffect(string effectName, Vector3 position, Quaternion rotation, Transform parent)
    {
        EffectEntry entry = FindEffect(effectName);
        // Empty, null or unknown names log a warning and return null, so callers must handle a
        // null result.
        if (entry == null)
        {
            Debug.LogWarning($"未找到特效: {effectName}");
            return null;
        }

        GameObject effect;
        if (entry.prefab != null)
        {
            effect = Instantiate(entry.prefab, position, rotation);
        }
        else
        {
            effect = new GameObject(effectName);
            effect.transform.position = position;
            effect.transform.rotation = rotation;
        }

        if (parent != null)
        {
            // SetParent keeps the world position by default, so the effect stays where it was
            // spawned.
            effect.transform.SetParent(parent);
        }

        // A lifetime of zero or less means the default is used. Example: entry 0 with default 2
        // means the object is destroyed after 2 seconds. The returned reference becomes null to
        // Unity's == once that happens.
        float lifetime = entry.lifetime > 0f ? entry.lifetime : defaultLifetime;
        Destroy(effect, lifetime);
        return effect;
    }

    private EffectEntry FindEffect(string effectName)
    {
        if (string.IsNullOrEmpty(effectName) || effects == null)
        {
            return null;
        }
        foreach (EffectEntry entry in effects)
        {
            if (entry != null && entry.effectName == effectName)
            {
                return entry;
            }
        }
        return null;
    }
}
