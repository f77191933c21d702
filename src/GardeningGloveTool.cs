/*
 * Lets the player pick a plant off one grid cell and drop it on another free cell, using a sprite
 * cursor that trails the mouse. The first left click grabs: TryGrabPlant takes the plant off the
 * grid and stores its old cell and scale. A later left click drops it through TryPlacePlant, but
 * only on an unoccupied cell. A right click, or Deactivate, sends it back to the stored cell
 * through CancelPlantMove. isHoldingPlant, heldPlant, originalGridPos and originalScale are set
 * together on a grab and cleared together on a place or cancel. The W key and the button both
 * toggle the tool.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 专业化的园艺手套工具（Unity C#实现）
/// - 独立管理手套的跟随和放置状态
/// - 管理抓取和放置逻辑
/// - 支持音效和视觉反馈
/// 
/// 使用：挂到 UI 按钮上（或按 W 键切换）
/// </summary>
public class GardeningGloveTool : MonoBehaviour
{
    [Header("园艺手套设置")]
    public Sprite gloveSprite;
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
    public string grabSound = "grab";
    public string placeSound = "plant";

    [Header("特效设置")]
    public string placeEffectType = "glove_place"; // 放置植物时的粒子特效（可选）

    // 内部状态
    private bool isActive = false;
    /// <summary>
    /// Set with heldPlant on a grab and cleared with it on a place or cancel. The code that reads
    /// them also checks heldPlant for null.
    /// </summary>
    private bool isHoldingPlant = false;
    private GameObject gloveObject;
    private SpriteRenderer gloveRenderer;
    private GameObject heldPlant;
    /// <summary>
    /// The cell the plant was taken from. CancelPlantMove puts the plant back here.
    /// </summary>
    private Vector2Int originalGridPos;
    /// <summary>
    /// Saved before the shrink tween starts, so restoring brings the plant back to its real size
    /// and not to 0.8 of it.
    /// </summary>
    private Vector3 originalScale;
    
    public static GardeningGloveTool Instance { get; private set; }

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
        Button btn = GetComponent<Button>();
        if (btn != null)
            btn.onClick.AddListener(ToggleActive);
        
        // Built in Start, after the inspector values are set, so the sprite and sorting come from
        // them.
        CreateGloveObject();
    }
    /// <summary>
    /// 创建手套对象
    /// </summary>
    void CreateGloveObject()
    {
        gloveObject = new GameObject("GloveObject");
        gloveRenderer = gloveObject.AddComponent<SpriteRenderer>();
        gloveRenderer.sprite = gloveSprite;
        gloveRenderer.sortingOrder = sortingOrder;
        gloveRenderer.sortingLayerName = sortingLayerName;
        gloveObject.SetActive(false);
    }
    /// <summary>
    /// 更新跟随逻辑和手持逻辑
    /// </summary>
    void Update()
    {
        // 跟随鼠标
        if (isActive && gloveObject != null && gloveObject.activeSelf)
        {
            Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouse.z = 0;
            // Lerp with t = followSpeed * deltaTime covers a share of the gap each frame, for
            // example 16% at 10 and 0.016 seconds. Lerp clamps t at 1.
            gloveObject.transform.position = Vector3.Lerp(gloveObject.transform.position, mouse, followSpeed * Time.deltaTime);

            // 如果手持植物，让植物跟随手套
            if (isHoldingPlant && heldPlant != null)
            {
                // The held plant copies the glove's position, so it lags the mouse exactly as the
                // glove does.
                heldPlant.transform.position = gloveObject.transform.position;
                
                // 高亮显示可放置区域
                UpdatePlantPlacementIndicator();
            }

            // 左键操作
            if (Input.GetMouseButtonDown(0))
            {
                // The if/else means one click does one action. A plant grabbed this frame cannot
                // also be placed in the same frame.
                if (isHoldingPlant)
                {
                    TryPlacePlant();
                }
                else
                {
                    TryGrabPlant();
                }
            }
            
            // 右键取消
            if (Input.GetMouseButtonDown(1))
            {
                // With a plant in hand, the first right click only returns it, and a second right
                // click exits the tool.
                if (isHoldingPlant)
                {
                    CancelPlantMove();
                }
                else
                {
                    Deactivate();
                }
            }
        }

        // 单击 W 键也可以切换（与植物类似体验）
        if (Input.GetKeyDown(KeyCode.W))
        {
            // Checked outside the active block so W can turn the tool on as well as off. Turning
            // it off also returns a held plant.
            ToggleActive();
        }
    }
    /// <summary>
    /// 切换工具激活状态（点击UI时调用）
    /// </summary>
    public void ToggleActive()
    {
        // Unlike the fertilizer tool, there is no cooldown gate here.
        if (isActive)
            Deactivate();
        else
            Activate();
    }
    /// <summary>
    /// 激活园艺手套
    /// </summary>
    public void Activate()
    {
        // Stops repeat calls from snapping the glove or replaying the sound.
        if (isActive) 
            return;

        isActive = true;

        if (gloveObject != null)
        {
            gloveObject.SetActive(true);
            Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouse.z = 0;
            // Starts the glove on the mouse rather than gliding in from its last hidden position.
            gloveObject.transform.position = mouse;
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
    /// 停用园艺手套
    /// </summary>
    public void Deactivate()
    {
        // 如果正在搬运植物，先放下
        if (isHoldingPlant)
        {
            // Returns the plant to its original cell before hiding the glove. Without this, the
            // plant would stay off the grid and stuck to a hidden cursor.
            CancelPlantMove();
        }
        
        isActive = false;

        if (gloveObject != null)
        {
            gloveObject.SetActive(false);
        }
    }
    /// <summary>
    /// 更新植物放置指示器
    /// </summary>
    void UpdatePlantPlacementIndicator()
    {
        if (!isHoldingPlant || heldPlant == null)
            return;
        
        Vector3 worldPos = gloveObject.transform.position;
        // Uses only IsCellOccupied for the cell under the glove, the same test TryPlacePlant uses,
        // so the tint shows whether a click would drop the plant there.
        Vector2Int gridPos = GridManager.Instance.WorldToGridPosition(worldPos);
        
        // 检查是否可以放置
        bool canPlace = !GridManager.Instance.IsCellOccupied(gridPos);
        
        // 获取植物渲染器
        SpriteRenderer[] renderers = heldPlant.GetComponentsInChildren<SpriteRenderer>();
        foreach (var renderer in renderers)
        {
            Color color = renderer.color;
            // Each frame every child renderer gets either white or (1, 0.5, 0.5), both at 0.8
            // alpha, replacing whatever tint it had. Place and cancel later set it to opaque
            // white.
            if (canPlace)
            {
                // 可以放置 - 正常颜色
                color.r = 1f;
                color.g = 1f;
                color.b = 1f;
                color.a = 0.8f;
            }
            else
            {
                // 不能放置 - 变红
                color.r = 1f;
                color.g = 0.5f;
                color.b = 0.5f;
                color.a = 0.8f;
            }
            renderer.color = color;
        }
    }
    /// <summary>
    /// 抓取植物
    /// </summary>
    void TryGrabPlant()
    {
        if (!isActive || isHoldingPlant) 
            return;

        Vector3 worldPos = gloveObject.transform.position;
        // The grab cell comes from the lagging glove position, not the raw mouse.
        Vector2Int gridPos = GridManager.Instance.WorldToGridPosition(worldPos);

        GameObject plantObj = GridManager.Instance.GetPlantAt(gridPos);
        if (plantObj != null)
        {
            // 记录植物位置和状态
            heldPlant = plantObj;
            originalGridPos = gridPos;
            // Read before the tween below changes the scale.
            originalScale = plantObj.transform.localScale;
            
            // 从网格中临时移除
            GridManager.Instance.RemovePlant(gridPos);
            
            // 设置为手持状态
            isHoldingPlant = true;
            
            // 视觉效果：植物变小并跟随手套
            plantObj.transform.DOScale(originalScale * 0.8f, 0.2f);
            
            // 禁用植物的碰撞体（如果有）
            Collider2D[] colliders = plantObj.GetComponentsInChildren<Collider2D>();
            foreach (var collider in colliders)
            {
                // Child colliders stay off while the plant is carried. Both TryPlacePlant and
                // CancelPlantMove turn them back on.
                collider.enabled = false;
            }
            
            // 播放抓取音效
            if (AudioManager.Instance != null && !string.IsNullOrEmpty(grabSound))
                AudioManager.Instance.PlaySFX(grabSound);
        }
    }
    /// <summary>
    /// 尝试放置植物
    /// </summary>
    void TryPlacePlant()
    {
        if (!isHoldingPlant || heldPlant == null) 
            return;

        Vector3 worldPos = gloveObject.transform.position;
        Vector2Int gridPos = GridManager.Instance.WorldToGridPosition(worldPos);

        // On an occupied cell the click does nothing, and the plant stays in hand.
        if (!GridManager.Instance.IsCellOccupied(gridPos))
        {
            // 放置植物
            GridManager.Instance.PlacePlant(gridPos, heldPlant);
            
            // 恢复植物状态
            heldPlant.transform.DOScale(originalScale, 0.2f);
            
            // 重新启用碰撞体
            Collider2D[] colliders = heldPlant.GetComponentsInChildren<Collider2D>();
            foreach (var collider in colliders)
            {
                collider.enabled = true;
            }
            
            // 恢复植物颜色
            SpriteRenderer[] renderers = heldPlant.GetComponentsInChildren<SpriteRenderer>();
            foreach (var renderer in renderers)
            {
                // Resets every child renderer to opaque white, undoing the indicator's tint and
                // its 0.8 alpha.
                Color color = renderer.color;
                color.r = 1f;
                color.g = 1f;
                color.b = 1f;
                color.a = 1f;
                renderer.color = color;
            }
            
            // 更新植物的网格位置
            BasePlant plantComponent = heldPlant.GetComponent<BasePlant>();
            if (plantComponent != null)
            {
                // Keeps the plant's own grid position in step with the cell it was just placed in.
                plantComponent.SetGridPosition(gridPos);
            }

            // 播放放置特效（如果有）
            if (ParticleEffectManager.Instance != null && !string.IsNullOrEmpty(placeEffectType))
            {
                // At this point the plant sits on the glove's position, so the effect plays where
                // it was dropped.
                ParticleEffectManager.Instance.PlayEffect(placeEffectType, heldPlant.transform.position);
            }

            // 播放放置音效
            if (AudioManager.Instance != null && !string.IsNullOrEmpty(placeSound))
                AudioManager.Instance.PlaySFX(placeSound);

            // 清理状态
            heldPlant = null;
            // The held state is cleared before Deactivate, so Deactivate sees nothing in hand and
            // does not call CancelPlantMove, which would pull the placed plant back to its old
            // cell.
            isHoldingPlant = false;
            
            if (autoDeactivateAfterUse)
                Deactivate();
        }
    }
    /// <summary>
    /// 取消植物移动，将植物放回原位
    /// </summary>
    void CancelPlantMove()
    {
        // Returns early when nothing is held, so it is harmless to call from any right click or
        // deactivation.
        if (!isHoldingPlant || heldPlant == null) 
            return;

        // 放回原位
        GridManager.Instance.PlacePlant(originalGridPos, heldPlant);
        
        // 恢复植物状态
        heldPlant.transform.DOScale(originalScale, 0.2f);
        
        // 重新启用碰撞体
        Collider2D[] colliders = heldPlant.GetComponentsInChildren<Collider2D>();
        foreach (var collider in colliders)
        {
            // Matches TryPlacePlant: colliders, opaque white color, and grid position are all
            // restored, this time for the original cell.
            collider.enabled = true;
        }
        
        // 恢复植物颜色
        SpriteRenderer[] renderers = heldPlant.GetComponentsInChildren<SpriteRenderer>();
        foreach (var renderer in renderers)
        {
            Color color = renderer.color;
            color.r = 1f;
            color.g = 1f;
            color.b = 1f;
            color.a = 1f;
            renderer.color = color;
        }
        
        // 恢复植物的网格位置
        BasePlant plantComponent = heldPlant.GetComponent<BasePlant>();
        if (plantComponent != null)
        {
            // Puts the plant's own grid position back to the cell it was grabbed from.
            plantComponent.SetGridPosition(originalGridPos);
        }

        // 清理状态
        heldPlant = null;
        // Clearing these ends the carry, so Update stops moving the plant and the next left click
        // grabs again.
        isHoldingPlant = false;
    }

    void OnDestroy()
    {
        // The glove is a root object, so it is destroyed here. A plant still in hand is not
        // returned.
        if (gloveObject != null)
        {
            Destroy(gloveObject);
        }
    }
}
