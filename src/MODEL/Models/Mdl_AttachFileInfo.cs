/*
 * Model for an attachment record that also builds the file's relative save path and a DELETE
 * statement that finds the record without its ID.
 */
using System.IO;

namespace Services.MODEL.Models
{
    /// <summary>
    /// 附件 TB_AttachFileInfo
    /// </summary>
    public class Mdl_AttachFileInfo : BaseModel
    {
        public override string _TableName { get { return "TB_AttachFileInfo"; } }

        public int ID { get; set; }
        public string F_Class { get; set; }
        public string F_Key { get; set; }
        public string F_Key2 { get; set; }
        public string F_Name { get; set; }
        public string F_Type { get; set; }
        public string F_Path { get; set; }
        public string Recorder { get; set; }

        /// <summary>
        /// 相对文件存储总目录的保存路径：分类\业务主键[\业务主键2]
        /// </summary>
        public string getSavePath()
        {
            // Example: F_Class "Doc", F_Key "K1" and no F_Key2 give Doc\K1 on Windows; setting
            // F_Key2 to "2" adds \2.
            return F_Class + Path.DirectorySeparatorChar + F_Key + (string.IsNullOrEmpty(F_Key2) ? "" : Path.DirectorySeparatorChar + F_Key2);
        }

        /// <summary>
        /// 无ID时按分类、业务主键和文件名删除
        /// </summary>
        public string getDeleteSql()
        {
            // ISNULL lets a null or empty F_Key2 match rows whose F_Key2 is NULL or empty.
            return string.Format("DELETE FROM TB_AttachFileInfo WHERE F_Class='{0}' AND F_Key='{1}' AND ISNULL(F_Key2,'')='{2}' AND F_Name='{3}'",
                SqlStr(F_Class), SqlStr(F_Key), SqlStr(F_Key2), SqlStr(F_Name));
        }

        private static string SqlStr(string value)
        {
            // Doubling single quotes keeps a value like a'b inside its literal, and null becomes
            // an empty literal.
            return null == value ? "" : value.Replace("'", "''");
        }
    }
}
