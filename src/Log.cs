/*
 * Sends messages to the Unity console only when the configured log level is at or above each
 * method's threshold; Info and Test messages get a text prefix.
 */
using UnityEngine;

public static class Log
{

    public static void Error(string message)
    {
        if (ConfigGame.instance.LogLevel >= ConfigGame.LOGLEVEL.Error)
        {
            Debug.LogError(message);
        }
    }

    public static void Warning(string message)
    {
        if (ConfigGame.instance.LogLevel >= ConfigGame.LOGLEVEL.Warning)
        {
            Debug.LogWarning(message);
        }
    }

    public static void Info(string message)
    {
        if (ConfigGame.instance.LogLevel >= ConfigGame.LOGLEVEL.Info)
        {
            Debug.Log("Info: " + message);
        }
    }

    public static void Test(string message)
    {
        // Test messages need the Verbose level.
        if(ConfigGame.instance.LogLevel >= ConfigGame.LOGLEVEL.Verbose)
        {
            Debug.Log("Test: " + message);
        }
    }
}
