/*
 * Holds static, process-wide settings: server endpoints, the debug switch and request limits.
 * printLog writes to the Unity console only while debug is true.
 */
using UnityEngine;


public class Config
{
    public static string webUrl = "https://game-server.example";
    public static string windowsUrl = "https://game-server.example/downloads/luckysuperstar.exe";
    public static string androidUrl = "https://game-server.example/downloads/luckysuperstar.apk";

    public static string api = "https://game-server.example/api/";
    public static bool debug = false;
    public static int requestTimeout = 4;
    public static int requestTimeoutExtended = 60;
    public static int maxRetry = 2;
    public static void printLog(object value)
    {
        if (debug)
        {
            Debug.Log(value);
        }
    }
}
