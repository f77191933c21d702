/*
 * Turns the pointer into a fertilizer cursor. A left click over a grid cell that holds a BasePlant
 * copies that plant into a random free orthogonal neighbour with the same health fraction, plays a
 * sound and an effect, and then locks the tool for a cooldown. Start builds the hidden cursor
 * sprite and hooks the button. Update runs the countdown, moves the cursor, and routes clicks and
 * the F key to TryApplyFertilizer, Deactivate and ToggleActive. isActive and isCooldown are shared
 * by every path, and while isCooldown is set neither ToggleActive nor Activate can turn the tool
 * on.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 专业化的肥料工具（Unity C#实现）
/// - 独立管理肥料跟随、冷却、植物复制、粒子和音效
/// 
/// 使用：挂到 UI 按钮上（或按 F 键切换）
/// </summary>
public class FertilizerTool : MonoBehaviour
{
    /// <summary>跟随过渡速度（越大越快）</summary>
    public float followSpeed = 10f;

    /// <summary>显示次序</summary>
    public int sortingOrder = 1000;
    /// <summary>显示层级</summary>
    public string sortingLayerName = "UI";

    /// <summary>使用后自动退出</summary>
    public bool autoDeactivateAfterUse = true;

    [Header("肥料设置")]
    /// <summary>肥料图标</summary>
    public Sprite fertilizerSprite;
    /// <summary>冷却遮罩</summary>
    public Image cooldownMask;

    /// <summary>
    /// cooldownTime is the number of seconds from StartCooldown to EndCooldown, and it is also the
    /// divisor for the mask fill in Update.
    /// </summary>
    [Header("冷却设置")]
    public float cooldownTime = 15f;

    [Header("音效")]
    public string activateSound = "select";
    public string applySound = "plant";

    [Header("特效设置")]
    [Tooltip("拖拽施肥特效预制体")]
    public GameObject fertilizerEffectPrefab;

    // 内部状态
    private bool isActive = false;
    /// <summary>
    /// The cursor is a separate object with no parent. It is made in Start, shown and hidden by
    /// Activate and Deactivate, and destroyed in OnDestroy, so it does not go away with the tool on
    /// its own.
    /// </summary>
    private GameObject fertilizerObject;
    private SpriteRenderer fertilizerRenderer;
    private bool isCooldown = false;
    /// <summary>
    /// Counts down from cooldownTime toward zero. Its ratio to cooldownTime drives the mask, so
    /// with 7.5 of 15 seconds left fillAmount is 0.5.
    /// </summary>
    private float currentCooldown = 0f;
    /// <summary>
    /// Cached so StartCooldown and EndCooldown can switch interactable. It is null when this object
    /// has no Button, and then only the F key toggles the tool.
    /// </summary>
    private Button toolButton;

    public static FertilizerTool Instance { get; private set; }

    void Awake()
    {
        // A second copy destroys its whole GameObject, so Instance keeps pointing at the first
        // one.
        if (Instance == null) 
            Instance = this; 
        else 
            Destroy(gameObject);
    }

    void Start()
    {
        toolButton = GetComponent<Button>();
        if (toolButton != null)
            toolButton.onClick.AddListener(ToggleActive);

        if (cooldownMask != null)
        {
            // The mask starts empty and hidden, and only StartCooldown shows it.
            cooldownMask.fillAmount = 0f;
            cooldownMask.gameObject.SetActive(false);
        }

        // Runs in Start rather than Awake, after the inspector values are in place, so the cursor
        // picks up the sprite and sorting settings from them.
        CreateFertilizerObject();
    }
    /// <summary>
    /// 创建肥料图标对象
    /// </summary>
    void CreateFertilizerObject()
    {
        fertilizerObject = new GameObject("FertilizerObject");
        fertilizerRenderer = fertilizerObject.AddComponent<SpriteRenderer>();
        fertilizerRenderer.sprite = fertilizerSprite;
        fertilizerRenderer.sortingOrder = sortingOrder;
        fertilizerRenderer.sortingLayerName = sortingLayerName;
        fertilizerObject.SetActive(false);
    }
    /// <summary>
    /// 更新冷却和跟随逻辑
    /// </summary>
    void Update()
    {
        // 冷却计时
        if (isCooldown)
        {
            currentCooldown -= Time.deltaTime;
            if (cooldownMask != null) cooldownMask.fillAmount = currentCooldown / cooldownTime;
            // The test comes after the subtraction, so the frame that takes currentCooldown to
            // zero or below also ends the cooldown and resets the mask to 0.
            if (currentCooldown <= 0)
            {
                EndCooldown();
            }
        }

        // 跟随逻辑（平滑）
        if (isActive && fertilizerObject != null && fertilizerObject.activeSelf)
        {
            Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Clearing z keeps the cursor on the 2D plane no matter what depth the conversion
            // returns.
            mouse.z = 0;
            // Lerp moves the cursor part of the way each frame. With followSpeed 10 and a 0.016
            // second frame, t is 0.16, so it covers 16% of the remaining gap. Lerp clamps t at 1,
            // so a long frame snaps it straight onto the mouse.
            fertilizerObject.transform.position = Vector3.Lerp(fertilizerObject.transform.position, mouse, followSpeed * Time.deltaTime);

            if (Input.GetMouseButtonDown(0))
            {
                // The target is read from the lagging cursor position, not the raw mouse, so the
                // cell hit is the one under the icon.
                TryApplyFertilizer();
            }
            // 右键取消
            if (Input.GetMouseButtonDown(1))
            {
                Deactivate();
            }
        }

        // 单击 F 键也可以切换（与植物类似体验）
        if (Input.GetKeyDown(KeyCode.F))
        {
            // Checked outside the active block so F can turn the tool on as well as off.
            ToggleActive();
        }
    }
    /// <summary>
    /// 切换工具激活状态（点击UI时调用）
    /// </summary>
    public void ToggleActive()
    {
        // Returns before either branch, so during a cooldown toggling does nothing even if the
        // tool is still active. A right click still calls Deactivate directly.
        if (isCooldown)
            return;

        if (isActive)
            Deactivate();
        else
            Activate();
    }
    /// <summary>
    /// 激活肥料工具
    /// </summary>
    public void Activate()
    {
        // Activate repeats the guard so direct callers also respect the cooldown, and a second
        // call does not replay the sound.
        if (isCooldown || isActive) 
            return;

        isActive = true;

        if (fertilizerObject != null)
        {
            fertilizerObject.SetActive(true);
            Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouse.z = 0;
            // Starts the cursor exactly on the mouse, so it does not glide in from where it was
            // last hidden.
            fertilizerObject.transform.position = mouse;
        }

        // 清掉当前放置的预览植物，统一体验
        if (PlantManager.Instance != null)
        {
            PlantManager.Instance.DestroyPlantPreview();
            PlantManager.Instance.ClearCurrentPreviewPlantName();
        }

        if (AudioManager.Instance != null && !string.IsNullOrEmpty(activateSound))
            AudioManager.Instance.PlaySFX(activateSound);
    }

    /// <summary>
    /// 停用工具
    /// </summary>
    public void Deactivate()
    {
        isActive = false;

        if (fertilizerObject != null)
        {
            fertilizerObject.SetActive(false);
        }
    }
    /// <summary>
    /// 尝试施肥
    /// </summary>
    void TryApplyFertilizer()
    {
        if (!isActive) 
            return;

        Vector3 worldPos = fertilizerObject.transform.position;
        Vector2Int gridPos = GridManager.Instance.WorldToGridPosition(worldPos);

        GameObject targetObj = GridManager.Instance.GetPlantAt(gridPos);
        if (targetObj != null)
        {
            BasePlant targetPlant = targetObj.GetComponent<BasePlant>();
            // Only a BasePlant counts as a target. Once one is hit, the sound, effect, cooldown
            // and auto exit all follow, even when DuplicatePlant finds no free neighbour and
            // returns early.
            if (targetPlant != null)
            {
                // 复制植物至相邻空格（先尝试正交相邻）
                DuplicatePlant(targetPlant, gridPos);

                if (AudioManager.Instance != null && !string.IsNullOrEmpty(applySound))
                    AudioManager.Instance.PlaySFX(applySound);

                PlayFertilizerEffect(targetObj.transform.position);
                StartCooldown();

                if (autoDeactivateAfterUse)
                    Deactivate();
            }
        }
    }

    void DuplicatePlant(BasePlant originalPlant, Vector2Int originalPos)
    {
        // Copies into a random free cell among the four neighbours. The new plant is created by
        // name through PlantManager, and nothing is created when PlantManager is missing.
        Vector2Int[] adjacentPositions = GetAdjacentPositions(originalPos);
        Vector2Int? emptyPosition = FindEmptyCell(adjacentPositions);
        if (!emptyPosition.HasValue)
        {
            Debug.LogWarning("没有可用的空格来复制植物");
            return;
        }

        string plantName = originalPlant.plantName;
        if (PlantManager.Instance != null)
        {
            BasePlant newPlant = PlantManager.Instance.CreatePlant(plantName, emptyPosition.Value);
            if (newPlant != null)
            {
                // The copy gets the source's health fraction. For example, a source at 60% gives
                // the copy 60% of its own maxHealth.
                SetPlantHealth(newPlant, originalPlant.GetHealthPercentage());
                // 视觉出现动画
                newPlant.transform.localScale = Vector3.zero;
                // The copy grows from zero to Vector3.one over 0.5 seconds with an overshoot. It
                // ends at unit scale, not at the source's scale.
                newPlant.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
                Debug.Log($"成功复制植物 {plantName} 到位置 {emptyPosition.Value}");
            }
        }
    }

    void SetPlantHealth(BasePlant plant, float percentage)
    {
        // Example with maxHealth 100 and percentage 0.6, giving a target of 60: a copy at full
        // health takes 40 damage, and a copy at 30 heals 30.
        float targetHealth = plant.maxHealth * percentage;
        if (plant.GetHealthPercentage() >= 1f)
        {
            // 如果新植物满血，通过伤害降到目标血量
            plant.TakeDamage(plant.maxHealth - targetHealth);
        }
        else
        {
            // Only raises health. A copy already between the target and full is left as it is.
            if (plant.GetHealthPercentage() * plant.maxHealth < targetHealth)
            {
                plant.Heal(targetHealth - plant.GetHealthPercentage() * plant.maxHealth);
            }
        }
    }

    Vector2Int[] GetAdjacentPositions(Vector2Int pos)
    {
        // The order is right, left, up, down. FindEmptyCell shuffles it, so this order gives no
        // preference.
        return new Vector2Int[]
        {
            new Vector2Int(pos.x + 1, pos.y),
            new Vector2Int(pos.x - 1, pos.y),
            new Vector2Int(pos.x, pos.y + 1),
            new Vector2Int(pos.x, pos.y - 1)
        };
    }

    Vector2Int? FindEmptyCell(Vector2Int[] positions)
    {
        // Shuffles the array in place, then returns the first cell that is inside the grid and
        // unoccupied. It returns null when all four are out of bounds or taken.
        ShuffleArray(positions);
        foreach (var p in positions)
        {
            if (GridManager.Instance.IsValidGridPosition(p) && !GridManager.Instance.IsCellOccupied(p))
                return p;
        }
        return null;
    }

    void ShuffleArray<T>(T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            // The integer Random.Range excludes its max, so j falls in 0..i inclusive. This is a
            // Fisher–Yates shuffle, and four entries take three swaps, for i = 3, 2 and 1.
            int j = Random.Range(0, i + 1);
            T tmp = array[i];
            array[i] = array[j];
            array[j] = tmp;
        }
    }

    /// <summary>
    /// 播放施肥特效
    /// </summary>
    void PlayFertilizerEffect(Vector3 position)
    {
        if (fertilizerEffectPrefab != null)
        {
            GameObject effect = Instantiate(fertilizerEffectPrefab, position, Quaternion.identity);
            // The delayed Destroy removes the spawned effect after 3 seconds, whatever the prefab
            // itself does.
            Destroy(effect, 3f);
        }
    }

    void StartCooldown()
    {
        // A full mask plus a non-interactable button show the lock. Update clears both through
        // EndCooldown.
        isCooldown = true;
        currentCooldown = cooldownTime;
        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = 1f;
            cooldownMask.gameObject.SetActive(true);
        }

        if (toolButton != null)
            toolButton.interactable = false;
    }

    void EndCooldown()
    {
        isCooldown = false;
        currentCooldown = 0f;
        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = 0f;
            cooldownMask.gameObject.SetActive(false);
        }

        if (toolButton != null)
            toolButton.interactable = true;
    }

    void OnDestroy()
    {
        if (fertilizerObject != null)
        {
            // The cursor is a root object, so it has to be destroyed here or it would outlive the
            // tool.
            Destroy(fertilizerObject);
        }
    }
}
