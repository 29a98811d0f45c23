/*
 * Drives an info popup with a draw-result tab, a game-history tab, a ticket details panel and a
 * short-lived message box. Each fetch method first destroys the rows it built last time, converts
 * the date shown on its label to yyyy-MM-dd, and starts a request through Web. The callback parses
 * the JSON reply, clones an inactive template once per data entry, places each clone by its index
 * and resizes the container to fit. History rows wire one button to details, which lists the
 * ticket's bets, and a claimable row wires another to claim, which posts the claim and then
 * refetches the history. A transport error or any reply other than 200 shows the reconnect panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Networking;
using SimpleJSON;
using UnityEngine.Events;

public class InfoPanelController : MonoBehaviour
{
    public GameObject reConnectPanel;

    // MESSAGE PANEL
    public GameObject messagePanel;
    public GameObject detailsPanel;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI balanceText;

    // RESULT PANEL
    public GameObject resultPanel;
    public GameObject gameHistoryPanel;

    public GameObject resultContainer;
    public GameObject resultTemplate;
    public TextMeshProUGUI resultDate;

    // FETCH HISTORY
    public GameObject fetchHistoryContainer;
    public GameObject fetchHistoryTemplate;
    public TextMeshProUGUI fetchHistoryFromDate;
    public TextMeshProUGUI fetchHistoryToDate;

    //DETAILSPANEL
    public GameObject detailsContainer;
    public GameObject detailsTemplate;
    public string game;
    string userId;
    string ticketString;
    public void Start()
    {
        DateTime localDate = DateTime.Now;
        // The escaped slash makes '/' literal instead of the culture's date separator, so the
        // labels always match the "dd/MM/yyyy" pattern that the fetch methods pass to ParseExact
        // with the invariant culture.
        fetchHistoryFromDate.text = resultDate.text = fetchHistoryToDate.text = localDate.ToString("dd\\/MM\\/yyyy");
        // Templates stay inactive. The clearing loops destroy only active children, so a template
        // kept inside its container survives every refresh, and each clone starts inactive until
        // its fields are filled.
        resultTemplate.SetActive(false);
        fetchHistoryTemplate.SetActive(false);
    }

    /// <summary>
    /// Called for any failed request, not only rejected credentials.
    /// </summary>
    private void UnAuthorized()
    {
        reConnectPanel.SetActive(true);
    }

    public void TryReconnect()
    {
        reConnectPanel.SetActive(false);
        // Loads the scene at build index 1, the same scene the login screen loads after storing a
        // token.
        SceneManager.LoadScene(1);
    }

    // MESSAGE PANEL
    void OpenMessageBox(string message)
    {
        messageText.text = message;
        messagePanel.SetActive(true);
        // The message box hides itself three seconds after it is shown.
        StartCoroutine(ExecuteAfterTime(3));
    }

    IEnumerator ExecuteAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        messagePanel.SetActive(false);
    }

    public void fetchResult()
    {
        // Clears the previous result cards before the new request, so repeated clicks do not stack
        // results.
        foreach (Transform child in resultContainer.transform)
        {
            if (child.gameObject.activeSelf)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
        // ParseExact throws a FormatException if the label text is not exactly in dd/MM/yyyy form.
        string date = DateTime.ParseExact(resultDate.text, "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");

        Web web = new Web();
        StartCoroutine(web.result(
            date,
            (UnityWebRequest www) =>
            {

                // A network error or any status other than 200 ends here, and nothing is drawn.
                if (www.isNetworkError || www.responseCode != 200)
                {
                    if (Config.debug)
                    {
                        Config.printLog(www.responseCode);
                        Config.printLog(www.downloadHandler.text);
                    }
                    UnAuthorized();
                }
                else
                {
                    if (Config.debug)
                    {
                        Config.printLog(www.responseCode);
                        Config.printLog(www.downloadHandler.text);
                    }
                    JSONNode jsonObject = JSON.Parse(www.downloadHandler.text);
                    // Cards are built only when the reply's error flag is false. Otherwise the
                    // container stays empty.
                    if (!jsonObject["error"].AsBool)
                    {
                        JSONArray data = jsonObject["data"].AsArray;
                        int n = data.Count;
                        for (int j = 0; j < data.Count; j++)
                        {

                            GameObject copieInfo = Instantiate(resultTemplate, resultContainer.transform);
                            // Cards are stacked downward 687 units apart, so the entry at j = 2
                            // sits at y = -1374.
                            copieInfo.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, (687*j) * -1);

                            string time = (string)data[j]["drawtime"];

                            copieInfo.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = time;
                            // The numbers array's JSON text is stripped of its brackets and split
                            // on commas, so each piece must parse as an int in the loop below.
                            string[] winningNumbers = data[j]["numbers"].ToString().Trim('[').Trim(']').Split(',');
                            int initialValue = 0;
                            string winningnumberText;

                            // The card is a 10 by 10 grid of cells, and each cell covers a block
                            // of 100 numbers. initialValue grows by 100 per cell, so the cell at
                            // row 1, column 2 covers 1200 to 1299.
                            for (int row = 0; row < 10; row++)
                            {
                                for (int column = 0; column < 10; column++)
                                {
                                    winningnumberText = "";
                                    for (int j1 = 0; j1 < winningNumbers.Length; j1++)
                                    {
                                        int intNumber = int.Parse(winningNumbers[j1]);

                                        // Both bounds are inclusive. Every cell rescans the whole
                                        // list, so each number lands in exactly one cell.
                                        if (intNumber >= initialValue && intNumber <= initialValue+99)
                                        {
                                            // Numbers are zero-padded to four digits and joined by
                                            // spaces, so 57 shows as "0057".
                                            winningnumberText = winningnumberText + winningNumbers[j1].PadLeft(4, '0') + " ";
                                        }
                                    }

                                    // A cell with no winning numbers gets an empty string.
                                    copieInfo.transform.GetChild(1).GetChild(row).GetChild(column).GetChild(0).GetComponent<Text>().text = winningnumberText.TrimEnd();
                                    initialValue += 100;
                                }
                            }

                            copieInfo.AddComponent<TableRowOver>();
                            copieInfo.SetActive(true);
                        }
                        // The container height is set to the card count times 687 so the scroll
                        // area fits every card. An empty data array gives a height of 0.
                        resultContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(resultContainer.GetComponent<RectTransform>().sizeDelta.x, n * 687);
                    }
                }
            }));

    }

    /// <summary>
    /// Walks the array's entries in order and keeps each element's JSON text from ToString. An
    /// empty array gives an empty result.
    /// </summary>
    public static string[] AsStringArray(JSONArray arrayJson)
    {
        string[] stringArray = new string[arrayJson.Count];
        int counter = 0;
        foreach (KeyValuePair<string, JSONNode> kvp in arrayJson)
        {
            JSONNode item = kvp;
            stringArray[counter] = item.ToString();
            counter++;
        }
        return stringArray;
    }

    public void fetchGameHistory()
    {
        // Clears the previous history rows, leaving the inactive template in place.
        foreach (Transform child in fetchHistoryContainer.transform)
        {
            if (child.gameObject.activeSelf)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
        // Both labels must be in dd/MM/yyyy form. Either one failing to parse throws before any
        // request is sent.
        string fromDate = DateTime.ParseExact(fetchHistoryFromDate.text, "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
        string toDate = DateTime.ParseExact(fetchHistoryToDate.text, "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");

        Web web = new Web();
        StartCoroutine(web.gameHistory(
            fromDate,
            toDate,
            (UnityWebRequest www) =>
            {

                if (www.isNetworkError || www.responseCode != 200)
                {
                    if (Config.debug)
                    {
                        Config.printLog(www.responseCode);
                        Config.printLog(www.downloadHandler.text);
                    }
                    UnAuthorized();
                }
                else
                {
                    if (Config.debug)
                    {
                        Config.printLog(www.responseCode);
                        Config.printLog(www.downloadHandler.text);
                    }

                    JSONNode jsonObject = JSON.Parse(www.downloadHandler.text);
                    if (!jsonObject["error"].AsBool)
                    {
                        JSONArray data = jsonObject["data"].AsArray;
                        int n = data.Count;

                        for (int j = 0; j < data.Count; j++)
                        {
                            GameObject copieInfo = Instantiate(fetchHistoryTemplate, fetchHistoryContainer.transform);
                            // Rows are 51 units apart, below a 70-unit top offset: j = 0 sits at
                            // -70 and j = 3 at -223.
                            copieInfo.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, j * -51 - 70);

                            copieInfo.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = (string)data[j]["transaction_id"];
                            copieInfo.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = (string)data[j]["amount"];
                            

                            // The win amount column shows winAmount only for rows typed "Already
                            // Claimed", and "-" for all others.
                            if (data[j]["type"] == "Already Claimed")
                            {
                                copieInfo.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = (string)data[j]["winAmount"];
                            }
                            else
                            {
                                copieInfo.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "-";
                            }
                            // Child 4 joins date and end_time with a space, child 5 shows playDate
                            // and child 6 shows the type text.
                            copieInfo.transform.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>().text = (string)data[j]["date"]+" "+ (string)data[j]["end_time"];
                            copieInfo.transform.GetChild(5).GetChild(0).GetComponent<TextMeshProUGUI>().text = (string)data[j]["playDate"];
                            copieInfo.transform.GetChild(6).GetChild(0).GetComponent<TextMeshProUGUI>().text = (string)data[j]["type"];
                            // The type label turns green for claimed tickets and red for canceled
                            // ones. Other types keep the template's colour.
                            if (data[j]["type"] == "Already Claimed")
                            {
                                copieInfo.transform.GetChild(6).GetChild(0).GetComponent<TextMeshProUGUI>().color = new Color32(0, 255, 0, 255);
                            }
                            if (data[j]["type"] == "Already Canceled")
                            {
                                copieInfo.transform.GetChild(6).GetChild(0).GetComponent<TextMeshProUGUI>().color = new Color32(255, 0, 0, 255); 
                            }
                            // Only the first displayTicket entry's numbers are used. The variable
                            // is declared inside the loop, so each row's button captures its own
                            // ticket.
                            JSONNode ticketNumbers = data[j]["displayTicket"][0]["numbers"].AsArray;
                            copieInfo.transform.GetChild(3).GetChild(0).GetComponent<Button>().onClick.AddListener(() => details(ticketNumbers));

                            //**************Claim****************************//
                            if (data[j]["type"] == "Claim Ticket")
                            {
                                // txnId is copied into a per-row local before the lambda captures
                                // it, so each row's claim button posts its own transaction. The
                                // Button is looked up on the type label's GameObject.
                                string txnId = (string)data[j]["txnId"];
                                copieInfo.transform.GetChild(6).GetChild(0).GetComponent<TextMeshProUGUI>().GetComponent<Button>().onClick.AddListener(() => claim(txnId));
                            }

                            copieInfo.SetActive(true);
                        }

                        // Height is rows times 51 plus the 70-unit top offset. Ten rows give 580.
                        fetchHistoryContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(fetchHistoryContainer.GetComponent<RectTransform>().sizeDelta.x, n * 51 + 70);
                    }
                }
            }));

    }
    /// <summary>
    /// Reruns the history fetch with the dates currently shown on the labels.
    /// </summary>
    public void refresh() {
        fetchGameHistory();
    }

    public void closeInfoPopup(GameObject infoPanel)
    {
        infoPanel.SetActive(false);
    }

    /// <summary>
    /// Hides both tabs, then shows and fetches only the one whose name matches exactly. Any other
    /// string leaves both hidden.
    /// </summary>
    public void openTab(string tab)
    {
        resultPanel.SetActive(false);
        gameHistoryPanel.SetActive(false);
        if (tab.Equals("Result"))
        {
            resultPanel.SetActive(true);
            fetchResult();
        }
        else if (tab.Equals("Game History"))
        {
            gameHistoryPanel.SetActive(true);
            fetchGameHistory();
        }
    }

    //DETAILS
    public void closeDetailsPanel()
    {
        detailsPanel.SetActive(false);
    }

    private string[] SplitString(string stringToSplit)
    {
        char[] charsToCheck = stringToSplit.ToCharArray();

        List<string> resultArray = new List<string>();
        string row = "";
        bool insideQuotes = false;
        int currentCharacterLocation = 0;

        foreach (char c in charsToCheck)
        {
            currentCharacterLocation++;

            // if we found a quote, we are either getting inside quotes or ending our quoted string
            if (c == '"')
            {
                if (!insideQuotes)
                {
                    insideQuotes = true;
                } //we are inside quotes                      
                else if (insideQuotes)
                {
                    insideQuotes = false;
                } //we are leaving quotes
            } //end of handling quote

            // we need to determine between adding the character, adding the whole element to the array,
            // or doing nothing
            if (c != ',')
            { //we can safely add the character to the current array element
                row += c.ToString();
            }
            else if (c == ',' & insideQuotes != false)
            { //we should add the comma as it stays inside a quoted string
                row += c.ToString();
            }
               else
            { //we should add the current array element into the array because we found a comma outside quotes
                resultArray.Add(row);
                row = ""; //clear the current array element value
            }

            //clean up the element of some extra characters
            row = row.Replace('"', ' ').Trim();

            //if we are at the end of the Record string, add the element to the array no matter what
            if (currentCharacterLocation == charsToCheck.Length)
            {
                resultArray.Add(row);
                row = "";
            }
        }
        return resultArray.ToArray();
    }

    public void details(JSONNode currentTicket)
    {
        // With no ticket, only the message box is shown and the details panel stays closed.
        if (currentTicket != null)
        {
            detailsPanel.SetActive(true);
            foreach (Transform child in detailsContainer.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
            //Create Bets
            for (int index = 0; index < currentTicket.Count; index++)
            {
                GameObject copieInfo = Instantiate(detailsTemplate, detailsContainer.transform);
                // Bet rows are 70 units apart below a 40-unit offset, so index 2 sits at -180.
                copieInfo.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, index * -70 - 40);

                // The digit's JSON text is zero-padded to four characters.
                copieInfo.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = currentTicket[index]["digit"].ToString().PadLeft(4, '0');
                copieInfo.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = (string)currentTicket[index]["quantity"];

                copieInfo.AddComponent<TableRowOver>();
                copieInfo.SetActive(true);
            }
            // Height is bets times 70 plus 40. Three bets give 250.
            detailsContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(detailsContainer.GetComponent<RectTransform>().sizeDelta.x, currentTicket.Count * 70 + 40);
        }
        else
        {
            OpenMessageBox("Please select Ticket.");
        }
    }

    /// <summary>
    /// Sends a claim for one transaction id. On success it updates the balance and reloads the
    /// history so the claimed row shows its new state.
    /// </summary>
    void claim(string txnId)
    {
        Web web = new Web();
        StartCoroutine(web.Claim(
            txnId,
            (UnityWebRequest www) =>
            {

                if (www.isNetworkError || www.responseCode != 200)
                {
                    if (Config.debug)
                    {
                        Debug.Log(www.responseCode);
                        Debug.Log(www.downloadHandler.text + www.error);
                    }
                    UnAuthorized();
                }
                else
                {
                    if (Config.debug)
                    {
                        Debug.Log(www.downloadHandler.text);
                    }
                    JSONNode jsonObject = JSON.Parse(www.downloadHandler.text);

                    // The server's msg is shown whether or not the claim succeeded.
                    OpenMessageBox((string)jsonObject["msg"]);

                    if (!jsonObject["error"].AsBool)
                    {
                        // The balance label gets the JSON text of currentBalance.
                        balanceText.text = jsonObject["currentBalance"].ToString();
                        fetchGameHistory();
                    }
                }
            }
            ));

    }
}
