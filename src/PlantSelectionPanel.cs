/*
 * Runs the card picker shown before a level. Initialize stores the plant list, the slot limit and
 * three callbacks. ShowPanel pauses sun generation, moves the camera and opens the panel. Clicks
 * then toggle plants in or out of an ordered selection until the start button hides the panel and
 * fires the start callback. Each add or remove first asks its callback and changes local state
 * only on true. A shared counter of running animations gates all input: each animated step adds
 * one, a delayed DOTween callback takes one away, and buttons come back only when it reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class PlantSelectionPanel : MonoBehaviour
{
    [Header("面板配置")]
    [SerializeField] private GameObject plantSelectorPanel;        // 植物选择面板
    [SerializeField] private Transform plantSelectorContainer;     // 植物选择容器
    [SerializeField] private GameObject plantSelectorItemPrefab;   // 植物选择项预制体
    [SerializeField] private Button startGameButton;              // 开始游戏按钮
    [SerializeField] private Transform selectedCardsContainer;     // 已选卡片容器
    [SerializeField] private GameObject selectedCardPrefab;       // 已选卡片预制体
    [SerializeField] private Camera mainCamera;      // 主摄像机引用，用于视角切换
    [SerializeField] private SunlightManager sunlightManager; // 阳光管理器引用

    [Header("动画设置")]
    [SerializeField] private float panelAnimationDuration = 0.5f; // 面板动画持续时间
    [SerializeField] private float cardAnimationDuration = 0.4f;  // 卡牌动画持续时间
    [SerializeField] private float cardAnimationDelay = 0.05f;    // 每张卡牌动画之间的延迟
    /// <summary>
    /// World position for the one-second camera move in ShowPanel; HidePanel's return call passes
    /// no position.
    /// </summary>
    [SerializeField] private Vector3 cameraSelectionPosition = new Vector3(8, 0, -10); // 选卡界面摄像机位置

    // 状态管理
    private List<CardManager.PlantCardData> availablePlants = new List<CardManager.PlantCardData>();
    /// <summary>
    /// Order here is slot order: a card's index in this list is the index given to its CardButton
    /// and its sibling position under selectedCardsContainer.
    /// </summary>
    private List<CardManager.PlantCardData> selectedPlants = new List<CardManager.PlantCardData>();
    /// <summary>
    /// Fallback only, since Initialize overwrites it; OnPlantSelectorItemClicked adds only while
    /// the count is below it, so with 7 the eighth pick shakes the row instead.
    /// </summary>
    private int maxCardSlots = 7;

    // 游戏开始回调
    private Action startGameCallback;

    // 卡片操作回调
    private Func<string, bool> addCardCallback;
    /// <summary>
    /// Both card callbacks act as gates: the panel edits its own lists only when the callback
    /// returns true, and while a callback is null the matching add or remove does nothing.
    /// </summary>
    private Func<string, bool> removeCardCallback;

    // 已选择卡片对象列表
    private Dictionary<string, GameObject> selectedCardObjects = new Dictionary<string, GameObject>();
    
    // 卡牌动画状态跟踪
    private bool isCardAnimationPlaying = false; // 是否有卡牌动画正在播放
    /// <summary>
    /// Overlapping animations, such as the panel opening plus the card cascade, each hold one
    /// count, so input stays locked until the last of them ends.
    /// </summary>
    private int pendingAnimations = 0;           // 待完成的卡牌动画数量

    /// <summary>
    /// Falls back to a scene search when nothing was assigned; ShowPanel searches again if this
    /// still finds none.
    /// </summary>
    private void Awake()
    {
        // 确保SunlightManager引用
        if (sunlightManager == null)
        {
            sunlightManager = FindObjectOfType<SunlightManager>();
        }
    }
    
    /// <summary>
    /// 设置卡牌动画状态
    /// </summary>
    /// <param name="isPlaying">是否有卡牌动画正在播放</param>
    private void SetCardAnimationState(bool isPlaying)
    {
        // AddSelectedCard, RemoveSelectedCard, OnStartGameClicked and UpdateStartGameButtonState
        // read this flag to ignore requests during animations.
        isCardAnimationPlaying = isPlaying;
        
        // 禁用或启用面板交互
        SetPanelInteractable(!isPlaying);

        if (isPlaying)
        {
            Debug.Log("卡牌动画进行中，禁用选卡面板交互");
        }
        else
        {
            Debug.Log("卡牌动画完成，启用选卡面板交互");
        }
    }
    
    /// <summary>
    /// 开始一个卡牌动画
    /// </summary>
    private void StartCardAnimation()
    {
        // Each call needs exactly one matching EndCardAnimation, usually from a delayed DOTween
        // callback; an unmatched call leaves the panel locked.
        pendingAnimations++;
        SetCardAnimationState(true);
    }
    
    /// <summary>
    /// 结束一个卡牌动画
    /// </summary>
    private void EndCardAnimation()
    {
        pendingAnimations--;
        // Clamping stops a surplus End from leaving the count at -1. From -1, two Starts would
        // reach only 1, and a single End would then unlock the panel while one animation still
        // runs.
        if (pendingAnimations <= 0)
        {
            pendingAnimations = 0;
            SetCardAnimationState(false);
        }
    }
    
    /// <summary>
    /// 设置面板交互状态
    /// </summary>
    /// <param name="interactable">是否允许交互</param>
    private void SetPanelInteractable(bool interactable)
    {
        // 禁用或启用开始游戏按钮
        if (startGameButton != null)
        {
            // The start button also needs at least one selected plant, so unlocking with an empty
            // selection still leaves it disabled.
            startGameButton.interactable = interactable && selectedPlants.Count > 0;
        }
        
        // 禁用或启用植物选择列表的交互
        if (plantSelectorContainer != null)
        {
            // Only a Button on each direct child's root object is toggled, so each selector item
            // must carry its Button there.
            foreach (Transform child in plantSelectorContainer)
            {
                Button plantButton = child.GetComponent<Button>();
                if (plantButton != null)
                {
                    plantButton.interactable = interactable;
                }
            }
        }
        
        // 禁用或启用已选卡片的交互
        if (selectedCardsContainer != null)
        {
            foreach (Transform child in selectedCardsContainer)
            {
                Button cardButton = child.GetComponent<Button>();
                if (cardButton != null)
                {
                    cardButton.interactable = interactable;
                }
            }
        }
    }

    /// <summary>
    /// Must run before the panel is used. It copies the plant list, so later edits to the caller's
    /// list don't change the picker. It also stores the callbacks that adding, removing and
    /// starting depend on.
    /// </summary>
    public void Initialize(List<CardManager.PlantCardData> plants, int maxSlots, Action onStartGame,
                          Func<string, bool> onAddCard, Func<string, bool> onRemoveCard)
    {
        // 设置可用植物
        availablePlants = new List<CardManager.PlantCardData>(plants);
        maxCardSlots = maxSlots;
        startGameCallback = onStartGame;
        addCardCallback = onAddCard;
        removeCardCallback = onRemoveCard;

        // 设置开始游戏按钮
        if (startGameButton != null)
        {
            // Clearing first keeps repeated Initialize calls from stacking OnStartGameClicked
            // handlers; it also drops any listener set in the Inspector.
            startGameButton.onClick.RemoveAllListeners();
            startGameButton.onClick.AddListener(OnStartGameClicked);
        }

        // 刷新UI
        RefreshPlantSelectorUI();
        UpdateStartGameButtonState();
    }

    /// <summary>
    /// 显示选卡面板
    /// </summary>
    public void ShowPanel()
    {
        // With no panel object nothing here runs: no lock, no sun pause, no camera move. Otherwise
        // this lock and the cascade lock from RefreshSelectedCardsDisplay(true) bring the count to
        // two. Input returns only after both the panel timer and the card timer have fired.
        if (plantSelectorPanel != null)
        {
            // 设置卡牌动画状态为正在播放
            StartCardAnimation();
            
            // 启动选卡音乐协程
            StartCoroutine(EnsurePlaySelectionMusic());

            // 暂停阳光生成，确保不会在面板显示时生成新阳光
            if (sunlightManager != null)
            {
                // Generation stays paused until HidePanel resumes it when its close animation
                // ends.
                sunlightManager.PauseSunlightGeneration(true);
            }
            else
            {
                // 尝试重新获取SunlightManager引用
                sunlightManager = FindObjectOfType<SunlightManager>();
                if (sunlightManager != null)
                {
                    sunlightManager.PauseSunlightGeneration(true);
                }
                else
                {
                    Debug.LogWarning("未找到SunlightManager，无法暂停阳光生成");
                }
            }
            
            // 播放摄像机动画
            if (mainCamera != null && UIAnimationManager.Instance != null)
            {
                // Both branches issue the same one-second InOutQuad move. The second runs only
                // after retrying Camera.main, so a missing animation manager logs a warning and
                // the camera stays put.
                UIAnimationManager.Instance.PlayCameraSelectionAnimation(
                    mainCamera, 
                    cameraSelectionPosition, 
                    1.0f, 
                    Ease.InOutQuad
                );
            }
            else
            {
                // 尝试获取默认摄像机
                if (mainCamera == null)
                {
                    // Camera.main is cached into the field, so HidePanel's camera return uses it
                    // too.
                    mainCamera = Camera.main;
                }
                
                if (mainCamera != null && UIAnimationManager.Instance != null)
                {
                    UIAnimationManager.Instance.PlayCameraSelectionAnimation(
                        mainCamera, 
                        cameraSelectionPosition, 
                        1.0f, 
                        Ease.InOutQuad
                    );
                }
                else
                {
                    Debug.LogWarning("未设置主摄像机引用或找不到UIAnimationManager实例");
                }
            }

            // 刷新植物选择UI
            RefreshPlantSelectorUI();
            
            // 刷新已选卡片显示
            RefreshSelectedCardsDisplay(true);
            
            // 更新开始按钮状态
            UpdateStartGameButtonState();

            // 播放动画
            if (UIAnimationManager.Instance != null)
            {
                // No completion callback is passed here; the unlock is timed by a separate
                // interval of the same panelAnimationDuration, 0.5 seconds by default.
                UIAnimationManager.Instance.PlayCardSelectionPanelOpenAnimation(
                    plantSelectorPanel, 
                    panelAnimationDuration,
                    null
                );
                
                // 面板动画时长过后结束动画状态
                DOTween.Sequence().AppendInterval(panelAnimationDuration).AppendCallback(() => {
                    // Balances the StartCardAnimation at the top of ShowPanel.
                    EndCardAnimation();
                });
            }
            else
            {
                // Without an animation manager the panel just appears and its lock is released at
                // once. The cascade lock is left, and RefreshSelectedCardsDisplay also released
                // that one at once in this case.
                plantSelectorPanel.SetActive(true);
                // 没有动画管理器则直接结束动画状态
                EndCardAnimation();
            }
        }
    }
    
    /// <summary>
    /// Yields one frame, then only logs; it starts no music.
    /// </summary>
    private System.Collections.IEnumerator EnsurePlaySelectionMusic()
    {
        // 等待一帧，确保所有组件已初始化
        yield return null;
        
        Debug.Log("选卡音乐已禁用");
    }

    /// <summary>
    /// 隐藏选卡面板
    /// </summary>
    public void HidePanel()
    {
        // Mirrors ShowPanel: it locks input, closes the panel and resumes sun generation only once
        // the close has finished. With no panel object none of this runs.
        if (plantSelectorPanel != null)
        {
            // 设置卡牌动画状态为正在播放
            StartCardAnimation();
            
            // 播放动画
            if (UIAnimationManager.Instance != null)
            {
                UIAnimationManager.Instance.PlayCardSelectionPanelCloseAnimation(
                    plantSelectorPanel, 
                    panelAnimationDuration,
                    null
                );
                
                // With a camera, the unlock and the sun resume wait for the camera return's
                // completion after 0.8 seconds, not the panel's 0.5.
                if (mainCamera != null)
                {
                    // 相机返回到原始位置
                    UIAnimationManager.Instance.PlayCameraReturnAnimation(
                        mainCamera, 
                        0.8f, 
                        Ease.InOutQuad,
                        () =>
                        {
                            // 恢复阳光生成
                            if (sunlightManager != null)
                            {
                                sunlightManager.PauseSunlightGeneration(false);
                            }
                            
                            // 结束卡牌动画状态
                            EndCardAnimation();
                        }
                    );
                }
                else
                {
                    // 没有摄像机动画时，面板动画时长过后恢复阳光生成
                    DOTween.Sequence().AppendInterval(panelAnimationDuration).AppendCallback(() => {
                        // Without a camera, the panel duration alone times the sun resume and the
                        // unlock.
                        if (sunlightManager != null)
                        {
                            sunlightManager.PauseSunlightGeneration(false);
                        }
                        
                        // 结束卡牌动画状态
                        EndCardAnimation();
                    });
                }
            }
            else
            {
                // With no animation manager, the panel is hidden, sun resumed and input unlocked
                // in the same frame.
                plantSelectorPanel.SetActive(false);
                
                // 恢复阳光生成
                if (sunlightManager != null)
                {
                    sunlightManager.PauseSunlightGeneration(false);
                }
                
                // 没有动画管理器则直接结束动画状态
                EndCardAnimation();
            }
        }
    }

    /// <summary>
    /// 刷新植物选择器UI
    /// </summary>
    private void RefreshPlantSelectorUI()
    {
        // Rebuilds every selector item from availablePlants and marks those found in
        // selectedPlants. Because add and remove both call this, an item's highlight is taken from
        // the list, not kept by the item.
        if (plantSelectorContainer == null)
        {
            return;
        }

        // 清除现有选择器
        foreach (Transform child in plantSelectorContainer)
        {
            // Destroy takes effect at the end of the frame, so this loop over the children isn't
            // disturbed, though the old items stay in the hierarchy until then.
            Destroy(child.gameObject);
        }

        // 添加每种可用植物的选项
        foreach (var plantData in availablePlants)
        {
            // Items appear in availablePlants order. A prefab lacking PlantSelectorItem gets one
            // added, and its Awake then looks up its child objects by name.
            GameObject selectorItem = Instantiate(plantSelectorItemPrefab, plantSelectorContainer);
            PlantSelectorItem itemComponent = selectorItem.GetComponent<PlantSelectorItem>();

            if (itemComponent == null)
            {
                itemComponent = selectorItem.AddComponent<PlantSelectorItem>();
            }

            // List.Contains uses the default equality of PlantCardData, and AddSelectedCard stores
            // the very object taken from availablePlants.
            bool isSelected = selectedPlants.Contains(plantData);

            itemComponent.Initialize(
                plantData,
                isSelected,
                OnPlantSelectorItemClicked
            );
        }
    }

    /// <summary>
    /// 刷新已选卡片显示
    /// </summary>
    /// <param name="animateCards">是否添加动画效果</param>
    private void RefreshSelectedCardsDisplay(bool animateCards = false)
    {
        // Destroys and recreates every selected card from selectedPlants, renumbering them from
        // zero. With animateCards it holds the input lock for the whole cascade.
        if (selectedCardsContainer == null)
        {
            Debug.LogError("selectedCardsContainer未设置!");
            return;
        }
        
        // 如果需要动画，先设置动画状态
        if (animateCards)
        {
            // This count is released below after the full cascade time, or at once when there is
            // no animation manager.
            StartCardAnimation();
        }

        // 清除现有卡片
        foreach (Transform child in selectedCardsContainer)
        {
            Destroy(child.gameObject);
        }
        // Emptied together with the destroyed children, so the dictionary holds only the cards
        // created below, one entry per plant name.
        selectedCardObjects.Clear();
        
        Debug.Log($"刷新选卡面板，当前已选植物数量: {selectedPlants.Count}");

        // 添加每个已选卡片
        for (int i = 0; i < selectedPlants.Count; i++)
        {
            var plantData = selectedPlants[i];
            // The index passed here is also the card's slot. A null result, when there is no
            // prefab, skips that card and the loop goes on.
            GameObject cardObj = CreateSelectedCardObject(plantData, i);
            
            if (cardObj != null)
            {
                // 设置卡片在队列中的位置
                cardObj.transform.SetSiblingIndex(i);
                
                // 保存到字典中
                selectedCardObjects.Add(plantData.plantName, cardObj);
                
                // 如果需要动画，添加显示动画
                if (animateCards && UIAnimationManager.Instance != null)
                {
                    // 延迟显示，形成级联效果
                    float delay = i * cardAnimationDelay;
                    
                    // 创建初始状态
                    cardObj.transform.localScale = Vector3.zero;
                    
                    // 延迟执行动画
                    DOTween.Sequence().AppendInterval(delay).AppendCallback(() => {
                        // Each card starts at zero scale and its add animation is delayed by i ×
                        // cardAnimationDelay. With the defaults the third card (i = 2) starts at
                        // 0.1 seconds and finishes at 0.5.
                        UIAnimationManager.Instance.PlayCardAddAnimation(
                            cardObj,
                            cardAnimationDuration,
                            null);
                    });
                }
            }
        }
        
        if (animateCards && UIAnimationManager.Instance != null)
        {
            // 所有卡牌动画结束后结束动画状态
            float totalDuration = (selectedPlants.Count * cardAnimationDelay) + cardAnimationDuration;
            // The unlock time is count × delay + duration. Three cards give 3 × 0.05 + 0.4 = 0.55
            // seconds, just after the last card ends at 0.5; an empty selection still holds the
            // lock for 0.4 seconds.
            DOTween.Sequence().AppendInterval(totalDuration).AppendCallback(() => {
                EndCardAnimation();
            });
        }
        else if (animateCards)
        {
            // 如果没有动画管理器，直接结束动画状态
            EndCardAnimation();
        }
    }

    /// <summary>
    /// 创建已选卡片对象
    /// </summary>
    private GameObject CreateSelectedCardObject(CardManager.PlantCardData cardData, int index)
    {
        // Returns null without a prefab; AddSelectedCard then releases its lock at once.
        if (selectedCardPrefab == null)
        {
            Debug.LogError("已选择卡片预制体未设置!");
            return null;
        }

        GameObject cardObj = Instantiate(selectedCardPrefab, selectedCardsContainer);
        CardButton cardButton = cardObj.GetComponent<CardButton>();

        if (cardButton == null)
        {
            Debug.LogError("在selectedCardPrefab上找不到CardButton组件");
            // Logs an error but still adds a CardButton, so the card can be initialized.
            cardButton = cardObj.AddComponent<CardButton>();
        }

        // 初始化卡片
        cardButton.Initialize(cardData, index);

        // 设置删除按钮事件
        Button button = cardObj.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
            // Clicking a selected card removes it by plant name. The removal goes through the same
            // callback gate and animation check as the selector.
            button.onClick.AddListener(() => RemoveSelectedCard(cardData.plantName));
        }
        else
        {
            Debug.LogError("在selectedCardPrefab上找不到Button组件");
        }
        
        // 确保位置和缩放正确
        RectTransform rectTransform = cardObj.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // Forces unit scale and zero local position after instantiating. The cascade in
            // RefreshSelectedCardsDisplay then sets the scale to zero for its pop-in.
            rectTransform.localScale = Vector3.one;
            rectTransform.localPosition = Vector3.zero;
        }
        
        Debug.Log($"创建选中卡片: {cardData.plantName}，父物体: {cardObj.transform.parent?.name}");
        return cardObj;
    }

    /// <summary>
    /// 植物选择器项点击处理
    /// </summary>
    private void OnPlantSelectorItemClicked(string plantName)
    {
        // Toggles by plant name: a selected plant is removed, and an unselected one is added while
        // slots remain. With every slot full, a click only shakes the selected-card row.
        bool isAlreadySelected = false;

        // 检查植物是否已经被选择
        foreach (var plant in selectedPlants)
        {
            if (plant.plantName == plantName)
            {
                isAlreadySelected = true;
                break;
            }
        }

        if (isAlreadySelected)
        {
            // 移除已选植物
            RemoveSelectedCard(plantName);
        }
        else if (selectedPlants.Count < maxCardSlots)
        {
            // 添加新植物
            AddSelectedCard(plantName);
        }
        else
        {
            // 提示已达到最大卡片数量
            Debug.Log("已达到最大卡片数量!");
            
            // 播放提示动画
            if (UIAnimationManager.Instance != null && selectedCardsContainer != null)
            {
                UIAnimationManager.Instance.PlayShakeAnimation(selectedCardsContainer.gameObject, 0.3f, 3f, 10, 90f, Ease.OutElastic);
            }
        }
    }

    /// <summary>
    /// 添加已选卡片
    /// </summary>
    private void AddSelectedCard(string plantName)
    {
        // 如果卡牌动画正在播放中，忽略此操作
        if (isCardAnimationPlaying)
        {
            Debug.Log("卡牌动画进行中，忽略添加卡片请求");
            return;
        }
        
        // The external callback decides first. Only on true is the plant looked up in
        // availablePlants by name and appended. A name missing from availablePlants, or a plant
        // already selected, changes nothing here.
        if (addCardCallback != null && addCardCallback.Invoke(plantName))
        {
            // 找到对应的植物数据
            CardManager.PlantCardData plantData = null;
            foreach (var plant in availablePlants)
            {
                if (plant.plantName == plantName)
                {
                    plantData = plant;
                    break;
                }
            }

            // Locks input for the length of one card add animation, 0.4 seconds by default.
            if (plantData != null && !selectedPlants.Contains(plantData))
            {
                // 开始卡牌动画
                StartCardAnimation();
                
                // 添加到已选中列表
                selectedPlants.Add(plantData);

                // 播放选卡音效
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlaySFX(CardManager.Instance.GetCardSelectSound());
                }

                // 更新UI
                RefreshPlantSelectorUI();
                
                // 创建并动画显示新卡片
                GameObject cardObj = CreateSelectedCardObject(plantData, selectedPlants.Count - 1);
                
                // Only the new card is created, and the rest of the row is left as it is.
                // Instantiating under the container appends it as the last child, which matches
                // index Count - 1.
                if (cardObj != null)
                {
                    // 确保不会因为名字相同而替换了字典中的卡片
                    if (selectedCardObjects.ContainsKey(plantData.plantName))
                    {
                        // 确保替换掉字典中存在的旧卡片对象
                        if (selectedCardObjects[plantData.plantName] != null)
                        {
                            Destroy(selectedCardObjects[plantData.plantName]);
                        }
                        // If the name is already tracked, the older object is destroyed and
                        // replaced, so each plant name keeps one card object.
                        selectedCardObjects[plantData.plantName] = cardObj;
                        Debug.Log($"替换已存在的卡片：{plantData.plantName}");
                    }
                    else
                    {
                    // 保存到字典中
                        selectedCardObjects.Add(plantData.plantName, cardObj);
                    }
                    
                    // 添加动画效果 - 强制执行入场动画
                    if (UIAnimationManager.Instance != null)
                    {
                        UIAnimationManager.Instance.PlayCardAddAnimation(
                            cardObj,
                            cardAnimationDuration,
                            null);
                        
                        // 动画时长过后结束卡牌动画状态
                        DOTween.Sequence().AppendInterval(cardAnimationDuration).AppendCallback(() => {
                            // Releases the lock taken above once the add animation's duration has
                            // passed.
                            EndCardAnimation();
                        });
                    }
                    else
                    {
                        // 如果没有动画管理器，直接结束动画状态
                        EndCardAnimation();
                    }
                    }
                    else
                    {
                    // 如果创建卡牌对象失败，结束动画状态
                    EndCardAnimation();
                }

                // 更新开始按钮状态
                UpdateStartGameButtonState();
            }
        }
    }

    /// <summary>
    /// 移除已选卡片
    /// </summary>
    public void RemoveSelectedCard(string plantName)
    {
        // 如果卡牌动画正在播放中，忽略此操作
        if (isCardAnimationPlaying)
        {
            Debug.Log("卡牌动画进行中，忽略移除卡片请求");
            return;
        }
        
        // Same gate as adding: the remove callback must return true first. The plant is then
        // looked up in selectedPlants, not availablePlants, and an unknown name does nothing
        // further.
        if (removeCardCallback != null && removeCardCallback.Invoke(plantName))
        {
            // 找到对应的植物数据
            CardManager.PlantCardData plantData = null;
            foreach (var plant in selectedPlants)
            {
                if (plant.plantName == plantName)
                {
                    plantData = plant;
                    break;
                }
            }

            if (plantData != null)
            {
                // 开始卡牌动画
                StartCardAnimation();
                
                // 从已选中列表移除
                selectedPlants.Remove(plantData);

                // 播放取消选卡音效
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlaySFX(CardManager.Instance.GetCardSelectSound());
                }
                
                // 移除对应的卡片对象
                GameObject cardObj;
                // When no card object is tracked under this name, the plant still leaves the list.
                // The lock is released at once and the row isn't rebuilt.
                if (selectedCardObjects.TryGetValue(plantName, out cardObj))
                {
                    // 添加移除动画
                    if (UIAnimationManager.Instance != null)
                    {
                        // The card animates out first. Only in the completion callback is it
                        // destroyed and the row rebuilt without animation, which moves each later
                        // card down one index.
                        UIAnimationManager.Instance.PlayCardRemoveAnimation(
                            cardObj,
                            cardAnimationDuration,
                            () => {
                                // 动画完成后销毁卡片对象
                                Destroy(cardObj);
                                selectedCardObjects.Remove(plantName);
                                
                                // 刷新显示
                                RefreshSelectedCardsDisplay(false);
                                
                                // 结束卡牌动画状态
                                EndCardAnimation();
                            }
                        );
                    }
                    else
                    {
                        // 没有动画管理器则直接销毁
                        Destroy(cardObj);
                        selectedCardObjects.Remove(plantName);
                        
                        // 刷新已选卡片显示
                        RefreshSelectedCardsDisplay(false);
                        
                        // 结束卡牌动画状态
                        EndCardAnimation();
                    }
                    }
                    else
                    {
                    // 如果找不到对应的卡片对象，结束动画状态
                    EndCardAnimation();
                }

                // 更新UI
                RefreshPlantSelectorUI();
                
                // 更新开始按钮状态
                UpdateStartGameButtonState();
                    }
                }
            }

    /// <summary>
    /// 外部更新已选卡片
    /// </summary>
    public void UpdateSelectedCards(List<CardManager.PlantCardData> cards)
    {
        // 更新已选植物列表
        selectedPlants = new List<CardManager.PlantCardData>(cards);

        // 刷新UI
        RefreshPlantSelectorUI();
        
        // 刷新已选卡片显示
        RefreshSelectedCardsDisplay(true);
        
        // 更新开始按钮状态
        UpdateStartGameButtonState();
    }

    /// <summary>
    /// 更新开始游戏按钮状态
    /// </summary>
    private void UpdateStartGameButtonState()
    {
        // Enabled only with at least one plant and no running animation.
        if (startGameButton != null)
        {
            bool canStart = selectedPlants.Count > 0 && !isCardAnimationPlaying;
            startGameButton.interactable = canStart;
            
            // 如果可以开始，添加脉冲动画
            if (canStart && UIAnimationManager.Instance != null)
            {
                // The pulse plays only when this call finds the button startable. Add and remove
                // call it while their own lock is held, so there it stays disabled until
                // SetPanelInteractable re-enables it at unlock.
                UIAnimationManager.Instance.PlayButtonClickAnimation(startGameButton.gameObject, 0.1f, false);
            }
            }
        }

    /// <summary>
    /// 开始游戏按钮点击处理
    /// </summary>
    private void OnStartGameClicked()
    {
        // 如果卡牌动画正在播放中，忽略此操作
        if (isCardAnimationPlaying)
        {
            Debug.Log("卡牌动画进行中，忽略开始游戏请求");
            return;
        }
        
        // 播放按钮点击动画
        if (startGameButton != null && UIAnimationManager.Instance != null)
        {
            UIAnimationManager.Instance.PlayButtonClickAnimation(
                startGameButton.gameObject, 
                0.1f,
                false
            );
        }

        // 设置卡牌动画状态为正在播放
        StartCardAnimation();

        // 隐藏面板
        HidePanel();
        
        // 切换到战斗音乐（根据关卡配置）
        if (AudioManager.Instance != null)
        {
            Debug.Log("选卡结束：切换到关卡音乐");
            
            // 尝试播放关卡特定音乐
            LevelConfig currentLevel = null;
            if (LevelManager.Instance != null && GameManager.Instance != null)
            {
                // The level config is fetched by the current level index. Both managers must
                // exist, otherwise the default track below is used.
                int levelIndex = GameManager.Instance.GetCurrentLevelIndex();
                currentLevel = LevelManager.Instance.GetLevelConfig(levelIndex);
            }
            
            // A config counts only if it names its music; otherwise a fixed default track plays
            // with the same 1.5 argument.
            if (currentLevel != null && !string.IsNullOrEmpty(currentLevel.levelMusicName))
            {
                AudioManager.Instance.PlayLevelMusic(currentLevel, 1.5f);
                Debug.Log($"播放关卡音乐: {currentLevel.levelMusicName}");
        }
        else
        {
                // 如果没有关卡配置，播放默认战斗音乐
                AudioManager.Instance.PlayMusic("Grasswalk", 1.5f);
                Debug.Log("未配置关卡音乐，播放默认战斗音乐: Grasswalk");
        }
            
            // 防止场景切换时自动更改音乐（避免覆盖）
            AudioManager.Instance.SetAutoChangeSceneMusic(false);
        }

        // 等待面板关闭动画结束后再开始游戏
        float delay = UIAnimationManager.Instance != null ? panelAnimationDuration : 0f;
        // The start callback fires after the panel close duration, or at once without an animation
        // manager, and releases the lock taken here. HidePanel took its own lock as well, so input
        // stays locked until HidePanel's camera or panel timer also fires.
        DOTween.Sequence().AppendInterval(delay).AppendCallback(() => {
        // 结束开始游戏时设置的卡牌动画状态
        EndCardAnimation();
        if (startGameCallback != null)
        {
            startGameCallback();
        }
        });
    }
}
