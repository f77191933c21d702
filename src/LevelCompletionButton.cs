/*
 * Drives a level-completion button. Each frame it pulses the brightness of the button image. On
 * click it plays a sound and music, reports the win and the completed level, and then loads the
 * level select scene after a short wait. Start wires the click handler and records the starting
 * colour of the image, which every pulse frame scales from.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class LevelCompletionButton : MonoBehaviour
{
    [Header("按钮明暗变化效果")]
    [SerializeField] private float fadeSpeed = 0.8f; // 明暗变化速度
    [SerializeField] private float minBrightness = 0.85f; // 最小亮度
    [SerializeField] private float maxBrightness = 1.1f; // 最大亮度
    [SerializeField] private bool useFadeEffect = true; // 是否启用明暗变化
    
    // 点击音效名称
    private string clickSoundName = "winmusic";
    
    // 按钮图像组件
    private Image buttonImage;
    private Color originalColor;
    private float fadeTime = 0f;
    
    void Start()
    {
        // 获取组件引用
        Button btn = GetComponent<Button>();
        if (btn != null)
        {
            // 添加点击事件
            btn.onClick.RemoveAllListeners();
            // RemoveAllListeners runs first, so this handler is the only runtime click listener.
            btn.onClick.AddListener(OnButtonClicked);
        }
        
        // 获取图像组件
        buttonImage = GetComponent<Image>();
        if (buttonImage != null)
        {
            originalColor = buttonImage.color;
        }
    }
    
    private void Update()
    {
        // 处理明暗渐变效果
        if (useFadeEffect && buttonImage != null)
        {
            // 使用正弦函数创建平滑的明暗变化
            fadeTime += Time.deltaTime * fadeSpeed;
            // fadeTime advances by fadeSpeed radians per second, and the sine is mapped from -1..1
            // to 0..1 before the lerp. With the defaults, the factor swings between 0.85 and 1.1
            // over about 7.85 s (2π / 0.8). It uses scaled time, so the pulse stops while the time
            // scale is 0.
            float brightnessFactor = Mathf.Lerp(minBrightness, maxBrightness, (Mathf.Sin(fadeTime) + 1) * 0.5f);
            
            // 应用亮度变化
            buttonImage.color = new Color(
                originalColor.r * brightnessFactor,
                originalColor.g * brightnessFactor,
                originalColor.b * brightnessFactor,
                originalColor.a
            );
        }
    }
    
    // 按钮点击处理
    public void OnButtonClicked()
    {
        // 播放音效
        if (AudioManager.Instance != null)
        {
            // The click sound and the main theme start before the scene load, which the coroutine
            // delays by 0.4 s so the sound can begin playing.
            AudioManager.Instance.PlaySFX(clickSoundName);
            
            // 播放主题音乐
            AudioManager.Instance.PlayMusic("MainTheme", 0.5f);
        }
        
        // 直接返回关卡选择
        if (GameManager.Instance != null)
        {
            // 通知关卡胜利
            GameManager.Instance.WinLevel(false);
            
            // 标记关卡完成
            if (LevelManager.Instance != null)
            {
                // The level index comes from the game manager, so both managers must exist for the
                // level to be marked complete.
                LevelManager.Instance.CompleteLevel(GameManager.Instance.GetCurrentLevelIndex(), true);
            }
            
            // 加载关卡选择场景
            StartCoroutine(LoadLevelSelectScene());
        }
        else
        {
            // 如果没有GameManager，直接加载场景
            StartCoroutine(LoadLevelSelectScene());
        }
    }
    
    // 等待音效后加载关卡选择场景
    private IEnumerator LoadLevelSelectScene()
    {
        // 等待一小段时间让音效播放
        yield return new WaitForSeconds(0.4f);
        
        // 直接加载场景
        UnityEngine.SceneManagement.SceneManager.LoadScene("LevelSelectScene");
    }
    
    // 初始化方法，可传入回调
    public void Initialize(System.Action callback = null)
    {
        // 重置缩放
        transform.localScale = Vector3.one;
        
        // 在初始化完成后调用回调
        if (callback != null)
        {
            // The callback runs synchronously after the scale reset, before Initialize returns.
            callback();
        }
    }
} 
