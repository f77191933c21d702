/*
 * Runs the in-game pause menu. Opening it saves the current time scale, sets the time scale to
 * zero, puts the game manager into Paused and plays an unscaled scale-and-fade-in. Resume plays
 * the reverse tween, and only when that tween completes is the panel deactivated, the saved time
 * scale restored and the state set back to Playing. Restart and main-menu set the time scale to 1
 * and load a scene straight away. The volume sliders pass their values to the audio manager at
 * once, but the speed slider only overwrites the saved time scale, so a new speed takes effect
 * when the menu closes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using DG.Tweening;

// 游戏内菜单面板
public class GameMenuPanel : MonoBehaviour
{
    [Header("音量控制")]
    public Slider musicVolumeSlider; // 音乐音量控制滑块
    public Slider soundVolumeSlider; // 音效音量控制滑块
    public TextMeshProUGUI musicVolumeText; // 音乐音量值文本
    public TextMeshProUGUI soundVolumeText; // 音效音量值文本

    [Header("游戏速度控制")]
    public Slider gameSpeedSlider; // 游戏速度控制滑块
    public TextMeshProUGUI gameSpeedText; // 游戏速度文本

    [Header("按钮")]
    public Button resumeButton; // 继续游戏按钮
    public Button restartButton; // 重新开始按钮
    public Button mainMenuButton; // 返回主菜单按钮
    public Button menuButton; // 菜单按钮

    [Header("动画设置")]
    [SerializeField] public float animationDuration = 0.5f; // 动画持续时间

    // 私有变量
    private float previousTimeScale = 1f;
    /// <summary>
    /// Alpha is tweened on this group; Awake adds one if the object lacks it, so the fade always
    /// has a component to work on.
    /// </summary>
    private CanvasGroup canvasGroup; // 用于动画的CanvasGroup
    private RectTransform panelRect; // 面板的RectTransform

    /// <summary>
    /// Listeners are wired before the object deactivates itself, so buttons and sliders work the
    /// first time Show turns the panel on. Because the panel starts inactive, Unity does not call
    /// Start until that first Show.
    /// </summary>
    private void Awake()
    {
        // 获取或添加CanvasGroup组件
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        
        // 确保有RectTransform
        panelRect = GetComponent<RectTransform>();
        
        // 添加按钮事件监听
        if (resumeButton != null)
        {
            resumeButton.onClick.AddListener(OnResumeButtonClicked);
        }

        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartButtonClicked);
        }

        if (mainMenuButton != null)
        {
            mainMenuButton.onClick.AddListener(OnMainMenuButtonClicked);
        }

        // 添加菜单按钮事件监听
        if (menuButton != null)
        {
            // The menu button opens the panel through Show; SetMenuButton can later move this
            // listener to a different button.
            menuButton.onClick.AddListener(Show);
        }

        // 添加音量控制滑块事件监听
        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
        }

        if (soundVolumeSlider != null)
        {
            soundVolumeSlider.onValueChanged.AddListener(OnSoundVolumeChanged);
        }

        if (gameSpeedSlider != null)
        {
            gameSpeedSlider.onValueChanged.AddListener(OnGameSpeedChanged);
        }

        // 初始隐藏菜单
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs on first activation rather than at scene load, since Awake deactivates the object; the
    /// volume sliders then take the audio manager's current values.
    /// </summary>
    private void Start()
    {
        // 初始化音量滑块值
        if (AudioManager.Instance != null)
        {
            if (musicVolumeSlider != null)
            {
                musicVolumeSlider.value = AudioManager.Instance.GetMusicVolume();
                UpdateMusicVolumeText(musicVolumeSlider.value);
            }

            if (soundVolumeSlider != null)
            {
                soundVolumeSlider.value = AudioManager.Instance.GetSFXVolume();
                UpdateSoundVolumeText(soundVolumeSlider.value);
            }
        }

        // 设置游戏速度滑块
        if (gameSpeedSlider != null)
        {
            // The speed slider spans 1x to 5x and starts at 1x, which matches a normal time scale.
            gameSpeedSlider.value = 1f;
            gameSpeedSlider.minValue = 1f;
            gameSpeedSlider.maxValue = 5f;
            UpdateGameSpeedText(gameSpeedSlider.value);
        }
    }

    // 设置菜单按钮
    public void SetMenuButton(Button button)
    {
        if (button != null)
        {
            // 移除旧按钮的监听，避免同一按钮重复添加导致一次点击显示两次
            if (menuButton != null)
            {
                menuButton.onClick.RemoveListener(Show);
            }
            menuButton = button;
            menuButton.onClick.AddListener(Show);
        }
    }

    // 显示菜单
    public void Show()
    {
        // 播放音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("tap");
        }

        // 暂停游戏（菜单已打开或正在关闭时保留原来的时间缩放）
        if (!gameObject.activeSelf)
        {
            // Example: with the game at 2x, the first Show saves 2; a second Show while the menu
            // is open sees a time scale of 0 but skips this line, so closing still restores 2.
            previousTimeScale = Time.timeScale;
        }
        // 停止未完成的关闭动画，避免它随后隐藏菜单并恢复时间
        DOTween.Kill(panelRect);
        // A time scale of 0 stops scaled time and makes Time.deltaTime 0, so every tween in this
        // panel runs on unscaled time to keep animating while paused.
        Time.timeScale = 0f;

        // 显示菜单
        gameObject.SetActive(true);

        // 播放显示动画
        PlayShowAnimation();

        // 通知GameManager游戏进入暂停状态
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ChangeState(GameManager.GameState.Paused);
        }
    }

    // 隐藏菜单
    public void Hide()
    {
        // 播放隐藏动画
        PlayHideAnimation();
    }

    // 播放显示动画
    private void PlayShowAnimation()
    {
        // 初始化状态
        canvasGroup.alpha = 0f;
        // The panel is reset to transparent and zero scale each time, so a Show that interrupts a
        // half-finished hide still grows from nothing.
        panelRect.localScale = Vector3.zero;

        // 创建动画序列
        Sequence sequence = DOTween.Sequence();
        // OutBack overshoots past full size briefly before settling, and the joined fade runs in
        // parallel over the same duration.
        sequence.Append(panelRect.DOScale(Vector3.one, animationDuration).SetEase(Ease.OutBack));
        sequence.Join(canvasGroup.DOFade(1f, animationDuration).SetEase(Ease.OutQuad));
        
        sequence.SetUpdate(true); // 不受时间缩放影响
        sequence.SetTarget(panelRect); // 销毁或再次显示时可按目标停止
    }

    // 播放隐藏动画
    private void PlayHideAnimation()
    {
        // 创建动画序列
        Sequence sequence = DOTween.Sequence();
        // This reverses the show tween: InBack pulls slightly outward before shrinking to zero
        // while the alpha fades out.
        sequence.Append(panelRect.DOScale(Vector3.zero, animationDuration).SetEase(Ease.InBack));
        sequence.Join(canvasGroup.DOFade(0f, animationDuration).SetEase(Ease.InQuad));
        
        // 动画完成后再关闭面板
        sequence.OnComplete(() => {
            // Deactivating only here keeps the panel visible for the whole tween. If Show kills
            // this sequence first, this callback never runs and the game stays paused.
            gameObject.SetActive(false);
            
            // 恢复游戏
            Time.timeScale = previousTimeScale;

            // 恢复游戏状态
            if (GameManager.Instance != null)
            {
                GameManager.Instance.ChangeState(GameManager.GameState.Playing);
            }
        });
        
        // Without unscaled updates this sequence would not advance while the time scale is 0, and
        // the panel would never close.
        sequence.SetUpdate(true); // 不受时间缩放影响
        sequence.SetTarget(panelRect); // 销毁或再次显示时可按目标停止
    }

    // 继续游戏按钮点击
    private void OnResumeButtonClicked()
    {
        // 播放音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("buttonclick");
        }
        
        // 关闭菜单
        Hide();
    }

    // 重新开始按钮点击
    private void OnRestartButtonClicked()
    {
        // 播放音效
        if (AudioManager.Instance != null)
        {
            // Time.timeScale is global and carries across scene loads, so it is reset to 1 before
            // reloading; otherwise the reloaded scene would start paused.
            AudioManager.Instance.PlaySFX("tap");
        }

        // 恢复时间
        Time.timeScale = 1f;

        // 重新开始游戏
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    // 返回主菜单按钮点击
    private void OnMainMenuButtonClicked()
    {
        // 播放音效
        if (AudioManager.Instance != null)
        {
            // This does the same time reset as restart, so the main menu scene does not open with
            // the paused time scale of 0.
            AudioManager.Instance.PlaySFX("tap");
        }

        // 恢复时间
        Time.timeScale = 1f;

        // 返回主菜单
        SceneManager.LoadScene("Main_menu");
    }

    // 音乐音量变化回调
    private void OnMusicVolumeChanged(float value)
    {
        // The slider value goes to the audio manager unchanged, and the label is updated even when
        // no audio manager exists.
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetMusicVolume(value);
        }
        UpdateMusicVolumeText(value);
    }

    // 音效音量变化回调
    private void OnSoundVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetSFXVolume(value);
        }
        UpdateSoundVolumeText(value);
    }
    
    // 游戏速度变化回调
    private void OnGameSpeedChanged(float value)
    {
        // 播放音效提示变化
        if (AudioManager.Instance != null)
        {
            // This writes only the saved time scale, not Time.timeScale, so the game stays paused
            // while the slider moves, and the completion step of the hide tween applies the new
            // speed later. Example: set the slider to 3 and press Resume, and Time.timeScale
            // becomes 3 once the hide tween ends.
            AudioManager.Instance.PlaySFX("tap2");
        }
        
        // 设置新的游戏速度
        previousTimeScale = value;
        
        // 更新游戏速度文本
        UpdateGameSpeedText(value);
    }

    // 更新音乐音量文本
    private void UpdateMusicVolumeText(float value)
    {
        if (musicVolumeText != null)
        {
            // Slider values are shown as whole percentages, so 0.756 becomes 76 and 1 becomes 100.
            int volumePercent = Mathf.RoundToInt(value * 100);
            musicVolumeText.text = volumePercent.ToString();
            
            // 添加放大-缩小动画效果
            PlayTextScaleAnimation(musicVolumeText);
        }
    }

    // 更新音效音量文本
    private void UpdateSoundVolumeText(float value)
    {
        if (soundVolumeText != null)
        {
            // This uses the same percentage rounding as the music label.
            int volumePercent = Mathf.RoundToInt(value * 100);
            soundVolumeText.text = volumePercent.ToString();
            
            // 添加放大-缩小动画效果
            PlayTextScaleAnimation(soundVolumeText);
        }
    }
    
    // 更新游戏速度文本
    private void UpdateGameSpeedText(float value)
    {
        // F1 keeps one decimal place, so 2.5 shows as 2.5x and 3 shows as 3.0x.
        if (gameSpeedText != null)
        {
            // 显示游戏速度倍数
            gameSpeedText.text = value.ToString("F1") + "x";
            
            // 添加放大-缩小动画效果
            PlayTextScaleAnimation(gameSpeedText);
        }
    }
    
    // 文本放大-缩小动画效果
    private void PlayTextScaleAnimation(TextMeshProUGUI text)
    {
        // 获取动画目标
        Transform textTransform = text.transform;
        
        // 确保没有正在进行的动画
        textTransform.DOKill();
        
        // 创建动画序列 - 先放大后缩小
        textTransform.localScale = Vector3.one;
        // Killing the running tweens and resetting the scale first means quick slider drags
        // restart the punch from 1 instead of stacking offsets. The punch adds up to 0.2 to each
        // axis over 0.3 s with one vibration and returns to the starting scale. The unscaled
        // update lets it play while the game is paused.
        textTransform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.3f, 1, 0.5f)
            .SetUpdate(true); // 不受时间缩放影响
    }

    // 组件销毁时清理动画
    private void OnDestroy()
    {
        // 停止所有DOTween动画
        DOTween.Kill(panelRect, false);
        // The fade tween targets the CanvasGroup rather than panelRect, so it is killed
        // separately. Passing false skips completion, so the hide callback does not restore time
        // or change the game state during destruction.
        DOTween.Kill(canvasGroup, false);
        
        // 停止文本动画
        if (musicVolumeText != null)
        {
            DOTween.Kill(musicVolumeText.transform, false);
        }
        
        if (soundVolumeText != null)
        {
            DOTween.Kill(soundVolumeText.transform, false);
        }
        
        if (gameSpeedText != null)
        {
            DOTween.Kill(gameSpeedText.transform, false);
        }
    }
} 
