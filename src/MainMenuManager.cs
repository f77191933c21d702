/*
 * Builds the main menu: Start attaches click handlers and a pointer-enter hover sound to each
 * assigned button, hides the options panel at zero scale, starts the menu music and then restores
 * any saved UI scale. Update scrolls each cloud image's UV rectangle sideways every frame. Each
 * click handler plays a sound effect before it loads the level-select scene, opens the configured
 * page, shows the options panel or quits. The scale slider's 0–1 value is mapped onto the min–max
 * range, written to the first CanvasScaler found and stored in PlayerPrefs under "UIScale".
 * LoadUIScaleSettings runs after InitializeButtons, so moving the slider there goes through the
 * same listener.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.SceneManagement;


using DG.Tweening;



public class MainMenuManager : MonoBehaviour

{

    [Header("主菜单按钮")]

    [SerializeField] private Button startGameButton;

    [SerializeField] private Button websiteButton;

    [SerializeField] private Button optionsButton;

    [SerializeField] private Button quitButton;

    [SerializeField] private GameObject mainButtonsContainer;

    

    [Header("面板设置")]

    [SerializeField] private GameObject optionsPanel;

    [SerializeField] private Button closeOptionsPanelButton;

    /// <summary>
    /// Shared by the options panel and the main button container, both for the open and the close
    /// animations.
    /// </summary>
    [SerializeField] private float panelAnimationDuration = 0.5f;

    [SerializeField] private Ease panelAnimationEase = Ease.OutBack;

    

    [Header("UI缩放设置")]

    [SerializeField] private Slider uiScaleSlider;

    /// <summary>
    /// Slider value 0 maps to minUIScale and 1 to maxUIScale; with the defaults a slider value of
    /// 0.25 gives 0.8 + 0.25 × 0.4 = 0.9.
    /// </summary>
    [SerializeField] private float minUIScale = 0.8f;

    [SerializeField] private float maxUIScale = 1.2f;

    

    [Header("网站链接")]

    [SerializeField] private string websiteURL = "https://plantsvszombies.fandom.com/";

    

    [Header("场景设置")]

    [SerializeField] private string levelSelectSceneName = "LevelSelectScene";

    

    [Header("按钮音效")]

    [SerializeField] private string buttonHoverSoundName = "bleep";

    

    [Header("云朵设置")]

    [SerializeField] private RawImage[] cloudImages;

    /// <summary>
    /// Read in parallel with cloudImages by index; a cloud without a matching entry moves at 0.01
    /// UV units per second.
    /// </summary>
    [SerializeField] private float[] cloudSpeeds;

    

    void Awake()

    {

    }

    

    void Start()

    {

        InitializeButtons();

        if (optionsPanel != null)

        {

            // 确保选项面板初始是禁用的，并且缩放为0

            optionsPanel.SetActive(false);

            optionsPanel.transform.localScale = Vector3.zero;

        }



        // 播放主菜单音乐 (0秒淡入)

        if (AudioManager.Instance != null)

        {

            AudioManager.Instance.PlayMusic("MainTheme", 0f);

        }

        

        LoadUIScaleSettings();

    }

    

    void Update()

    {

        AnimateClouds();

    }

    

    /// <summary>
    /// Each non-null cloud's uvRect.x grows by speed × deltaTime, so speed is in UV widths per
    /// second; at 0.05 the offset goes from 0 to 1 in 20 seconds whatever the frame rate.
    /// </summary>
    void AnimateClouds()

    {

        if (cloudImages == null || cloudImages.Length == 0)

            return;

            

        // 为每朵云移动位置

        for (int i = 0; i < cloudImages.Length; i++)

        {

            if (cloudImages[i] != null)

            {

                // 获取当前UV位置

                Rect uvRect = cloudImages[i].uvRect;

                

                // 获取速度（如果有足够的速度元素则使用对应的速度值）

                float speed = i < cloudSpeeds.Length ? cloudSpeeds[i] : 0.01f;

                

                // 更新X位置 - 循环移动

                uvRect.x += speed * Time.deltaTime;

                

                // 如果移动超出边界，重置到起始位置

                if (uvRect.x > 1.0f)

                {

                    // Any overshoot past 1.0 is dropped rather than carried over, so the offset
                    // restarts at exactly 0.
                    uvRect.x = 0f;

                }

                

                // 应用更新的UV矩形

                cloudImages[i].uvRect = uvRect;

            }

        }

    }

    

    /// <summary>
    /// Every button is optional; a null reference is skipped without a warning. AddListener
    /// accumulates, so running this a second time would make each click and hover fire twice.
    /// </summary>
    void InitializeButtons()

    {

        if (startGameButton != null)

        {

            startGameButton.onClick.AddListener(OnStartGameClicked);

            AddButtonHoverEffects(startGameButton);

        }

        

        if (websiteButton != null)

        {

            websiteButton.onClick.AddListener(OnWebsiteClicked);

            AddButtonHoverEffects(websiteButton);

        }

        

        if (optionsButton != null)

        {

            optionsButton.onClick.AddListener(OnOptionsClicked);

            AddButtonHoverEffects(optionsButton);

        }

        

        if (quitButton != null)

        {

            quitButton.onClick.AddListener(OnQuitClicked);

            AddButtonHoverEffects(quitButton);

        }



        if (closeOptionsPanelButton != null)

        {

            closeOptionsPanelButton.onClick.AddListener(HideOptionsPanel);

            AddButtonHoverEffects(closeOptionsPanelButton);

        }

        

        // 初始化UI缩放滑动条

        if (uiScaleSlider != null)

        {

            // The slider starts at the position of a scale of 1, 0.5 with the defaults 0.8 to 1.2.
            // The listener is added afterwards, so it is not applied here.
            uiScaleSlider.value = Mathf.InverseLerp(minUIScale, maxUIScale, 1f); // 默认缩放为1

            uiScaleSlider.onValueChanged.AddListener(OnUIScaleChanged);

        }

    }

    

    /// <summary>
    /// An existing EventTrigger is reused and a new PointerEnter entry is appended, so entries
    /// already on the button stay in place and a second call for the same button adds a second
    /// hover sound.
    /// </summary>
    void AddButtonHoverEffects(Button button)

    {

        UnityEngine.EventSystems.EventTrigger trigger = button.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();

        if (trigger == null)

        {

            trigger = button.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();

        }



        UnityEngine.EventSystems.EventTrigger.Entry pointerEnter = new UnityEngine.EventSystems.EventTrigger.Entry();

        pointerEnter.eventID = UnityEngine.EventSystems.EventTriggerType.PointerEnter;

        pointerEnter.callback.AddListener((data) => { OnButtonHover(); });

        trigger.triggers.Add(pointerEnter);

    }

    

    void OnButtonHover()

    {

        if (AudioManager.Instance != null)

        {

            AudioManager.Instance.PlaySFX(buttonHoverSoundName);

        }

    }

    

    /// <summary>
    /// LoadScene is synchronous, and the named scene has to be included in the build settings for
    /// it to load.
    /// </summary>
    void OnStartGameClicked()

    {

        Debug.Log("开始游戏按钮点击 - 跳转到选关菜单");

        AudioManager.Instance.PlaySFX("gravebutton");

        

        // 直接跳转到选择关卡菜单场景

        SceneManager.LoadScene(levelSelectSceneName);

    }

    

    void OnWebsiteClicked()

    {

        Debug.Log("网站按钮点击");

        AudioManager.Instance.PlaySFX("tap");

        OpenURL(websiteURL);

    }

    

    void OnOptionsClicked()

    {

        Debug.Log("选项按钮点击");

        AudioManager.Instance.PlaySFX("tap");

        ShowOptionsPanel();

    }

    

    void OnQuitClicked()

    {

        Debug.Log("退出按钮点击");

        AudioManager.Instance.PlaySFX("tap");

        QuitGame();

    }

    

    void OpenURL(string url)

    {

        Application.OpenURL(url);

    }

    

    void QuitGame()

    {

        Application.Quit();

    }



    /// <summary>
    /// The panel is activated before any tween starts so the animation runs on a visible object. It
    /// then gets both a DOScale to full size and the UIAnimationManager open animation, with the
    /// same duration and ease.
    /// </summary>
    void ShowOptionsPanel()

    {

        if (optionsPanel != null)

        {

            // 停止未完成的关闭动画，避免其回调隐藏刚打开的面板

            optionsPanel.transform.DOKill();

            optionsPanel.SetActive(true);

            optionsPanel.transform.DOScale(Vector3.one, panelAnimationDuration)

                .SetEase(panelAnimationEase);

                

            // 使用更现代化的卡片出现动画

            UIAnimationManager.Instance.PlayPanelOpenAnimation(optionsPanel, panelAnimationDuration, panelAnimationEase);

        }

    }



    /// <summary>
    /// Public and also wired to the close button. The DOScale back to zero and the
    /// UIAnimationManager close animation each deactivate the panel on completion. Ending at zero
    /// scale means the next ShowOptionsPanel grows it from nothing again.
    /// </summary>
    public void HideOptionsPanel()

    {

        if (optionsPanel != null)

        {

            optionsPanel.transform.DOScale(Vector3.zero, panelAnimationDuration)

                .SetEase(panelAnimationEase)

                .OnComplete(() => optionsPanel.SetActive(false));

                

            // 使用更现代化的卡片消失动画

            UIAnimationManager.Instance.PlayPanelCloseAnimation(optionsPanel, panelAnimationDuration, panelAnimationEase, 

                () => optionsPanel.SetActive(false));

        }

    }

    

    // UI缩放处理

    void OnUIScaleChanged(float value)

    {

        // 将0-1的值映射到设定的缩放范围

        float scale = Mathf.Lerp(minUIScale, maxUIScale, value);

        

        // 找到场景中的CanvasScaler组件

        CanvasScaler canvasScaler = FindObjectOfType<CanvasScaler>();

        // The value is saved only when a CanvasScaler exists. FindObjectOfType returns the first
        // active one it finds, so a scene with several canvases scales just one.
        if (canvasScaler != null)

        {

            canvasScaler.scaleFactor = scale;

            

            // 保存到PlayerPrefs

            PlayerPrefs.SetFloat("UIScale", scale);

            PlayerPrefs.Save();

        }

    }

    

    // 加载保存的UI缩放设置

    void LoadUIScaleSettings()

    {

        // Without a saved key, the slider keeps the 0.5 set in InitializeButtons and the
        // CanvasScaler is left as it is. Setting slider.value here fires OnUIScaleChanged when the
        // value changes. A saved 1.1 gives 0.75 and maps back to 1.1. A saved 1.5 clamps to 1, so
        // the canvas is set to 1.5 and then overwritten with 1.2, which is saved.
        if (PlayerPrefs.HasKey("UIScale"))

        {

            float scale = PlayerPrefs.GetFloat("UIScale", 1f);

            

            // 应用缩放

            CanvasScaler canvasScaler = FindObjectOfType<CanvasScaler>();

            if (canvasScaler != null)

            {

                canvasScaler.scaleFactor = scale;

            }

            

            // 更新滑动条位置

            if (uiScaleSlider != null)

            {

                // 将实际缩放值转换回0-1的滑动条值

                uiScaleSlider.value = Mathf.InverseLerp(minUIScale, maxUIScale, scale);

            }

        }

    }

    

    /// <summary>
    /// Killing tweens first stops a running close animation on the container from hiding it again
    /// after it has been reactivated.
    /// </summary>
    public void ShowMainButtons()

    {

        if (mainButtonsContainer != null)

        {

            // 停止未完成的关闭动画，避免其回调隐藏刚显示的按钮

            mainButtonsContainer.transform.DOKill();

            mainButtonsContainer.SetActive(true);

            

            // 使用现代化动画

            if (UIAnimationManager.Instance != null)

            {

                UIAnimationManager.Instance.PlayPanelOpenAnimation(mainButtonsContainer, panelAnimationDuration, panelAnimationEase);

            }

        }

    }

    

    /// <summary>
    /// When no UIAnimationManager instance exists, the container is hidden at once with no
    /// animation.
    /// </summary>
    public void HideMainButtons()

    {

        if (mainButtonsContainer != null)

        {

            // 使用现代化动画

            if (UIAnimationManager.Instance != null)

            {

                UIAnimationManager.Instance.PlayPanelCloseAnimation(mainButtonsContainer, panelAnimationDuration, panelAnimationEase, 

                    () => mainButtonsContainer.SetActive(false));

            }

            else

            {

                mainButtonsContainer.SetActive(false);

            }

        }

    }

}
