using System;
using System.IO;
using System.Reflection;
using System.Threading;
using DBUtility;
using Services.DAL.Common;
using Xunit;
using static Services.DAL.Tests.StandIn;

namespace Services.DAL.Tests
{
    [Collection("db")]
    public class AttachmentMessageTests
    {
        public AttachmentMessageTests(StandIn db) { db.Use("AttachmentMessageTests"); }

        [Fact]
        public void J34_UploadRefusesAModelWithoutClassOrKey()
        {
            Assert.Equal("【fileUpload】参数错误，无附件分类或业务主键等。", FileUpDown.fileUpload(new byte[1], "{\"F_Class\":\"order\",\"F_Name\":\"a.pdf\"}"));
            Assert.Equal("【fileUpload】参数错误，无附件分类或业务主键等。", FileUpDown.fileUpload(new byte[1], "{\"F_Key\":\"9000-1\",\"F_Name\":\"a.pdf\"}"));
        }

        [Fact]
        public void J35_LorsaRexUploadFiles_AppendsTheTaskLine()
        {
            Directory.CreateDirectory("LorsaRexUpload");
            File.Delete(Path.Combine("LorsaRexUpload", "task.txt"));
            Assert.Equal("", Others.LorsaRexUploadFiles("C001", "9000-1234,9000-1235", "RT001", "AR"));
            Assert.Equal("", Others.LorsaRexUploadFiles("C002", "9000-1236", "RT002", "AP"));
            Assert.Equal(new[] { "C001;9000-1234,9000-1235;RT001;AR", "C002;9000-1236;RT002;AP" },
                File.ReadAllLines(Path.Combine("LorsaRexUpload", "task.txt")));
        }

        [Fact]
        public void J36_DispatchCentreMessage_CountsTrunkOrdersByStatus()
        {
            DbHelper.ExecuteSql(@"INSERT INTO TB_TransTruckInfo (PC_NO, PC_OPT_TYPE, PC_STATUS) VALUES
 ('PC1', 'TL', '0'), ('PC2', 'TS', '0'), ('PC3', 'TP', '1'), ('PC4', 'TL', '2'), ('PC5', 'PS', '0'), ('PC6', 'TL', '3')");
            Message msg = new Message();
            Thread poll = (Thread)typeof(Message).GetField("_QryThrd", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            try
            {
                for (int i = 0; i < 30 && msg.GetMsgByDept("调度中心") == ""; i++) Thread.Sleep(1000);
                Assert.Equal("干线未派车数量：2；干线已派车未发车数量：1；干线已发车未到达数量：1。", msg.GetMsgByDept("调度中心"));
                Assert.Equal(msg.GetMsgByDept("调度中心"), msg.GetMsgByDept("行政IT"));
                Assert.Equal("", msg.GetMsgByDept("财务管理部"));
            }
            finally
            {
                // the polling thread never ends by itself: stop it, so it neither polls later tests' catalogs nor keeps the host alive
                poll.Abort();
                poll.Join();
            }
        }
    }
}
