/*
 * The constructor writes Data to a temp file, starts the server on it and points Config.api and a
 * fresh prefs file at it, then loads the sign-in scene and runs its first frame; Dispose stops the
 * server. Tests drive the scenes only through Game.Act, which must return null, followed by one
 * Frame(0), so waits on time need an explicit Frame with a delta. Outcomes are read from labels,
 * history table cells and regex counts over Game.ScreenText.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job through the example's scenes and buttons, against the stand-in game server holding this data.
public class JobTests : IDisposable
{
    /// <summary>
    /// Only T1 can be claimed (type Claim Ticket, winAmount 50). T2 is already claimed, and T3 is
    /// dated 2026-01-02. Draws exist only for 2026-01-01.
    /// </summary>
    const string Data = """
        {"users": [{"username": "ann", "password": "pw", "balance": 100, "tickets": [
          {"transaction_id": "T1", "txnId": "1", "amount": 10, "winAmount": 50, "date": "2026-01-01", "end_time": "10:00",
           "playDate": "2026-01-01 09:00", "type": "Claim Ticket", "displayTicket": [{"numbers": [{"digit": 7, "quantity": "2"}, {"digit": 1234, "quantity": "1"}]}]},
          {"transaction_id": "T2", "winAmount": 30, "date": "2026-01-01", "type": "Already Claimed", "displayTicket": []},
          {"transaction_id": "T3", "winAmount": 0, "date": "2026-01-02", "type": "Already Canceled"}]}],
         "draws": {"2026-01-01": [{"drawtime": "10:00", "numbers": [0, 99, 100, 9999]}, {"drawtime": "14:00", "numbers": [5000]}]}}
        """;

    readonly WebApplication server;

    public JobTests()
    {
        string data = Path.GetTempFileName();
        File.WriteAllText(data, Data);
        // Port 0 lets the server pick a free port, and Urls.First() reads back the bound address
        // after Start.
        server = GameServer.Start("http://127.0.0.1:0", data);
        Config.api = server.Urls.First() + "/api/";
        // Each test's prefs file sits next to its own new data file, so no device id or token
        // carries over from another test.
        PlayerPrefs.path = data + ".prefs";
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        SceneManager.sceneBuilder = Game.Build;
        SceneManager.LoadScene(0);
        MonoBehaviour.Frame(0);
    }

    public void Dispose() => server.StopAsync().Wait();

    static void Act(string action)
    {
        Assert.Null(Game.Act(action));
        // Web calls finish inside the click, because the request is sent synchronously and the
        // coroutine runs on through non-WaitForSeconds yields; this frame then lets Update react.
        MonoBehaviour.Frame(0);
    }

    static GameObject Find(string name) => Game.Find(name);
    static TextMeshProUGUI Label(string name) => Find(name).GetComponent<TextMeshProUGUI>();
    static int Count(string pattern) => Regex.Matches(Game.ScreenText(Game.root.transform, 0), pattern).Count;
    /// <summary>
    /// Row 0 is the hidden template, so listed tickets start at row 1, and each column's child 0 is
    /// its label.
    /// </summary>
    static TextMeshProUGUI Cell(int row, int column) => Find("HistoryContainer").transform.GetChild(row).GetChild(column).GetChild(0).GetComponent<TextMeshProUGUI>();

    [Fact]
    public void SignIn()
    {
        Act("login ann wrong");
        Assert.Equal("Invalid username or password.", Label("Msg").text);
        Act("login ann pw");
        Assert.Equal("Main", Game.root.name);
        Assert.NotEqual("", PlayerPrefs.GetString("token"));
    }

    [Fact]
    public void SignInWithoutServerOpensReconnectPanelButAnEmptyFieldSendsNothing()
    {
        server.StopAsync().Wait();
        Act("login ann");
        Assert.False(Find("ReconnectPanel").activeSelf);
        Act("login ann pw");
        Assert.True(Find("ReconnectPanel").activeSelf);
    }

    [Fact]
    public void DeviceIdIsMadeOnceAndKeptAndTheScreenSet()
    {
        string id = PlayerPrefs.GetString("deviceid");
        Assert.NotEqual("", id);
        SceneManager.LoadScene(0);
        MonoBehaviour.Frame(0);
        Assert.Equal(id, PlayerPrefs.GetString("deviceid"));
        // The file on disk is checked too, so the id was saved and not just held in memory.
        Assert.Contains(id, File.ReadAllText(PlayerPrefs.path));
        // This differs from Screen's initial 1024x768, so the scene must have set it.
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
    }

    [Fact]
    public void ConnectionWatch()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        // One frame without network is enough for the scene to show the panel.
        MonoBehaviour.Frame(0);
        Assert.True(Find("ReconnectPanel").activeSelf);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Act("reconnect");
        Assert.False(Find("ReconnectPanel").activeSelf);
    }

    [Fact]
    public void Quit()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Act("quit");
        Assert.True(quit);
    }

    [Fact]
    public void ResultsOfADayFillTheirHundredBlocks()
    {
        Act("login ann pw");
        // The invariant culture keeps "/" as the separator, matching the dd/MM/yyyy text the scene
        // shows.
        string today = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        Assert.Equal([today, today, today], new[] { "ResultDate", "From", "To" }.Select(name => Label(name).text));
        Assert.False(Find("Draw").activeSelf || Find("Ticket").activeSelf);
        Act("result 01/01/2026");
        // "result" alone fetches the date already set. Two draw heads are counted, not four, so a
        // second fetch replaces the earlier rows.
        Act("result");
        Assert.Equal(2, Count("DrawTime: 10:00\n|DrawTime: 14:00\n"));
        // Each number lands in the cell of its hundred block, padded to four digits: 0 and 99 in
        // 0000-0099, 100 in 0100-0199, 9999 in 9900-9999 and 5000 in 5000-5099.
        Assert.Equal(4, Count("0000-0099: 0000 0099\n|0100-0199: 0100\n|9900-9999: 9999\n|5000-5099: 5000\n"));
    }

    [Fact]
    public void ARefusedTokenOpensTheReconnectPanelWhichReloadsTheMainScene()
    {
        Act("login ann pw");
        Act("history 01/01/2026 01/01/2026");
        // The server doesn't know the token and answers 401 each time. History runs last, so
        // "claim 1" still finds row 1 from the earlier fetch.
        foreach (var action in new[] { "claim 1", "result", "history" })
        {
            Find("ReconnectPanel").SetActive(false);
            PlayerPrefs.SetString("token", "refused");
            Act(action);
            Assert.True(Find("ReconnectPanel").activeSelf, action);
        }
        var main = Game.root;
        Act("reconnect");
        // Reconnect in the main scene reloads it: a new root, with the panel hidden again.
        Assert.NotSame(main, Game.root);
        Assert.False(Find("ReconnectPanel").activeSelf);
    }

    [Fact]
    public void GameHistoryOverADateRange()
    {
        Act("login ann pw");
        Act("history 01/01/2026 02/01/2026");
        Act("refresh");
        // The hidden template row prints nothing, so only T1 to T3 are counted.
        Assert.Equal(3, Count("TransactionId"));
        // Column 3, the Details button, is skipped. T1's win shows "-" while it can be claimed,
        // and its draw date joins date and end_time.
        Assert.Equal(["T1", "10", "-", "2026-01-01 10:00", "2026-01-01 09:00", "Claim Ticket"], new[] { 0, 1, 2, 4, 5, 6 }.Select(column => Cell(1, column).text));
        Assert.Equal("30", Cell(2, 2).text);
        // Status colours: white for Claim Ticket, green for Already Claimed, red for Already
        // Canceled.
        Assert.Equal([Color.white, new Color32(0, 255, 0, 255), new Color32(255, 0, 0, 255)], new[] { 1, 2, 3 }.Select(row => Cell(row, 6).color));
        Act("history 02/01/2026 02/01/2026");
        // Only T3 falls on 02/01, and the earlier rows are gone.
        Assert.Equal(1, Count("TransactionId: T3"));
        Assert.Equal(1, Count("TransactionId"));
    }

    [Fact]
    public void TicketDetails()
    {
        Act("login ann pw");
        Act("history 01/01/2026 01/01/2026");
        Act("details 1");
        Act("details 1");
        // Opening details twice still gives two Digit lines, so the second opening replaces the
        // first.
        Assert.Equal(2, Count("Digit"));
        // Digits are padded to four places (7 becomes 0007), and " *" allows the indentation
        // before Quantity.
        Assert.Equal(2, Count("Digit: 0007\n *Quantity: 2\n|Digit: 1234\n *Quantity: 1\n"));
        Act("close");
        Assert.False(Find("DetailsPanel").activeSelf);
        // Row 2 is T2, whose displayTicket is empty, so a message shows instead of a details
        // panel.
        Act("details 2");
        Assert.Equal("Please select Ticket.", Label("Message").text);
        // The message panel is still shown after 2.9 s and hidden after a further 0.1 s.
        MonoBehaviour.Frame(2.9f);
        Assert.True(Find("MessagePanel").activeSelf);
        MonoBehaviour.Frame(0.1f);
        Assert.False(Find("MessagePanel").activeSelf);
    }

    [Fact]
    public void ClaimAWinningTicketThenCloseTheInfoPopup()
    {
        Act("login ann pw");
        Act("history 01/01/2026 01/01/2026");
        Act("claim 1");
        Assert.Equal("Ticket claimed: 50 won.", Label("Message").text);
        // The balance is 100 plus the 50 won.
        Assert.Equal("150", Label("Balance").text);
        Assert.Equal(("50", "Already Claimed"), (Cell(1, 2).text, Cell(1, 6).text));
        Act("closeinfo");
        Assert.False(Find("InfoPopup").activeSelf);
    }

    [Fact]
    public void HoverPressAndCameraFit()
    {
        var remember = Find("RememberPassword").GetComponent<RememberPasswordText>();
        remember.OnPointerEnter(null);
        Assert.Equal(Color.yellow, remember.rememberPasswordText.color);
        remember.OnPointerExit(null);
        Assert.Equal(Color.white, remember.rememberPasswordText.color);
        var login = Find("Login").GetComponent<ScaleObject>();
        login.OnPointerDown(null);
        Assert.Equal(0.9f, login.transform.localScale.x);
        login.OnPointerUp(null);
        Assert.Equal(1, login.transform.localScale.x);
        Assert.Equal(1.8f, Find("Camera").GetComponent<Camera>().orthographicSize);

        Act("login ann pw");
        Act("result 01/01/2026");
        // Child 1 is the first listed draw, since child 0 is the template.
        var row = Find("ResultContainer").transform.GetChild(1).GetComponent<TableRowOver>();
        row.OnPointerEnter(null);
        Assert.True(row.transform.localScale.x > 1);
        row.OnPointerExit(null);
        Assert.Equal(1, row.transform.localScale.x);
    }

    [Fact]
    public void JsonArrayHelpers()
    {
        Assert.Equal("{\"array\":[3,4]}", JsonHelper.arrayToJson(JsonHelper.getJsonArray<int>("[3,4]")));
        // Each item comes back as its JSON text, so the string a keeps its quotes.
        Assert.Equal(["1", "\"a\"", "{\"b\":[2]}"], InfoPanelController.AsStringArray(JSON.Parse("[1,\"a\",{\"b\":[2]}]").AsArray));
    }

    [Fact]
    public void DebugLogOnlyWhenDebugIsOn()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Only the line printed while Config.debug is true must appear. Debug is reset and the
        // console restored before the assert, so later tests are unaffected.
        Console.SetOut(output);
        Config.printLog("off");
        Config.debug = true;
        Config.printLog("on");
        Config.debug = false;
        Console.SetOut(console);
        Assert.Equal("on" + Environment.NewLine, output.ToString());
    }
}
