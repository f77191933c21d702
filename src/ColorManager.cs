/*
 * Tints every SpriteRenderer under a target by multiplying its stored original colour, then
 * restores the originals after a delay. Each tinted target has one record in a shared dictionary,
 * holding the captured colours and the running restore coroutine. ApplyCustomColorEffect creates
 * or reuses the record and starts RestoreAfter. That coroutine ends early when the target is
 * deactivated, then RestoreColors writes the colours back and removes the record.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Temporary tints on every SpriteRenderer of a target and its children. A new tint on the same
/// target restarts the timer and still restores the colours from before the first tint.
/// </summary>
public class ColorManager : MonoBehaviour
{
    public static ColorManager Instance { get; private set; }

    [Header("颜色设置")]
    [SerializeField] private Color freezeColor = new Color(0.5f, 0.8f, 1f, 1f); // 冰冻色调

    private class TintRecord
    {
        public Dictionary<SpriteRenderer, Color> originalColors = new Dictionary<SpriteRenderer, Color>();
        public Coroutine routine;
    }

    /// <summary>
    /// An entry lives from the first tint until its colours are restored.
    /// </summary>
    private readonly Dictionary<GameObject, TintRecord> records = new Dictionary<GameObject, TintRecord>();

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

    public void ApplyFreezeEffect(GameObject target, float duration)
    {
        ApplyCustomColorEffect(target, freezeColor, duration);
    }

    public void ApplyCustomColorEffect(GameObject target, Color color, float duration)
    {
        // Null or inactive targets get no tint and no record.
        if (target == null || !target.activeInHierarchy)
        {
            return;
        }

        TintRecord record;
        if (records.TryGetValue(target, out record))
        {
            if (record.routine != null)
            {
                // Stopping the old timer keeps it from restoring colours partway through the new
                // tint.
                StopCoroutine(record.routine);
                record.routine = null;
            }
        }
        else
        {
            record = new TintRecord();
            records.Add(target, record);
        }

        // 记录原始颜色（已记录的保持不变）
        foreach (SpriteRenderer spriteRenderer in target.GetComponentsInChildren<SpriteRenderer>())
        {
            // Renderers already captured keep the colour from before the first tint, so tints
            // never compound: a white renderer frozen twice stays (0.5, 0.8, 1), not (0.25, 0.64,
            // 1).
            if (!record.originalColors.ContainsKey(spriteRenderer))
            {
                record.originalColors.Add(spriteRenderer, spriteRenderer.color);
            }
        }

        foreach (KeyValuePair<SpriteRenderer, Color> pair in record.originalColors)
        {
            if (pair.Key != null)
            {
                Color original = pair.Value;
                // Multiplication is per channel, so white (1, 1, 1, 1) times the freeze colour
                // gives (0.5, 0.8, 1, 1).
                pair.Key.color = new Color(original.r * color.r, original.g * color.g, original.b * color.b, original.a * color.a);
            }
        }

        record.routine = StartCoroutine(RestoreAfter(target, duration));
    }

    private IEnumerator RestoreAfter(GameObject target, float duration)
    {
        // Time.time is scaled time, so the wait stops advancing while Time.timeScale is 0.
        float endTime = Time.time + duration;
        while (Time.time < endTime)
        {
            if (target == null)
            {
                records.Remove(target);
                yield break;
            }
            if (!target.activeInHierarchy)
            {
                // 目标被回收到对象池，立即恢复
                break;
            }
            yield return null;
        }
        RestoreColors(target);
    }

    private void RestoreColors(GameObject target)
    {
        TintRecord record;
        // Without a record there is nothing to restore.
        if (!records.TryGetValue(target, out record))
        {
            return;
        }
        records.Remove(target);

        foreach (KeyValuePair<SpriteRenderer, Color> pair in record.originalColors)
        {
            if (pair.Key != null)
            {
                pair.Key.color = pair.Value;
            }
        }
    }
}
