/*
 * Runs the login screen. On start it forces a fullscreen 1920x1080 resolution and creates a device
 * id once, and every frame it checks reachability to raise the reconnect panel. doLogin sends the
 * trimmed credentials through Web. A successful reply stores the returned token in PlayerPrefs and
 * loads scene index 1, while a rejected one shows the server's message in msg.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using SimpleJSON;
using System.Net.NetworkInformation;

public class LoginController : MonoBehaviour
{

    /// <summary>
    /// Latches the offline state so the panel is raised once per loss instead of every frame.
    /// </summary>
    bool isInternet = true;
    public GameObject reConnectPanel;
    public InputField usernameInputField;
    public InputField passwordInputField;

    public AudioClip loginSound;

    public TextMeshProUGUI msg;
    
    public void Start()
    {
        Screen.SetResolution(1920, 1080, true);
        // Only on first run, when no deviceid is stored, the seconds since the Unix epoch are
        // saved as the id, so later launches keep the same value.
        if (PlayerPrefs.GetString("deviceid") == "")
        {
            System.DateTime epochStart = new System.DateTime(1970, 1, 1).ToLocalTime();
            var cur_time = (System.DateTime.Now - epochStart).TotalSeconds.ToString();
            PlayerPrefs.SetString("deviceid", cur_time);
            PlayerPrefs.Save();
        }
    }

    public void Update()
    {
        CheckInternetConnection();
    }

    void CheckInternetConnection()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // TryReconnect clears the latch. If the device is still unreachable, the next frame
            // shows the panel again.
            if (isInternet)
            {
                isInternet = false;
                reConnectPanel.SetActive(true);
            }
        }
    }

    public void TryReconnect()
    {
        isInternet = true;
        reConnectPanel.SetActive(false);
    }

    public void doLogin()
    {
       string username = usernameInputField.text.Trim();
       string password = passwordInputField.text.Trim();
        // If either field is blank after trimming, nothing is sent and no message is shown.
        if (!username.Equals("") && !password.Equals(""))
        {
            Web web = new Web();
            StartCoroutine( web.Login(
                    usernameInputField.text.Trim(),
                    passwordInputField.text.Trim(),
                    (UnityWebRequest www) =>
                    {
                        // Transport failures and non-200 replies open the reconnect panel rather
                        // than showing a login message.
                        if (www.isNetworkError || www.responseCode != 200)
                        {
                            if (Config.debug)
                            {
                                Debug.Log(www.responseCode);
                                Debug.Log(www.downloadHandler.text);
                            }
                            reConnectPanel.SetActive(true);
                        }
                        else
                        {
                            if (Config.debug)
                            {
                                Debug.Log(www.downloadHandler.text);
                            }

                            JSONNode jsonObject = JSON.Parse(www.downloadHandler.text);

                            // The token is saved before the scene change, so the next scene can
                            // read it from PlayerPrefs.
                            if (jsonObject["error"] == false)
                            {
                                PlayerPrefs.SetString("token", (string)jsonObject["token"]);
                                PlayerPrefs.Save();
                                if (Config.debug)
                                {
                                    Debug.Log("TOKEN: stored");
                                }
                                SceneManager.LoadScene(1);
                            }
                            else
                            {
                                msg.text = (string)jsonObject["message"];
                            }
                        }
                    }
                ));
        }
    }

    public void Quit()
    {
        Application.Quit();
    }
}
