/*
 * Queues order-status events and posts each one as JSON to the URL in the Elnevan_url config
 * value, but only while the Elnevan_run config value parses as true. AddElnevanTask puts a task on
 * a static queue and starts at most one background worker. That worker, DisposeTask, drains the
 * queue. TransTask turns each task into zero or more ElnevanPostClass records. DoPost sends each
 * record with headers built by SetHttpHeader. ResetElnevanOrderStatus works out a status from
 * truck and scan records, and a record is kept only when that status is higher than the one it
 * started with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Services.MODEL.Models;
using Services.PUBLIC;

namespace Services.DAL.Common
{
	public class WebApi_Elnevan
	{
		private static bool runElnevan
		{
			get
			{
				// The value is read again on every call, so a config change applies to the next
				// task. A missing or unparsable value gives false.
				string configValue = CommonClass.GetConfigValue("Elnevan_run");
				bool result = false;
				return bool.TryParse(configValue, out result) && result;
			}
		}

		/// <summary>
		/// This queue is shared by all callers and workers. It is locked on itself whenever it is
		/// read or changed.
		/// </summary>
		private static Queue<ElnevanTask> _task = new Queue<ElnevanTask>();

		/// <summary>
		/// This lock guards only the _running flag, which keeps to one worker at a time.
		/// </summary>
		private static object lockObj = new object();

		private static bool _running = false;

		private static Action<String> log = (txt) =>
		{
			LogMethod.Log("[WebApi_Elnevan]" + txt);
		};

		/// <summary>
		/// Doubles each single quote so a value can sit inside the quoted literals of the SQL
		/// strings below; for example, O'Neil becomes O''Neil. Null is returned as null.
		/// </summary>
		private static string SqlText(string value)
		{
			return null == value ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// state is cast straight to ElnevanActionType, so callers pass that enum's numeric value.
		/// ActionTime is stamped when the task is queued, not when it is posted.
		/// </summary>
		public static void AddElnevanTask_Label(int state, string BK_WB_NO, int LineNumber)
		{
			ElnevanTask task = new ElnevanTask()
			{
				sopAction = SopActionType.ByLabel,
				BK_WB_NO = BK_WB_NO,
				BK_LINENO = LineNumber,
				ActionTime = DateTime.Now,
				elnevanActionType = (ElnevanActionType)state
			};
			AddElnevanTask(task);
		}

		/// <summary>
		/// For DelPc, the truck's detail rows whose PC_WB_NO starts with 9000 are loaded now, at
		/// queue time, into task.dataSet, because TransTask later reads Tables[0]. A DelPc truck
		/// with no such rows queues nothing.
		/// </summary>
		public static void AddElnevanTask(ElnevanTask task)
		{
			if (!runElnevan) return;
			if (task.sopAction == SopActionType.DelPc)
			{
				// SYS trucks are skipped here, just as ResetElnevanOrderStatus excludes them.
				if (task.PC_NO.StartsWith("SYS")) { return; }
				task.dataSet = CommonClass.GetList("TB_TransTruckDet", string.Format(" AND PC_NO='{0}' AND PC_WB_NO LIKE '9000%'", SqlText(task.PC_NO)));
				if (task.dataSet.IsNullOrEmpty()) return;
			}

			lock (_task)
			{
				_task.Enqueue(task);
			}
			lock (lockObj)
			{
				// _running is set before the thread starts, so a concurrent caller that sees it
				// true does not start a second worker.
				if (!_running)
				{
					_running = true;
					ThreadMethod.ThreadStart(new WebApi_Elnevan().DisposeTask, true);
				}
			}
		}

		private void DisposeTask()
		{
			lock (lockObj)
			{
				_running = true;
			}
			ElnevanTask task = null;
			try
			{
				do
				{
					// The loop only ends through this return once the queue is empty; the flag is
					// cleared under the queue's lock, so a task queued after this starts a new worker.
					// An exception ends the worker early, and any tasks still queued wait until the
					// next AddElnevanTask call starts a new worker.
					lock (_task)
					{
						if (_task.Count > 0)
							task = _task.Dequeue();
						else { lock (lockObj) { _running = false; } return; }
					}
					// The list may be empty. Records are posted one by one, in order. Each result
					// is only logged: it is not retried and not checked.
					List<ElnevanPostClass> list = TransTask(task);
					list.ForEach(elnevan =>
					{
						string json = JSonMethod.Serialize(elnevan, "yyyy-MM-dd HH:mm:ss");
						log("ElnevanResultClass To Json:" + json);
						ElnevanResultClass result = DoPost(json);
						log("ElnevanResultClass:" + JSonMethod.Serialize(result));
					});
				} while (null != task);
			}
			catch (Exception ex)
			{
				log(ex.Message);
				lock (lockObj)
				{
					_running = false;
				}
			}
		}

		private List<ElnevanPostClass> TransTask(ElnevanTask task)
		{
			List<ElnevanPostClass> list = new List<ElnevanPostClass>();
			// Each record starts at RegSuc with line number 0 and takes the task's waybill and
			// action time.
			Func<ElnevanPostClass> func = () =>
			{
				// The default status RegSuc acts as the baseline that ResetElnevanOrderStatus compares
				// against.
				return new ElnevanPostClass() { bkWbNo = task.BK_WB_NO, orderStatus = (int)ElnevanActionType.RegSuc, actionTime = task.ActionTime, lineNumber = 0};
			};
			ElnevanPostClass elnevan = null;
			switch (task.sopAction)
			{
				// The first record carries the label's own state. For InStock it is filled from
				// the booking detail line that matches the waybill and line number. The second
				// record starts at Delivery and is added only if the derived status is higher.
				case SopActionType.ByLabel:
					elnevan = func();
					elnevan.orderStatus = (int)task.elnevanActionType;
					if (task.elnevanActionType == ElnevanActionType.InStock)
					{
						Mdl_CustBookingDetail dtl = CommonClass.getMdlWithSql<Mdl_CustBookingDetail>(
							string.Format("SELECT TOP 1 * FROM dbo.TB_CustBookingDetail WHERE BK_WB_NO='{0}' AND BK_LINENO={1}", SqlText(task.BK_WB_NO), task.BK_LINENO));
						elnevan.lineNumber = dtl.BK_LINENO;
						elnevan.goodsName = dtl.BK_ITM_NAME;
						elnevan.actualGrossWeight = dtl.BK_RPT_WT;
						elnevan.actualVolume = dtl.BK_RPT_VOL;
						elnevan.caseNum = dtl.BK_RPT_CTN;
						elnevan.piecesNum = dtl.BK_RPT_PCS;
						elnevan.plateNum = dtl.BK_RPT_PLT;
					}
					list.Add(elnevan);

					elnevan = func();
					elnevan.orderStatus = (int)ElnevanActionType.Delivery;
					if (ResetElnevanOrderStatus(elnevan))
						list.Add(elnevan);
					break;

				// The task's dataSet is searched in this order: TB_CustBookingInfo by BK_WB_NO,
				// TB_TransTruckDet by PC_WB_NO, then the view by TC_WB_NO. Only the first table
				// that has rows is used. Each value starting with 9000 yields a record. A waybill
				// with no trucks and no scan derives RegSuc again, which equals its start and is
				// dropped.
				case SopActionType.AddPc:
				case SopActionType.EditPc:
				case SopActionType.PcArrive:
					string[] tbs = "TB_CustBookingInfo;TB_TransTruckDet;V_TB_CustPlan_TruckInfo_AndDtl".Split(';');
					string[] cols = "BK_WB_NO;PC_WB_NO;TC_WB_NO".Split(';');
					for (int i = 0; i < tbs.Length; i++)
					{
						string tb = tbs[i];
						var column = cols[i];
						// For PcArrive, when the truck detail table is absent or empty, it is
						// loaded by PC_NO and merged in, so the second search step can still find
						// rows.
						if (task.sopAction == SopActionType.PcArrive && tb == "TB_TransTruckDet" && (!task.dataSet.Tables.Contains(tb) || task.dataSet.Tables[tb].Rows.Count < 1))
						{
							DataSet dataSet = CommonClass.GetList("TB_TransTruckDet", string.Format(" AND PC_NO='{0}'", SqlText(task.PC_NO)));
							task.dataSet.Merge(dataSet);
						}
						if (task.dataSet.Tables.Contains(tb) && task.dataSet.Tables[tb].Rows.Count > 0)
						{
							var tab = task.dataSet.Tables[tb];
							tab.DtForEach(r =>
							{
								string bkWbNo = r[column].ToString();
								if (bkWbNo.StartsWith("9000"))
								{
									elnevan = func();
									elnevan.bkWbNo = bkWbNo;
									if (ResetElnevanOrderStatus(elnevan))
										list.Add(elnevan);
								}
							});
							// Stops the table search after the first table with rows, so one task
							// never posts the same waybill from two tables.
							break;
						}
					}
					break;

				case SopActionType.DelPc:
					// Reads the rows stored by AddElnevanTask. The truck number is passed on so
					// that this truck is left out when the status is derived.
					for (int i = 0; i < task.dataSet.Tables[0].Rows.Count; i++)
					{
						var bkWbNo = task.dataSet.Tables[0].Rows[i]["PC_WB_NO"].ToString();
						elnevan = new ElnevanPostClass() { bkWbNo = bkWbNo, orderStatus = -1 };
						if (ResetElnevanOrderStatus(elnevan, task.PC_NO))
							list.Add(elnevan);
					}
					break;
			}
			return list;
		}

		/// <summary>
		/// Loads the non-SYS trucks linked to the waybill and sorts them by PC_DATE, oldest first.
		/// It tries these in order and stops at the first that applies: the earliest DS truck with
		/// status 3 gives Sign; the latest LCN truck with status 3, 2, 1 or 0 gives SignSuc, Arrive
		/// or Delivery_Out; the newest in-scan time gives InStock; the latest PS truck gives
		/// Pickup; otherwise the result is RegSuc. The record is changed even when it returns
		/// false.
		/// </summary>
		private bool ResetElnevanOrderStatus(ElnevanPostClass elnevan, string deletedPcNo = null)
		{
			string bkWbNo = elnevan.bkWbNo;
			int orderStatus = elnevan.orderStatus;
			List<Mdl_TransTruckInfo> pcInfos = CommonClass.getListMdlWithSql<Mdl_TransTruckInfo>(
				string.Format("SELECT * FROM dbo.TB_TransTruckInfo WHERE PC_NO NOT LIKE 'SYS%' AND  PC_NO IN (SELECT PC_NO FROM dbo.TB_TransTruckDet WHERE PC_WB_NO='{0}')", SqlText(bkWbNo)));
			// DelPc is queued before its truck is deleted: that truck no longer counts, deleted yet or not.
			pcInfos.RemoveAll(pc => pc.PC_NO == deletedPcNo);
			pcInfos.Sort((p1, p2) =>
			{
				return p1.PC_DATE.CompareTo(p2.PC_DATE);
			});

			Mdl_TransTruckInfo pcInfo = pcInfos.Find((pc) =>
			{
				return pc.PC_OPT_TYPE == "DS";
			});
			// A DS truck with any status other than 3 does not decide the result, and the LCN
			// check runs next.
			if (null != pcInfo)
			{
				if (pcInfo.PC_STATUS == "3")
				{
					elnevan.orderStatus = (int)ElnevanActionType.Sign;
					elnevan.actionTime = pcInfo.PC_ArriveDateTime;
					return elnevan.orderStatus > orderStatus;
				}
			}
			pcInfo = pcInfos.FindLast((pc) =>
			{
				return pc.PC_LONG_SHORT == "LCN";
			});
			if (null != pcInfo)
			{
				if (pcInfo.PC_STATUS == "3")
				{
					elnevan.orderStatus = (int)ElnevanActionType.SignSuc;
					elnevan.actionTime = pcInfo.PC_ArriveDateTime;
					return elnevan.orderStatus > orderStatus;
				}
				else if (pcInfo.PC_STATUS == "2")
				{
					elnevan.orderStatus = (int)ElnevanActionType.Arrive;
					elnevan.actionTime = pcInfo.PC_StartDateTime;
					return elnevan.orderStatus > orderStatus;
				}
				else if (pcInfo.PC_STATUS == "1" || pcInfo.PC_STATUS == "0")
				{
					elnevan.orderStatus = (int)ElnevanActionType.Delivery_Out;
					elnevan.actionTime = pcInfo.PC_StartDateTime;
					return elnevan.orderStatus > orderStatus;
				}
			}

			// Takes the newest scan time among rows flagged BK_IN_SCAN = 'Y'. It is null when
			// there is no such row.
			object orderStatus_Time = CommonClass.getSingleValueFrmSqlQry(
				string.Format("SELECT TOP 1 BK_SCAN_INTIME FROM  TB_InStockLabelList WHERE BK_WB_NO='{0}' AND BK_IN_SCAN='Y' ORDER BY BK_SCAN_INTIME DESC", SqlText(bkWbNo)));
			if (null != orderStatus_Time)
			{
				elnevan.orderStatus = (int)ElnevanActionType.InStock;
				elnevan.actionTime = (DateTime)orderStatus_Time;
				return elnevan.orderStatus > orderStatus;
			}

			pcInfo = pcInfos.FindLast((pc) =>
			{
				return pc.PC_OPT_TYPE == "PS";
			});

			if (null != pcInfo)
			{
				// Pickup is set before the status check. A PS truck with any other status falls
				// through, and the lines below overwrite the record to RegSuc.
				elnevan.orderStatus = (int)ElnevanActionType.Pickup;
				if (pcInfo.PC_STATUS == "3")
				{
					elnevan.actionTime = pcInfo.PC_ArriveDateTime;
					return elnevan.orderStatus > orderStatus;
				}
				else if (pcInfo.PC_STATUS == "2")
				{
					elnevan.actionTime = pcInfo.PC_StartDateTime;
					return elnevan.orderStatus > orderStatus;
				}
				else if (pcInfo.PC_STATUS == "1" || pcInfo.PC_STATUS == "0")
				{
					elnevan.actionTime = pcInfo.RecordDate;
					return elnevan.orderStatus > orderStatus;
				}
			}
			elnevan.actionTime = DateTime.Now;
			elnevan.orderStatus = (int)ElnevanActionType.RegSuc;
			// A DelPc entry, which passes -1, always posts RegSuc.
			return elnevan.orderStatus > orderStatus;
		}

		/// <summary>
		/// The URL is read on every call. The request uses HTTP/1.0, a JSON body and a 60-second
		/// timeout. An HTTP error that carries a response has its body parsed as the result. Any
		/// other failure returns code -1 with the exception message.
		/// </summary>
		private ElnevanResultClass DoPost(string json)
		{
			string url = CommonClass.GetConfigValue("Elnevan_url");
			log("DoPost--Elnevan_url:" + url);

			HttpWebRequest req = null;
			HttpWebResponse response = null;
			Stream reqstream = null;
			StreamReader readstream = null;
			try
			{
				// ServicePointManager.SecurityProtocol is process-wide, so this line also sets the
				// protocol for every other request the process makes.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				byte[] data = Encoding.UTF8.GetBytes(json);
				req = (HttpWebRequest)WebRequest.Create(url);
				req.ProtocolVersion = HttpVersion.Version10;
				req.Method = "POST";
				req.ContentType = "application/json";
				// The headers are rebuilt for each request, so requestDate and token match the
				// moment of sending.
				SetHttpHeader(req.Headers);
				req.Timeout = 60 * 1000;//1分钟超时

				//写入请求消息体
				reqstream = req.GetRequestStream();
				reqstream.Write(data, 0, data.Length);
				reqstream.Close();
				//获取响应消息对象，并打印响应数据
				response = (HttpWebResponse)req.GetResponse();
				readstream = new StreamReader(response.GetResponseStream());
				string str_response = readstream.ReadToEnd();
				log(str_response);
				return str_response.Deserialize<ElnevanResultClass>();
			}
			catch (WebException webex)
			{
				log("DoPost WebException:" + webex.Message);
				response = webex.Response as HttpWebResponse;
				if (null != response)
				{
					readstream = new StreamReader(response.GetResponseStream());
					string responstr = readstream.ReadToEnd();
					log(responstr);
					return responstr.Deserialize<ElnevanResultClass>();
				}
				else
				{
					return webex.Message.Deserialize<ElnevanResultClass>();
				}
			}
			catch (Exception ex)
			{
				log("DoPost Exception:" + ex.Message);
				return new ElnevanResultClass() { code = -1, msg = ex.Message };
			}
			finally
			{
				// This runs after every return path, closing the streams and the response and
				// aborting the request.
				if (null != readstream) readstream.Close();
				if (null != reqstream) reqstream.Close();
				if (null != response) response.Close();
				if (null != req) req.Abort();
			}
		}

		/// <summary>
		/// 约定http请求头	
		/// accessKey	true	string	平台接入标识	1
		/// requestDate	true	string	请求时间，格式：yyyy-MM-dd HH:mm:ss	2017-04-01 12:00:00
		/// token	true	string	请求令牌，算法：md5（accessKey + requestDate + securityKey).toUpperCase()	38C38BB66D1B21CD13107A73FF655D81
		/// </summary>
		private void SetHttpHeader(WebHeaderCollection wHeads)
		{
			string accessKey = CommonClass.GetConfigValue("Elnevan_accessKey");
			string securityKey = CommonClass.GetConfigValue("Elnevan_securityKey");
			string requestDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			// The token is built from the same second-precision requestDate string that is sent in
			// the header. Existing keys are overwritten, not added twice.
			string token = (accessKey + requestDate + securityKey).Encrypt().ToUpper();
			if (wHeads.AllKeys.Contains("accessKey")) wHeads["accessKey"] = accessKey; else wHeads.Add("accessKey", accessKey);
			if (wHeads.AllKeys.Contains("requestDate")) wHeads["requestDate"] = requestDate; else wHeads.Add("requestDate", requestDate);
			if (wHeads.AllKeys.Contains("token")) wHeads["token"] = token; else wHeads.Add("token", token);
		}
	}

	/// <summary>
	/// This is the payload that is posted. The nullable quantities and goodsName are filled only
	/// for InStock label records; in every other record they stay null. Each path of
	/// ResetElnevanOrderStatus sets actionTime.
	/// </summary>
	public class ElnevanPostClass
	{
		public string bkWbNo { get; set; }
		public int lineNumber { get; set; }
		public int orderStatus { get; set; }
		public string goodsName { get; set; }
		public int? plateNum { get; set; }
		public int? caseNum { get; set; }
		public int? piecesNum { get; set; }
		public decimal? actualVolume { get; set; }
		public decimal? actualGrossWeight { get; set; }
		public DateTime actionTime { get; set; }
	}
}
