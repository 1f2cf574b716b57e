/*
 * Checks that WebApi_Elnevan posts order statuses over HTTP in the background. The ElnevanApi stub
 * runs as a child process on a free loopback port, and the Elnevan_url config points at it. Each
 * test queues tasks through AddElnevanTask or AddElnevanTask_Label. It then polls a GET on the
 * same URL, which returns the JSON array of every post the stub received, until enough posts
 * arrive. Elnevan_run, Elnevan_url and Elnevan_securityKey are shared static config, so the
 * constructor sets them before any task is queued.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DBUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Services.DAL;
using Services.DAL.Common;
using Services.DAL.Tests;
using Services.DAL.Truck;
using Services.MODEL.Truck;
using Xunit;
using static Services.DAL.Tests.StandIn;

// Order-status posts to the partner API, received by the stand-in stubs/ElnevanApi.
[Collection("db")]
public class ElnevanPushTests : IDisposable
{
    readonly Process api;
    readonly string url;
    /// <summary>
    /// Added to Trace in the constructor and removed in Dispose; tests search its Lines for what
    /// the worker logged.
    /// </summary>
    readonly TraceLog log = new TraceLog();

    public ElnevanPushTests(StandIn db)
    {
        db.Use("ElnevanPushTests");
        // Binding port 0 lets the OS choose a free port; the listener stops at once so the stub
        // can bind that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // The test binary sits in bin/<configuration>/<framework>, so the parent folder's name
        // (e.g. Debug) is the configuration used to find the stub's build.
        string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
        string dll = Path.Combine(StandIn.Root, "stubs", "ElnevanApi", "bin", config, "net10.0", "ElnevanApi.dll");
        // The stub gets the port and the configured security key on its command line, which lets
        // it answer a post carrying another key with 401.
        var psi = new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} {2}", dll, port, CommonClass.GetConfigValue("Elnevan_securityKey")))
        { UseShellExecute = false, RedirectStandardOutput = true };
        api = Process.Start(psi);
        // Blocks until the stub prints its first line, so no task is posted before the stub
        // listens.
        api.StandardOutput.ReadLine(); // "listening on ..."
        url = "http://127.0.0.1:" + port + "/api/order/status";
        // Set before anything is queued. Label tasks queued while Elnevan_run is not "true"
        // produce no post, as the third test shows.
        CommonClass.configs["Elnevan_url"] = url;
        CommonClass.configs["Elnevan_run"] = "true";
        Trace.Listeners.Add(log);
    }

    public void Dispose()
    {
        // configs is static, so the worker is switched off before the stub is killed and stays off
        // until the next constructor turns it on.
        CommonClass.configs["Elnevan_run"] = "false";
        Trace.Listeners.Remove(log);
        api.Kill();
        api.WaitForExit();
    }

    static void Wait(Func<bool> done)
    {
        // Polls every 100 ms, up to 300 times (about 30 seconds), and returns without error on
        // timeout, so callers still assert.
        for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
    }

    // The statuses the stand-in received, once it holds count of them (the worker posts in the background).
    JArray Received(int count)
    {
        JArray list = null;
        // Each poll downloads the whole list again. DateParseHandling.None keeps actionTime as its
        // raw text, e.g. "2024-06-13 08:00:00", for Post to compare as a string.
        Wait(() => (list = JsonConvert.DeserializeObject<JArray>(new WebClient().DownloadString(url),
            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })).Count >= count);
        // Returns once at least count posts are present; callers that need an exact number check
        // Count themselves.
        Assert.True(list.Count >= count, "the partner stand-in did not receive " + count + " posts");
        return list;
    }

    static string Post(JToken j)
    {
        // Builds the key a test compares, e.g. "9000-1234|9|2024-06-13 08:00:00|200"; the last
        // field is the stub's reply code, 200 or 401 here.
        return j["bkWbNo"] + "|" + j["orderStatus"] + "|" + j["actionTime"] + "|" + j["code"];
    }

    [Fact]
    public void LabelScanPostsLineFiguresAndLaterStage()
    {
        DbHelper.ExecuteSql("INSERT INTO TB_CustBookingDetail (BK_WB_NO, BK_LINENO, BK_ITM_NAME, BK_RPT_WT, BK_RPT_VOL, BK_RPT_CTN, BK_RPT_PCS, BK_RPT_PLT) VALUES ('9000-1234', 1, N'笔记本电脑', 120.5, 0.8, 10, 12, 1)");
        WebApi_Elnevan.AddElnevanTask_Label(7, "9000-1234", 1);
        // Label posts are stamped with the current time, so only the date prefix is compared.
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        JToken first = Received(1)[0];
        Assert.StartsWith("9000-1234|7|" + today, Post(first));
        Assert.Equal("1|笔记本电脑|120.5|0.8|10|12|1", string.Join("|", new[] { "lineNumber", "goodsName", "actualGrossWeight", "actualVolume", "caseNum", "piecesNum", "plateNum" }.Select(k => first[k])));

        // a departed trunk truck is a later stage: a second post follows the scan
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckInfo (PC_NO, PC_DATE, PC_LONG_SHORT, PC_OPT_TYPE, PC_STATUS, PC_StartDateTime) VALUES ('LCN240613001', '2024-06-13', 'LCN', 'TL', '2', '2024-06-13 08:00:00')");
        // Links waybill 9000-1234 to truck LCN240613001, which the previous insert created with a
        // start time.
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckDet (PC_NO, PC_WB_NO) VALUES ('LCN240613001', '9000-1234')");
        WebApi_Elnevan.AddElnevanTask_Label(7, "9000-1234", 1);
        // The second scan adds two posts: a label post (index 1) and a status 9 post (index 2)
        // that takes actionTime from PC_StartDateTime, not the clock.
        JArray posts = Received(3);
        Assert.Equal(3, posts.Count);
        Assert.StartsWith("9000-1234|7|" + today, Post(posts[1]));
        Assert.Equal("9000-1234|9|2024-06-13 08:00:00|200", Post(posts[2]));
    }

    [Fact]
    public void DispatchJobsPostFurthestStageOfTheirWaybills()
    {
        DbHelper.ExecuteSql("INSERT INTO TB_CustPlan_TruckInfo (TC_NO, TC_Date, TC_OPT_TYPE, TC_STATUS, TC_IN_STOCK) VALUES ('TC240612009', '2024-06-12', 'PS', 'N', 'SHWH-上海软通仓')");
        DbHelper.ExecuteSql("INSERT INTO TB_CustPlan_TruckDetail (TC_NO, TC_WB_NO, TC_IN_STOCK, TC_PCS, TC_WT, PC_STATUS) VALUES ('TC240612009', '9000-2001', 'SHWH-上海软通仓', 10, 500, 'N'), ('TC240612009', '1000-2002', 'SHWH-上海软通仓', 5, 50, 'N')");
        var ds = new DataSetTB_TransTruckInfo();
        // PC_NO is left empty; InsertByEntity_DP assigns one and returns it in rvc.Message, which
        // the arrival and the delete below reuse.
        Table(ds, "TB_TransTruckInfo", "PC_NO,PC_OPT_TYPE,PC_STATUS,PC_DATE,PC_BeginName,PC_EndName,PC_IN_STOCK,PC_CAR_NO,PC_AMT,PC_AMT_CCY",
            "", "PS", "1", new DateTime(2024, 6, 12), "SHA-上海市", "SHA-上海市", "SHWH-上海软通仓", "沪A12345", 800m, "RMB");
        foreach (string wb in new[] { "9000-2001", "1000-2002" })
            ds.V_TB_CustPlan_TruckInfo_AndDtl.Rows.Add("TC240612009", wb, "SHWH-上海软通仓");
        ds.TB_CustPlan_TruckInfo.Rows.Add("TC240612009");
        var rvc = DAL_TB_TransTruckInfo.InsertByEntity_DP(ds);
        Assert.True(rvc.IsOK, rvc.Message);
        // Only 9000-2001 posts; the 1000- waybill on the same plan never appears in any later
        // count.
        Assert.StartsWith("9000-2001|6|" + DateTime.Now.ToString("yyyy-MM-dd"), Post(Received(1)[0]));

        var arrive = Table(new DataSet(), "TB_TransTruckInfo", "PC_NO,PC_StartDateTime,PC_ArriveDateTime", rvc.Message, "2024-06-12 09:00:00", "2024-06-12 11:30:00");
        Assert.True(DAL_TB_TransTruckInfo.SaveStartArrveTime(arrive).IsOK);
        // Saving start 09:00 and arrival 11:30 reposts status 6 with the arrival time as
        // actionTime.
        Assert.Equal("9000-2001|6|2024-06-12 11:30:00|200", Post(Received(2)[1]));

        // with its pickup truck deleted the waybill is back at RegSuc
        Assert.True(DAL_TB_TransTruckInfo.DeleteByEntity_DP(rvc.Message).IsOK);
        // The delete adds exactly one post, status 5, giving three in all.
        JArray posts = Received(3);
        Assert.StartsWith("9000-2001|5|", Post(posts[2]));
        Assert.Equal(3, posts.Count);
    }

    [Fact]
    public void NothingPostedWhenOffSysOrNoStageOrNot9000()
    {
        // This task is queued while the worker is off and does not post even after Elnevan_run is
        // set back to "true".
        CommonClass.configs["Elnevan_run"] = "false";
        WebApi_Elnevan.AddElnevanTask_Label(8, "9000-3001", 0);
        CommonClass.configs["Elnevan_run"] = "true";
        // SYS240612001 has no TB_TransTruckInfo row, and SHA240612005 carries only waybill
        // 1000-3002. The edit below lists 1000-3002 and 9000-3003, which has no truck rows.
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckDet (PC_NO, PC_WB_NO) VALUES ('SYS240612001', '9000-3001'), ('SHA240612005', '1000-3002')");
        DbHelper.ExecuteSql("INSERT INTO TB_TransTruckInfo (PC_NO, PC_DATE, PC_OPT_TYPE, PC_STATUS, RecordDate) VALUES ('SHA240612005', '2024-06-12', 'PS', '1', '2024-06-12 08:00:00')");
        WebApi_Elnevan.AddElnevanTask(new ElnevanTask { sopAction = SopActionType.DelPc, PC_NO = "SYS240612001" });
        WebApi_Elnevan.AddElnevanTask(new ElnevanTask { sopAction = SopActionType.DelPc, PC_NO = "SHA240612005" });
        var ds = Table(new DataSet(), "TB_TransTruckDet", "PC_WB_NO", "1000-3002", "9000-3003");
        WebApi_Elnevan.AddElnevanTask(new ElnevanTask { sopAction = SopActionType.EditPc, dataSet = ds });
        WebApi_Elnevan.AddElnevanTask_Label(8, "9000-3009", 0); // queued last: once it is posted, the tasks before it are done
        JArray posts = Received(1);
        // Single proves that none of the four earlier tasks produced a post.
        Assert.Single(posts);
        Assert.StartsWith("9000-3009|8|", Post(posts[0]));
    }

    [Fact]
    public void WrongTokenIsAnsweredWithErrorThatTheWorkerLogs()
    {
        string key = CommonClass.configs["Elnevan_securityKey"];
        // With the wrong key the stub still records the post but answers 401.
        CommonClass.configs["Elnevan_securityKey"] = "wrong";
        WebApi_Elnevan.AddElnevanTask_Label(8, "9000-4001", 0);
        Assert.EndsWith("|401", Post(Received(1)[0]));
        // The key is restored before the next task, so that post is answered 200.
        CommonClass.configs["Elnevan_securityKey"] = key;
        // Waits for the worker to trace the stub's JSON reply. The lock matches TraceLog.Write,
        // which runs on the worker's thread.
        Func<bool> logged = () => { lock (log.Lines) return log.Lines.Any(l => l.Contains("ElnevanResultClass:{\"code\":401")); };
        Wait(logged);
        Assert.True(logged());
        WebApi_Elnevan.AddElnevanTask_Label(8, "9000-4002", 0);
        // A later post still succeeds, so a 401 reply does not stop the worker.
        Assert.Matches(@"^9000-4002\|8\|.*\|200$", Post(Received(2)[1]));
    }
}

/// <summary>
/// Keeps every trace message in memory. WriteLine forwards to Write, so each call adds one entry
/// under a lock on Lines.
/// </summary>
class TraceLog : TraceListener
{
    public readonly List<string> Lines = new List<string>();
    public override void Write(string message) { lock (Lines) Lines.Add(message); }
    public override void WriteLine(string message) { Write(message); }
}
