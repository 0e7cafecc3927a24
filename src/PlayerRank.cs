/*
 * Writes a tip message handed to ShowTips to the engine's log.
 */
using UnityEngine;

public class PlayerRank : MonoBehaviour
{
    /// <summary>
    /// 显示提示信息
    /// </summary>
    public void ShowTips(string str)
    {
        Debug.Log(str);
    }
}
