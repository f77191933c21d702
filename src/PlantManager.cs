/*
 * Keeps plant names mapped to placeable prefabs, preview prefabs and icons, drives the placement
 * previews and spawns plants onto grid cells. Awake keeps one Instance and fills the lookup
 * dictionaries from the inspector lists. CreatePlantPreview spawns a grid-snapped preview and a
 * cursor-following preview with their scripts and 2D colliders disabled, and Update moves both
 * every frame. Moving the grid preview also tints it and sets isPreviewValid from GridManager's
 * occupancy and bounds checks for the cell under the mouse. PlaceCurrentPlantAtMouse uses that
 * flag and the current name to call CreatePlant, which registers the new plant with GridManager
 * and tracks it in activePlants until RemovePlant or OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One inspector entry per plant. plantName may be left empty; InitializePrefabDictionaries then
/// writes the resolved name back into the entry.
/// </summary>
[System.Serializable]
public class PlantPrefabPair
{
    public string plantName;
    public GameObject plantPrefab;
    public GameObject previewPrefab;
    public GameObject cursorPreviewPrefab;
    /// <summary>
    /// Added to the snapped cell centre of the grid preview only; the cursor preview ignores it.
    /// </summary>
    public Vector2 previewPositionOffset = Vector2.zero;
}

/// <summary>
/// 植物管理器，用于管理植物实例化和操作
/// </summary>
public class PlantManager : MonoBehaviour
{
    // 单例实例
    public static PlantManager Instance { get; private set; }
    
    [Header("植物预制体配置")]
    public List<PlantPrefabPair> plantPrefabPairs = new List<PlantPrefabPair>();
    
    [Header("预览设置")]
    [SerializeField] private Color validPlacementColor = new Color(1f, 1f, 1f, 0.7f); // 有效位置颜色
    [SerializeField] private Color invalidPlacementColor = new Color(1f, 0.5f, 0.5f, 0.7f); // 无效位置颜色
    /// <summary>
    /// Added to the y of both previews, so the grid preview's final height is cell centre +
    /// previewPositionOffset.y + this value.
    /// </summary>
    [SerializeField] private float cursorPreviewOffset; // 鼠标跟随预览预制体的偏移量
    
    // 当前预览的植物
    private GameObject currentGridPreviewObject;
    private SpriteRenderer[] gridPreviewRenderers; // 存储预览植物的所有渲染器
    private GameObject currentCursorPreviewObject;
    private SpriteRenderer[] cursorPreviewRenderers; // 存储鼠标跟随预览的渲染器
    /// <summary>
    /// Set by CreatePlantPreview and cleared only by ClearCurrentPreviewPlantName.
    /// DestroyPlantPreview leaves it in place, so PlaceCurrentPlantAtMouse keeps using the last
    /// name and the last validity flag until it is cleared.
    /// </summary>
    private string currentPreviewPlantName;
    
    // 存储所有激活的植物
    private List<BasePlant> activePlants = new List<BasePlant>();
    
    // 方便快速查询的字典
    private Dictionary<string, GameObject> plantPrefabDict = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> previewPrefabDict = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> cursorPreviewPrefabDict = new Dictionary<string, GameObject>();
    
    [Header("植物图标")]
    [SerializeField] private List<PlantIconData> plantIcons = new List<PlantIconData>(); // 存储植物图标的列表
    private Dictionary<string, Sprite> plantIconDict = new Dictionary<string, Sprite>(); // 快速查询的字典
    
    [Header("检测设置")]
    [SerializeField] private LayerMask zombieLayer; // 僵尸所在的层
    
    /// <summary>
    /// Starts as true and changes only when UpdateGridPreviewPosition runs, which needs a live grid
    /// preview.
    /// </summary>
    private bool isPreviewValid = true;
    
    private void Awake()
    {
        // 单例防止残留实例
        if (Instance == null) 
        {
            // A duplicate is destroyed and returns before building any dictionary. Its OnDestroy
            // then skips cleanup because Instance is not that object.
            Instance = this;
        }
        else 
        {
            // 如果已经存在实例，销毁新创建的实例
            Destroy(gameObject);
            return;
        }
        
        // 初始化植物预制体字典
        InitializePrefabDictionaries();
        
        // 初始化植物图标字典
        InitializePlantIcons();
    }
    
    private void Update()
    {
        // 更新预览位置
        if (currentGridPreviewObject != null)
        {
            // CreatePlantPreview also calls this once directly, so the preview is placed and
            // tinted before the first Update.
            UpdateGridPreviewPosition();
        }
        
        if (currentCursorPreviewObject != null)
        {
            UpdateCursorPreviewPosition();
        }
    }
    
    /// <summary>
    /// 初始化预制体字典
    /// </summary>
    private void InitializePrefabDictionaries()
    {
        // The dictionaries are rebuilt from scratch, so running this again reflects edits to
        // plantPrefabPairs. Duplicate names overwrite, so the later entry in the list wins.
        plantPrefabDict.Clear();
        previewPrefabDict.Clear();
        cursorPreviewPrefabDict.Clear();
        
        // Entries with no plantPrefab are skipped entirely, even when they carry preview prefabs.
        // Each kept entry that resolves a name ends up with a value in all three dictionaries.
        foreach (var pair in plantPrefabPairs)
        {
            if (pair.plantPrefab != null)
            {
                // 如果没有指定植物名称，从预制体获取
                string plantName = !string.IsNullOrEmpty(pair.plantName) ? 
                    pair.plantName : 
                    (pair.plantPrefab.GetComponent<BasePlant>() != null ? 
                        pair.plantPrefab.GetComponent<BasePlant>().plantName : 
                        pair.plantPrefab.name);
                
                // The name comes from the entry, then from BasePlant.plantName, then from the
                // prefab's object name. The last choice applies only when the prefab has no
                // BasePlant, so a BasePlant with an empty plantName lands here and the entry is
                // skipped.
                if (string.IsNullOrEmpty(plantName))
                {
                    Debug.LogWarning($"植物预制体 {pair.plantPrefab.name} 没有指定名称");
                    continue;
                }
                
                // 记录解析出的名称，预览偏移按此名称查找
                pair.plantName = plantName;
                
                // 添加实际预制体到字典，这是用于实际游戏中放置的
                plantPrefabDict[plantName] = pair.plantPrefab;
                
                // 添加预览预制体到字典（主要是网格预览）
                if (pair.previewPrefab != null)
                {
                    // The grid preview falls back to the plant prefab. The cursor preview falls
                    // back to the grid preview prefab first and then to the plant prefab.
                    previewPrefabDict[plantName] = pair.previewPrefab;
                    Debug.Log($"植物 '{plantName}' 已匹配预览预制体: '{pair.previewPrefab.name}'");
                }
                else if (pair.plantPrefab != null)
                {
                    // 如果没有指定专门的预览预制体，使用实际预制体作为默认预览
                    previewPrefabDict[plantName] = pair.plantPrefab;
                    Debug.LogWarning($"植物 '{plantName}' 没有专门的预览预制体，将使用植物预制体作为预览");
                }
                
                // 添加鼠标跟随预览预制体到字典
                if (pair.cursorPreviewPrefab != null)
                {
                    cursorPreviewPrefabDict[plantName] = pair.cursorPreviewPrefab;
                    Debug.Log($"植物 '{plantName}' 已匹配鼠标跟随预览预制体: '{pair.cursorPreviewPrefab.name}'");
                }
                else if (pair.previewPrefab != null)
                {
                    // 如果没有指定专门的鼠标跟随预览预制体，使用网格预览预制体作为默认
                    cursorPreviewPrefabDict[plantName] = pair.previewPrefab;
                    Debug.LogWarning($"植物 '{plantName}' 没有专门的鼠标跟随预览预制体，将使用预览预制体");
                }
                else if (pair.plantPrefab != null)
                {
                    // 如果没有预览预制体，使用实际预制体作为默认
                    cursorPreviewPrefabDict[plantName] = pair.plantPrefab;
                    Debug.LogWarning($"植物 '{plantName}' 没有任何预览预制体，将使用植物预制体作为鼠标跟随预览");
                }
            }
        }
        
        Debug.Log($"初始化完成。共添加了 {plantPrefabDict.Count} 个植物预制体, {previewPrefabDict.Count} 个预览预制体, {cursorPreviewPrefabDict.Count} 个鼠标跟随预览预制体。");
    }
    
    /// <summary>
    /// 初始化植物图标字典
    /// </summary>
    private void InitializePlantIcons()
    {
        // Only entries with both a sprite and a non-empty name are kept, and a repeated name keeps
        // its last sprite. GetPlantSprite adds more icons to this dictionary at runtime.
        plantIconDict.Clear();
        
        // 从序列化的植物图标列表中加载图标到字典
        foreach (var iconData in plantIcons)
        {
            if (iconData.sprite != null && !string.IsNullOrEmpty(iconData.plantName))
            {
                plantIconDict[iconData.plantName] = iconData.sprite;
                Debug.Log($"添加植物图标: {iconData.plantName}");
            }
        }
    }
    
    /// <summary>
    /// 获取植物预制体
    /// </summary>
    public GameObject GetPlantPrefab(string plantName)
    {
        // A missing name logs a warning and returns null. plantName must not be null, because
        // Dictionary.TryGetValue throws on a null key.
        if (plantPrefabDict.TryGetValue(plantName, out GameObject prefab))
        {
            return prefab;
        }
        
        Debug.LogWarning($"找不到名为 {plantName} 的植物预制体");
        return null;
    }
    
    /// <summary>
    /// 获取预览预制体
    /// </summary>
    private GameObject GetPreviewPrefab(string plantName)
    {
        // Initialisation gives every plant key a preview entry, so the fallback is reached only
        // for names missing from both dictionaries, and it then returns null.
        if (previewPrefabDict.TryGetValue(plantName, out GameObject prefab))
        {
            return prefab;
        }
        
        // 如果没有预览预制体，使用实际预制体
        Debug.LogWarning($"没有为 {plantName} 找到专门的预览预制体，将使用植物预制体作为预览");
        return GetPlantPrefab(plantName);
    }
    
    /// <summary>
    /// 获取植物图标
    /// </summary>
    public Sprite GetPlantSprite(string plantName)
    {
        // Lookup order is the icon dictionary, then the first SpriteRenderer and then the first UI
        // Image under the prefab. A sprite found on the prefab is cached, but a miss is not, so a
        // plant without an icon is searched and warned about on every call.
        if (string.IsNullOrEmpty(plantName))
            return null;
        
        // 首先尝试从字典获取
        if (plantIconDict.TryGetValue(plantName, out Sprite sprite))
        {
            return sprite;
        }
        
        // 如果字典中没有，尝试从植物预制体中获取
        GameObject plantPrefab = GetPlantPrefab(plantName);
        if (plantPrefab != null)
        {
            // 尝试从SpriteRenderer获取植物图片
            SpriteRenderer renderer = plantPrefab.GetComponentInChildren<SpriteRenderer>();
            if (renderer != null && renderer.sprite != null)
            {
                // 将图标缓存到字典中以便下次使用
                plantIconDict[plantName] = renderer.sprite;
                return renderer.sprite;
            }
            
            // 尝试从UI Image获取植物图片
            UnityEngine.UI.Image imageComponent = plantPrefab.GetComponentInChildren<UnityEngine.UI.Image>();
            if (imageComponent != null && imageComponent.sprite != null)
            {
                // 将图标缓存到字典中以便下次使用
                plantIconDict[plantName] = imageComponent.sprite;
                return imageComponent.sprite;
            }
        }
        
        Debug.LogWarning($"无法找到植物 {plantName} 的图标");
        return null;
    }
    
    /// <summary>
    /// 创建植物预览
    /// </summary>
    /// <param name="plantName">植物名称</param>
    public void CreatePlantPreview(string plantName)
{
    // 记住当前预览的植物名称
    currentPreviewPlantName = plantName;
    
    // The name is stored before the old previews are destroyed. If the preview prefab lookup fails
    // below, no preview exists but the name stays set.
    Debug.Log($"创建植物预览: {plantName}");
    
    // 销毁现有预览
    DestroyPlantPreview();
    
    // 获取植物预览预制体 (专门用于网格预览)
    GameObject previewPrefab = GetPreviewPrefab(plantName);
    if (previewPrefab == null)
    {
        Debug.LogError($"无法找到植物 {plantName} 的预览预制体");
        return;
    }
    
    // 生成预览预制体作为PlantManager的子对象
    currentGridPreviewObject = Instantiate(previewPrefab);
    
    // 将预览对象设置为当前对象（PlantManager）的子对象
    currentGridPreviewObject.transform.SetParent(transform);
    
    // 预览名称
    currentPreviewPlantName = plantName;
    
    // 禁用网格预览对象上的所有脚本和碰撞体
    foreach (var script in currentGridPreviewObject.GetComponentsInChildren<MonoBehaviour>())
    {
        // For an active prefab, Awake and OnEnable of these scripts have already run inside
        // Instantiate. Disabling them here stops Start and Update on the preview copies, and
        // turning off the colliders keeps the previews out of physics queries.
        script.enabled = false;
    }
    
    foreach (var collider in currentGridPreviewObject.GetComponentsInChildren<Collider2D>())
    {
        collider.enabled = false;
    }
    
    // 收集网格预览对象的所有渲染器以便修改颜色
    gridPreviewRenderers = currentGridPreviewObject.GetComponentsInChildren<SpriteRenderer>();
    foreach (var renderer in gridPreviewRenderers)
    {
        if (renderer != null)
        {
            // 初始化为可放置状态
            renderer.color = validPlacementColor;
        }
    }
    
    // 设置初始位置
    currentGridPreviewObject.transform.position = new Vector3(0, 0, -1);
    
    // 获取并实例化鼠标跟随预览预制体
    GameObject cursorPreviewPrefab;
    // When the name has no cursor entry, no cursor preview is created, and the field stays null
    // after DestroyPlantPreview, so Update skips it.
    if (cursorPreviewPrefabDict.TryGetValue(plantName, out cursorPreviewPrefab))
    {
        currentCursorPreviewObject = Instantiate(cursorPreviewPrefab);
        // 将预览对象设置为当前对象（PlantManager）的子对象
        currentCursorPreviewObject.transform.SetParent(transform);
        
        // 禁用鼠标跟随预览对象上的所有脚本和碰撞体
        foreach (var script in currentCursorPreviewObject.GetComponentsInChildren<MonoBehaviour>())
        {
            script.enabled = false;
        }
        
        foreach (var collider in currentCursorPreviewObject.GetComponentsInChildren<Collider2D>())
        {
            collider.enabled = false;
        }
        
        // 收集鼠标跟随预览对象的所有渲染器
        cursorPreviewRenderers = currentCursorPreviewObject.GetComponentsInChildren<SpriteRenderer>();
    }
    
    // 更新位置
    UpdateGridPreviewPosition();
    
    // The cursor preview is not positioned here; it first moves on the next Update.
    Debug.Log($"已创建植物 '{plantName}' 的预览，作为草坪管理器的子对象");
}
    
    /// <summary>
    /// 更新网格预览位置
    /// </summary>
    private void UpdateGridPreviewPosition()
    {
        // Camera.main must exist; the mouse is converted to world space, snapped to a grid cell
        // and tested for being unoccupied and inside the grid.
        if (currentGridPreviewObject == null || GridManager.Instance == null)
            return;
            
        // 获取鼠标位置
        Vector2 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        
        // 转换为网格坐标
        Vector2Int gridPosition = GridManager.Instance.WorldToGridPosition(mouseWorldPos);
        
        // 检查该位置是否可以放置植物
        bool isValidPosition = GridManager.Instance != null && !GridManager.Instance.IsCellOccupied(gridPosition) && GridManager.Instance.IsValidGridPosition(gridPosition);
        
        // 额外的僵尸碰撞检测
        if (GridManager.Instance.HasZombieColliderAt(gridPosition, zombieLayer) && isValidPosition)
        {
            // 虽然碰撞检测显示有碰撞，但GridManager已经判定为可放置
            isValidPosition = true;
        }
        
        // 根据位置有效性更改预览颜色
        foreach (var renderer in gridPreviewRenderers)
        {
            if (renderer != null)
            {
                // Every sprite of the grid preview is tinted, so a multi-part preview shows the
                // valid or invalid colour as a whole.
                renderer.color = isValidPosition ? validPlacementColor : invalidPlacementColor;
            }
        }
        
        // 保存预览位置状态
        isPreviewValid = isValidPosition;
        
        // 设置网格预览对象的世界位置，更严格地吸附到网格中心
        Vector2 worldPosition = GridManager.Instance.GridToWorldPosition(gridPosition);
        
        // 应用位置偏移
        Vector2 positionOffset = Vector2.zero;
        // The offset is found by a linear search comparing pair.plantName, which initialisation
        // fills with the name from BasePlant or the prefab when it was left empty.
        foreach (var pair in plantPrefabPairs)
        {
            // The first matching entry wins, and with no match the offset stays zero. Entries
            // skipped during initialisation keep their empty name and never match a real name.
            if (pair.plantName == currentPreviewPlantName)
            {
                positionOffset = pair.previewPositionOffset;
                break;
            }
        }
        
        // 网格预览对象保持在网格位置，便于准确预览放置效果
        currentGridPreviewObject.transform.position = new Vector3(
            worldPosition.x + positionOffset.x,
            worldPosition.y + positionOffset.y + cursorPreviewOffset,
            -5
        );
    }
    
    /// <summary>
    /// 更新鼠标跟随预览的位置
    /// </summary>
    private void UpdateCursorPreviewPosition()
    {
        // Unlike the grid preview this one follows the raw mouse position without snapping, offset
        // only upward by cursorPreviewOffset.
        if (currentCursorPreviewObject == null)
            return;
            
        // 获取鼠标位置
        Vector2 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        
        // 设置鼠标跟随对象位置 - 相对于鼠标位置
        currentCursorPreviewObject.transform.position = new Vector3(
            mouseWorldPos.x,
            mouseWorldPos.y + cursorPreviewOffset,
            -5 // 确保z在负数，使植物在游戏对象之前显示
        );
    }
    
    /// <summary>
    /// 销毁预览
    /// </summary>
    public void DestroyPlantPreview()
    {
        // References are nulled straight away so Update stops moving the previews, even though
        // Destroy only takes effect at the end of the frame.
        if (currentGridPreviewObject != null)
        {
            Destroy(currentGridPreviewObject);
            currentGridPreviewObject = null;
            gridPreviewRenderers = null;
        }
        
        if (currentCursorPreviewObject != null)
        {
            Destroy(currentCursorPreviewObject);
            currentCursorPreviewObject = null;
            cursorPreviewRenderers = null;
        }
    }
    
    /// <summary>
    /// 清除当前预览的植物名称
    /// </summary>
    public void ClearCurrentPreviewPlantName()
    {
        currentPreviewPlantName = null;
    }
    
    /// <summary>
    /// 在预览位置放置植物
    /// </summary>
    public BasePlant PlaceCurrentPlantAtMouse()
    {
        // 记录放置尝试
        Debug.Log($"尝试放置植物，当前预览植物: {currentPreviewPlantName}, 预览状态: {isPreviewValid}");
        
        // Both checks use state left by earlier calls. The name persists after the preview is
        // destroyed, and isPreviewValid reflects the last frame's preview, not a fresh test.
        if (string.IsNullOrEmpty(currentPreviewPlantName))
        {
            Debug.LogWarning($"无法放置植物：未选择植物 (isValid: {isPreviewValid})");
            return null;
        }
        
        // 确保预览状态是有效的
        if (!isPreviewValid)
        {
            Debug.LogWarning($"无法放置植物：预览无效 (plantName: {currentPreviewPlantName})");
            return null;
        }
        
        // 获取鼠标位置
        Vector2 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        
        // 转换为网格坐标
        Vector2Int gridPosition = GridManager.Instance.WorldToGridPosition(mouseWorldPos);
        
        // The cell is computed again from the current mouse position rather than taken from the
        // preview, which matches the previewed cell when called in the same frame as Update.
        Debug.Log($"尝试在网格位置 ({gridPosition.x}, {gridPosition.y}) 放置植物: {currentPreviewPlantName}");
        
        // 创建植物
        BasePlant plant = CreatePlant(currentPreviewPlantName, gridPosition);
        
        // 在返回非null实例之前实际放置植物
        if (plant != null)
        {
            // 植物已经在CreatePlant中通过GridManager.PlacePlant放置
            Debug.Log($"成功放置植物: {currentPreviewPlantName}");
            return plant;
        }
        
        Debug.LogError($"放置植物失败: {currentPreviewPlantName}");
        return null;
    }
    
    /// <summary>
    /// 在指定网格位置创建植物
    /// </summary>
    public BasePlant CreatePlant(string plantName, Vector2Int gridPosition)
    {
        // 检查位置是否已被占用
        if (GridManager.Instance.IsCellOccupied(gridPosition))
        {
            // This is the only placement check here, and it also covers callers that bypass the
            // preview flag.
            Debug.Log($"位置 ({gridPosition.x}, {gridPosition.y}) 已被占用，无法放置植物");
            return null;
        }
        
        // 获取对应世界坐标，更精确地吸附到网格中心
        Vector2 worldPosition = GridManager.Instance.GridToWorldPosition(gridPosition);
        
        // 获取植物预制体
        GameObject prefab = GetPlantPrefab(plantName);
        if (prefab == null)
        {
            Debug.LogError($"找不到植物预制体: {plantName}");
            return null;
        }
        
        // 实例化植物，保留原始的预制体名称
        GameObject plantObj = Instantiate(prefab, 
            new Vector3(worldPosition.x, worldPosition.y, 0), 
            Quaternion.identity);
        
        // Only the root object is searched for BasePlant. SetParent keeps the world position by
        // default, so the plant stays on the cell centre at z 0.
        BasePlant basePlant = plantObj.GetComponent<BasePlant>();
        
        // 设置Grid位置和父对象 - 使用transform.SetParent将植物作为当前对象的子对象
        plantObj.transform.SetParent(transform);
        
        // 设置Grid位置
        if (basePlant != null)
        {
            // 设置植物在网格中的位置
            basePlant.plantName = plantName;
            // plantName is overwritten with the lookup key, so a later GetPlantPrefab or
            // GetPlantSprite with this name finds the same entries.
            basePlant.SetGridPosition(gridPosition);
            
            // 在网格中标记为已占用
            GridManager.Instance.PlacePlant(gridPosition, plantObj);
            
            // 将植物添加到激活列表
            activePlants.Add(basePlant);
            
            Debug.Log($"创建了植物 {plantName} 在位置 ({gridPosition.x}, {gridPosition.y})，作为PlantManager的子对象");
            
            return basePlant;
        }
        else
        {
            Debug.LogError($"植物预制体 {plantName} 没有BasePlant组件");
            // A prefab without BasePlant is destroyed before GridManager is touched, so the cell
            // stays free and nothing is added to activePlants.
            Destroy(plantObj);
            return null;
        }
    }
    
    /// <summary>
    /// 移除植物
    /// </summary>
    public void RemovePlant(BasePlant plant)
    {
        // The cell is freed with the plant's own GridPosition. Logging plantName after Destroy
        // works because destruction is deferred to the end of the frame.
        if (plant == null)
            return;
            
        // 从网格中移除
        GridManager.Instance.RemovePlant(plant.GridPosition);
        
        // 从激活列表中移除
        activePlants.Remove(plant);
        
        // 销毁植物对象
        Destroy(plant.gameObject);
        
        Debug.Log($"销毁植物 {plant.plantName}");
    }
    
    /// <summary>
    /// 获取所有植物
    /// </summary>
    public List<BasePlant> GetAllActivePlants()
    {
        // A copy is returned so callers can iterate it while RemovePlant changes the real list.
        return new List<BasePlant>(activePlants);
    }
    
    /// <summary>
    /// 当前预览是否有效
    /// </summary>
    public bool IsPreviewValid => isPreviewValid;
    
    /// <summary>
    /// 获取当前预览的植物名称
    /// </summary>
    public string CurrentPreviewPlantName => currentPreviewPlantName;
    
    /// <summary>
    /// 当引用被销毁时
    /// </summary>
    private void OnDestroy()
    {
        // 确保在销毁时清理静态引用
        if (Instance == this)
        {
            // 销毁所有子植物
            foreach (var plant in new List<BasePlant>(activePlants))
            {
                // A copy is iterated so the list can be cleared afterwards. Plants already
                // destroyed elsewhere compare equal to null under Unity's overloaded operator and
                // are skipped.
                if (plant != null)
                {
                    Destroy(plant.gameObject);
                }
            }
            activePlants.Clear();
            
            // 销毁现有预览
            if (currentGridPreviewObject != null)
            {
                Destroy(currentGridPreviewObject);
                currentGridPreviewObject = null;
            }
            
            if (currentCursorPreviewObject != null)
            {
                Destroy(currentCursorPreviewObject);
                currentCursorPreviewObject = null;
            }
            
            Debug.Log("PlantManager实例被销毁 - 重置静态引用");
            // Instance is cleared only by the object that holds it, so a later PlantManager can
            // register in its own Awake.
            Instance = null;
        }
    }
}

/// <summary>
/// 植物图标数据类，用于在Inspector中配置植物和图标的映射
/// </summary>
[System.Serializable]
public class PlantIconData
{
    /// <summary>
    /// Used as the key that GetPlantSprite looks up, so it must equal the name the plant is
    /// registered under in PlantManager.
    /// </summary>
    public string plantName;    // 植物名称，必须与植物预制体的名称匹配
    public Sprite sprite;       // 植物图标
}
