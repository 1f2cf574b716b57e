/*
 * Runs the attachment store, the task-file writer and the department message poller against the
 * shared database. Uploads are checked on disk, in a folder built from the model's F_Class, F_Key
 * and F_Key2, and in TB_AttachFileInfo. Downloads and deletes are checked against the
 * TB_CustOrderMessage log. The dispatch test reaches a private static thread by reflection so that
 * it can stop it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DBUtility;
using Services.DAL.Common;
using Xunit;
using static Services.DAL.Tests.StandIn;

namespace Services.DAL.Tests
{
    /// <summary>
    /// xUnit never runs tests of the same collection in parallel, so the inserts and counts of
    /// these classes do not interleave.
    /// </summary>
    [Collection("db")]
    public class AttachmentMessageTests
    {
        public AttachmentMessageTests(StandIn db) { db.Use("AttachmentMessageTests"); }

        private static string Mdl(string name)
        {
            return "{\"F_Class\":\"order\",\"F_Key\":\"9000-3101\",\"F_Key2\":\"O\",\"F_Name\":\"" + name + "\",\"Recorder\":\"tester\"}";
        }

        [Fact]
        public void Attachments_UploadDownloadDelete()
        {
            // Files left from an earlier run would add names to the exact listing asserted below.
            if (Directory.Exists("AttachFiles")) Directory.Delete("AttachFiles", true);
            string dir = Path.Combine("AttachFiles", "order", "9000-3101", "O");
            Assert.Equal("", FileUpDown.fileUpload(new byte[] { 1, 2, 3 }, Mdl("invoice.pdf")));
            Assert.Equal("", FileUpDown.fileUpload(new byte[] { 4 }, Mdl("packing list.xlsx")));
            // The same name is uploaded a second time. As the listing shows, the second stored
            // file gets a -1 suffix, and the space becomes an underscore in both stored names.
            Assert.Equal("", FileUpDown.fileUpload(new byte[] { 5 }, Mdl("packing list.xlsx")));
            // An ordinal sort puts packing_list-1 before packing_list. because '-' (0x2D) is below
            // '.' (0x2E).
            Assert.Equal(new[] { "invoice.pdf", "packing_list-1.xlsx", "packing_list.xlsx" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(3, One("SELECT COUNT(DISTINCT F_Name) FROM TB_AttachFileInfo WHERE F_Key='9000-3101'"));

            Assert.Equal(new byte[] { 1, 2, 3 }, FileUpDown.fileDownload(Mdl("invoice.pdf")));
            // Delete is given the stored name with the underscore, not the name as uploaded.
            Assert.Equal("", FileUpDown.fileDelete(Mdl("packing_list.xlsx")));
            Assert.False(File.Exists(Path.Combine(dir, "packing_list.xlsx")));
            Assert.Equal(2, One("SELECT COUNT(*) FROM TB_AttachFileInfo"));
            FileUpDown.fileDeleteByKey("9000-3101", "order");
            Assert.Empty(Directory.GetFiles(dir));
            Assert.Equal(0, One("SELECT COUNT(*) FROM TB_AttachFileInfo"));
            // Three distinct DELETE names come from the single delete plus the two files removed
            // by key.
            Assert.Equal(1, One("SELECT COUNT(*) FROM TB_CustOrderMessage WHERE BK_Act_Type='DOWNLOAD' AND BK_FileList='invoice.pdf'"));
            Assert.Equal(3, One("SELECT COUNT(DISTINCT BK_FileList) FROM TB_CustOrderMessage WHERE BK_No='9000-3101' AND BK_InOut_Type='O' AND BK_Act_Type='DELETE'"));

            // This name-plus-folder overload takes no model. getFileNames joins names with ';' in
            // no guaranteed order, so the result is sorted first.
            Assert.Equal("", FileUpDown.fileUpload(new byte[] { 6 }, "manifest.txt", "exports"));
            Assert.Equal("", FileUpDown.fileUpload(new byte[] { 7, 8 }, "route.csv", "exports"));
            Assert.Equal(new[] { "manifest.txt", "route.csv" }, FileUpDown.getFileNames("exports").Split(';').OrderBy(n => n));
            Assert.Equal(new byte[] { 7, 8 }, FileUpDown.fileDownload("route.csv", "exports"));
            Assert.Equal("", FileUpDown.fileDelete("route.csv", "exports"));
            Assert.Equal("manifest.txt", FileUpDown.getFileNames("exports"));
        }

        [Fact]
        public void UploadRefusesAModelWithoutClassOrKey()
        {
            // A model missing either F_Key or F_Class gets the same error string back, not an
            // exception.
            Assert.Equal("【fileUpload】参数错误，无附件分类或业务主键等。", FileUpDown.fileUpload(new byte[1], "{\"F_Class\":\"order\",\"F_Name\":\"a.pdf\"}"));
            Assert.Equal("【fileUpload】参数错误，无附件分类或业务主键等。", FileUpDown.fileUpload(new byte[1], "{\"F_Key\":\"9000-1\",\"F_Name\":\"a.pdf\"}"));
        }

        [Fact]
        public void LorsaRexUploadFiles_AppendsTheTaskLine()
        {
            Directory.CreateDirectory("LorsaRexUpload");
            // The folder is created first because File.Delete throws when the directory is
            // missing, but not when only the file is.
            File.Delete(Path.Combine("LorsaRexUpload", "task.txt"));
            Assert.Equal("", Others.LorsaRexUploadFiles("C001", "9000-1234,9000-1235", "RT001", "AR"));
            Assert.Equal("", Others.LorsaRexUploadFiles("C002", "9000-1236", "RT002", "AP"));
            Assert.Equal(new[] { "C001;9000-1234,9000-1235;RT001;AR", "C002;9000-1236;RT002;AP" },
                File.ReadAllLines(Path.Combine("LorsaRexUpload", "task.txt")));
        }

        [Fact]
        public void DispatchCentreMessage_CountsTrunkOrdersByStatus()
        {
            // The counted types are TL, TS and TP. Status 0 counts PC1 and PC2, but not PC5 (PS).
            // Status 1 counts PC3 and status 2 counts PC4. PC6 (status 3) falls in none, hence 2,
            // 1 and 1.
            DbHelper.ExecuteSql(@"INSERT INTO TB_TransTruckInfo (PC_NO, PC_OPT_TYPE, PC_STATUS) VALUES
 ('PC1', 'TL', '0'), ('PC2', 'TS', '0'), ('PC3', 'TP', '1'), ('PC4', 'TL', '2'), ('PC5', 'PS', '0'), ('PC6', 'TL', '3')");
            Message msg = new Message();
            Thread poll = (Thread)typeof(Message).GetField("_QryThrd", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            try
            {
                // Waits up to 30 one-second polls for the background query to fill the message.
                for (int i = 0; i < 30 && msg.GetMsgByDept("调度中心") == ""; i++) Thread.Sleep(1000);
                Assert.Equal("干线未派车数量：2；干线已派车未发车数量：1；干线已发车未到达数量：1。", msg.GetMsgByDept("调度中心"));
                // This department sees the same text, while the finance department gets an empty
                // string.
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
