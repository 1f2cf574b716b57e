/*
 * Keeps a per-department warning message cache, filled by one shared worker thread, and serves it
 * to callers. Constructing any Message instance makes sure that worker exists and has been
 * started. The worker sleeps ten seconds and then runs queryMsgByDept, which counts trunk dispatch
 * records by status and stores a formatted summary in _MSGs. GetMsgByDept only reads that cache,
 * so it never touches the database and returns an empty string until the first refresh has
 * finished.
 */
using System;
using System.Collections.Generic;
using Services.DAL.Common;
using Services.MODEL;
using Services.MODEL.Models;
using System.Threading;
using Services.PUBLIC;

namespace Services.DAL.Common
{
    public class Message
    {
        #region Message query thread
        /// <summary>
        /// Set once the worker is started or seen running, and volatile so the unlocked check in
        /// the constructor sees the latest value. It is reset only when the worker is found stopped
        /// or starting it throws.
        /// </summary>
        private static volatile bool _bgQry = false;
        private static volatile Object _oLock = new Object();

        /// <summary>
        /// Starts the message query thread
        /// </summary>
        public Message()
        {
            // Once _bgQry is true, later constructions skip this whole block, so the thread is
            // started at most once unless an earlier attempt failed.
            if (!_bgQry )
            {
                lock (_oLock)
                {
                    try
                    {
                        while (true)
                        {
                            if (null == _QryThrd)
                            {
                                _QryThrd = new System.Threading.Thread(delegate()
                                {
                                    while (true)
                                    {
                                        System.Threading.Thread.Sleep(10000);
                                        queryMsgByDept();
                                    }
                                });
                            }
                            // A stopped or aborted thread can't be restarted, so it is dropped and
                            // the loop builds a new one. Any other state, such as the worker
                            // sleeping between refreshes, returns without setting _bgQry.
                            switch (_QryThrd.ThreadState)
                            {
                                case ThreadState.Unstarted: _QryThrd.Start(); _bgQry = true; LogMethod.Log("Message._QryThrd Thread is starting."); return;
                                case ThreadState.Running: _bgQry = true; return;
                                case ThreadState.Stopped:
                                case ThreadState.Aborted: _QryThrd = null; _bgQry = false; System.Threading.Thread.Sleep(200); break;
                                default: return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _QryThrd = null;
                        _bgQry = false;
                        LogMethod.Log("Message._QryThrd Thread has Exception. " + ex.Message);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Keyed by Department.ToString(), and the dictionary itself is the lock for every read and
        /// write.
        /// </summary>
        private static Dictionary<String, String/*站别对应的警示消息*/> _MSGs = new Dictionary<string, String>();
        private static Thread _QryThrd = null;
        /// <summary>
        /// get 站别 Message
        /// </summary>
        /// <returns></returns>
        public String GetMsgByDept(string dept)
        {
            String msg = "";
            // disable原因干支线合一，调度中心查询和调度信息系统查询内容一致 20160722
            if (dept.Equals("调度中心") || dept.Equals("行政IT"))
            {
                lock (_MSGs)
                {
                    if (_MSGs.ContainsKey("调度中心"))
                    {
                        msg += _MSGs["调度中心"];
                    }
                }
            }
            return msg;
        }
        /// <summary>
        /// Method of Thread
        /// </summary>
        private static void queryMsgByDept()
        {
            String sql = "";
            try
            {
                object[] ochr;
                #region 调度中心 for循环
                // disable原因干支线合一，调度中心查询和调度信息系统查询内容一致 20160722
                foreach (Department item in Enum.GetValues(typeof(Department)))
                {
                    switch (item)
                    {
                        case Department.调度中心:
                            #region 调度中心
                            //干线：未派车，已派车未发车，已发车未到达数量
                            sql = @"SELECT COUNT(*) cts FROM dbo.TB_TransTruckInfo WHERE PC_STATUS='0' AND PC_OPT_TYPE IN ('TP','TS','TL')
UNION ALL
SELECT COUNT(*) cts FROM dbo.TB_TransTruckInfo WHERE PC_STATUS='1' AND PC_OPT_TYPE IN ('TP','TS','TL')
UNION ALL
SELECT COUNT(*) cts FROM dbo.TB_TransTruckInfo WHERE PC_STATUS='2' AND PC_OPT_TYPE IN ('TP','TS','TL')";
                            ochr = CommonClass.getSingleRowValuesFrmSqlQry(sql);
                            if (ochr.Length > 0)
                            {
                                // Remove and Add happen under one lock, so a reader sees either
                                // the old summary or the new one, never a missing key mid-swap.
                                lock (_MSGs)
                                {
                                    if (_MSGs.ContainsKey(item.ToString())) _MSGs.Remove(item.ToString());
                                    _MSGs.Add(item.ToString(), String.Format("干线未派车数量：{0}；干线已派车未发车数量：{1}；干线已发车未到达数量：{2}。", ochr[0], ochr[1], ochr[2]));
                                }
                            }
                            break;
                            #endregion
                        default:
                            break;
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the worker loop keeps running and the
                // previously cached message stays in place.
                LogMethod.Log("Message.queryMsgByDept Thread has Exception. " + ex.Message);
            }
        }
    }
}
