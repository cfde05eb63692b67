using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using HedgehogTeam.EasyTouch;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The host's commands: what a player types, carried out on the running game.
public static class Game
{
    private static Stopwatch _clock = Stopwatch.StartNew();
    private static double _nextFrameAt;

    public static void Boot(string prefsPath = null)
    {
        EngineRunner.ResetAll();
        if (prefsPath != null)
        {
            PlayerPrefs.filePath = prefsPath;
        }
        Scenes.Register();
        EngineRunner.LoadScene("Splash");
        _nextFrameAt = _clock.Elapsed.TotalSeconds;
    }

    // One frame at Application.targetFrameRate, paced in real time.
    public static void Frame()
    {
        int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
        double wait = _nextFrameAt - _clock.Elapsed.TotalSeconds;
        if (wait > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        _nextFrameAt = Math.Max(_nextFrameAt, _clock.Elapsed.TotalSeconds - 1) + 1.0 / fps;
        EngineRunner.Frame(1f / fps);
    }

    public static void Wait(float seconds)
    {
        int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
        for (int i = 0; i < Math.Ceiling(seconds * fps) && !EngineRunner.quitRequested; i++)
        {
            Frame();
        }
    }

    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string output;
        try
        {
            output = words.Length == 0 ? "" : Execute(words);
        }
        catch (Exception e)
        {
            output = "error: " + e.Message;
        }
        if (output.Length > 0)
        {
            Console.WriteLine(output.TrimEnd('\n'));
        }
        return output;
    }

    private static string Execute(string[] w)
    {
        switch (w[0].ToLowerInvariant())
        {
            case "click":
                return Click(w[1], w.Length > 2 ? int.Parse(w[2]) : 1);
            case "type":
                InputField field = Find<InputField>(w[1]);
                if (field == null)
                {
                    return "no input field " + w[1];
                }
                field.text = string.Join(" ", w.Skip(2));
                return "";
            case "tap":
                Vector2 point = new Vector2(Number(w[1]), Number(w[2]));
                EasyTouch.HostTouchStart(point);
                Frame();
                EasyTouch.HostTouchEnd(point);
                return "";
            case "drag":
                Drag(new Vector2(Number(w[1]), Number(w[2])), new Vector2(Number(w[3]), Number(w[4])));
                return "";
            case "key":
                if (w[1].ToLowerInvariant() != "escape")
                {
                    return "only: key escape";
                }
                Input.SimulateKeyDown(KeyCode.Escape);
                Frame();
                return "";
            case "send":
                return Send(w[1], w[2]);
            case "wait":
                Wait(Number(w[1]));
                return "";
            case "show":
                return Show();
            case "quit":
                EngineRunner.quitRequested = true;
                return "";
            default:
                return "commands: click NAME [N], type NAME TEXT, tap X Y, drag X1 Y1 X2 Y2, key escape, send NAME METHOD, wait SECONDS, show, quit";
        }
    }

    private static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    private static void Drag(Vector2 from, Vector2 to)
    {
        EasyTouch.HostTouchStart(from);
        Wait(0.2f);
        for (int i = 1; i <= 5; i++)
        {
            EasyTouch.HostDrag(Vector2.Lerp(from, to, i / 5f));
            Frame();
        }
        Wait(0.2f);
        EasyTouch.HostTouchEnd(to);
    }

    private static string Click(string name, int nth)
    {
        List<Button> buttons = All<Button>().Where(b => b.gameObject.name == name && b.gameObject.activeInHierarchy).ToList();
        if (buttons.Count < nth)
        {
            return "no button " + name + " on screen";
        }
        return buttons[nth - 1].Click() ? "" : name + " cannot be pressed";
    }

    private static string Send(string name, string method)
    {
        foreach (GameObject go in AllObjects().Where(o => o.name == name).OrderBy(o => !o.activeInHierarchy))
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                MethodInfo m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .FirstOrDefault(mi => mi.Name == method && mi.GetParameters().All(p => p.IsOptional));
                if (m != null)
                {
                    object result = m.Invoke(c, m.GetParameters().Select(p => p.DefaultValue).ToArray());
                    return result == null ? "" : Describe(result);
                }
            }
        }
        return "no " + method + " on " + name;
    }

    private static string Describe(object value)
    {
        if (value is System.Collections.IEnumerable list && !(value is string))
        {
            return string.Join("\n", list.Cast<object>());
        }
        return value.ToString();
    }

    public static IEnumerable<GameObject> AllObjects()
    {
        foreach (GameObject root in EngineRunner.GetRootObjects())
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                yield return t.gameObject;
            }
        }
    }

    public static IEnumerable<T> All<T>() where T : Component
    {
        return EngineRunner.GetRootObjects().SelectMany(r => r.GetComponentsInChildren<T>(true));
    }

    public static T Find<T>(string name) where T : Component
    {
        return All<T>().FirstOrDefault(c => c.gameObject.name == name && c.gameObject.activeInHierarchy);
    }

    // What a player sees: the screen and popups with their texts and buttons, the board and the shapes.
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        if (EngineRunner.activeSceneName == "Splash")
        {
            foreach (SplashScreen splash in All<SplashScreen>())
            {
                sb.AppendLine("Splash");
                Describe(splash.transform, sb, "  ");
            }
            return sb.ToString();
        }
        foreach (BlastsScreen screen in All<BlastsScreen>().Where(s => s.gameObject.activeInHierarchy))
        {
            sb.AppendLine("Screen " + screen.id);
            Describe(screen.transform, sb, "  ");
        }
        foreach (BlastsPopup popup in All<BlastsPopup>().Where(p => p.gameObject.activeInHierarchy))
        {
            sb.AppendLine("Popup " + popup.id);
            Describe(popup.transform, sb, "  ");
        }
        if (GameplayManager.instance != null && GameplayManager.instance.gameplayObjects.activeInHierarchy)
        {
            ShowBoard(sb);
        }
        return sb.ToString();
    }

    private static void Describe(Transform t, StringBuilder sb, string indent)
    {
        foreach (Transform child in t)
        {
            GameObject go = child.gameObject;
            if (!go.activeSelf || go.GetComponent<BlastsPopup>() != null || (go.name == "Caption" && t.GetComponent<Button>() != null))
            {
                continue;
            }
            TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
            Text text = go.GetComponent<Text>();
            InputField input = go.GetComponent<InputField>();
            Button button = go.GetComponent<Button>();
            Image image = go.GetComponent<Image>();
            ConfettiSpawner confetti = go.GetComponent<ConfettiSpawner>();
            if (input != null)
            {
                sb.AppendLine(indent + go.name + ": [" + input.text + "]");
            }
            else if (tmp != null && !string.IsNullOrEmpty(tmp.text))
            {
                sb.AppendLine(indent + go.name + ": " + tmp.text);
            }
            else if (text != null && !string.IsNullOrEmpty(text.text))
            {
                sb.AppendLine(indent + go.name + ": " + text.text);
            }
            if (button != null)
            {
                Transform caption = child.Find("Caption");
                sb.AppendLine(indent + "[" + go.name + "]" + (caption != null ? " " + caption.GetComponent<TextMeshProUGUI>().text : "") + (button.interactable ? "" : " (cannot be pressed)"));
            }
            else if (image != null && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name))
            {
                sb.AppendLine(indent + go.name + ": " + image.sprite.name + (image.enabled ? "" : " (off)"));
            }
            if (confetti != null)
            {
                if (confetti.spawnerOrigin.childCount > 0)
                {
                    sb.AppendLine(indent + go.name + ": " + confetti.spawnerOrigin.childCount + " confetti flying");
                }
                continue;
            }
            Describe(child, sb, indent + (button != null ? "  " : ""));
        }
    }

    private static void ShowBoard(StringBuilder sb)
    {
        sb.AppendLine("Board (row 9 on top; the cell at row R, column C is at x = C, y = R; lowercase: greyed, *: would blast):");
        for (int row = Constants.GRID_SIZE - 1; row >= 0; row--)
        {
            StringBuilder line = new StringBuilder(row + " |");
            for (int column = 0; column < Constants.GRID_SIZE; column++)
            {
                line.Append(' ').Append(Cell(GameplayManager.instance.GetGridSlot(row, column)).PadRight(4));
            }
            sb.AppendLine(line.ToString().TrimEnd());
        }
        StringBuilder columns = new StringBuilder("   ");
        for (int column = 0; column < Constants.GRID_SIZE; column++)
        {
            columns.Append(' ').Append(column.ToString().PadRight(4));
        }
        sb.AppendLine(columns.ToString().TrimEnd());

        sb.AppendLine("Shapes:");
        List<PieceGroupBehaviour> groups = PieceGroupManager.instance.GetPieceGroupBehaviourList();
        for (int i = 0; i < groups.Count; i++)
        {
            PieceGroupBehaviour group = groups[i];
            List<List<bool>> structure = group.pieceGroupData.pieceGroupMaster.piecesStructure;
            int rows = structure.Count, columns1 = structure[0].Count;
            Vector3 p = group.transform.position;
            sb.AppendLine("  " + (i + 1) + ": " + group.pieceGroupData.pieceGroupShape + " " + group.pieceGroupData.pieceColor +
                (group.CanBePlaced() ? "" : " (greyed: fits nowhere)") + ", drag from " + Point(p.x, p.y) +
                "; to put its top-left cell on row R, column C drag to (C + " + Fmt(columns1 / 2f - 0.5f) + ", R - " + (rows + 1) + ")");
            foreach (List<bool> structureRow in structure)
            {
                sb.AppendLine("     " + string.Concat(structureRow.Select(b => b ? "# " : ". ")).TrimEnd());
            }
        }
    }

    private static string Cell(GridSlot slot)
    {
        PieceData regular = slot.GetPieceDataByPieceType(PieceType.Regular);
        PieceData multiplier = slot.GetPieceDataByPieceType(PieceType.Multiplier);
        string cell = "";
        if (regular != null)
        {
            string code = regular.originalColor.ToString().Substring(0, 2);
            bool greyed = regular.pieceBehaviour != null && regular.pieceBehaviour.GetComponentsInChildren<Renderer>().Any(r => r.sharedMaterial == SpritesManager.instance.pieceDisabledMaterial);
            cell = greyed ? code.ToLowerInvariant() : code;
            if ((bool)typeof(PieceData).GetField("_isBlastTarget", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(regular))
            {
                cell += "*";
            }
        }
        if (multiplier != null)
        {
            cell += "x" + ((MultiplierPieceData)multiplier).multiplier;
        }
        return cell.Length == 0 ? "." : cell;
    }

    private static string Point(float x, float y)
    {
        return "(" + Fmt(x) + ", " + Fmt(y) + ")";
    }

    private static string Fmt(float v)
    {
        return Math.Round(v, 2).ToString(CultureInfo.InvariantCulture);
    }
}
