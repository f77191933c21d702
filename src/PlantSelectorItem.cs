/*
 * Shows one choosable plant, with its icon, sun cost and selection marker, and reports clicks to
 * its owner by plant name. Initialize fills it from the card data and replaces the button's
 * listeners with one that forwards the name. The owner, not the item, then decides the selection;
 * PlantSelectionPanel rebuilds all items after each change and passes the state in.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class PlantSelectorItem : MonoBehaviour
{
    [SerializeField] private Image plantIcon;       // 植物图标
    [SerializeField] private TextMeshProUGUI sunCostText; // 阳光价格
    [SerializeField] private Image selectedIndicator; // 选中指示器
    [SerializeField] private Button selectButton;   // 选择按钮

    private string plantName;       // 植物名称
    private bool isSelected;        // 是否被选中
    private Action<string> onPlantSelected; // 选择回调

    /// <summary>
    /// Unassigned references are found by child name or on this object itself. selectedIndicator
    /// has no such fallback, and UpdateSelectedState skips it when it is unset.
    /// </summary>
    void Awake()
    {
        // 确保所有引用都正确设置
        if (plantIcon == null)
            plantIcon = transform.Find("PlantIcon")?.GetComponent<Image>();
            
        if (sunCostText == null)
            sunCostText = transform.Find("SunCostText")?.GetComponent<TextMeshProUGUI>();
            
        if (selectButton == null)
            selectButton = GetComponent<Button>();

        if (selectButton != null)
        {
            // This listener lasts only until Initialize, whose RemoveAllListeners replaces it.
            selectButton.onClick.AddListener(OnButtonClick);
        }
    }

    /// <summary>
    /// 初始化植物选择项
    /// </summary>
    public void Initialize(CardManager.PlantCardData cardData, bool selected, Action<string> callback)
    {
        plantName = cardData.plantName;
        isSelected = selected;
        onPlantSelected = callback;
        
        // 设置图标
        if (plantIcon != null && cardData.plantIcon != null)
        {
            plantIcon.sprite = cardData.plantIcon;
            plantIcon.gameObject.SetActive(true);
        }
        else if (plantIcon != null)
        {
            // With no sprite the icon object is hidden, so the prefab's default image isn't shown.
            plantIcon.gameObject.SetActive(false);
        }
        
        // 设置阳光价格
        if (sunCostText != null)
        {
            sunCostText.text = cardData.sunCost.ToString();
        }
        
        // 更新选中状态
        UpdateSelectedState();
        
        // 添加按钮点击事件
        if (selectButton != null)
        {
            selectButton.onClick.RemoveAllListeners();
            // The lambda reads plantName at click time, so a later Initialize changes which name
            // is sent.
            selectButton.onClick.AddListener(() => {
                if (onPlantSelected != null)
                {
                    onPlantSelected(plantName);
                }
            });
        }
    }

    /// <summary>
    /// 更新选中状态
    /// </summary>
    private void UpdateSelectedState()
    {
        if (selectedIndicator != null)
        {
            // The marker follows isSelected, which Initialize, SetSelected or a click set.
            selectedIndicator.gameObject.SetActive(isSelected);
        }
    }

    /// <summary>
    /// 设置选中状态（供外部调用）
    /// </summary>
    public void SetSelected(bool selected)
    {
        isSelected = selected;
        UpdateSelectedState();
    }

    /// <summary>
    /// 获取植物名称（供外部调用）
    /// </summary>
    public string GetPlantName()
    {
        return plantName;
    }

    /// <summary>
    /// 按钮点击处理（内部函数）
    /// </summary>
    private void OnButtonClick()
    {
        // Flips the marker before notifying, so the highlight changes at once even if the owner
        // then refuses and rebuilds.
        isSelected = !isSelected;
        UpdateSelectedState();
        
        if (onPlantSelected != null)
        {
            onPlantSelected(plantName);
        }
    }
}
