/*
 * Fills a plant card's view from its card data and turns clicks into plant selection through the
 * CardManager singleton. Initialize binds the data and the click handler, then later calls to
 * UpdateCooldown and UpdateSunlightAvailability refresh the mask and the tint. Both the click
 * check and the tint ask HasEnoughSunlight, which looks up a SunlightManager once and keeps it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A plant card in the gameplay bar (and in the chosen row of the selection panel, which
/// replaces the click listener). Shows icon, name, cost, cooldown and sun availability.
/// </summary>
public class CardButton : MonoBehaviour
{
    [Header("卡片组件")]
    [SerializeField] private Image plantIcon;               // 植物图标
    [SerializeField] private TextMeshProUGUI plantNameText; // 植物名称
    [SerializeField] private TextMeshProUGUI sunCostText;   // 阳光消耗
    [SerializeField] private Image cooldownMask;            // 冷却遮罩（fillAmount）
    [SerializeField] private Button button;                 // 卡片按钮

    [Header("颜色设置")]
    [SerializeField] private Color availableColor = Color.white;                     // 阳光充足
    [SerializeField] private Color unavailableColor = new Color(0.5f, 0.5f, 0.5f, 1f); // 阳光不足

    private CardManager.PlantCardData cardData;
    private int cardIndex = -1;
    private SunlightManager sunlightManager;

    /// <summary>
    /// Null until Initialize is given non-null data.
    /// </summary>
    public string PlantName => cardData != null ? cardData.plantName : null;

    public void Initialize(CardManager.PlantCardData data, int index)
    {
        cardData = data;
        cardIndex = index;
        // References are resolved even for null data; with null data the earlier visuals stay and
        // the click handler exits at once.
        FindReferences();

        if (data == null)
        {
            return;
        }

        if (plantIcon != null && data.plantIcon != null)
        {
            plantIcon.sprite = data.plantIcon;
        }
        if (plantNameText != null)
        {
            // A null or empty displayName falls back to the internal plantName.
            plantNameText.text = string.IsNullOrEmpty(data.displayName) ? data.plantName : data.displayName;
        }
        if (sunCostText != null)
        {
            sunCostText.text = data.sunCost.ToString();
        }

        // A remaining time of 0 gives fillAmount 0, so a new card starts with no cooldown mask.
        UpdateCooldown(0f, data.cooldownTime);

        if (button != null)
        {
            // Clearing first means calling Initialize again replaces the handler instead of
            // stacking it, and it also drops any listener added before this call.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnCardClicked);
        }
    }

    private void FindReferences()
    {
        // Only fields left unset are looked up, by child name; a missing child leaves the field
        // null, and later code skips null parts.
        if (plantIcon == null)
            plantIcon = transform.Find("PlantIcon")?.GetComponent<Image>();
        if (plantNameText == null)
            plantNameText = transform.Find("PlantNameText")?.GetComponent<TextMeshProUGUI>();
        if (sunCostText == null)
            sunCostText = transform.Find("SunCostText")?.GetComponent<TextMeshProUGUI>();
        if (cooldownMask == null)
            cooldownMask = transform.Find("CooldownMask")?.GetComponent<Image>();
        if (button == null)
            button = GetComponent<Button>();
    }

    private void OnCardClicked()
    {
        if (cardData == null)
        {
            return;
        }

        CardManager cardManager = CardManager.Instance;
        string plantName = cardData.plantName;

        // 再次点击已选中的卡片总是可以取消选择
        if (cardManager.GetCurrentlySelectedPlant() == plantName)
        {
            cardManager.SelectPlant(plantName);
            return;
        }

        // The cooldown and sun checks come after the deselect branch, so a selected card can still
        // be deselected when it has become unavailable.
        if (cardManager.IsPlantInCooldown(plantName) || !HasEnoughSunlight())
        {
            Debug.Log($"卡片 {plantName} 不可用（冷却中或阳光不足）");
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX(cardManager.GetCardUnavailableSound());
            }
            return;
        }

        cardManager.SelectPlant(plantName);
    }

    private bool HasEnoughSunlight()
    {
        if (sunlightManager == null)
        {
            sunlightManager = FindObjectOfType<SunlightManager>();
        }
        // With no SunlightManager the current sun counts as 0, so only cards costing 0 or less are
        // affordable.
        int current = sunlightManager != null ? sunlightManager.CurrentSunlight : 0;
        return cardData != null && cardData.sunCost <= current;
    }

    public void UpdateCooldown(float remaining, float total)
    {
        if (cooldownMask == null)
        {
            return;
        }
        // Example: remaining 3 of total 6 gives 0.5. A total of 0 or less gives 0 and avoids
        // dividing by zero. Clamp01 keeps the value in 0 to 1 when remaining exceeds total.
        cooldownMask.fillAmount = total > 0f ? Mathf.Clamp01(remaining / total) : 0f;
    }

    public void UpdateSunlightAvailability()
    {
        if (cardData == null)
        {
            return;
        }

        // The icon and the card background get the same tint.
        Color color = HasEnoughSunlight() ? availableColor : unavailableColor;
        if (plantIcon != null)
        {
            plantIcon.color = color;
        }
        Image background = GetComponent<Image>();
        if (background != null)
        {
            background.color = color;
        }
    }
}
