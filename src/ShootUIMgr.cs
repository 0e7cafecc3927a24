/*
 * Attaches the shooting game's screen components and fetches leaderboard data from a REST server.
 * Inst must run first: it adds the four screen components under Canvas, loads the digit sprites 0
 * to 9 into allNum, and reads the platform, version, token and type values from the "game" JSON in
 * PlayerPrefs, which every request then sends as headers. GetDayRank, GetAllRank and GetFriendRank
 * each make a synchronous GET and pass the body to URLResponseMessage, which appends rows to that
 * board's lists. GetMyScore fills DayScore and TopScore, and HttpPost submits a score. Parsing
 * only appends, so ClearAll has to run before a board is fetched again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Net;
using System.IO;
using LitJson;
public class ShootUIMgr : MonoBehaviour
{
    /// <summary>
    /// Set by Inst to the scene's "Canvas" object; the four screen objects are looked up by name
    /// under it.
    /// </summary>
    GameObject canvas;

    /// <summary>
    /// These four fields are filled by GetHeaders and stay null until Inst runs; each request
    /// copies them into headers of the same names.
    /// </summary>
    public string platform;
    public string version;
    public string token;
    public string type;
    //当前登录用户今日最好成绩
    public int DayScore;
    //当前登录用户历史最好成绩
    public int TopScore;
    private int num;
    /// <summary>
    /// 排名界面显示的数字图片，图片数量和排名显示位数应为1：1
    /// </summary>
    Sprite sprite = new Sprite();
    /// <summary>
    /// Indexed by digit value: allNum[7] holds the sprite loaded from Resources path "shoot/7".
    /// ClearAll does not empty it, so calling Inst a second time appends ten more entries.
    /// </summary>
    public List<Sprite> allNum = new List<Sprite>();
    //今日排名
    #region
    //今日排名分数
    public List<int> DayRankScore = new List<int>();
    //今日排名玩家
    public List<string> DayRankUserName = new List<string>();
    //今日排名玩家头像sprite
    public List<Sprite> DayRankHeadImage = new List<Sprite>();
    //今日排名玩家id
    public List<string> DayRankUserId = new List<string>();
    //今日排名玩家头像地址
    public Dictionary<string, string> headpic = new Dictionary<string, string>();
    //所有玩家头像
    public Dictionary<string, string> AllHeadPic = new Dictionary<string, string>();
    #endregion

    //总排名
    #region
    //总排名分数
    public List<int> AllRankScore = new List<int>();
    //总排名玩家
    public List<string> AllRankUserName = new List<string>();
    //总排名玩家头像sprite
    public List<Sprite> AllRankHeadImage = new List<Sprite>();
    //总排名玩家id
    public List<string> AllRankUserId = new List<string>();
    //总排名玩家头像
    public Dictionary<string, string> allrankheadpic = new Dictionary<string, string>();
    //所有玩家头像
    public Dictionary<string, string> AllRankHeadPic = new Dictionary<string, string>();
    #endregion

    //好友排名
    #region
    //好友排名分数
    public List<int> FriendRankScore = new List<int>();
    //好友排名玩家
    public List<string> FriendRankUserName = new List<string>();
    //好友排名玩家头像sprite
    public List<Sprite> FriendRankHeadImage = new List<Sprite>();
    //好友排名玩家id
    public List<string> FriendRankUserId = new List<string>();
    //好友排名玩家头像
    public Dictionary<string, string> friendrankheadpic = new Dictionary<string, string>();
    //所有玩家头像
    public Dictionary<string, string> FriendRankHeadPic = new Dictionary<string, string>();
    #endregion

    /// <summary>
    /// Static, so it is shared by every instance. Only HttpPost attaches it, which lets cookies set
    /// by the save endpoint carry over to later posts; the GET helpers send no cookie container.
    /// </summary>
    private static System.Net.CookieContainer cookie = new System.Net.CookieContainer();
    /// <summary>
    /// GameObject.Find returns null when no "Canvas" exists, and reading .gameObject on that null
    /// throws, so the scene needs this object and the four named children.
    /// </summary>
    public void Inst()
    {
        canvas = GameObject.Find("Canvas").gameObject;
        canvas.transform.Find("PlayGame").gameObject.AddComponent<ShootPlayGame>();
        canvas.transform.Find("ShootStart").gameObject.AddComponent<ShootStart>();
        canvas.transform.Find("Lose").gameObject.AddComponent<ShootLose>();
        canvas.transform.Find("Ranking").gameObject.AddComponent<Shootrank>();
        GetAllNum();
        // Runs after GetAllNum, so the digit sprites are in place even if header parsing throws.
        GetHeaders();
    }
    /// <summary>
    /// 从保持的数据中获取Header信息，组装：token等等
    /// </summary>
    private void GetHeaders()
    {
        // The JSON that SmallInTo.OpenGame stores before loading a scene; each header field is
        // copied from it as is, and the string casts fail if a field is not a JSON string.
        string str = PlayerPrefs.GetString("game");
        JsonData data = JsonMapper.ToObject(str);
        platform = (string)data["X-APP-PLATFORM"];
        version = (string)data["X-APP-VERSION"];
        token = (string)data["X-ACCESS-TOKEN"];
        //中途乱码   莫名替换一下
        token = token.Replace(' ', '+');
        type = (string)data["X-APP-TYPE"];
    }
    //获取今日排名
    public void GetDayRank()
    {
        // "MilkCow" is the game code, the same targetId that OpenGame maps to scene 2. Rows go
        // into the day lists, and headpic maps each user id to its head image path.
        URLResponseMessage(httpGetDayRank("MilkCow"), DayRankScore, DayRankUserName, DayRankUserId, headpic);
    }
    //获取自己的分数
    public void GetMyScore()
    {
        // Overwrites DayScore and TopScore only when the response has a "data" field.
        URLMyResponseMessage(httpGetMyRank("MilkCow"));
    }
    //获取总排名
    public void GetAllRank()
    {
        // Appends to the total-ranking lists; call ClearAll first when refreshing, or a repeated
        // user id makes allrankheadpic.Add throw.
        URLResponseMessage(httpGetAllRank("MilkCow"), AllRankScore, AllRankUserName, AllRankUserId, allrankheadpic);
    }
    //获取好友排名
    public void GetFriendRank()
    {
        // Appends to the friend-ranking lists, with the same append-only rule as the other boards.
        URLResponseMessage(httpGetFriendRank("MilkCow"),FriendRankScore,FriendRankUserName,FriendRankUserId,friendrankheadpic);
    }
    /// <summary>
    /// 提交分数POST到server
    /// </summary>
    /// <param name="code">游戏的名字</param>
    /// <param name="score">本次成绩</param>
    public string HttpPost(string code, int score)
    {
        // The score travels in the path: code "MilkCow" with score 35 ends the URL in
        // "MilkCow/save/35".
        string resource = "https://game-api.example/v2/kira/game/" + code + "/save/" + score;
        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(resource);
        httpWebRequest.Method = "POST";
        httpWebRequest.Headers["X-APP-PLATFORM"] = platform;
        httpWebRequest.Headers["X-APP-VERSION"] = version;
        httpWebRequest.Headers["X-ACCESS-TOKEN"] = token;
        httpWebRequest.Headers["X-APP-TYPE"] = type;
        httpWebRequest.CookieContainer = cookie;
        // Opening the request stream and closing the writer without writing anything sends a
        // zero-length body.
        Stream stream = httpWebRequest.GetRequestStream();
        StreamWriter sw = new StreamWriter(stream, System.Text.Encoding.GetEncoding("utf-8"));
        sw.Flush();
        sw.Close();
        HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
        // Any exception here, such as a network failure or a non-success status, is not caught and
        // reaches the caller; the GET helpers wrap theirs in a WebException.
        httpResponse.Cookies = cookie.GetCookies(httpResponse.ResponseUri);
        //获取上面链接返回的数据流，可使用StreamReader读取
        Stream resStream = httpResponse.GetResponseStream();
        // The body is decoded as UTF-8 and returned unparsed; any JSON handling is left to the
        // caller.
        StreamReader streamReader = new StreamReader(resStream, System.Text.Encoding.GetEncoding("utf-8"));
        string end = streamReader.ReadToEnd();
        streamReader.Close();
        resStream.Close();
        return end;
    }
    //获取服务器数据   四个版本
    private string httpGetDayRank(string code)
    {
        // Returns the raw day-ranking JSON that URLResponseMessage parses.
        string resource ="https://game-api.example/v2/kira/game/" + code + "/get/day/rank";
        try
        {
            //设置请求链接
            HttpWebRequest httpWebRequest = WebRequest.Create(resource) as HttpWebRequest;
            //设置请求方式
            httpWebRequest.Method = "GET";
            //添加头信息
            httpWebRequest.Headers["X-APP-PLATFORM"] = platform;
            httpWebRequest.Headers["X-APP-VERSION"] = version;
            httpWebRequest.Headers["X-ACCESS-TOKEN"] = token;
            httpWebRequest.Headers["X-APP-TYPE"] = type;
            // GetResponse blocks until the server answers and throws a WebException on a
            // non-success status. The catch below wraps that and any other failure in a new
            // WebException that keeps it as the inner exception.
            HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            //解析返回流
            Stream resStream = httpResponse.GetResponseStream();

            StreamReader streamReader = new StreamReader(resStream, System.Text.Encoding.GetEncoding("utf-8"));
            string end = streamReader.ReadToEnd();
            streamReader.Close();
            resStream.Close();
            httpResponse.Close();
            //返回结果
            return end;
        }
        catch (Exception e)
        {
            // On failure the text goes to the caller with the real error inside.
            throw new WebException("请求超时!", e);
        }

    }
    //获取服务器数据   四个版本
    private string httpGetAllRank(string code)
    {
        // Total-ranking endpoint; the request, header and read steps are the same as in the
        // day-ranking helper.
        string resource = "https://game-api.example/v2/kira/game/" + code + "/get/all/rank";
        try
        {
            //设置请求链接
            HttpWebRequest httpWebRequest = WebRequest.Create(resource) as HttpWebRequest;
            //添加头信息
            httpWebRequest.Headers["X-APP-PLATFORM"] = platform;
            httpWebRequest.Headers["X-APP-VERSION"] = version;
            httpWebRequest.Headers["X-ACCESS-TOKEN"] = token;
            httpWebRequest.Headers["X-APP-TYPE"] = type;
            HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            //解析返回流
            Stream resStream = httpResponse.GetResponseStream();

            StreamReader streamReader = new StreamReader(resStream, System.Text.Encoding.GetEncoding("utf-8"));
            string end = streamReader.ReadToEnd();
            streamReader.Close();
            resStream.Close();
            httpResponse.Close();
            //返回结果
            return end;
        }
        catch (Exception e)
        {
            // Same wrapping as in the other helpers, so callers see a WebException whatever the
            // cause.
            throw new WebException("请求超时!", e);
        }

    }
    private string httpGetFriendRank(string code)
    {
        // Friend-ranking endpoint, read and returned the same way as the other boards.
        string resource = "https://game-api.example/v2/kira/game/" + code + "/get/friend/rank";
        try
        {
            //设置请求链接
            HttpWebRequest httpWebRequest = WebRequest.Create(resource) as HttpWebRequest;
            //设置请求方式
            httpWebRequest.Method = "GET";
            //添加头信息
            httpWebRequest.Headers["X-APP-PLATFORM"] = platform;
            httpWebRequest.Headers["X-APP-VERSION"] = version;
            httpWebRequest.Headers["X-ACCESS-TOKEN"] = token;
            httpWebRequest.Headers["X-APP-TYPE"] = type;
            HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            //解析返回流
            Stream resStream = httpResponse.GetResponseStream();

            StreamReader streamReader = new StreamReader(resStream, System.Text.Encoding.GetEncoding("utf-8"));
            string end = streamReader.ReadToEnd();
            streamReader.Close();
            resStream.Close();
            httpResponse.Close();
            //返回结果
            return end;
        }
        catch (Exception e)
        {
            throw new WebException("请求出错!", e);
        }

    }
    private string httpGetMyRank(string code)
    {
        // Per-user endpoint whose response URLMyResponseMessage reads as one object, not an array.
        string resource = "https://game-api.example/v2/kira/game/" + code + "/get/my";
        try
        {
            //设置请求链接
            HttpWebRequest httpWebRequest = WebRequest.Create(resource) as HttpWebRequest;
            //设置请求方式
            httpWebRequest.Method = "GET";
            //添加头信息
            httpWebRequest.Headers["X-APP-PLATFORM"] = platform;
            httpWebRequest.Headers["X-APP-VERSION"] = version;
            httpWebRequest.Headers["X-ACCESS-TOKEN"] = token;
            httpWebRequest.Headers["X-APP-TYPE"] = type;
            HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            //解析返回流
            Stream resStream = httpResponse.GetResponseStream();

            StreamReader streamReader = new StreamReader(resStream, System.Text.Encoding.GetEncoding("utf-8"));
            string end = streamReader.ReadToEnd();
            streamReader.Close();
            resStream.Close();
            httpResponse.Close();
            //返回结果
            return end;
        }
        catch (Exception e)
        {
            throw new WebException("请求出错!", e);
        }

    }
    //将数据添加到UI排名
    private void URLResponseMessage(string str, List<int> score, List<string> name, List<string> id, Dictionary<string, string> pic)
    {
        // Logging comes before parsing, so the raw body appears in the console even when the parse
        // or a cast below throws.
        Debug.Log(str);
        JsonData data = JsonMapper.ToObject(str);
        // These reads need the response to carry an int "state" and a string "message"; if either
        // is missing or of another type, the method throws before any row is added.
        int state = (int)data["state"];
        string message = (string)data["message"];
        // A response without "data" leaves all four collections unchanged.
        if (data.ContainsKey("data"))
        {
            // Each row adds one entry to score, name and id, so index i in all three is the same
            // player, in server order. pic is keyed by userId, and Dictionary.Add throws on a
            // duplicate key. A repeated id therefore stops the loop after the three lists have
            // grown but before pic has, which leaves them one entry out of step.
            for (int i = 0; i < data["data"].Count; i++)
            {
                score.Add((int)data["data"][i]["score"]);
                name.Add((string)data["data"][i]["userName"]);
                id.Add((string)data["data"][i]["userId"]);
                pic.Add((string)data["data"][i]["userId"], (string)data["data"][i]["headPath"]);
            }
        }
    }
    /// <summary>
    /// 所有头像资源刷新到本地
    /// </summary>
    public void IputWWW(string name, Texture2D texture)
    {
        // Writes a downloaded head image to persistentDataPath under the last path segment of
        // name.
        byte[] bin = null;
        //在URL中找文件名和扩展名
        string strpicname = name.Substring(name.LastIndexOf("/") + 1);
        string strExtname = strpicname.Substring(strpicname.LastIndexOf(".") + 1);
        string str = Application.persistentDataPath + "/" + strpicname;
        Debug.Log(str);
        // FileMode.Create creates or truncates the file. An extension other than exactly "png" or
        // "jpg" (for example "PNG" or "jpeg") therefore leaves an empty file, and two names with
        // the same last segment share one file.
        FileStream files = new FileStream(str, FileMode.Create, FileAccess.Write);
        if (strExtname == "png")
        {
            bin = texture.EncodeToPNG();
            files.Write(bin, 0, bin.Length);
        }
        if (strExtname == "jpg")
        {
            bin = texture.EncodeToJPG();
            files.Write(bin, 0, bin.Length);
        }
        files.Close();
        files.Dispose();
    }
    /// <summary>
    ///  加载玩家当前排名及最佳成绩的解析
    /// </summary>
    private void URLMyResponseMessage(string str)
    {
        // Expects "data" to be a single object whose dayScore and topScore are ints; otherwise the
        // cast throws and the stored scores keep their old values.
        JsonData data = JsonMapper.ToObject(str);
        int state = (int)data["state"];
        string message = (string)data["message"];
        if (data.ContainsKey("data"))
        {
            DayScore = (int)data["data"]["dayScore"];
            TopScore = (int)data["data"]["topScore"];
        }
    }
    /// <summary>
    /// 错误信息提示
    /// </summary>
    private void ErrorMessage(string Message)
    {
        PlayerRank playerRank = new PlayerRank();
        playerRank.ShowTips(Message);
    }
    /// <summary>
    /// 重置所有list
    /// </summary>
    public void ClearAll()
    {
        DayRankScore.Clear();
        DayRankUserName.Clear();
        DayRankHeadImage.Clear();
        DayRankUserId.Clear();
        headpic.Clear();
        AllHeadPic.Clear();
        AllRankScore.Clear();
        AllRankUserName.Clear();
        AllRankHeadImage.Clear();
        AllRankUserId.Clear();
        allrankheadpic.Clear();
        AllRankHeadPic.Clear();
        FriendRankScore.Clear();
        FriendRankUserName.Clear();
        FriendRankHeadImage.Clear();
        FriendRankUserId.Clear();
        friendrankheadpic.Clear();
        FriendRankHeadPic.Clear();
    }
    private void GetAllNum()
    {
        // Loads "shoot/0" to "shoot/9". Resources.Load returns null for a missing asset, and that
        // null is still added, so each index keeps matching its digit.
        for (int i = 0; i < 10; i++)
        {
            sprite = Resources.Load("shoot/" + i.ToString(), typeof(Sprite)) as Sprite;
            allNum.Add(sprite);
        }
    }
}
