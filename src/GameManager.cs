/*
 * Runs the level's outcome in the scene. Awake registers the singleton and sets Playing. Start
 * hides the completion button and subscribes to CardManager.OnGameStarted, whose handler finds the
 * wave controller and starts the waves. WinLevel and LoseLevel are guarded by two flags, so only
 * the first outcome takes effect. OnDestroy removes the subscription and clears the singleton.
 */
using UnityEngine;

/// <summary>
/// Level flow in GameScene: starts the waves when the cards are chosen, shows the completion
/// button on a win and the game-over panel on a loss.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public enum GameState
    {
        Playing,
        Paused,
        Won,
        Lost
    }

    [Header("场景引用")]
    [SerializeField] private LevelCompletionButton levelCompletionButton; // 关卡完成按钮
    [SerializeField] private ZombieWaveController waveController;         // 波次控制器
    [SerializeField] private CardManager cardManager;                     // 卡片管理器

    /// <summary>
    /// Once either flag is set, both WinLevel and LoseLevel return at once; nothing here clears
    /// them.
    /// </summary>
    private bool hasWon = false;
    private bool hasLost = false;

    public GameState CurrentState { get; private set; }

    private void Awake()
    {
        Instance = this;
        CurrentState = GameState.Playing;
    }

    private void Start()
    {
        // The !hasWon check keeps the button visible if a win was already recorded before Start
        // ran.
        if (levelCompletionButton != null && !hasWon)
        {
            levelCompletionButton.gameObject.SetActive(false);
        }

        if (cardManager == null)
        {
            cardManager = FindObjectOfType<CardManager>();
        }
        if (cardManager != null)
        {
            // Waves start only through this event; without a CardManager nothing here starts them.
            cardManager.OnGameStarted += HandleGameStarted;
        }
        else
        {
            Debug.LogWarning("未找到CardManager，波次需要手动开始");
        }
    }

    private void OnDestroy()
    {
        if (cardManager != null)
        {
            cardManager.OnGameStarted -= HandleGameStarted;
        }
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void HandleGameStarted()
    {
        if (waveController == null)
        {
            waveController = FindObjectOfType<ZombieWaveController>();
        }
        // Checked again because the scene lookup may also fail.
        if (waveController == null)
        {
            Debug.LogError("未找到ZombieWaveController，无法开始波次");
            return;
        }

        Debug.Log("游戏开始，开始僵尸波次");
        ChangeState(GameState.Playing);
        waveController.StartWaves();
    }

    /// <summary>
    /// Any state can follow any other; this does not touch hasWon or hasLost.
    /// </summary>
    public void ChangeState(GameState newState)
    {
        CurrentState = newState;
        Debug.Log($"游戏状态切换为: {newState}");
    }

    public int GetCurrentLevelIndex()
    {
        // Falls back to level 0 when no LevelManager exists.
        return LevelManager.Instance != null ? LevelManager.Instance.CurrentLevelIndex : 0;
    }

    // 关卡胜利：显示关卡完成按钮（重复调用无影响）
    public void WinLevel(bool recordCompletion)
    {
        if (hasWon || hasLost)
        {
            return;
        }
        hasWon = true;
        ChangeState(GameState.Won);
        Debug.Log("关卡胜利！");

        if (levelCompletionButton != null)
        {
            levelCompletionButton.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning("未设置关卡完成按钮");
        }

        // With recordCompletion false the button still shows, but LevelManager is not told the
        // level is complete.
        if (recordCompletion && LevelManager.Instance != null)
        {
            LevelManager.Instance.CompleteLevel(GetCurrentLevelIndex(), true);
        }
    }

    // 关卡失败：停止游戏并显示游戏结束面板（重复调用无影响）
    public void LoseLevel()
    {
        if (hasLost || hasWon)
        {
            return;
        }
        hasLost = true;
        ChangeState(GameState.Lost);
        Debug.Log("关卡失败！");

        // A time scale of 0 freezes scaled time, which also halts timers based on Time.time, such
        // as the tint restore in ColorManager.
        Time.timeScale = 0f;

        if (GameOverPanel.Instance != null)
        {
            GameOverPanel.Instance.ShowGameOver();
        }
        else
        {
            Debug.LogWarning("未找到GameOverPanel，无法显示游戏结束界面");
        }
    }
}
