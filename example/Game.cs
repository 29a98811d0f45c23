// The start: does the engine's part and no more. It builds scenes 0 and 1 from the project's classes, runs frames,
// takes the user's actions from standard input and prints the screen. LUCKYSUPERSTAR_API sets Config.api.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.NetworkInformation;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Build replaces root on each scene load, and Act, Find and ScreenText all start from it, so a
/// reference held across a load still points at the old tree.
/// </summary>
public static class Game
{
    public static GameObject root;

    public static void Main()
    {
        // The environment variable overrides the server address only when it is set; otherwise
        // Config.api keeps its compiled value.
        Config.api = Environment.GetEnvironmentVariable("LUCKYSUPERSTAR_API") ?? Config.api;
        bool quit = false;
        // Application.Quit raises quitting, which stops the loop below at its next check.
        Application.quitting += () => quit = true;
        // The builder must be set before LoadScene, which calls it, and the first Frame then runs
        // the Start methods of the new scene's behaviours before any input is read.
        SceneManager.sceneBuilder = Build;
        SceneManager.LoadScene(0);
        MonoBehaviour.Frame(0);
        var lines = new BlockingCollection<string>();
        // Standard input is read on a background thread so frames keep running while no line has
        // arrived. CompleteAdding at end of input makes IsCompleted true once the queue is
        // drained, which ends the loop.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        string shown = null;
        while (!quit && !lines.IsCompleted)
        {
            // Reachability is read again every frame, so the value the scripts read follows the
            // machine's network state.
            Application.internetReachability = NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            // Waits up to 20 ms for one action. When none comes, action and answer are null and
            // the frame still runs, so timed coroutines keep advancing without input.
            string answer = lines.TryTake(out var action, 20) ? Act(action) : null;
            // deltaTime is the wall time since the previous frame, e.g. about 0.02 s after an idle
            // wait, so WaitForSeconds delays run in real time.
            MonoBehaviour.Frame((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
            string screen = ScreenText(root.transform, 0);
            // Prints after every action, even when the screen is unchanged, so each input gets a
            // reply; otherwise it prints only when the text changed. A refusal message goes ahead
            // of the screen, and shown is updated in the same expression.
            if (action != null || screen != shown) Console.WriteLine(answer + (shown = screen));
        }
    }

    // One action on the current scene: null when taken, else why not.
    public static string Act(string line)
    {
        // Two empty words are appended so words[1] and words[2] exist for short lines: "result"
        // gives ["result", "", ""], which keeps the date already shown.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Append("").Append("").ToArray();
        // Any exception becomes the refusal message, whether from a name Find can't find (null), a
        // hidden target, or a bad or out-of-range row number. Nothing is undone, so a field set
        // before a failing click keeps its new value.
        try
        {
            switch (words[0])
            {
                case "login":
                    Find("UserName").GetComponent<InputField>().text = words[1];
                    Find("Password").GetComponent<InputField>().text = words[2];
                    Click("Login");
                    break;
                case "result":
                    if (words[1] != "") Find("ResultDate").GetComponent<TextMeshProUGUI>().text = words[1];
                    Click("ResultTab");
                    break;
                case "history":
                    // Both dates are set only when the second is given, so "history 01/01/2026"
                    // alone just opens the tab.
                    if (words[2] != "") (Find("From").GetComponent<TextMeshProUGUI>().text, Find("To").GetComponent<TextMeshProUGUI>().text) = (words[1], words[2]);
                    Click("HistoryTab");
                    break;
                case "details":
                case "claim":
                    // Child 0 of HistoryContainer is the Ticket template added in Build, so row
                    // numbers for listed tickets start at 1.
                    var row = Find("HistoryContainer").transform.GetChild(int.Parse(words[1]));
                    // Column 3 is Details, whose child 0 is its button. Column 6 is Status, whose
                    // child 0 is the label that Build also gives a Button.
                    Click(row.GetChild(words[0] == "details" ? 3 : 6).GetChild(0).gameObject);
                    break;
                case "refresh": Click("Refresh"); break;
                case "close": Click("CloseDetails"); break;
                case "closeinfo": Click("CloseInfo"); break;
                case "reconnect": Click("Reconnect"); break;
                case "quit": Click("Quit"); break;
                // An unknown word throws here, so it takes the same refusal path as a failed
                // action.
                default: throw new ArgumentException();
            }
            return null;
        }
        catch (Exception)
        {
            return "Can't take \"" + line + "\" on this screen.\n";
        }
    }

    static void Click(string name) => Click(Find(name));

    // A click: pointer down and up on a shown object, then its button.
    static void Click(GameObject target)
    {
        // activeInHierarchy also refuses an object whose own flag is set but which sits under a
        // hidden parent.
        if (!target.activeInHierarchy) throw new InvalidOperationException();
        // Pointer down and up run before onClick, so press effects such as ScaleObject's scale run
        // as for a real click; objects without these handlers skip them.
        target.GetComponent<IPointerDownHandler>()?.OnPointerDown(new PointerEventData());
        target.GetComponent<IPointerUpHandler>()?.OnPointerUp(new PointerEventData());
        // A target without a Button makes GetComponent return null and this call throw, which Act
        // reports as a refusal.
        target.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Depth-first from root, returning the first match in child order, hidden objects included, or
    /// null when nothing matches. With duplicate names the earliest wins, so Find("Draw") gives the
    /// template, not a listed draw.
    /// </summary>
    public static GameObject Find(string name, Transform parent = null)
    {
        parent ??= root.transform;
        if (parent.gameObject.name == name) return parent.gameObject;
        foreach (Transform child in parent)
            if (Find(name, child) is GameObject found) return found;
        return null;
    }

    // One line per active object that shows text or is a button, indented by depth.
    public static string ScreenText(Transform t, int depth)
    {
        var o = t.gameObject;
        // Uses activeSelf, and the recursion stops here, so a hidden object hides its whole
        // subtree.
        if (!o.activeSelf) return "";
        var label = o.GetComponent<TextMeshProUGUI>();
        // TextMeshProUGUI text is taken first, then Text, then InputField, so an object holding
        // several shows only the first.
        string text = label?.text ?? o.GetComponent<Text>()?.text ?? o.GetComponent<InputField>()?.text ?? "";
        // An object with neither text nor a Button prints no line of its own, though its children
        // still print. A button prints as "[Name] text" and any other object as "Name: text", with
        // a non-white label colour's text appended.
        string screen = text == "" && o.GetComponent<Button>() == null ? "" : new string(' ', depth * 2)
            + (o.GetComponent<Button>() != null ? "[" + o.name + "] " : o.name + ": ") + text + (label != null && label.color != Color.white ? " " + label.color : "") + "\n";
        foreach (Transform child in t) screen += ScreenText(child, depth + 1);
        return screen;
    }

    public static void Build(int scene)
    {
        // Each load makes a new root, and the previous scene's objects are no longer reached by
        // Find or ScreenText.
        root = new GameObject(scene == 0 ? "SignIn" : "Main");
        Add(root, "Camera").AddComponent<Camera>().gameObject.AddComponent<ViewportHandler>();
        if (scene == 0)
        {
            var login = root.AddComponent<LoginController>();
            login.usernameInputField = Add(root, "UserName").AddComponent<InputField>();
            login.passwordInputField = Add(root, "Password").AddComponent<InputField>();
            login.msg = Label(root, "Msg");
            var remember = Add(root, "RememberPassword").AddComponent<RememberPasswordText>();
            remember.rememberPasswordText = Label(remember.gameObject, "Label", "Remember password");
            Button(root, "Login", login.doLogin);
            Button(root, "Quit", login.Quit);
            login.reConnectPanel = ReconnectPanel(root, login.TryReconnect);
            return;
        }
        var popup = Add(root, "InfoPopup");
        var info = popup.AddComponent<InfoPanelController>();
        info.balanceText = Label(popup, "Balance");
        Button(popup, "ResultTab", () => info.openTab("Result"));
        Button(popup, "HistoryTab", () => info.openTab("Game History"));
        Button(popup, "CloseInfo", () => info.closeInfoPopup(popup));

        // Panels and templates start hidden, and each template is the first child added to its
        // container, so a container's child 0 is its template.
        info.resultPanel = Add(popup, "ResultPanel", false);
        info.resultDate = Label(info.resultPanel, "ResultDate");
        info.resultContainer = Add(info.resultPanel, "ResultContainer");
        info.resultTemplate = Add(info.resultContainer, "Draw", false);
        Label(Add(info.resultTemplate, "Head"), "DrawTime");
        var grid = Add(info.resultTemplate, "Grid");
        // Ten rows of ten cells, each a Text named for a block of a hundred numbers. Row 3, for
        // example, holds 3000-3099 through 3900-3999, and the grid covers 0000-9999.
        for (int row = 0; row < 10; row++)
        {
            var cells = Add(grid, "Row");
            for (int first = row * 1000; first < row * 1000 + 1000; first += 100)
                Add(Add(cells, "Cell"), $"{first:0000}-{first + 99:0000}").AddComponent<Text>();
        }

        info.gameHistoryPanel = Add(popup, "GameHistoryPanel", false);
        info.fetchHistoryFromDate = Label(info.gameHistoryPanel, "From");
        info.fetchHistoryToDate = Label(info.gameHistoryPanel, "To");
        Button(info.gameHistoryPanel, "Refresh", info.refresh);
        info.fetchHistoryContainer = Add(info.gameHistoryPanel, "HistoryContainer");
        info.fetchHistoryTemplate = Add(info.fetchHistoryContainer, "Ticket", false);
        // This order fixes the child indexes that Act and the tests use: 3 is Details and 6 is
        // Status.
        foreach (var column in new[] { "TransactionId", "Amount", "WinAmount", "Details", "DrawDate", "PlayDate", "Status" })
        {
            if (column == "Details") Button(Add(info.fetchHistoryTemplate, column), "Details", null);
            else Label(Add(info.fetchHistoryTemplate, column), column);
        }
        // Makes the Status label clickable as the target of Act's claim; Build gives it no
        // listener or ScaleObject.
        info.fetchHistoryTemplate.transform.GetChild(6).GetChild(0).gameObject.AddComponent<Button>();

        info.detailsPanel = Add(popup, "DetailsPanel", false);
        info.detailsContainer = Add(info.detailsPanel, "DetailsContainer");
        info.detailsTemplate = Add(info.detailsContainer, "Number", false);
        Label(Add(info.detailsTemplate, "Digit"), "Digit");
        Label(Add(info.detailsTemplate, "Quantity"), "Quantity");
        Button(info.detailsPanel, "CloseDetails", info.closeDetailsPanel);

        info.messagePanel = Add(popup, "MessagePanel", false);
        info.messageText = Label(info.messagePanel, "Message");
        // Both scenes put a ReconnectPanel under their root, so Find("ReconnectPanel") works in
        // either one.
        info.reConnectPanel = ReconnectPanel(popup, info.TryReconnect);
    }

    static GameObject Add(GameObject parent, string name, bool active = true)
    {
        var o = new GameObject(name);
        // active defaults to true, so only panels and templates pass false.
        o.transform.parent = parent.transform;
        o.SetActive(active);
        return o;
    }

    static TextMeshProUGUI Label(GameObject parent, string name, string text = "")
    {
        var label = Add(parent, name).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static void Button(GameObject parent, string name, UnityAction onClick)
    {
        var button = Add(parent, name);
        button.AddComponent<Button>().onClick.AddListener(onClick);
        // Every button built here gets ScaleObject, whose OnPointerDown and OnPointerUp the tests
        // see set its scale to 0.9 and back to 1.
        button.AddComponent<ScaleObject>();
    }

    static GameObject ReconnectPanel(GameObject parent, UnityAction tryReconnect)
    {
        // Starts hidden; the caller stores the returned panel as its reConnectPanel, and the
        // panel's Reconnect button calls tryReconnect.
        var panel = Add(parent, "ReconnectPanel", false);
        Label(panel, "Text", "Connection lost.");
        Button(panel, "Reconnect", tryReconnect);
        return panel;
    }
}
