/*
 * Keeps the player's sun total, drops sun from the sky on a timer, and reuses released sun pickup
 * objects. The total is set once by EnsureInitialized, from the current level's config when one
 * exists and otherwise from initialSunlight. EnsureInitialized runs on first use by Start or by
 * any public counter member, so other components may spend or add sun before Start runs. Start
 * also copies the drop interval and amount from the level config. Sky drops stop while paused,
 * during CardManager's selection state, or when no prefab is set. A pickup's value is written into
 * Sunlight's private sunValue field through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using TMPro;
using DG.Tweening;

/// <summary>
/// The sun counter, the sky drops and the pool of sun pickups. Works without a prefab too (a
/// bare manager created by CardManager): it then counts sun but drops none.
/// </summary>
public class SunlightManager : MonoBehaviour
{
    [Header("阳光预制体")]
    [SerializeField] private GameObject sunlightPrefab;          // 阳光预制体（带Sunlight组件）

    [Header("UI引用")]
    [SerializeField] private TextMeshProUGUI sunlightText;       // 阳光数量文本
    [SerializeField] private Transform sunlightCounterTarget;    // 收集动画的目标位置
    [SerializeField] private Vector3 collectTargetPosition = new Vector3(-7.5f, 4.2f, 0f); // 无目标时的收集位置
    [SerializeField] private float collectDuration = 0.6f;       // 收集动画时长

    [Header("默认设置（无关卡配置时使用）")]
    [SerializeField] private int initialSunlight = 50;           // 初始阳光
    [SerializeField] private float sunDropInterval = 10f;        // 天空掉落间隔
    [SerializeField] private int sunDropAmount = 25;             // 每次掉落的阳光值

    [Header("掉落区域")]
    [SerializeField] private Vector2 dropXRange = new Vector2(-4f, 4f); // 掉落的X范围
    [SerializeField] private float dropStartY = 6f;                     // 掉落起始高度

    /// <summary>
    /// Looked up once for the class. It is null if Sunlight has no non-public instance field of
    /// that name, and then spawned pickups keep their own value.
    /// </summary>
    private static readonly FieldInfo SunValueField =
        typeof(Sunlight).GetField("sunValue", BindingFlags.NonPublic | BindingFlags.Instance);

    private readonly List<Sunlight> sunlightPool = new List<Sunlight>();
    private int currentSunlight;
    private bool isInitialized = false;
    private bool isPaused = false;
    private bool missingPrefabWarned = false;
    private float dropTimer = 0f;
    /// <summary>
    /// Cached after the first FindObjectOfType that succeeds; until one is found, the search
    /// repeats every frame.
    /// </summary>
    private CardManager cardManager;

    public int CurrentSunlight
    {
        get
        {
            EnsureInitialized();
            return currentSunlight;
        }
    }

    private void Start()
    {
        EnsureInitialized();
        UpdateSunlightText();

        LevelConfig config = GetCurrentLevelConfig();
        if (config != null)
        {
            // The level config overrides both values even with zero or less; an interval of zero
            // or less stops sky drops in Update.
            sunDropInterval = config.sunDropInterval;
            sunDropAmount = config.sunDropAmount;
        }

        if (sunlightPrefab == null)
        {
            WarnMissingPrefab();
        }
    }

    private void Update()
    {
        if (isPaused || sunlightPrefab == null || sunDropInterval <= 0f || IsInCardSelection())
        {
            return;
        }

        // The timer only advances while no guard applies, so paused or selection time does not
        // count toward the next drop.
        dropTimer += Time.deltaTime;
        if (dropTimer >= sunDropInterval)
        {
            // Resetting to 0 drops any overshoot. Example: interval 10 and timer 10.02 gives a
            // drop, then the timer restarts at 0.
            dropTimer = 0f;
            // For floats, Random.Range includes both ends, so x lies in [-4, 4] with the default
            // range.
            float x = Random.Range(dropXRange.x, dropXRange.y);
            SpawnSunlightAtPosition(new Vector3(x, dropStartY, 0f), sunDropAmount);
        }
    }

    private void EnsureInitialized()
    {
        if (isInitialized)
        {
            return;
        }
        isInitialized = true;

        LevelConfig config = GetCurrentLevelConfig();
        currentSunlight = config != null ? config.initialSunlight : initialSunlight;
        UpdateSunlightText();
    }

    private LevelConfig GetCurrentLevelConfig()
    {
        if (LevelManager.Instance == null)
        {
            return null;
        }
        // The GameManager's level index is preferred, and LevelManager's CurrentLevelIndex is used
        // only when no GameManager exists.
        int index = GameManager.Instance != null
            ? GameManager.Instance.GetCurrentLevelIndex()
            : LevelManager.Instance.CurrentLevelIndex;
        return LevelManager.Instance.GetLevelConfig(index);
    }

    // 选卡阶段不掉落阳光
    private bool IsInCardSelection()
    {
        if (cardManager == null)
        {
            cardManager = FindObjectOfType<CardManager>();
        }
        return cardManager != null && cardManager.GetCurrentGameState() == CardManager.GameState.Selection;
    }

    public bool TrySpendSunlight(int amount)
    {
        EnsureInitialized();
        // Negative amounts fail, and zero succeeds without a change. Example: 50 sun and a cost of
        // 75 returns false and leaves 50.
        if (amount < 0 || currentSunlight < amount)
        {
            return false;
        }

        currentSunlight -= amount;
        UpdateSunlightText();
        return true;
    }

    public void AddSunlight(int amount)
    {
        EnsureInitialized();
        // Zero or negative amounts are ignored, so this method can never lower the total.
        if (amount <= 0)
        {
            return;
        }

        currentSunlight += amount;
        UpdateSunlightText();
    }

    private void UpdateSunlightText()
    {
        if (sunlightText != null)
        {
            sunlightText.text = currentSunlight.ToString();
        }
    }

    public void PauseSunlightGeneration(bool pause)
    {
        isPaused = pause;
        Debug.Log(pause ? "阳光生成已暂停" : "阳光生成已恢复");
    }

    public void SpawnSunlightAtPosition(Vector3 position, int amount)
    {
        Sunlight sunlight = GetSunlightFromPool();
        if (sunlight == null)
        {
            return;
        }

        // The pickup is reset, bound to this manager and given its value, then moved, and only
        // then activated and initialized. An amount of zero or less leaves its existing sunValue
        // unchanged.
        sunlight.ResetState();
        sunlight.SetSunlightManager(this);
        if (SunValueField != null && amount > 0)
        {
            SunValueField.SetValue(sunlight, amount);
        }
        sunlight.transform.position = position;
        sunlight.gameObject.SetActive(true);
        sunlight.Initialize();
    }

    private Sunlight GetSunlightFromPool()
    {
        // Works from the end of the list and removes each entry it reads, so destroyed (null)
        // pickups are thrown away and the first live one is returned.
        for (int i = sunlightPool.Count - 1; i >= 0; i--)
        {
            Sunlight pooled = sunlightPool[i];
            sunlightPool.RemoveAt(i);
            if (pooled != null)
            {
                return pooled;
            }
        }

        if (sunlightPrefab == null)
        {
            WarnMissingPrefab();
            return null;
        }

        GameObject sunObject = Instantiate(sunlightPrefab);
        Sunlight sunlight = sunObject.GetComponent<Sunlight>();
        // A prefab without a Sunlight component has its instance destroyed and returns null, so
        // SpawnSunlightAtPosition does nothing.
        if (sunlight == null)
        {
            Debug.LogError("阳光预制体上没有Sunlight组件");
            Destroy(sunObject);
        }
        return sunlight;
    }

    public void ReleaseSunlight(Sunlight sunlight)
    {
        if (sunlight == null)
        {
            return;
        }

        sunlight.gameObject.SetActive(false);
        // The Contains check stops a pickup released twice from being listed twice and then handed
        // out twice.
        if (!sunlightPool.Contains(sunlight))
        {
            sunlightPool.Add(sunlight);
        }
    }

    // 阳光飞向计数器，完成后调用一次回调
    public void PlaySunlightCollectAnimation(GameObject sunObject, System.Action onComplete)
    {
        // Shared by both paths below so onComplete runs at most once.
        bool finished = false;
        System.Action finish = () =>
        {
            if (finished)
            {
                return;
            }
            finished = true;
            if (onComplete != null)
            {
                onComplete();
            }
        };

        if (sunObject == null)
        {
            // With no object, the callback runs at once, before this method returns.
            finish();
            return;
        }

        Vector3 target = sunlightCounterTarget != null ? sunlightCounterTarget.position : collectTargetPosition;
        // Only x and y move toward the counter; the pickup keeps its own z.
        target.z = sunObject.transform.position.z;
        sunObject.transform.DOMove(target, collectDuration)
            .SetEase(Ease.InQuad)
            .OnComplete(() => finish());
    }

    private void WarnMissingPrefab()
    {
        // Logs the warning only once for this manager.
        if (missingPrefabWarned)
        {
            return;
        }
        missingPrefabWarned = true;
        Debug.LogWarning("SunlightManager未设置阳光预制体，只能计数，无法生成阳光");
    }
}
