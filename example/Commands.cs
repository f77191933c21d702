using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The player's side of the engine: typed commands become button presses, mouse presses, keys
/// and frames; "look" prints what the screen would show.
/// </summary>
public static class Commands
{
    private const string Help =
        "commands:\n" +
        "  click NAME       press the active button NAME (a plant name picks its selector item or card; card:NAME only the card)\n" +
        "  slide NAME VALUE move the slider NAME to VALUE\n" +
        "  hover NAME       point at NAME (its PointerEnter triggers)\n" +
        "  press X Y        left mouse press at world point X,Y (lawn cell (c,r) is at x=c-4, y=r-2)\n" +
        "  rpress X Y       right mouse press at world point X,Y\n" +
        "  move X Y         move the mouse to world point X,Y\n" +
        "  key K            press key K (Q shovel, F fertilizer, W glove)\n" +
        "  wait SECONDS     let the game run\n" +
        "  look [all]       print the screen (all: every active object)\n" +
        "  testmode on|off  unlock every plant card in the next GameScene (CardManager test mode)\n" +
        "  quit             leave";

    // Objects that follow the mouse with a lag (the tool cursors); press waits for them to arrive.
    private static readonly string[] MouseFollowers = { "ShovelObject", "FertilizerObject", "GloveObject" };

    /// <summary>Sets the prefs file and resources, registers the scenes and loads Main_menu.</summary>
    public static void Start(string prefsFile)
    {
        Host.PrefsFile = prefsFile;
        if (string.IsNullOrEmpty(Host.ResourcesRoot))
        {
            Host.ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
        }
        GameScenes.Register();
        SceneManager.LoadScene("Main_menu");
        Host.Step();
        // the scene is built at the end of the first frame; its Start methods run in the next one
        Host.Step();
    }

    /// <summary>Runs one command line; returns false when the player quits.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        if (line == null)
        {
            return false;
        }
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return true;
        }
        int space = line.IndexOf(' ');
        string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        string[] args = rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        switch (command)
        {
            case "click":
                Click(rest, output);
                break;
            case "slide":
                Slide(args, output);
                break;
            case "hover":
                Hover(rest, output);
                break;
            case "press":
                Press(args, 0, output);
                break;
            case "rpress":
                Press(args, 1, output);
                break;
            case "move":
                Move(args, output);
                break;
            case "key":
                Key(args, output);
                break;
            case "wait":
                Wait(args, output);
                break;
            case "look":
                Look(output, args.Length > 0 && args[0] == "all");
                break;
            case "testmode":
                GameScenes.TestMode = args.Length == 0 || args[0] == "on";
                output.WriteLine("test mode " + (GameScenes.TestMode ? "on" : "off") + " (from the next GameScene)");
                break;
            case "quit":
            case "exit":
                return false;
            default:
                output.WriteLine(Help);
                break;
        }
        return !Host.QuitRequested;
    }

    // ===================== commands =====================

    private static void Click(string name, TextWriter output)
    {
        if (name.Length == 0)
        {
            output.WriteLine("usage: click NAME");
            return;
        }
        Button button = FindButton(name);
        if (button == null)
        {
            output.WriteLine("no active button named " + name);
            return;
        }
        if (!button.interactable)
        {
            output.WriteLine(name + " is not interactable");
        }
        button.Press();
        Host.Step();
    }

    private static void Slide(string[] args, TextWriter output)
    {
        float value;
        if (args.Length < 2 || !TryFloat(args[args.Length - 1], out value))
        {
            output.WriteLine("usage: slide NAME VALUE");
            return;
        }
        string name = string.Join(" ", args, 0, args.Length - 1);
        Slider slider = FindActive<Slider>(s => s.gameObject.name == name);
        if (slider == null)
        {
            output.WriteLine("no active slider named " + name);
            return;
        }
        slider.value = value;
        output.WriteLine(name + " = " + Format(slider.value));
        Host.Step();
    }

    private static void Hover(string name, TextWriter output)
    {
        EventTrigger trigger = FindActive<EventTrigger>(t => t.gameObject.name == name);
        if (trigger == null)
        {
            GameObject target = FindActiveObject(name);
            output.WriteLine(target == null ? "no active object named " + name : name + " reacts to no pointer");
            return;
        }
        trigger.SendPointerEnter();
        Host.Step();
    }

    private static bool ReadPoint(string[] args, string usage, TextWriter output, out float x, out float y)
    {
        y = 0f;
        if (args.Length < 2 || !TryFloat(args[0], out x) || !TryFloat(args[1], out y))
        {
            x = 0f;
            output.WriteLine("usage: " + usage);
            return false;
        }
        return true;
    }

    private static void Move(string[] args, TextWriter output)
    {
        float x, y;
        if (!ReadPoint(args, "move X Y", output, out x, out y))
        {
            return;
        }
        Host.SetMouseWorld(x, y);
        Host.Step();
        SettleFollowers(x, y);
    }

    private static void Press(string[] args, int button, TextWriter output)
    {
        float x, y;
        if (!ReadPoint(args, (button == 0 ? "press" : "rpress") + " X Y", output, out x, out y))
        {
            return;
        }
        Host.SetMouseWorld(x, y);
        SettleFollowers(x, y);
        Host.PressMouse(button);
        Host.Step();
    }

    /// <summary>A tool cursor trails the mouse; the player's hand waits until it is there (at most 2 s).</summary>
    private static void SettleFollowers(float x, float y)
    {
        for (int frame = 0; frame < 120; frame++)
        {
            bool lagging = false;
            foreach (GameObject go in Host.LiveObjects())
            {
                if (go.activeInHierarchy && Array.IndexOf(MouseFollowers, go.name) >= 0)
                {
                    Vector3 p = go.transform.position;
                    if (Mathf.Abs(p.x - x) > 0.05f || Mathf.Abs(p.y - y) > 0.05f)
                    {
                        lagging = true;
                    }
                }
            }
            if (!lagging || Time.timeScale <= 0f)
            {
                return;
            }
            Host.Step();
        }
    }

    private static void Key(string[] args, TextWriter output)
    {
        KeyCode key;
        if (args.Length < 1 || !Enum.TryParse(args[0], true, out key))
        {
            output.WriteLine("usage: key K (a KeyCode name: Q, F or W)");
            return;
        }
        Host.PressKey(key);
        Host.Step();
    }

    private static void Wait(string[] args, TextWriter output)
    {
        float seconds;
        if (args.Length < 1 || !TryFloat(args[0], out seconds) || seconds < 0f)
        {
            output.WriteLine("usage: wait SECONDS");
            return;
        }
        Host.Run(seconds);
    }

    // ===================== finding things =====================

    private static T FindActive<T>(Func<T, bool> match) where T : Component
    {
        T found = null;
        foreach (GameObject go in Host.LiveObjects())
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            T component = go.GetComponent<T>();
            if (component != null && match(component))
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour == null || behaviour.enabled)
                {
                    // the last one created is on top, as a click would find it
                    found = component;
                }
            }
        }
        return found;
    }

    private static GameObject FindActiveObject(string name)
    {
        GameObject found = null;
        foreach (GameObject go in Host.LiveObjects())
        {
            if (go.activeInHierarchy && go.name == name)
            {
                found = go;
            }
        }
        return found;
    }

    /// <summary>
    /// The button named NAME; else the selector item of plant NAME (card selection); else the card
    /// of plant NAME (the chosen row or the gameplay bar). "card:NAME" asks for the card only.
    /// </summary>
    public static Button FindButton(string name)
    {
        if (name.StartsWith("card:"))
        {
            string plant = name.Substring(5);
            CardButton onlyCard = FindActive<CardButton>(c => c.PlantName == plant);
            return onlyCard != null ? onlyCard.GetComponent<Button>() : null;
        }
        Button button = FindActive<Button>(b => b.gameObject.name == name);
        if (button != null)
        {
            return button;
        }
        PlantSelectorItem item = FindActive<PlantSelectorItem>(i => i.GetPlantName() == name);
        if (item != null && item.GetComponent<Button>() != null)
        {
            return item.GetComponent<Button>();
        }
        CardButton card = FindActive<CardButton>(c => c.PlantName == name);
        if (card != null && card.GetComponent<Button>() != null)
        {
            return card.GetComponent<Button>();
        }
        return FindActive<Button>(b => string.Equals(b.gameObject.name, name, StringComparison.OrdinalIgnoreCase));
    }

    // ===================== look =====================

    private static void Look(TextWriter output, bool all)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("scene " + SceneManager.GetActiveScene().name + "  time " + Time.time.ToString("F1", CultureInfo.InvariantCulture)
            + "s  speed " + Format(Time.timeScale) + "x");
        CanvasScaler scaler = UnityEngine.Object.FindObjectOfType<CanvasScaler>();
        if (scaler != null)
        {
            sb.AppendLine("ui scale " + Format(scaler.scaleFactor));
        }
        SunlightManager sun = UnityEngine.Object.FindObjectOfType<SunlightManager>();
        if (sun != null)
        {
            sb.AppendLine("sun " + sun.CurrentSunlight);
        }
        // not CardManager.Instance: that getter would create a CardManager where there is none
        CardManager cards = UnityEngine.Object.FindObjectOfType<CardManager>();
        if (cards != null)
        {
            string selected = cards.GetCurrentlySelectedPlant();
            sb.AppendLine("stage " + cards.GetCurrentGameState() + (selected != null ? "  holding card " + selected : ""));
        }

        List<string> buttons = new List<string>();
        List<string> sliders = new List<string>();
        List<string> texts = new List<string>();
        List<string> plants = new List<string>();
        List<string> zombies = new List<string>();
        List<string> suns = new List<string>();
        List<string> others = new List<string>();
        int projectiles = 0;
        foreach (GameObject go in Host.LiveObjects())
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            if (all)
            {
                others.Add(go.name + " " + Pos(go.transform.position));
            }
            Button button = go.GetComponent<Button>();
            if (button != null)
            {
                buttons.Add(DescribeButton(button));
            }
            Slider slider = go.GetComponent<Slider>();
            if (slider != null)
            {
                sliders.Add(go.name + "=" + Format(slider.value) + " [" + Format(slider.minValue) + ".." + Format(slider.maxValue) + "]");
            }
            TextMeshProUGUI text = go.GetComponent<TextMeshProUGUI>();
            if (text != null && go.GetComponentInParent<Button>() == null && text.text.Length > 0)
            {
                texts.Add(go.name + " \"" + text.text + "\"");
            }
            BasePlant plant = go.GetComponent<BasePlant>();
            if (plant != null && plant.enabled)
            {
                plants.Add(plant.plantName + " cell " + CellText(plant.transform.position) + " " + Pos(plant.transform.position)
                    + " hp " + Format(plant.GetHealthPercentage() * plant.maxHealth) + "/" + Format(plant.maxHealth) + " " + plant.GetCurrentState());
            }
            BaseZombie zombie = go.GetComponent<BaseZombie>();
            if (zombie != null)
            {
                string armor = zombie.HasArmor() ? " " + zombie.GetArmorType() + " " + Format(zombie.GetArmorHealthPercentage() * 100f) + "%" : "";
                zombies.Add(go.name + " " + Pos(go.transform.position) + " hp " + Format(zombie.GetHealthPercentage() * zombie.maxHealth)
                    + "/" + Format(zombie.maxHealth) + armor + " " + zombie.GetCurrentState());
            }
            if (go.GetComponent<Sunlight>() != null)
            {
                Collider2D collider = go.GetComponent<Collider2D>();
                suns.Add("sun " + Pos(go.transform.position) + (collider != null && !collider.enabled ? " (collected)" : ""));
            }
            if (go.GetComponent<Projectile>() != null)
            {
                projectiles++;
            }
        }
        AppendList(sb, "buttons", buttons);
        AppendList(sb, "sliders", sliders);
        AppendList(sb, "texts", texts);
        AppendList(sb, "plants", plants);
        AppendList(sb, "zombies", zombies);
        AppendList(sb, "suns", suns);
        if (projectiles > 0)
        {
            sb.AppendLine("projectiles in flight: " + projectiles);
        }
        if (all)
        {
            AppendList(sb, "objects", others);
        }
        output.Write(sb.ToString());
        output.Flush();
    }

    private static string DescribeButton(Button button)
    {
        GameObject go = button.gameObject;
        string name = go.name;
        PlantSelectorItem item = go.GetComponent<PlantSelectorItem>();
        CardButton card = go.GetComponent<CardButton>();
        if (item != null)
        {
            name = item.GetPlantName() + " (selector)";
        }
        else if (card != null)
        {
            name = card.PlantName + " (card)";
        }
        StringBuilder sb = new StringBuilder(name);
        foreach (TextMeshProUGUI label in go.GetComponentsInChildren<TextMeshProUGUI>())
        {
            if (label.gameObject.activeInHierarchy && label.text.Length > 0 && label.text != name)
            {
                sb.Append(" \"" + label.text + "\"");
            }
        }
        if (!button.IsInteractable())
        {
            sb.Append(" [disabled]");
        }
        if (card != null)
        {
            Transform mask = go.transform.Find("CooldownMask");
            Image image = mask != null ? mask.GetComponent<Image>() : null;
            if (image != null && image.fillAmount > 0f)
            {
                sb.Append(" [cooldown " + Format(image.fillAmount * 100f) + "%]");
            }
        }
        return sb.ToString();
    }

    private static void AppendList(StringBuilder sb, string title, List<string> items)
    {
        if (items.Count == 0)
        {
            return;
        }
        sb.AppendLine(title + ":");
        foreach (string item in items)
        {
            sb.AppendLine("  " + item);
        }
    }

    private static string CellText(Vector3 position)
    {
        if (GridManager.Instance == null)
        {
            return "-";
        }
        Vector2Int cell = GridManager.Instance.WorldToGridPosition(position);
        return "(" + cell.x + "," + cell.y + ")";
    }

    private static string Pos(Vector3 p)
    {
        return "(" + Format(p.x) + "," + Format(p.y) + ")";
    }

    private static string Format(float value)
    {
        return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
    }

    private static bool TryFloat(string text, out float value)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
