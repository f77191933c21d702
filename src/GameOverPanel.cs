/*
 * Shows the end-of-game panel. ShowGameOver activates the object, and each enable kills leftover
 * tweens, resets the panel and button scales, rewires the restart button and starts two unscaled
 * sequences. The panel grows from half size, and after a delay the restart button grows from zero.
 * Disabling or destroying the panel stops these sequences, and restart sets the time scale to 1
 * and reloads the active scene.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class GameOverPanel : MonoBehaviour
{
    [Header("UI元素")]
    [SerializeField] private Button restartButton; // 重新开始按钮
    
    [Header("动画设置")]
    [SerializeField] private float animationDuration = 0.5f; // 面板动画持续时间
    [SerializeField] private float buttonFadeInDelay = 0.6f; // 按钮淡入延迟
    
    private Sequence panelSequence; // 面板动画序列
    private Sequence buttonSequence; // 按钮动画序列
    
    // 单例模式
    public static GameOverPanel Instance { get; private set; }

    private void Awake()
    {
        // The static reference points at the most recently awoken instance; OnDestroy clears it
        // only if it still points here.
        Instance = this;
        gameObject.SetActive(false);
    }
    
    private void OnEnable()
    {
        // 杀死当前所有可能存在的动画
        KillAllTweens();
        
        // 初始化游戏结束面板
        InitializePanel();
        
        // 播放显示动画
        PlayShowAnimation();
    }
    
    private void OnDisable()
    {
        // 管理动画生命周期
        KillAllTweens();
    }
    
    /// <summary>
    /// Besides this panel's own tweens, the DOTween.KillAll call below stops every running tween,
    /// including those that belong to other objects.
    /// </summary>
    private void OnDestroy()
    {
        // 确保动画被正确清理
        KillAllTweens();
        
        // 杀死所有动画
        DOTween.KillAll();
        
        // 如果是单例，清除引用
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    // 显示游戏结束界面
    public void ShowGameOver()
    {
        gameObject.SetActive(true);
    }
    
    // 杀死所有动画
    private void KillAllTweens()
    {
        // 杀死所有序列
        if (panelSequence != null)
        {
            // Kill(true) completes the sequence first, so the panel and button jump to their end
            // scale before the sequence is discarded.
            panelSequence.Kill(true);
            panelSequence = null;
        }
        
        if (buttonSequence != null)
        {
            buttonSequence.Kill(true);
            buttonSequence = null;
        }
        
        // 确保单个按钮的动画也被杀死
        if (restartButton != null)
        {
            DOTween.Kill(restartButton.transform, false);
        }
        
        // 杀死整个面板的动画
        DOTween.Kill(transform, false);
    }
    
    // 初始化游戏面板
    private void InitializePanel()
    {
        // 重置面板缩放
        if (transform != null)
        {
            transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }
        
        // 确保按钮缩放为0
        if (restartButton != null)
        {
            restartButton.transform.localScale = Vector3.zero;
            
            // 确保按钮事件已正确设置
            restartButton.onClick.RemoveAllListeners();
            // Clearing the listeners before adding one means repeated enables leave a single
            // runtime click handler, not one per showing.
            restartButton.onClick.AddListener(OnRestartButtonClick);
        }
    }
    
    // 播放显示动画
    private void PlayShowAnimation()
    {
        // 确保我们有要动画的对象
        if (transform == null)
            return;
            
        // 创建按钮序列
        buttonSequence = DOTween.Sequence()
            .SetUpdate(true) // 不受时间缩放影响
            .SetAutoKill(true);
            
        // 创建主面板序列
        panelSequence = DOTween.Sequence()
            .SetUpdate(true) // 不受时间缩放影响
            .SetAutoKill(true);
            
        // 给序列设置唯一ID
        panelSequence.SetId(GetInstanceID().ToString() + "_panel");
        // Each ID joins the instance ID with a suffix, so the two sequences of each panel can be
        // told apart.
        buttonSequence.SetId(GetInstanceID().ToString() + "_buttons");
            
        // 主面板动画
        if (transform != null) {
            panelSequence.Append(transform
                .DOScale(Vector3.one, animationDuration)
                .SetEase(Ease.OutBack)
                .SetTarget(transform)); // 设置目标
        }
            
        // 按钮缩放动画
        if (restartButton != null)
        {
            // Insert places the button tween at an absolute time in its own sequence. With the
            // defaults, the panel finishes at 0.5 s and the button starts at 0.6 s and ends at 1.1
            // s.
            buttonSequence.Insert(buttonFadeInDelay, restartButton.transform
                .DOScale(Vector3.one, animationDuration)
                .SetEase(Ease.OutBack)
                .SetTarget(restartButton.transform)); // 设置目标
        }
        
        // 给所有动画设置目标对象
        panelSequence.SetTarget(this);
        buttonSequence.SetTarget(this);
    }

    // 重新开始按钮回调
    private void OnRestartButtonClick()
    {
        // 播放按钮点击音效
        if (AudioManager.Instance != null)
        {
            // The time scale goes back to 1 before reloading because it is global and would
            // otherwise carry into the reloaded scene.
            AudioManager.Instance.PlaySFX("tap");
        }
        
        // 恢复时间
        Time.timeScale = 1f;
        
        // 重新加载当前场景
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
} 
