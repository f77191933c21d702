/*
 * Manages the plant cards of a level in two phases: picking cards before play, then using the
 * picked cards to place plants during play. At startup the class builds a name-to-card dictionary
 * from cards set in the editor and from PlantManager's prefabs. It then filters that dictionary
 * into the list of cards the player may pick, using level progress and names saved in PlayerPrefs.
 * SetGameState switches the phase: Selection shows the picking UI and clears the card bar, while
 * Gameplay builds one card object per picked card. During play, Update counts down the cooldowns,
 * refreshes whether each card is affordable with sunlight, and places the selected plant on a left
 * click that is not over UI. Placing a plant, paying its sun cost and starting its cooldown happen
 * in that order; if the payment fails, the new plant is removed again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One live instance is kept in the static _instance field, and the scene and destroy hooks reset
/// it. plantCardDict holds every known card, availablePlantCards the pickable ones, and
/// selectedCards the ones picked for this level.
/// </summary>
public class CardManager : MonoBehaviour
{
    // 单例实例
    private static CardManager _instance;
    /// <summary>
    /// Returns the cached instance, else the first CardManager found in the scene, else a new one
    /// on a fresh GameObject, so callers never get null from this getter.
    /// </summary>
    public static CardManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // 尝试在场景中查找已有的实例
                CardManager existingInstance = FindObjectOfType<CardManager>();
                if (existingInstance != null)
                {
                    _instance = existingInstance;
                }
                else
                {
                    // 如果场景中没有实例，创建一个新的GameObject并添加组件
                    GameObject go = new GameObject("CardManager");
                    // AddComponent runs Awake before it returns; Awake sees _instance still null,
                    // so it claims the slot and initializes, and the assignment here stores the
                    // same object.
                    _instance = go.AddComponent<CardManager>();
                }
            }
            return _instance;
        }
    }

    // 植物卡片数据结构
    [System.Serializable]
    public class PlantCardData
    {
        /// <summary>
        /// Key of plantCardDict and of the cooldown and card-object dictionaries, so each name
        /// should appear once; later duplicates from the editor list are dropped at startup.
        /// </summary>
        public string plantName;         // 植物名称
        public int sunCost;              // 阳光消耗
        public float cooldownTime;       // 冷却时间（秒）
        public Sprite plantIcon;         // 植物图标
        public Sprite cardSprite;        // 卡片图片
        public Sprite cardBackground;    // 卡片背景图
        public string plantDescription;  // 植物描述
        public string displayName;       // 卡片上显示的名称 (如果为空则使用plantName)
    }

    // 编辑器里手动配置的可选植物卡片列表
    [Header("卡片配置")]
    [SerializeField]
    private List<PlantCardData> availablePlantCards = new List<PlantCardData>();

    // 从PlantManager中获取的卡片字典 (名称 -> 卡片数据)
    private Dictionary<string, PlantCardData> plantCardDict = new Dictionary<string, PlantCardData>();

    // 游戏中的当前选中的卡片
    [SerializeField]
    private int maxCardSlots = 7;            // 每关最多可选择的植物数量
    /// <summary>
    /// Holds the cards picked in the selection phase; CreateSelectedCardObjects turns them into bar
    /// cards in this order, with the list index passed to each card.
    /// </summary>
    private List<PlantCardData> selectedCards = new List<PlantCardData>();

    // 游戏界面中的卡片对象引用
    private Dictionary<string, GameObject> activeCardObjects = new Dictionary<string, GameObject>();

    // 卡片预制体引用
    [SerializeField]
    private GameObject cardPrefab;

    // 卡片容器
    [SerializeField]
    private Transform cardContainer;

    // 卡片相关声音名称
    [Header("卡片效果配置")]
    [SerializeField]
    private string cardSelectSound = "tap";    // 卡片被选中时的音效
    [SerializeField]
    private string cardUnavailableSound = "tap2"; // 阳光不足时的音效
    
    // 冷却时间跟踪
    private Dictionary<string, float> cardCooldowns = new Dictionary<string, float>();

    // 游戏状态
    public enum GameState
    {
        Selection, // 选卡阶段
        Gameplay   // 游戏进行阶段
    }

    // 测试模式开关
    [Header("测试模式")]
    [SerializeField]
    private bool testMode = false; // 是否启用测试模式（解锁所有植物）

    // 游戏界面引用
    [Header("游戏界面配置")]
    [SerializeField]
    private GameObject gameplayUI; // 游戏界面
    [SerializeField]
    private GameObject selectionUI; // 选卡界面
    [SerializeField]
    private PlantSelectionPanel selectionPanel; // 选卡面板

    // 管理器引用
    [Header("管理器引用")]
    [SerializeField]
    private SunlightManager sunlightManager;

    // 当前选中的植物
    private string currentlySelectedPlant = null;

    // 当前游戏状态
    private GameState currentGameState = GameState.Selection;

    // 事件
    public event Action<string> OnPlantCardSelected;
    public event Action<string> OnPlantCardDeselected;
    public event Action OnGameStarted;

    /// <summary>
    /// Only the first instance to reach Awake with _instance unset runs initialization and
    /// subscribes to sceneUnloaded. A different instance that already holds the slot destroys this
    /// one.
    /// </summary>
    private void Awake()
    {
        // 设置单例实例
        if (_instance == null)
        {
            _instance = this;
            // 初始化逻辑
            InitializeCardManager();
            
            // 在场景加载前注册清理事件
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }
        else if (_instance != this)
        {
            // 销毁多余的实例
            Debug.Log("销毁重复的CardManager实例");
            Destroy(gameObject);
            // Returning here skips the SunlightManager lookup below for the copy that is being
            // destroyed.
            return;
        }
        
        // 查找SunlightManager引用
        if (sunlightManager == null)
        {
            // If nothing is set in the inspector, an existing SunlightManager in the scene is used
            // first, and a new one is created only when none is found.
            sunlightManager = FindObjectOfType<SunlightManager>();
            
            // 如果仍然找不到，自动创建
            if (sunlightManager == null)
            {
                Debug.Log("未找到SunlightManager组件，尝试自动创建...");
                // 创建一个新的SunlightManager组件
                GameObject sunlightManagerObj = new GameObject("SunlightManager");
                sunlightManager = sunlightManagerObj.AddComponent<SunlightManager>();
                
                if (sunlightManager != null)
                {
                    Debug.Log("成功创建SunlightManager组件");
                }
                else
                {
                    Debug.LogWarning("未找到SunlightManager组件，卡片可能无法正确显示阳光消耗状态");
                }
            }
        }
    }

    // 在场景卸载前执行清理
    private void OnSceneUnloaded(Scene scene)
    {
        // Only the registered instance clears its cards and empties the static slot. The handler
        // is removed in every case, so it fires for at most one scene unload.
        if (_instance == this)
        {
            // 场景卸载前清理卡片容器
            ClearCardContainer();
            Debug.Log("CardManager: 场景卸载时清理");
            
            // 重要：重置静态引用，防止在下一个场景中使用已失效的引用
            _instance = null;
        }
        
        // 取消事件注册，避免内存泄漏
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    // 在实例真正被销毁时执行
    private void OnDestroy()
    {
        // Does the same cleanup as OnSceneUnloaded for the case where the object is destroyed
        // without a scene unload; removing an absent handler is harmless.
        if (_instance == this)
        {
            // 清理卡片容器
            ClearCardContainer();
            Debug.Log("CardManager实例被销毁 - 重置静态引用");
            
            // 确保静态引用被清空
            _instance = null;
            
            // 取消事件注册
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
        }
    }

    // 初始化卡片管理器
    private void InitializeCardManager()
    {
        // 构建植物卡片字典
        foreach (var card in availablePlantCards)
        {
            // Editor-configured cards are added first, so they take priority over cards later
            // generated from PlantManager for the same name; repeats keep the first entry and log
            // a warning.
            if (!plantCardDict.ContainsKey(card.plantName))
            {
                plantCardDict.Add(card.plantName, card);
            }
            else
            {
                Debug.LogWarning($"重复的植物卡片: {card.plantName}");
            }
        }
        
        // 从PlantManager加载所有可能的植物
        LoadPlantsFromPlantManager();
        
        // 加载已解锁的植物
        LoadUnlockedPlants();
        
        // 更新选卡面板
        if (selectionPanel != null)
        {
            // 使用available而不是plantCardDict，因为它已经根据解锁进度过滤过了
            selectionPanel.Initialize(availablePlantCards, maxCardSlots, 
                StartGame, AddSelectedCard, RemoveSelectedCard);
        }
        
        // 确保选卡界面正确显示，游戏界面隐藏
        if (selectionUI != null) selectionUI.SetActive(true);
        if (gameplayUI != null) gameplayUI.SetActive(false);
        
        // 确保游戏卡片容器为空
        ClearCardContainer();
        
        // 强制设置为选卡状态
        SetGameState(GameState.Selection);
    }
    
    // 从PlantManager加载所有可能的植物
    private void LoadPlantsFromPlantManager()
    {
        // Without a PlantManager, only the editor-configured cards exist.
        if (PlantManager.Instance == null)
        {
            return;
        }
        
        // 获取游戏中所有可能的植物名称
        foreach (var pair in PlantManager.Instance.plantPrefabPairs)
        {
            // Prefabs that are missing or lack a BasePlant component are skipped, so no card is
            // made for them.
            if (pair.plantPrefab == null) continue;
            
            var basePlant = pair.plantPrefab.GetComponent<BasePlant>();
            if (basePlant == null) continue;
            
            // 检查植物类型并获取相应的属性
            if (!plantCardDict.ContainsKey(pair.plantName))
            {
                // 获取冷却时间
                float cooldown = 5f; // 默认冷却时间
                
                // 尝试根据不同类型植物获取冷却时间
                ShooterPlant shooterPlant = pair.plantPrefab.GetComponent<ShooterPlant>();
                // Only shooter prefabs supply a cooldown, read through the reflection extension
                // below; other plants keep the 5-second default, and every generated card costs
                // 100 sun.
                if (shooterPlant != null)
                {
                    // 使用反射获取受保护的字段
                    cooldown = shooterPlant.GetAttackCooldown();
                }
                
                // 创建一个新的卡片数据
                PlantCardData cardData = new PlantCardData
                {
                    plantName = pair.plantName,
                    sunCost = 100, // 默认值，可以根据需要调整
                    cooldownTime = cooldown,
                    plantDescription = basePlant.description
                };
                
                // 添加到字典
                plantCardDict.Add(pair.plantName, cardData);
                Debug.Log($"从PlantManager加载植物卡片: {pair.plantName}");
                
                // 获取植物图标 (如果存在)
                var spriteRenderer = pair.plantPrefab.GetComponentInChildren<SpriteRenderer>();
                // The icon is the sprite of the first SpriteRenderer found on the prefab or its
                // children. cardData is already in the dictionary, and because PlantCardData is a
                // class, this later assignment is seen through the dictionary as well.
                if (spriteRenderer != null)
                {
                    cardData.plantIcon = spriteRenderer.sprite;
                }
            }
        }
    }
    
    // 加载已解锁的植物
    private void LoadUnlockedPlants()
    {
        // 创建新的列表，包含所有植物
        List<PlantCardData> implementedPlants = new List<PlantCardData>();
        
        // 从完整的植物卡片字典中添加植物
        foreach (var card in plantCardDict.Values)
        {
            // Collects every known card, from the editor and from PlantManager, before
            // availablePlantCards is cleared and refilled below.
            implementedPlants.Add(card);
        }
        
        // 清空当前列表
        availablePlantCards.Clear();
        
        // 检查测试模式
        if (testMode)
        {
            Debug.Log("测试模式开启：解锁所有植物");
            // Test mode makes every known card pickable and skips the progress, save and fallback
            // rules below.
            availablePlantCards.AddRange(implementedPlants);
            return;
        }
        
        // 只允许默认植物可用 - 其他所有植物需要玩家通过游戏进度解锁
        int unlockedCount = 0;
        
        // 获取玩家已解锁的关卡数量
        if (LevelManager.Instance != null)
        {
            // The unlocked count is the highest unlocked level plus one; for example, a highest
            // unlocked level of 2 unlocks the cards at positions 0, 1 and 2 in the order
            // plantCardDict yields them. Without a LevelManager the count stays 0, so only default
            // plants and saved unlocks apply.
            unlockedCount = LevelManager.Instance.GetHighestUnlockedLevel() + 1;
        }
        
        Debug.Log($"已解锁关卡数量: {unlockedCount}");
        
        // 遍历实现的植物列表
        for (int i = 0; i < implementedPlants.Count; i++)
        {
            // 默认解锁的植物或者已解锁的植物
            if (IsDefaultUnlocked(implementedPlants[i].plantName) || i < unlockedCount)
            {
                // The Contains check stops a card from being added twice when it is both a default
                // plant and within the unlocked count.
                if (!availablePlantCards.Contains(implementedPlants[i]))
                {
                    availablePlantCards.Add(implementedPlants[i]);
                    Debug.Log($"根据关卡进度解锁植物: {implementedPlants[i].plantName}");
                }
            }
        }
        
        // 读取已保存的解锁植物，跳过未知名称
        foreach (string savedPlant in PlayerPrefs.GetString("UnlockedPlants", "").Split(','))
        {
            PlantCardData savedCard;
            // Names that are not in plantCardDict, or that are already available, are ignored, so
            // saved data cannot add unknown cards or duplicates.
            if (plantCardDict.TryGetValue(savedPlant, out savedCard) && !availablePlantCards.Contains(savedCard))
            {
                availablePlantCards.Add(savedCard);
                Debug.Log($"读取已保存的解锁植物: {savedPlant}");
            }
        }
        
        // 确保至少有一个植物可用
        if (availablePlantCards.Count == 0 && implementedPlants.Count > 0)
        {
            // Fallback when no rule unlocked anything: the first collected card becomes pickable,
            // so the selection panel is never empty while any card exists.
            availablePlantCards.Add(implementedPlants[0]);
            Debug.LogWarning("未找到已解锁植物，添加第一个植物作为默认植物");
        }
        
        Debug.Log($"已加载 {availablePlantCards.Count} 个可用植物");
    }
    
    // 检查是否是默认解锁的植物（不需要等级解锁）
    private bool IsDefaultUnlocked(string plantName)
    {
        // 列出不需要通过等级解锁的植物
        string[] defaultUnlockedPlants = { 
            "HealingSunflower"   // 只保留治疗向日葵作为默认植物
        };
        
        // A plain name comparison against a fixed list; these plants are unlocked regardless of
        // level progress.
        foreach (string defaultPlant in defaultUnlockedPlants)
        {
            if (plantName == defaultPlant)
                return true;
        }
        
        return false;
    }

    /// <summary>
    /// Both branches enter the Selection phase. The restart flag only decides whether it is reset
    /// to 0 and saved, so it is handled once per set.
    /// </summary>
    private void Start()
    {
        // 检查是否由于重新开始游戏而需要显示选卡面板
        if (PlayerPrefs.GetInt("NeedShowCardSelection", 0) == 1)
        {
            Debug.Log("检测到重新开始游戏标志，显示选卡面板");
            // 重置标志
            PlayerPrefs.SetInt("NeedShowCardSelection", 0);
            PlayerPrefs.Save();
            
            // 强制显示选卡界面
            SetGameState(GameState.Selection);
        }
        else
        {
            // 初始时显示选卡阶段
            SetGameState(GameState.Selection);
        }
        
        // 确保SunlightManager引用存在
        if (sunlightManager == null)
        {
            sunlightManager = FindObjectOfType<SunlightManager>();
            if (sunlightManager == null)
            {
                Debug.Log("Start方法中尝试创建SunlightManager...");
                // 创建一个新的SunlightManager组件
                GameObject sunlightManagerObj = new GameObject("SunlightManager");
                sunlightManager = sunlightManagerObj.AddComponent<SunlightManager>();
                
                if (sunlightManager != null)
                {
                    Debug.Log("Start方法中成功创建SunlightManager组件");
                }
                else
                {
                    Debug.LogWarning("Start方法中仍未能创建SunlightManager组件，卡片可能无法正确显示阳光消耗状态");
                }
            }
            else
            {
                Debug.Log("在Start方法中成功找到SunlightManager组件");
            }
        }
    }

    /// <summary>
    /// Cooldowns, affordability updates and click placement run only in the Gameplay phase. The
    /// IsPointerOverGameObject check keeps a click on a card or other UI from also placing a plant.
    /// </summary>
    private void Update()
    {
        // 只在游戏进行阶段处理卡片冷却时间
        if (currentGameState == GameState.Gameplay)
        {
            // 更新卡片冷却时间
            UpdateCardCooldowns();
            
            // 更新所有卡片的阳光可用状态
            UpdateAllCardsSunlightAvailability();
            
            // 处理植物预览模式下的鼠标点击
            if (currentlySelectedPlant != null && Input.GetMouseButtonDown(0) && 
                !EventSystem.current.IsPointerOverGameObject())
            {
                // currentlySelectedPlant is non-null only between SelectPlant and a deselect, so a
                // click with no card chosen does nothing.
                TryPlacePlantAtMouse();
            }
        }
    }
    
    // 更新所有卡片的阳光可用状态
    private void UpdateAllCardsSunlightAvailability()
    {
        // 确保SunlightManager存在
        if (sunlightManager == null)
        {
            // 尝试查找SunlightManager
            sunlightManager = FindObjectOfType<SunlightManager>();
            
            // 如果仍然找不到，尝试创建一个
            if (sunlightManager == null)
            {
                Debug.Log("UpdateAllCardsSunlightAvailability: 尝试创建SunlightManager...");
                GameObject sunlightManagerObj = new GameObject("SunlightManager");
                sunlightManager = sunlightManagerObj.AddComponent<SunlightManager>();
                
                if (sunlightManager != null)
                {
                    Debug.Log("UpdateAllCardsSunlightAvailability: 成功创建SunlightManager组件");
                }
            }
        }
        
        // 如果SunlightManager仍然不存在，退出更新
        if (sunlightManager == null)
        {
            return;
        }
        
        // 获取当前阳光值用于调试
        int currentSunlight = sunlightManager.CurrentSunlight;
        
        // 遍历所有活跃的卡片
        foreach (var kvp in activeCardObjects)
        {
            // 获取卡片按钮
            CardButton cardButton = kvp.Value.GetComponent<CardButton>();
            
            // 如果卡片按钮存在，调用其UpdateSunlightAvailability方法
            if (cardButton != null)
            {
                // Each bar card decides its own affordable state; this method only makes sure a
                // SunlightManager exists and then asks every active card to refresh, once per
                // frame.
                cardButton.UpdateSunlightAvailability();
            }
        }
    }
    
    // 更新卡片冷却时间
    private void UpdateCardCooldowns()
    {
        // Changes are gathered in these lists and applied after the loop, because assigning to
        // cardCooldowns while enumerating it would make the enumerator throw.
        List<string> finishedCooldowns = new List<string>();
        List<KeyValuePair<string, float>> updatedCooldowns = new List<KeyValuePair<string, float>>();

        // 更新所有卡片的冷却时间
        foreach (var kvp in cardCooldowns)
        {
            string plantName = kvp.Key;
            float remainingTime = kvp.Value;

            // Entries at 0 or below are idle and skipped, so a finished cooldown is handled only
            // once.
            if (remainingTime > 0)
            {
                // Example: 0.3 seconds left and a 0.5-second frame leaves -0.2, which is stored,
                // shown on the card and marked finished; the negative value is what
                // GetPlantRemainingCooldown returns until the next cooldown starts.
                remainingTime -= Time.deltaTime;
                updatedCooldowns.Add(new KeyValuePair<string, float>(plantName, remainingTime));
                
                // 更新卡片UI
                if (activeCardObjects.TryGetValue(plantName, out var cardObj))
                {
                    UpdateCardCooldownUI(cardObj, plantName, remainingTime);
                }
                
                // 检查冷却是否完成
                if (remainingTime <= 0)
                {
                    finishedCooldowns.Add(plantName);
                }
            }
        }

        // 更新冷却时间字典
        foreach (var kvp in updatedCooldowns)
        {
            // Writing only to existing keys after the loop keeps the dictionary's key set
            // unchanged.
            cardCooldowns[kvp.Key] = kvp.Value;
        }

        // 处理已完成冷却的卡片
        foreach (var plantName in finishedCooldowns)
        {
            OnCardCooldownComplete(plantName);
        }
    }

    // 冷却完成回调
    private void OnCardCooldownComplete(string plantName)
    {
        // 更新卡片状态
        if (activeCardObjects.TryGetValue(plantName, out var cardObj))
        {
            var cardButton = cardObj.GetComponent<CardButton>();
            if (cardButton != null)
            {
                // Falls back to 1 second as the total when no card data is found for the name.
                float cooldownTime = 1f;
                var cardData = GetCardData(plantName);
                if (cardData != null)
                {
                    cooldownTime = cardData.cooldownTime;
                }
                // Passing 0 remaining shows the card as ready, since the last progress update may
                // have shown a negative remainder.
                cardButton.UpdateCooldown(0, cooldownTime);
            }
        }
    }

    // 更新卡片冷却时间UI
    private void UpdateCardCooldownUI(GameObject cardObj, string plantName, float remainingTime)
    {
        if (cardObj == null) return;
        
        // 获取卡片组件
        var cardButton = cardObj.GetComponent<CardButton>();
        if (cardButton != null)
        {
            // 获取该植物的总冷却时间
            float totalCooldown = 1f;
            // The total comes from plantCardDict, so the card can show progress as remaining over
            // total; for example, 3 of 5 seconds left is 60 percent.
            var cardData = GetCardData(plantName);
            if (cardData != null)
            {
                totalCooldown = cardData.cooldownTime;
            }
            
            // 更新冷却进度
            cardButton.UpdateCooldown(remainingTime, totalCooldown);
        }
    }

    // 设置游戏状态
    public void SetGameState(GameState newState)
    {
        // The new state is stored before the UI switch, so anything called below already sees the
        // new phase through GetCurrentGameState.
        currentGameState = newState;
        
        switch (newState)
        {
            case GameState.Selection:
                // 显示选卡界面，隐藏游戏界面
                if (selectionUI != null) selectionUI.SetActive(true);
                if (gameplayUI != null) gameplayUI.SetActive(false);
                
                // 显示选卡面板
                if (selectionPanel != null)
                {
                    selectionPanel.ShowPanel();
                }
                
                // 如果游戏卡片已经创建，清除它们
                ClearCardContainer();
                // Entering Selection always clears the bar cards and their cooldowns, so a later
                // Gameplay phase starts from the new selection.
                break;
                
            case GameState.Gameplay:
                // 隐藏选卡界面，显示游戏界面
                if (selectionUI != null) selectionUI.SetActive(false);
                if (gameplayUI != null) gameplayUI.SetActive(true);
                
                // 隐藏选卡面板
                if (selectionPanel != null)
                {
                    selectionPanel.HidePanel();
                }
                
                // 创建选中的植物卡片
                CreateSelectedCardObjects();
                
                // 触发游戏开始事件
                OnGameStarted?.Invoke();
                // OnGameStarted fires after the bar cards exist, so its listeners can already find
                // them.
                break;
        }
    }

    // 清除卡片容器中的所有卡片
    private void ClearCardContainer()
    {
        // With no container set, nothing is destroyed and the two dictionaries are also left
        // unchanged.
        if (cardContainer == null) return;
        
        // 销毁卡片容器中所有的子对象
        foreach (Transform child in cardContainer)
        {
            // Unity's Destroy takes effect at the end of the frame, so the children stay in the
            // hierarchy until then; the dictionaries, however, are emptied at once.
            Destroy(child.gameObject);
        }
        
        // 清空卡片字典
        activeCardObjects.Clear();
        cardCooldowns.Clear();
    }

    // 创建卡片对象
    public void CreateSelectedCardObjects()
    {
        if (cardContainer == null)
        {
            Debug.LogError("卡片容器未设置!");
            return;
        }
        
        // 始终先清除现有卡片，而不是只在数量不匹配时清除
        // 这确保每次进入游戏界面时都会创建新的卡片
        foreach (Transform child in cardContainer)
        {
            // Same clearing as ClearCardContainer, done here after the container null check so an
            // error is logged instead.
            Destroy(child.gameObject);
        }
        
        // 清空卡片字典
        activeCardObjects.Clear();
        // Every card starts ready; a fresh Gameplay phase never keeps cooldowns from before.
        cardCooldowns.Clear(); // 重置冷却时间
        
        // 创建新的卡片
        for (int i = 0; i < selectedCards.Count; i++)
        {
            // Plant names in selectedCards must be unique, because Dictionary.Add below throws on
            // a repeated key; AddSelectedCard keeps them unique.
            PlantCardData cardData = selectedCards[i];
            GameObject cardObj = CreateCardObject(cardData, i);
            
            // A null result means the prefab is missing; that card is skipped and the loop
            // continues, so the final log counts selected cards, not created ones.
            if (cardObj != null)
            {
                // 设置卡片父对象为卡片容器
                cardObj.transform.SetParent(cardContainer, false);
                
                // 保存卡片引用
                activeCardObjects.Add(cardData.plantName, cardObj);
                
                // 初始化冷却时间
                cardCooldowns[cardData.plantName] = 0;
            }
        }
        
        Debug.Log($"创建了 {selectedCards.Count} 张植物卡片用于游戏");
    }

    // 创建卡片对象
    private GameObject CreateCardObject(PlantCardData cardData, int index = -1)
    {
        // Callers must handle null, which is returned when no card prefab is set.
        if (cardPrefab == null)
        {
            Debug.LogError("卡片预制体未设置!");
            return null;
        }
        
        // 实例化卡片预制体
        GameObject cardObj = Instantiate(cardPrefab);
        
        // 获取卡片组件
        CardButton cardButton = cardObj.GetComponent<CardButton>();
        // The prefab does not need its own CardButton, because one is added when it is missing so
        // Initialize always has a target.
        if (cardButton == null)
        {
            cardButton = cardObj.AddComponent<CardButton>();
        }
        
        // 初始化卡片
        cardButton.Initialize(cardData, index);
        
        // 初始化冷却时间
        cardCooldowns[cardData.plantName] = 0;
        
        // The card is returned without a parent; CreateSelectedCardObjects attaches it with
        // worldPositionStays false, so it takes the container's local layout.
        return cardObj;
    }

    // 游戏开始
    public void StartGame()
    {
        // Gameplay cannot start with an empty bar; the call then leaves the phase unchanged.
        if (selectedCards.Count == 0)
        {
            Debug.LogWarning("请至少选择一张植物卡片!");
            return;
        }
        
        // 切换到游戏状态
        SetGameState(GameState.Gameplay);
    }

    // 取消当前选中的植物卡片
    public void DeselectCurrentPlant()
    {
        if (currentlySelectedPlant != null)
        {
            string previousPlant = currentlySelectedPlant;
            // The field is cleared before the event fires, so handlers that query
            // GetCurrentlySelectedPlant already see no selection.
            currentlySelectedPlant = null;
            
            // 触发植物卡片取消选择事件
            OnPlantCardDeselected?.Invoke(previousPlant);
            
            // 清除植物管理器的预览状态
            if (PlantManager.Instance != null)
            {
                // 清除预览
                PlantManager.Instance.DestroyPlantPreview();
                
                // 确保植物名称被清除
                PlantManager.Instance.ClearCurrentPreviewPlantName();
            }
        }
    }

    // 尝试在鼠标位置放置当前选中的植物
    private void TryPlacePlantAtMouse()
    {
        // Placement needs a PlantManager whose current preview is valid; the preview is the one
        // set up in SelectPlant.
        if (PlantManager.Instance == null || !PlantManager.Instance.IsPreviewValid)
        {
            // 预览无效，无法放置
            Debug.Log("植物预览无效，无法放置植物");
            return;
        }
        
        // 获取植物数据
        PlantCardData cardData = GetCardData(currentlySelectedPlant);
        if (cardData == null)
        {
            Debug.Log($"找不到植物卡片数据: {currentlySelectedPlant}");
            return;
        }
        
        // 创建实际植物
        BasePlant plant = PlantManager.Instance.PlaceCurrentPlantAtMouse();
        
        // The plant is created before the sun is paid. If TrySpendSunlight fails or no
        // SunlightManager exists, the plant is removed again, no cooldown starts and the card
        // stays selected.
        if (plant != null)
        {
            // 消耗阳光
            if (sunlightManager != null && sunlightManager.TrySpendSunlight(cardData.sunCost))
            {
                Debug.Log($"成功放置植物: {currentlySelectedPlant}");
                
                // 开始冷却计时
                StartCardCooldown(currentlySelectedPlant);
                
                // 取消选中
                DeselectCurrentPlant();
            }
            else
            {
                Debug.Log("阳光不足，无法放置植物");
                // Removing the plant undoes the placement, so an unaffordable click leaves no
                // plant and no sunlight change.
                PlantManager.Instance.RemovePlant(plant);
            }
        }
        else
        {
            Debug.Log("无法放置植物，创建失败");
        }
    }

    // 尝试种植植物
    public bool PlantSelected(Vector2Int gridPosition)
    {
        // Grid-based version of TryPlacePlantAtMouse for outside callers; it returns true only
        // when the plant was created and paid for.
        if (currentlySelectedPlant == null)
        {
            return false;
        }
        
        // 检查预览有效性 - 使用PlantManager跟踪的预览状态
        if (PlantManager.Instance != null && !PlantManager.Instance.IsPreviewValid)
        {
            Debug.Log("植物预览无效，无法放置植物");
            return false;
        }
        
        // 获取植物数据
        PlantCardData cardData = GetCardData(currentlySelectedPlant);
        if (cardData == null)
        {
            Debug.Log($"找不到植物卡片数据: {currentlySelectedPlant}");
            return false;
        }
        
        // 调用PlantManager创建植物 - 传入植物名称和网格位置
        if (PlantManager.Instance == null)
        {
            return false;
        }
        
        // Creation uses the selected name and the given grid cell instead of the mouse position;
        // the rest follows the same pay-or-undo order as mouse placement.
        BasePlant plant = PlantManager.Instance.CreatePlant(currentlySelectedPlant, gridPosition);
        
        if (plant != null)
        {
            // 消耗阳光
            if (sunlightManager != null && sunlightManager.TrySpendSunlight(cardData.sunCost))
            {
                Debug.Log($"成功放置植物: {currentlySelectedPlant}");
                
                // 开始冷却计时
                StartCardCooldown(currentlySelectedPlant);
                
                // 取消选中
                DeselectCurrentPlant();
                
                return true;
            }
            else
            {
                Debug.Log("阳光不足，无法放置植物");
                // Same undo as mouse placement, so false always means no plant remains and no
                // sunlight was spent here.
                PlantManager.Instance.RemovePlant(plant);
                return false;
            }
        }
        else
        {
            Debug.Log("无法放置植物，创建失败");
            return false;
        }
    }
    
    // 开始卡片冷却
    private void StartCardCooldown(string plantName)
    {
        // 获取植物数据
        PlantCardData cardData = GetCardData(plantName);
        // Unknown names start no cooldown; otherwise the full cooldownTime is stored, and Update
        // counts it down to 0.
        if (cardData == null) return;
        
        // 获取冷却时间
        float cooldownTime = cardData.cooldownTime;
        
        // 开始冷却计时
        cardCooldowns[plantName] = cooldownTime;
        
        // 更新卡片UI
        if (activeCardObjects.TryGetValue(plantName, out var cardObj))
        {
            // The card shows full progress at once instead of waiting for the next Update.
            UpdateCardCooldownUI(cardObj, plantName, cooldownTime);
        }
    }

    // 给定植物名称，返回对应的卡片数据
    public PlantCardData GetCardData(string plantName)
    {
        // Looks in plantCardDict rather than availablePlantCards, so locked plants still return
        // data; UnlockPlant relies on this.
        if (plantCardDict.TryGetValue(plantName, out PlantCardData cardData))
        {
            return cardData;
        }
        
        // 如果找不到卡片数据，返回null
        return null;
    }

    // 兼容旧代码的方法
    public PlantCardData GetPlantCardData(string plantName)
    {
        return GetCardData(plantName);
    }

    // 解锁植物的方法，可在游戏逻辑中调用
    public void UnlockPlant(string plantName)
    {
        // Only names known to plantCardDict can be unlocked; for others a warning is logged and
        // nothing is played or saved.
        PlantCardData card = GetCardData(plantName);
        if (card == null)
        {
            Debug.LogWarning($"无法解锁植物：找不到植物 {plantName}");
            return;
        }
        
        Debug.Log($"解锁植物：{plantName}");
        
        // 播放解锁音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("unlock");
        }
        
        // 将植物添加到可用列表
        if (!availablePlantCards.Contains(card))
        {
            // Saving happens only when the card was newly added. Because the whole available list
            // is saved, level-unlocked and default plants are written to PlayerPrefs as well.
            availablePlantCards.Add(card);
            
            // 保存解锁数据
            SaveUnlockedPlants();
        }
    }
    
    // 保存已解锁的植物
    private void SaveUnlockedPlants()
    {
        // 使用PlayerPrefs保存已解锁的植物
        string savedPlants = "";
        // Builds a comma-separated list; for example, cards A and B give "A,B," and then "A,B"
        // after the trim. LoadUnlockedPlants splits on the same comma.
        foreach (var card in availablePlantCards)
        {
            savedPlants += card.plantName + ",";
        }
        
        // 移除末尾的逗号
        if (savedPlants.Length > 0)
        {
            // TrimEnd removes every trailing comma, not just the last one.
            savedPlants = savedPlants.TrimEnd(',');
        }
        
        // 保存到PlayerPrefs
        PlayerPrefs.SetString("UnlockedPlants", savedPlants);
        PlayerPrefs.Save();
    }
    
    // 获取当前选中的植物
    public string GetCurrentlySelectedPlant()
    {
        return currentlySelectedPlant;
    }
    
    // 设置选中的卡片（由PlantSelectionPanel调用）
    public void SetSelectedCards(List<PlantCardData> cards)
    {
        // The caller's list object itself is stored unless it is too long, so later changes the
        // caller makes to that list also change the selection.
        selectedCards = cards;
        
        // 确保不超过最大卡片数量
        if (selectedCards.Count > maxCardSlots)
        {
            // Keeps only the first maxCardSlots cards in a new list; for example, 9 cards with 7
            // slots keeps indices 0 to 6.
            selectedCards = selectedCards.GetRange(0, maxCardSlots);
        }
        
        // 通知选卡面板更新
        if (selectionPanel != null)
        {
            selectionPanel.UpdateSelectedCards(selectedCards);
        }
    }
    
    // 添加卡片到选中列表
    public bool AddSelectedCard(string plantName)
    {
        // 检查是否已达到最大数量
        if (selectedCards.Count >= maxCardSlots)
        {
            // Returns false when the bar is full, when the name is unknown, or when the card is
            // already chosen; the selection panel gets this method as its add callback.
            return false;
        }
        
        // 获取卡片数据
        PlantCardData cardData = GetCardData(plantName);
        // Selection is checked by card reference, so each card can appear once in selectedCards.
        if (cardData != null && !selectedCards.Contains(cardData))
        {
            selectedCards.Add(cardData);
            return true;
        }
        
        return false;
    }
    
    // 从选中列表移除卡片
    public bool RemoveSelectedCard(string plantName)
    {
        PlantCardData cardData = GetCardData(plantName);
        if (cardData != null)
        {
            // Returns false when the name is unknown or the card was not selected.
            return selectedCards.Remove(cardData);
        }
        
        return false;
    }
    
    // 获取所有可用卡片（供PlantSelectionPanel获取数据）
    public List<PlantCardData> GetAllAvailablePlantCards()
    {
        // Returns a new list so callers cannot add or remove available cards; the card objects
        // inside are shared, not copied.
        return new List<PlantCardData>(availablePlantCards);
    }
    
    // 获取当前选中的卡片（供外部系统获取）
    public List<PlantCardData> GetSelectedCards()
    {
        return new List<PlantCardData>(selectedCards);
    }
    
    // 返回选卡界面（失败后调用）
    public void ReturnToCardSelection()
    {
        SetGameState(GameState.Selection);
    }

    // 获取卡片选择音效名称
    public string GetCardSelectSound()
    {
        return cardSelectSound;
    }

    // 获取卡片不可用音效名称
    public string GetCardUnavailableSound()
    {
        return cardUnavailableSound;
    }

    // 检查植物是否在冷却中（供CardButton调用）
    public bool IsPlantInCooldown(string plantName)
    {
        // Unknown names and remaining values of 0 or less count as ready.
        return cardCooldowns.TryGetValue(plantName, out float remainingTime) && remainingTime > 0;
    }

    // 获取植物的剩余冷却时间
    public float GetPlantRemainingCooldown(string plantName)
    {
        // Returns 0 for names without an entry; after a cooldown ends, the stored value can be
        // slightly negative.
        if (cardCooldowns.TryGetValue(plantName, out float remainingTime))
        {
            return remainingTime;
        }
        return 0f;
    }

    // 选择植物（供CardButton调用）
    public void SelectPlant(string plantName)
    {
        // 如果已经选中同一个植物，则取消选择
        if (currentlySelectedPlant == plantName)
        {
            // Choosing the card that is already selected toggles it off, clearing the preview,
            // instead of selecting it again.
            DeselectCurrentPlant();
            return;
        }
        
        // 检查植物卡片数据是否存在
        PlantCardData cardData = GetCardData(plantName);
        if (cardData == null)
        {
            Debug.LogError($"找不到植物卡片数据: {plantName}");
            return;
        }
        
        // 播放卡片选择音效
        if (AudioManager.Instance != null)
        {
            // The sound plays only for a real selection, after the card data check, and not for a
            // toggle-off.
            AudioManager.Instance.PlaySFX(cardSelectSound);
        }
        
        // 设置当前选中的植物
        currentlySelectedPlant = plantName;
        Debug.Log($"已选择植物: {plantName}");
        
        // 触发植物卡片选择事件
        OnPlantCardSelected?.Invoke(plantName);
        
        // 创建植物预览
        if (PlantManager.Instance != null)
        {
            // The PlantManager preview is created after the field is set and the event fires;
            // placement later requires this preview to be valid.
            PlantManager.Instance.CreatePlantPreview(plantName);
            Debug.Log($"预览状态: 植物={PlantManager.Instance.CurrentPreviewPlantName}, 有效={PlantManager.Instance.IsPreviewValid}");
        }
    }

    // 获取当前游戏状态（供PlantSelectionPanel查询）
    public GameState GetCurrentGameState()
    {
        return currentGameState;
    }
    
    // 获取最大卡片栏位数（供PlantSelectionPanel查询）
    public int GetMaxCardSlots()
    {
        return maxCardSlots;
    }
}

// 获取植物攻击冷却时间的扩展方法
public static class ShooterPlantExtensions
{
    /// <summary>
    /// Reads the non-public instance field attackCooldown declared on ShooterPlant, so the card
    /// cooldown matches the plant's attack cooldown.
    /// </summary>
    public static float GetAttackCooldown(this ShooterPlant shooterPlant)
    {
        // Instance and NonPublic search only fields declared on ShooterPlant itself; a private
        // field of a base class would not be found.
        var field = typeof(ShooterPlant).GetField("attackCooldown", 
            System.Reflection.BindingFlags.NonPublic | 
            System.Reflection.BindingFlags.Instance);
        
        if (field != null)
        {
            // The unboxing cast needs the field to be declared as float.
            return (float)field.GetValue(shooterPlant);
        }
        
        // Used when no such field exists, matching the card's own 5-second default.
        return 5f; // 默认值
    }
}
