using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DBUtility;
using Services.DAL.Common;
using Xunit;

namespace Services.DAL.Tests
{
    [Collection("db")]
    public class AttachmentMessageTests
    {
        public AttachmentMessageTests(StandIn db) { db.Use("AttachmentMessageTests"); }

        static object One(string sql) { return DbHelper.GetSingle(sql); }

        // MONO_IOMAP no longer works for Mono 6.8's Directory/File (mono/mono#17231)
        const string NoIomap = "blocked: Mono 6.8 does not map the \\ paths of FileUpDown";

        static void Clear(string folder)
        {
            if (Directory.Exists(Path.Combine("AttachFiles", folder))) Directory.Delete(Path.Combine("AttachFiles", folder), true);
        }

        [Fact(Skip = NoIomap)]
        public void J34_FolderFiles_UploadListDownloadDelete_RefusePathOutsideTheBase()
        {
            Clear("plain");
            byte[] bytes = { 1, 2, 3, 4, 5 };
            Assert.Equal("", FileUpDown.fileUpload(bytes, "a.txt", "plain"));
            Assert.Equal("", FileUpDown.fileUpload(bytes, "b.txt", "plain"));
            Assert.Equal(new[] { "a.txt", "b.txt" }, FileUpDown.getFileNames("plain").Split(';').OrderBy(n => n));
            Assert.Equal(bytes, FileUpDown.fileDownload("a.txt", "plain"));
            Assert.Equal("", FileUpDown.fileDelete("a.txt", "plain"));
            Assert.Equal("b.txt", FileUpDown.getFileNames("plain"));
            Assert.Empty(FileUpDown.fileDownload("a.txt", "plain"));
            Assert.Equal("文件路径无效。", FileUpDown.fileUpload(bytes, "x.txt", "..\\out"));
            Assert.Equal("文件路径无效。", FileUpDown.fileUpload(bytes, "..\\..\\x.txt", "plain"));
        }

        const string Invoice = "{\"F_Class\":\"order\",\"F_Key\":\"9000-1234\",\"F_Key2\":\"I\",\"F_Name\":\"invoice.pdf\",\"Recorder\":\"tester\"}";

        [Fact(Skip = NoIomap)]
        public void J34_AttachFileInfo_NumberedNames_FileList_OrderMessages()
        {
            Clear("order");
            byte[] bytes = { 1, 2, 3, 4, 5 };
            Assert.Equal("", FileUpDown.fileUpload(bytes, Invoice));
            Assert.Equal("", FileUpDown.fileUpload(new byte[] { 9 }, Invoice));
            Assert.Equal("", FileUpDown.fileUpload(bytes, Invoice.Replace("9000-1234", "9000-1235")));
            Assert.Equal("invoice-1.pdf;invoice.pdf", One("SELECT MAX(F_FileList) FROM TB_AttachFileInfo WHERE F_Key='9000-1234'"));
            Assert.Equal(2, Convert.ToInt32(One("SELECT COUNT(*) FROM TB_AttachFileInfo WHERE F_Key='9000-1234' AND F_FileList='invoice-1.pdf;invoice.pdf'")));

            Assert.Equal(new byte[] { 9 }, FileUpDown.fileDownload(Invoice.Replace("invoice.pdf", "invoice-1.pdf")));
            int id = Convert.ToInt32(One("SELECT ID FROM TB_AttachFileInfo WHERE F_Name='invoice.pdf' AND F_Key='9000-1234'"));
            Assert.Equal("", FileUpDown.fileDelete(Invoice.Replace("{", "{\"ID\":" + id + ",")));
            Assert.Empty(FileUpDown.fileDownload(Invoice));
            Assert.Equal("invoice-1.pdf", One("SELECT F_FileList FROM TB_AttachFileInfo WHERE F_Key='9000-1234'"));
            Assert.Equal("DOWNLOAD|invoice-1.pdf;DELETE|invoice.pdf", One(
                "SELECT BK_Act_Type+'|'+BK_FileList+';' FROM TB_CustOrderMessage WHERE BK_No='9000-1234' AND BK_InOut_Type='I' ORDER BY RowID FOR XML PATH('')").ToString().TrimEnd(';'));

            FileUpDown.fileDeleteByKey("9000-1234", "order");
            Assert.Equal(1, Convert.ToInt32(One("SELECT COUNT(*) FROM TB_AttachFileInfo")));
            Assert.Empty(FileUpDown.fileDownload(Invoice.Replace("invoice.pdf", "invoice-1.pdf")));

            Assert.Equal("文件路径无效。", FileUpDown.fileUpload(bytes, Invoice.Replace("9000-1234", "..\\\\..\\\\..")));
        }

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
