/*
 * Converts between world positions and lawn cells, and records which plant object occupies each
 * cell. Placing a plant moves it to its cell centre. Lookups drop entries whose object has been
 * destroyed, so a destroyed plant frees its cell the next time that cell is queried. Zombies are
 * not tracked in the dictionary; HasZombieColliderAt finds them with a physics overlap.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lawn grid. A cell is (x = column, y = row), row 0 at the bottom; gridOrigin is the centre
/// of cell (0,0).
/// </summary>
public class GridManager : MonoBehaviour
{
    public static GridManager Instance { get; private set; }

    [Header("网格设置")]
    public int columns = 9;                                          // 列数
    [SerializeField] private int rows = 5;                           // 行数
    [SerializeField] private Vector2 gridOrigin = new Vector2(-4f, -2f); // 格子(0,0)的中心
    [SerializeField] private Vector2 cellSize = new Vector2(1f, 1f);     // 格子大小

    // 网格位置 -> 植物对象
    private readonly Dictionary<Vector2Int, GameObject> plants = new Dictionary<Vector2Int, GameObject>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // 世界坐标 -> 网格坐标（取最近的格子）
    public Vector2Int WorldToGridPosition(Vector3 worldPosition)
    {
        // A zero cell size falls back to 1 so the division cannot give infinity or NaN. Example
        // with origin (-4,-2) and 1×1 cells: world (0.4, -1.6) gives x = round(4.4) = 4 and y =
        // round(0.4) = 0, so cell (4,0). The result may lie outside the grid, and nothing here
        // checks it.
        float width = cellSize.x != 0f ? cellSize.x : 1f;
        float height = cellSize.y != 0f ? cellSize.y : 1f;
        int x = Mathf.RoundToInt((worldPosition.x - gridOrigin.x) / width);
        int y = Mathf.RoundToInt((worldPosition.y - gridOrigin.y) / height);
        return new Vector2Int(x, y);
    }

    // 网格坐标 -> 格子中心的世界坐标
    public Vector2 GridToWorldPosition(Vector2Int gridPosition)
    {
        // Reverses WorldToGridPosition when the cell size is nonzero. It does no range check, so
        // cells off the lawn still map to a position.
        return new Vector2(gridOrigin.x + gridPosition.x * cellSize.x, gridOrigin.y + gridPosition.y * cellSize.y);
    }

    public bool IsValidGridPosition(Vector2Int gridPosition)
    {
        return gridPosition.x >= 0 && gridPosition.x < columns && gridPosition.y >= 0 && gridPosition.y < rows;
    }

    // 草坪外的格子也视为已占用
    public bool IsCellOccupied(Vector2Int gridPosition)
    {
        if (!IsValidGridPosition(gridPosition))
        {
            // Off-lawn cells count as occupied, so an occupancy check alone also rejects them.
            return true;
        }
        return GetPlantAt(gridPosition) != null;
    }

    public void PlacePlant(Vector2Int gridPosition, GameObject plant)
    {
        if (plant == null)
        {
            return;
        }
        if (!IsValidGridPosition(gridPosition))
        {
            Debug.LogWarning($"无效的网格位置 ({gridPosition.x}, {gridPosition.y})，无法放置植物");
            return;
        }

        // Replaces any earlier entry for the cell; the object stored there before is neither moved
        // nor destroyed.
        plants[gridPosition] = plant;
        Vector2 center = GridToWorldPosition(gridPosition);
        // Keeps the plant's own z, so only its x and y snap to the cell centre.
        plant.transform.position = new Vector3(center.x, center.y, plant.transform.position.z);
    }

    public void RemovePlant(Vector2Int gridPosition)
    {
        plants.Remove(gridPosition);
    }

    public GameObject GetPlantAt(Vector2Int gridPosition)
    {
        GameObject plant;
        if (!plants.TryGetValue(gridPosition, out plant))
        {
            return null;
        }
        // Unity's overloaded == makes a destroyed object compare equal to null, so this catches
        // plants destroyed elsewhere.
        if (plant == null)
        {
            // 植物已被销毁，释放格子
            plants.Remove(gridPosition);
            return null;
        }
        return plant;
    }

    public bool HasZombieColliderAt(Vector2Int gridPosition, LayerMask zombieLayer)
    {
        Vector2 center = GridToWorldPosition(gridPosition);
        // The box is 90% of a cell (0.9×0.9 with 1×1 cells), so colliders that only touch the
        // cell's edge from a neighbouring cell are less likely to count. The cell is not
        // range-checked.
        Collider2D[] hits = Physics2D.OverlapBoxAll(center, cellSize * 0.9f, 0f, zombieLayer);
        return hits != null && hits.Length > 0;
    }
}
