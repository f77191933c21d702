/*
 * Removes the plant in the grid cell under a shovel cursor that trails the mouse when the player
 * left-clicks, plays a dig effect and sound, and by default exits afterward. Start hooks the
 * button and builds the hidden cursor. Update moves the cursor, sends a left click to TryDigPlant,
 * a right click to Deactivate, and the Q key to ToggleActive. Removal goes through OnShovelDig
 * when the object has a BasePlant. Otherwise the grid entry is cleared and the object destroyed
 * right here.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 专业化的铲子工具（Unity C#实现）
/// - 独立管理铲子的跟随和挖除逻辑
/// - 支持粒子特效和音效
/// 
/// 使用：挂到 UI 按钮上（或按 Q 键切换）
/// </summary>
public class ShovelTool : MonoBehaviour
{
    [Header("铲子设置")]
    public Sprite shovelSprite;
    /// <summary>跟随过渡速度（越大越快）</summary>
    public float followSpeed = 10f;

    /// <summary>显示次序</summary>
    public int sortingOrder = 1000;
    /// <summary>显示层级</summary>
    public string sortingLayerName = "UI";

    /// <summary>使用后自动退出</summary>
    public bool autoDeactivateAfterUse = true;

    [Header("音效")]
    public string activateSound = "select";
    public string digSound = "dig";

    [Header("特效设置")]
    public string digEffectType = "shovel_dig"; // 挖掘时的粒子特效类型

    // 内部状态
    private bool isActive = false;
    /// <summary>
    /// A root object made in Start and destroyed in OnDestroy, so its lifetime is tied to the tool
    /// by hand.
    /// </summary>
    private GameObject shovelObject;
    private SpriteRenderer shovelRenderer;

    public static ShovelTool Instance { get; private set; }

    void Awake()
    {
        // A second copy destroys its whole GameObject, so Instance keeps the first one.
        if (Instance == null) 
            Instance = this;
        else 
            Destroy(gameObject);
    }

    void Start()
    {
        Button btn = GetComponent<Button>();
        if (btn != null)
            btn.onClick.AddListener(ToggleActive);
        
        CreateShovelObject();
    }
    /// <summary>
    /// 创建铲子对象
    /// </summary>
    void CreateShovelObject()
    {
        shovelObject = new GameObject("ShovelObject");
        shovelRenderer = shovelObject.AddComponent<SpriteRenderer>();
        shovelRenderer.sprite = shovelSprite;
        shovelRenderer.sortingOrder = sortingOrder;
        shovelRenderer.sortingLayerName = sortingLayerName;
        shovelObject.SetActive(false);
    }

    void Update()
    {
        // 跟随鼠标
        if (isActive && shovelObject != null && shovelObject.activeSelf)
        {
            Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouse.z = 0;
            // Lerp with t = followSpeed * deltaTime closes part of the gap each frame, for example
            // 16% at 10 and 0.016 seconds. Lerp clamps t at 1.
            shovelObject.transform.position = Vector3.Lerp(shovelObject.transform.position, mouse, followSpeed * Time.deltaTime);

            if (Input.GetMouseButtonDown(0))
            {
                // The cell comes from the lagging cursor position, not the raw mouse.
                TryDigPlant();
            }
            // 右键也能取消
            if (Input.GetMouseButtonDown(1))
            {
                Deactivate();
            }
        }

        // 单击 Q 键也可以切换（与植物类似体验）
        if (Input.GetKeyDown(KeyCode.Q))
        {
            // Checked outside the active block so Q can turn the tool on as well as off.
            ToggleActive();
        }
    }

    /// <summary>
    /// 切换工具激活状态（点击UI时调用）
    /// </summary>
    public void ToggleActive()
    {
        if (isActive)
            Deactivate();
        else
            Activate();
    }

    /// <summary>
    /// 激活铲子工具
    /// </summary>
    public void Activate()
    {
        // Stops repeat calls from snapping the cursor or replaying the sound.
        if (isActive) 
            return;

        isActive = true;

        if (shovelObject != null)
        {
            shovelObject.SetActive(true);
            Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouse.z = 0;
            shovelObject.transform.position = mouse;
        }

        // 清掉当前放置的预览植物，统一体验
        if (PlantManager.Instance != null)
        {
            // Activating the shovel clears PlantManager's placement preview, as the other tools
            // do.
            PlantManager.Instance.DestroyPlantPreview();
            PlantManager.Instance.ClearCurrentPreviewPlantName();
        }

        if (AudioManager.Instance != null && !string.IsNullOrEmpty(activateSound))
            AudioManager.Instance.PlaySFX(activateSound);
    }

    /// <summary>
    /// 停用铲子工具
    /// </summary>
    public void Deactivate()
    {
        isActive = false;

        if (shovelObject != null)
        {
            shovelObject.SetActive(false);
        }
    }
    /// <summary>
    /// 尝试挖除植物
    /// </summary>
    void TryDigPlant()
    {
        if (!isActive) 
            return;

        Vector3 worldPos = shovelObject.transform.position;
        Vector2Int gridPos = GridManager.Instance.WorldToGridPosition(worldPos);

        // 获取目标植物
        GameObject plantObj = GridManager.Instance.GetPlantAt(gridPos);
        // Clicking an empty cell plays nothing and leaves the tool active.
        if (plantObj != null)
        {
            // 播放挖掘特效（如果有）
            if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(digEffectType))
            {
                // The effect spawns at the shovel's position, not at the plant's transform.
                ParticleEffectManager.Instance.PlayEffect(digEffectType, shovelObject.transform.position);
            }

            // 获取植物组件并清理
            BasePlant plantComponent = plantObj.GetComponent<BasePlant>();
            if (plantComponent != null)
            {
                // 处理挖除逻辑
                OnShovelDig(plantComponent, gridPos);
            }
            else
            {
                // 如果没有植物组件，直接从网格移除
                GridManager.Instance.RemovePlant(gridPos);
                // The grid entry is cleared before the object is destroyed.
                Destroy(plantObj);
            }

            // 播放挖掘音效
            if (AudioManager.Instance != null && !string.IsNullOrEmpty(digSound))
                AudioManager.Instance.PlaySFX(digSound);

            // Runs after the sound, so the dig feedback always plays before the tool exits.
            if (autoDeactivateAfterUse)
                Deactivate();
        }
    }

    /// <summary>
    /// 处理铲子挖除植物的逻辑
    /// </summary>
    void OnShovelDig(BasePlant plant, Vector2Int gridPos)
    {
        // 从网格中移除植物
        GridManager.Instance.RemovePlant(gridPos);

        // 通知植物管理器移除植物
        if (PlantManager.Instance != null)
        {
            // The grid entry is removed first either way. The object itself is passed to
            // PlantManager when there is one, and is only destroyed here when PlantManager is
            // missing.
            PlantManager.Instance.RemovePlant(plant);
        }
        else
        {
            Destroy(plant.gameObject);
        }
    }

    void OnDestroy()
    {
        // The cursor is a root object, so it is destroyed together with the tool.
        if (shovelObject != null)
        {
            Destroy(shovelObject);
        }
    }
}
