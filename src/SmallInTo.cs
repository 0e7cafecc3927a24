/*
 * Starts the native "kira" event hook on Start, then turns a JSON message into a scene load.
 * targetId "HiteFinger" loads build scene 1 and "MilkCow" scene 2, and the whole message is saved
 * under "game" for ShootUIMgr to read.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using LitJson;

public class SmallInTo : MonoBehaviour
{
    [DllImport("kira")]
    private static extern void EventInit();

    private void Start()
    {
        EventInit();
    }

    private void OpenGame(string str)
    {
        JsonData data = JsonMapper.ToObject(str);
        string key = (string)data["targetId"];
        int index = -1;
        if (key == "HiteFinger")
        {
            index = 1;
        }
        else if (key == "MilkCow")
        {
            index = 2;
        }
        // An unknown targetId returns before PlayerPrefs is written, so the previous "game" data
        // stays in place.
        if (index == -1)
        {
            return;
        }
        //PlayerPrefs用来缓存服务端给游戏的数据
        PlayerPrefs.SetString("game", str);
        SceneManager.LoadScene(index);
    }

}
