/*
 * Keeps the level list, the index of the level being played and the highest unlocked index. The
 * first instance survives scene loads, and any later duplicate destroys itself in Awake.
 * SelectLevel checks that the level exists and is unlocked, records it as current, and loads its
 * scene. CompleteLevel raises the unlocked index by one level at a time and saves it to
 * PlayerPrefs at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the level list and the player's progress; survives scene loads. Progress is the
/// zero-based highest unlocked level, saved in PlayerPrefs.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public static LevelManager Instance { get; private set; }

    private const string HighestUnlockedKey = "HighestUnlockedLevel";

    [Header("关卡配置")]
    [SerializeField] private List<LevelConfig> levels = new List<LevelConfig>();

    private int highestUnlockedLevel = 0;

    public int CurrentLevelIndex { get; private set; }
    public int LevelCount => levels != null ? levels.Count : 0;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // A negative stored value is clamped to 0.
            highestUnlockedLevel = Mathf.Max(0, PlayerPrefs.GetInt(HighestUnlockedKey, 0));
        }
        else if (Instance != this)
        {
            Debug.Log("销毁重复的LevelManager实例");
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public LevelConfig GetLevelConfig(int index)
    {
        if (levels == null || index < 0 || index >= levels.Count)
        {
            return null;
        }
        return levels[index];
    }

    public int GetHighestUnlockedLevel()
    {
        return highestUnlockedLevel;
    }

    public bool IsLevelUnlocked(int index)
    {
        // The index must be within both the saved progress and the list, so an empty list unlocks
        // nothing, not even level 0.
        return index >= 0 && index <= highestUnlockedLevel && index < LevelCount;
    }

    // 选择关卡：已解锁的关卡成为当前关卡并加载其场景
    public void SelectLevel(int index)
    {
        LevelConfig config = GetLevelConfig(index);
        if (config == null)
        {
            Debug.LogWarning($"关卡 {index} 不存在");
            return;
        }
        if (!IsLevelUnlocked(index))
        {
            Debug.LogWarning($"关卡 {index} 尚未解锁");
            return;
        }

        CurrentLevelIndex = index;
        // An empty or null scene name falls back to "GameScene".
        string sceneName = string.IsNullOrEmpty(config.sceneName) ? "GameScene" : config.sceneName;
        Debug.Log($"选择关卡 {index}: {config.levelName}，加载场景 {sceneName}");
        SceneManager.LoadScene(sceneName);
    }

    // 完成关卡：解锁下一关并保存进度
    public void CompleteLevel(int levelIndex, bool success)
    {
        if (!success)
        {
            return;
        }

        int nextLevel = levelIndex + 1;
        // Completing an earlier level changes nothing. Example: highest unlocked 3, complete level
        // 1, next is 2 ≤ 3, so the method returns.
        if (nextLevel <= highestUnlockedLevel)
        {
            return;
        }
        // Completing the last level unlocks nothing beyond it. Example: 5 levels, complete level
        // 4, next is 5 ≥ 5. With an empty list this check is skipped, so progress still rises.
        if (LevelCount > 0 && nextLevel >= LevelCount)
        {
            Debug.Log("已完成最后一关");
            return;
        }

        highestUnlockedLevel = nextLevel;
        PlayerPrefs.SetInt(HighestUnlockedKey, highestUnlockedLevel);
        // Writes the preference to disk now rather than waiting for the application to quit.
        PlayerPrefs.Save();
        Debug.Log($"关卡 {levelIndex} 完成，解锁关卡 {nextLevel}");
    }
}
