using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host app's part: starts the score server stand-in, points the game at it, and opens the game
/// for each pair of arguments, a host message and a score, as the host app does.
/// </summary>
public static class Host
{
    public static void Main(string[] args)
    {
        GameServer server = new GameServer(PointAtFreePort());
        ShootUIMgr mgr = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            ShootUIMgr opened = OpenGame(args[i]);
            if (opened == null)
            {
                Console.WriteLine("scene " + SceneManager.GetActiveScene().buildIndex + " is active");
                continue;
            }
            mgr = opened;
            Console.WriteLine(mgr.HttpPost("MilkCow", int.Parse(args[i + 1])));
        }
        if (mgr != null)
        {
            mgr.GetMyScore();
            Console.WriteLine("DayScore " + mgr.DayScore + ", TopScore " + mgr.TopScore);
            mgr.GetDayRank();
            Print("day", mgr.DayRankScore, mgr.DayRankUserName, mgr.DayRankUserId, mgr.headpic);
            mgr.GetAllRank();
            Print("all-time", mgr.AllRankScore, mgr.AllRankUserName, mgr.AllRankUserId, mgr.allrankheadpic);
            mgr.GetFriendRank();
            Print("friend", mgr.FriendRankScore, mgr.FriendRankUserName, mgr.FriendRankUserId, mgr.friendrankheadpic);
            // IputWWW logs the file that it writes.
            mgr.IputWWW(mgr.headpic[mgr.DayRankUserId[0]], new Texture2D(64, 64));
            mgr.ClearAll();
        }
        server.Stop();
    }

    /// <summary>
    /// Builds scene 0 and sends it the host's message; where that loads scene 2, builds its Canvas
    /// with the four panels and a ShootUIMgr, and calls Inst. Returns null where it did not.
    /// </summary>
    public static ShootUIMgr OpenGame(string message)
    {
        SceneManager.LoadScene(0);
        GameObject main = new GameObject("SmallInTo");
        main.AddComponent<SmallInTo>();
        main.SendMessage("OpenGame", message);
        if (SceneManager.GetActiveScene().buildIndex != 2)
        {
            return null;
        }
        GameObject canvas = new GameObject("Canvas");
        foreach (string panel in new[] { "PlayGame", "ShootStart", "Lose", "Ranking" })
        {
            new GameObject(panel).transform.SetParent(canvas.transform);
        }
        ShootUIMgr mgr = new GameObject("ShootUIMgr").AddComponent<ShootUIMgr>();
        mgr.Inst();
        return mgr;
    }

    /// <summary>
    /// Points the game's requests at a free port of this machine, through the default proxy, and
    /// trusts the score server stand-in's own certificate.
    /// </summary>
    public static int PointAtFreePort()
    {
        int port = GameServer.FreePort();
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None || certificate.GetCertHashString() == GameServer.Certificate.GetCertHashString();
        return port;
    }

    private static void Print(string title, List<int> score, List<string> name, List<string> id, Dictionary<string, string> pic)
    {
        Console.WriteLine(title + " ranking:");
        for (int i = 0; i < score.Count; i++)
        {
            Console.WriteLine("  " + score[i] + " " + name[i] + " " + id[i] + " " + pic[id[i]]);
        }
    }
}
