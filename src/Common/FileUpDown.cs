/*
 * Stores, lists, reads and deletes attachment files under one root folder read from configuration.
 * The model-based overloads also keep the TB_AttachFileInfo table in step with the disk. The
 * sign-based overloads address files as root + sign + separator + file name and never touch the
 * database. The model-based overloads take a JSON-serialized Mdl_AttachFileInfo, resolve its path
 * and change the file. They then run their SQL through one CommonClass.HelpExecSql callback, so
 * the row change, the F_FileList refresh and any order log entry share the same command. Every
 * path is checked against the root with IsInsideBaseFolder before a file is written, read or
 * deleted.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Collections.Generic;
using Services.PUBLIC;
using Services.MODEL;
using Services.MODEL.Models;

namespace Services.DAL.Common
{
    [ClassFirstLoad(true)]
    public class FileUpDown
    {
        /// <summary>
        /// Cache for the storage root; it stays empty until path is first read.
        /// </summary>
        private static string _path = "";
        /// <summary>
        /// 文件存储总目录
        /// </summary>
        private static string path
        {
            // Reads the "AttachFiles" setting once and reuses it; an empty setting is not cached,
            // so the lookup repeats on every access. Callers join this value to sign or to a save
            // path by plain concatenation, with no separator inserted between them.
            get { if (string.IsNullOrEmpty(_path)) _path = CommonClass.GetConfigValue("AttachFiles"); return _path; }
        }
        /// <summary>
        /// Action codes that doOrderMessage writes to BK_Act_Type.
        /// </summary>
        private static readonly string _delete = "DELETE";
        private static readonly string _down = "DOWNLOAD";

        private static string SqlStr(object value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null becomes an empty string through Convert.ToString.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 路径是否位于文件存储总目录之内
        /// </summary>
        private static bool IsInsideBaseFolder(string filePath)
        {
            // With no configured root, the current directory is used as the base. Both sides go
            // through Path.GetFullPath, so ".." segments are collapsed before the comparison.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." + Path.DirectorySeparatorChar : path);
            // A case-insensitive prefix test on the resolved paths: true when the target resolves
            // to the base folder or somewhere below it.
            return Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        public static string fileUpload(byte[] bytes, string fileName, string sign)
        {
            string err = "";
            MemoryStream mStream = null;
            FileStream fs = null;
            try
            {
                // Both the folder and the final file path are checked, so a sign or fileName that
                // resolves outside the root is refused before any folder is created.
                if (!IsInsideBaseFolder(path + sign + Path.DirectorySeparatorChar) || !IsInsideBaseFolder(path + sign + Path.DirectorySeparatorChar + fileName))
                {
                    return "文件路径无效。";
                }
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Creates the root first, then the sign subfolder; FileMode.Create below
                // overwrites any file with the same name.
                if (!Directory.Exists(path + sign + Path.DirectorySeparatorChar))
                {
                    Directory.CreateDirectory(path + sign + Path.DirectorySeparatorChar);
                }
                mStream = new MemoryStream(bytes);
                fs = new FileStream(path + sign + Path.DirectorySeparatorChar + fileName, FileMode.Create);
                mStream.WriteTo(fs);
            }
            catch (Exception ex)
            {
                // Any failure is returned as its message; an empty return string means the write
                // succeeded.
                err = ex.Message;
            }
            finally
            {
                if (mStream != null)
                {
                    mStream.Close();
                    mStream = null;
                }
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
            }
            return err;
        }

        /// <summary>
        /// 文件删除
        /// </summary>
        public static string fileDelete(string fileName, string sign)
        {
            string err = "";
            try
            {
                // A missing folder or file counts as success and returns "", so deleting the same
                // file twice is not an error.
                if (!Directory.Exists(path + sign + Path.DirectorySeparatorChar))
                {
                    return err;
                }
                if (!File.Exists(path + sign + Path.DirectorySeparatorChar + fileName))
                {
                    return err;
                }
                if (!IsInsideBaseFolder(path + sign + Path.DirectorySeparatorChar + fileName))
                {
                    return "文件路径无效。";
                }
                File.Delete(path + sign + Path.DirectorySeparatorChar + fileName);
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            finally
            {
            }
            return err;
        }

        /// <summary>
        /// 文件下载
        /// </summary>
        public static Byte[] fileDownload(string fileName, string sign)
        {
            FileStream fs = null;
            try
            {
                string fpath = path + sign + Path.DirectorySeparatorChar + fileName;
                if (!File.Exists(fpath))
                {
                    fileName = fileName.Replace("?", "\xA0");
                    fpath = path + sign + Path.DirectorySeparatorChar + fileName;
                }

                // Returns an empty array, not null, when neither name exists or when the path
                // resolves outside the root.
                if (!File.Exists(fpath)) { return new byte[0]; }
                if (!IsInsideBaseFolder(fpath)) { return new byte[0]; }

                // Rebuilt from the possibly replaced fileName, so this is the same path as fpath.
                fs = new FileStream(path + sign + Path.DirectorySeparatorChar + fileName, FileMode.Open);
                byte[] bytes = new Byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                return bytes;
            }
            catch (Exception ex)
            {
                // Unlike the other methods here, read failures reach the caller instead of
                // becoming a returned message.
                throw ex;
            }
            finally
            {
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// 取得当前目录下文件集合，用“；”分隔
        /// </summary>
        public static string getFileNames(string sign)
        {
            string rstr = "";
            try
            {
                if (!Directory.Exists(path + sign + Path.DirectorySeparatorChar))
                {
                    return rstr;
                }
                if (!IsInsideBaseFolder(path + sign + Path.DirectorySeparatorChar))
                {
                    return rstr;
                }
                DirectoryInfo d = new DirectoryInfo(path + sign + Path.DirectorySeparatorChar);
                // Lists only the files directly in the folder, joined with ";" in the order
                // GetFiles returns them; e.g. a.txt and b.pdf give "a.txt;b.pdf". Any exception
                // returns the text built so far, usually "".
                FileInfo[] fileNameList = d.GetFiles();
                if (null != fileNameList && fileNameList.Length > 0)
                {
                    foreach (FileInfo fi in fileNameList)
                    {
                        if (!string.IsNullOrEmpty(rstr)) rstr += ";";
                        rstr += fi.Name;
                    }
                }
                return rstr;
            }
            catch (Exception)
            {
                return rstr;
            }
        }
        #region ========== TB_AttachFileInfo
        #region fileUpload 
        /// <summary>
        /// 返回 ""成功，否则失败原因
        /// </summary>
        public static string fileUpload(byte[] bytes, string strMdl)
        {
            string err = "";
            MemoryStream mStream = null;
            FileStream fs = null;
            Mdl_AttachFileInfo aFileInf = JSonMethod.Deserialize<Mdl_AttachFileInfo>(strMdl);
            // F_Class and F_Key are required because getSavePath and udtFileList key on them.
            if (null == aFileInf || string.IsNullOrEmpty(aFileInf.F_Class) || string.IsNullOrEmpty(aFileInf.F_Key)) return "【fileUpload】参数错误，无附件分类或业务主键等。";
            try
            {
                #region ========== 生成保存路径
                string svP = path + aFileInf.getSavePath();
                if (!IsInsideBaseFolder(svP)) return "文件路径无效。";
                if (!Directory.Exists(svP))
                {
                    Directory.CreateDirectory(svP);
                }
                // Non-breaking spaces and ordinary spaces both become underscores before the name
                // is split.
                aFileInf.F_Name = aFileInf.F_Name.Replace("\xA0", "_").Replace(" ", "_");
                int posn;
                // Splits at the last dot: "a b.tar.gz" gives F_Name "a_b.tar" and F_Type "gz". A
                // name without a dot gets F_Type "*" and is saved as name.*.
                if (aFileInf.F_Name.Contains("."))
                {
                    posn = aFileInf.F_Name.LastIndexOf(".");
                    aFileInf.F_Type = aFileInf.F_Name.Substring(posn + 1);
                    aFileInf.F_Name = aFileInf.F_Name.Substring(0, posn);
                }
                else
                {
                    aFileInf.F_Type = "*";
                }
                // Picks a free name by adding -1, -2 and so on; if a_b.txt is taken it tries
                // a_b-1.txt, then a_b-2.txt. Once a_b-9.txt is also taken, i reaches 11 and the
                // upload fails, so at most ten names are tried.
                int i = 1;
                string fNs = aFileInf.F_Name + "-";
                while (File.Exists(svP + Path.DirectorySeparatorChar + aFileInf.F_Name + "." + aFileInf.F_Type))
                {
                    aFileInf.F_Name = fNs + i;
                    i++;
                    if (i > 10) return "后台系统发生错误，请与管理员联系。";
                }
                aFileInf.F_Name = aFileInf.F_Name + "." + aFileInf.F_Type;
                // F_Path receives the full on-disk path and is stored with the row, so later
                // downloads and deletes can use it directly.
                aFileInf.F_Path = svP = svP + Path.DirectorySeparatorChar + aFileInf.F_Name;
                if (!IsInsideBaseFolder(aFileInf.F_Path)) return "文件路径无效。";
                #endregion
                #region ========== 保存文件
                mStream = new MemoryStream(bytes);
                fs = new FileStream(aFileInf.F_Path, FileMode.Create);
                mStream.WriteTo(fs);
                #endregion
                // The file is already on disk when this runs. The insert and the F_FileList
                // refresh share one command, and an exception from either comes back as the
                // returned message.
                CommonClass.HelpExecSql(cmd =>
                {
                    cmd.CommandText = CommonClass.getMdlInsertQry(aFileInf);
                    cmd.ExecuteNonQuery();
                    udtFileList(cmd, aFileInf);
                });


            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            finally
            {
                if (mStream != null)
                {
                    mStream.Close();
                    mStream = null;
                }
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
            }
            return err;
        }
        private static void udtFileList(SqlCommand cmd, Mdl_AttachFileInfo aFileInf)
        {
            // Rebuilds F_FileList for every row that shares F_Class, F_Key and F_Key2. FOR XML
            // PATH('') concatenates ";"+F_Name once per distinct name, and RIGHT drops the leading
            // ";", e.g. ";a.txt;b.pdf" becomes "a.txt;b.pdf". When no row is left the list is
            // empty and no update runs, so callers run this after their insert or delete.
            cmd.CommandText = string.Format(
@"DECLARE @fList VARCHAR(MAX)
SELECT @fList=(SELECT ';'+F_Name  FROM  dbo.TB_AttachFileInfo WHERE F_Class='{0}' AND F_Key='{1}' AND F_Key2='{2}' GROUP BY F_Class,F_Key,F_Key2,F_Name FOR XML PATH(''))
IF(LEN(@fList)>0)
BEGIN
	UPDATE dbo.TB_AttachFileInfo SET F_FileList=RIGHT(@fList, LEN(@fList) - 1) WHERE  F_Class='{0}' AND F_Key='{1}' AND F_Key2='{2}'
END"
                , SqlStr(aFileInf.F_Class), SqlStr(aFileInf.F_Key), SqlStr(aFileInf.F_Key2)
            );
            cmd.ExecuteNonQuery();
        }
        #endregion
        #region fileDelete
        /// <summary>
        /// 返回 ""成功，否则失败原因
        /// </summary>
        public static string fileDelete(string strMdl)
        {
            string err = "";
            Mdl_AttachFileInfo aFileInf = JSonMethod.Deserialize<Mdl_AttachFileInfo>(strMdl);
            try
            {
                // Without a stored F_Path, the location is rebuilt from the root, getSavePath and
                // F_Name, the same way fileUpload built it.
                if (string.IsNullOrEmpty(aFileInf.F_Path)) aFileInf.F_Path = path + aFileInf.getSavePath() + Path.DirectorySeparatorChar + aFileInf.F_Name;
                if (!IsInsideBaseFolder(aFileInf.F_Path)) return "文件路径无效。";
                // A missing file is tolerated; the database row is still removed below.
                if (File.Exists(aFileInf.F_Path))
                {
                    File.Delete(aFileInf.F_Path);
                }
                CommonClass.HelpExecSql(cmd =>
                {
                    // Rows with a positive ID are deleted by key through getMdlDeleteQry;
                    // otherwise the model's own getDeleteSql is used.
                    if (aFileInf.ID > 0) cmd.CommandText = CommonClass.getMdlDeleteQry(aFileInf);
                    else cmd.CommandText = aFileInf.getDeleteSql();
                    cmd.ExecuteNonQuery();
                    udtFileList(cmd, aFileInf);
                    doOrderMessage(_delete, aFileInf, cmd);
                });
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            finally
            {
            }
            return err;

        }
        public static void fileDeleteByKey(SqlCommand cmd, string F_Key, string F_Class)
        {
            // F_Class is turned into an extra SQL condition here; when it is empty, every
            // attachment with that F_Key matches, whatever its class.
            if (!string.IsNullOrEmpty(F_Class)) F_Class = string.Format(" AND F_Class='{0}'", SqlStr(F_Class));
            // The rows are read before the deletes so that each file path and log entry is still
            // available.
            List<Mdl_AttachFileInfo> aFiles = CommonClass.getListMdlWithSql<Mdl_AttachFileInfo>(string.Format(
          @"SELECT  * FROM dbo.TB_AttachFileInfo WHERE F_Key='{0}' {1}", SqlStr(F_Key), F_Class));
            // Each row is deleted through cmd first, and only then is its file removed. File and
            // log errors are swallowed so one bad file does not stop the loop, and a log entry is
            // written only when the file existed.
            aFiles.ForEach(f =>
            {
                cmd.CommandText = CommonClass.getMdlDeleteQry(f);
                cmd.ExecuteNonQuery();
                try
                {
                    if (File.Exists(f.F_Path))
                    {
                        File.Delete(f.F_Path);
                        doOrderMessage(_delete, f, cmd);
                    }
                }
                catch (Exception)
                {

                }
            });
        }
        public static void fileDeleteByKey(string F_Key, string F_Class)
        {
            List<Mdl_AttachFileInfo> mdls = null;
            // For the order class, the rows are read before the deletes remove them, so a DELETE
            // entry can still be logged for each row afterwards.
            if (F_Class.ToLower().Equals("order"))
            {
                mdls = CommonClass.getListMdlWithSql<Mdl_AttachFileInfo>(string.Format(
               @"SELECT  * FROM dbo.TB_AttachFileInfo WHERE F_Key='{0}' AND F_Class='{1}'"
              , SqlStr(F_Key), SqlStr(F_Class)));
            }
            CommonClass.HelpExecSql(cmd =>
            {
                fileDeleteByKey(cmd, F_Key, F_Class);
                if (null != mdls) mdls.ForEach(aFileInf => doOrderMessage(_delete, aFileInf, cmd));
            });
        }
        #endregion
        #region fileDownload
        /// <summary>
        /// 返回[]或文件内容
        /// </summary>
        public static Byte[] fileDownload(string strMdl)
        {
            FileStream fs = null;
            Mdl_AttachFileInfo aFileInf = JSonMethod.Deserialize<Mdl_AttachFileInfo>(strMdl);
            try
            {
                if (string.IsNullOrEmpty(aFileInf.F_Path)) aFileInf.F_Path = path + aFileInf.getSavePath() + Path.DirectorySeparatorChar + aFileInf.F_Name;
                // Lookup order: the given or rebuilt F_Path, then that path with '?' turned into a
                // non-breaking space, then the path rebuilt from getSavePath and F_Name with the
                // same replacement.
                if (!File.Exists(aFileInf.F_Path))
                {
                    aFileInf.F_Path = aFileInf.F_Path.Replace("?", "\xA0");
                    if (!File.Exists(aFileInf.F_Path))
                    {
                        aFileInf.F_Path = path + aFileInf.getSavePath() + Path.DirectorySeparatorChar + aFileInf.F_Name;
                        aFileInf.F_Path = aFileInf.F_Path.Replace("?", "\xA0");
                    }
                }
                if (!File.Exists(aFileInf.F_Path)) { return new byte[0]; }
                if (!IsInsideBaseFolder(aFileInf.F_Path)) { return new byte[0]; }
                fs = new FileStream(aFileInf.F_Path, FileMode.Open);
                byte[] bytes = new Byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);

                // The download is logged only after the whole file has been read into memory.
                CommonClass.HelpExecSql(cmd =>
                {
                    doOrderMessage(_down, aFileInf, cmd);
                });

                return bytes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }
        #endregion
        #region 功能方法
        /// <summary>
        /// 删除、下载附件需在数据库保存 操作记录
        /// </summary>
        private static void doOrderMessage(string actType, Mdl_AttachFileInfo aF, SqlCommand cmd)
        {
            // Only attachments whose class is "order", in any letter case, get a log row; all
            // others are ignored.
            if (aF.F_Class.ToLower().Equals("order"))
            {
                // BK_InOut_Type takes F_Key2, or "I" when F_Key2 is empty; RecordDate comes from
                // the database server's GETDATE().
                cmd.CommandText = string.Format(
               @"INSERT INTO dbo.TB_CustOrderMessage ( BK_No,BK_InOut_Type,BK_Act_Type,BK_FileList,Recorder,RecordDate )
VALUES  ( '{0}', '{1}', '{2}',  '{3}',  '{4}',  GETDATE()   )"
               , SqlStr(aF.F_Key), string.IsNullOrEmpty(aF.F_Key2) ? "I" : SqlStr(aF.F_Key2), actType, SqlStr(aF.F_Name), SqlStr(aF.Recorder));
                cmd.ExecuteNonQuery();
            }
        }
        #endregion
        #endregion ========== TB_AttachFileInfo
    }
}
