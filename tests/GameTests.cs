using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// The token holds a space: SetUpScoreBoard expects "a+b", and RankingsOfTwoPlayers swaps in "c
    /// d" for a second player.
    /// </summary>
    private const string Message = "{\"targetId\":\"MilkCow\",\"X-APP-PLATFORM\":\"android\",\"X-APP-VERSION\":\"1.0\",\"X-ACCESS-TOKEN\":\"a b\",\"X-APP-TYPE\":\"1\"}";

    [Fact]
    public void EngineStartAndOpenGame()
    {
        SceneManager.LoadScene(0);
        GameObject main = new GameObject("SmallInTo");
        // Start calls EventInit in libkira.so, which throws where the plugin is not found.
        main.AddComponent<SmallInTo>();
        main.SendMessage("OpenGame", Message);
        Assert.Equal(Message, PlayerPrefs.GetString("game"));
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        // MilkCow stores the message under "game" and activates scene 2, and HiteFinger activates
        // scene 1. An unknown target after that changes neither the stored message nor the active
        // scene.
        string hiteFinger = "{\"targetId\":\"HiteFinger\"}";
        main.SendMessage("OpenGame", hiteFinger);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        main.SendMessage("OpenGame", "{\"targetId\":\"Other\"}");
        Assert.Equal(hiteFinger, PlayerPrefs.GetString("game"));
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void SetUpScoreBoard()
    {
        ShootUIMgr mgr = Host.OpenGame(Message);
        Transform canvas = GameObject.Find("Canvas").transform;
        // The stub keeps components in a private list, which is read here by reflection. Each
        // panel must hold exactly one component, and it must be that panel's own script.
        FieldInfo components = typeof(GameObject).GetField("components", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach ((string panel, Type script) in new[] { ("PlayGame", typeof(ShootPlayGame)), ("ShootStart", typeof(ShootStart)), ("Lose", typeof(ShootLose)), ("Ranking", typeof(Shootrank)) })
        {
            Assert.IsType(script, Assert.Single((List<Component>)components.GetValue(canvas.Find(panel).gameObject)));
        }
        // Inst fills allNum with ten non-null entries and takes platform, version, token and type
        // from the stored message.
        Assert.Equal(10, mgr.allNum.Count);
        Assert.DoesNotContain(null, mgr.allNum);
        Assert.Equal(new[] { "android", "1.0", "a+b", "1" }, new[] { mgr.platform, mgr.version, mgr.token, mgr.type });

        PlayerPrefs.SetString("game", "");
        Assert.ThrowsAny<Exception>(() => mgr.Inst());
    }

    [Fact]
    public void SaveHeadPicture()
    {
        // No Inst and no server are needed here: IputWWW alone saves the texture in
        // persistentDataPath, under the last segment of the URL.
        ShootUIMgr mgr = new GameObject("ShootUIMgr").AddComponent<ShootUIMgr>();
        string folder = Application.persistentDataPath;
        foreach (string name in new[] { "7.png", "7.jpg", "7.gif" })
        {
            // Deleting first stops a file from an earlier run from passing the checks. The
            // extension picks the format: PNG or JPEG, while .gif leaves an empty file.
            File.Delete(Path.Combine(folder, name));
            mgr.IputWWW("http://game-api.example/head/" + name, new Texture2D(8, 8));
        }
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(Path.Combine(folder, "7.png"))[..4]);
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, File.ReadAllBytes(Path.Combine(folder, "7.jpg"))[..3]);
        Assert.Empty(File.ReadAllBytes(Path.Combine(folder, "7.gif")));
    }

    [Fact]
    public void SubmitScoreAndMyScores()
    {
        GameServer server = new GameServer(Host.PointAtFreePort());
        ShootUIMgr mgr = Host.OpenGame(Message);
        Assert.Equal("{\"state\":0,\"message\":\"ok\"}", mgr.HttpPost("MilkCow", 120));
        mgr.HttpPost("MilkCow", 80);
        mgr.GetMyScore();
        // Both saves are today's, so the best day score and the best all-time score are both 120.
        Assert.Equal((120, 120), (mgr.DayScore, mgr.TopScore));

        // With no token the reply has no data, and both scores stay.
        mgr.token = "";
        mgr.DayScore = 7;
        mgr.GetMyScore();
        Assert.Equal((7, 120), (mgr.DayScore, mgr.TopScore));
        server.Stop();
    }

    [Fact]
    public void RankingsOfTwoPlayers()
    {
        GameServer server = new GameServer(Host.PointAtFreePort());
        // The first token that the server sees becomes userId 1. The second OpenGame drops the
        // first manager, but the server keeps its scores.
        Host.OpenGame(Message).HttpPost("MilkCow", 50);
        ShootUIMgr mgr = Host.OpenGame(Message.Replace("a b", "c d"));
        mgr.HttpPost("MilkCow", 90);
        mgr.GetDayRank();
        mgr.GetAllRank();
        mgr.GetFriendRank();
        var rankings = new[]
        {
            (mgr.DayRankScore, mgr.DayRankUserName, mgr.DayRankUserId, mgr.headpic),
            (mgr.AllRankScore, mgr.AllRankUserName, mgr.AllRankUserId, mgr.allrankheadpic),
            (mgr.FriendRankScore, mgr.FriendRankUserName, mgr.FriendRankUserId, mgr.friendrankheadpic),
        };
        foreach ((List<int> score, List<string> name, List<string> id, Dictionary<string, string> pic) in rankings)
        {
            // The server counts every player as a friend and sorts by score in descending order,
            // so all three rankings read 90 then 50.
            Assert.Equal(new[] { 90, 50 }, score);
            Assert.Equal(new[] { "player2", "player1" }, name);
            Assert.Equal(new[] { "2", "1" }, id);
            Assert.Equal("http://game-api.example/head/2.png", pic["2"]);
        }
        server.Stop();
    }

    [Fact]
    public void RankingTwiceThrowsUntilClearAll()
    {
        GameServer server = new GameServer(Host.PointAtFreePort());
        ShootUIMgr mgr = Host.OpenGame(Message);
        mgr.HttpPost("MilkCow", 10);
        mgr.GetDayRank();
        mgr.GetAllRank();
        mgr.GetFriendRank();
        // Until ClearAll runs, fetching any ranking a second time throws ArgumentException.
        Assert.Throws<ArgumentException>(() => mgr.GetDayRank());
        Assert.Throws<ArgumentException>(() => mgr.GetAllRank());
        Assert.Throws<ArgumentException>(() => mgr.GetFriendRank());

        mgr.ClearAll();
        foreach (FieldInfo field in typeof(ShootUIMgr).GetFields())
        {
            if (field.Name != "allNum" && field.GetValue(mgr) is ICollection collection)
            {
                Assert.Empty(collection);
            }
        }
        mgr.GetDayRank();
        Assert.Equal(new[] { 10 }, mgr.DayRankScore);
        server.Stop();
    }

    [Fact]
    public void NothingListeningAtTheProxy()
    {
        ShootUIMgr mgr = Host.OpenGame(Message);
        // The probe's port is freed and nothing listens on it, so every request through the proxy
        // fails with WebException.
        Host.PointAtFreePort();
        Assert.Throws<WebException>(() => mgr.GetDayRank());
        Assert.Throws<WebException>(() => mgr.HttpPost("MilkCow", 1));
    }
}
