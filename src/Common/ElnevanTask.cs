/*
 * Holds one task aimed at a target identified by BK_WB_NO, BK_LINENO or PC_NO, carrying the SOP
 * action, the business status action, the time it runs and a DataSet with the changed data. The
 * enums supply the codes these tasks use. Nothing here checks which target keys are filled or that
 * they agree with the chosen action, so the code that builds and reads a task decides that.
 */
using System;
using System.Data;

namespace Services.DAL.Common
{
    /// <summary>
    /// 执行操作 ，如修改提单、修改柜号、修改支线状态 任务动作
    /// 包含：操作类型
    /// 影响范围：提单+行号，提单+支线柜号，柜号，支线柜号
    /// 操作的数据：修改后的内容
    /// </summary>
    public class ElnevanTask
    {
        private SopActionType _sopAction;
        private DateTime _ActionTime;
        private string _BK_WB_NO;
        private int _BK_LINENO;
        private ElnevanActionType _elnevanActionType;
        private string _PC_NO;
        private DataSet _dataSet;

        public SopActionType sopAction
        {
            get { return _sopAction; }
            set { _sopAction = value; }
        }

        /// <summary>
        /// 任务执行的时间
        /// </summary>
        public DateTime ActionTime
        {
            get { return _ActionTime; }
            set { _ActionTime = value; }
        }

        /// <summary>
        /// 操作或查询的对象
        /// </summary>
        public string BK_WB_NO
        {
            get { return _BK_WB_NO; }
            set { _BK_WB_NO = value; }
        }

        /// <summary>
        /// 操作或查询的对象
        /// </summary>
        public int BK_LINENO
        {
            get { return _BK_LINENO; }
            set { _BK_LINENO = value; }
        }

        /// <summary>
        /// 业务动作的类型
        /// </summary>
        public ElnevanActionType elnevanActionType
        {
            get { return _elnevanActionType; }
            set { _elnevanActionType = value; }
        }

        /// <summary>
        /// 操作或查询的对象
        /// </summary>
        public string PC_NO
        {
            get { return _PC_NO; }
            set { _PC_NO = value; }
        }

        public DataSet dataSet
        {
            get { return _dataSet; }
            set { _dataSet = value; }
        }
    }

    public enum SopActionType
    {
        /// <summary>
        /// ByLabel is pinned to 0, so AddPc through PcArrive take the values 1 to 4 in order.
        /// </summary>
        ByLabel=0,
        AddPc,
        EditPc,
        DelPc,
        PcArrive,
    }

    public enum ElnevanActionType
    {
        /// <summary>
        /// Numbering starts at 5 and counts up from Picked, so InStock is 7, StartMain 8,
        /// StartStock 9, ArriveMain 10 and Finished 11.
        /// </summary>
        NonPick=5,
        Picked= 6,
        InStock,
        StartMain,
        StartStock,
        ArriveMain,
        Finished,
        /// <summary>
        /// These names add no new values: Pickup and Delivery both equal Picked (6), and Sign
        /// equals Finished (11), so comparisons cannot tell them apart and ToString on a shared
        /// value may return any of its names.
        /// </summary>
        RegSuc = NonPick, Pickup = Picked, Delivery = Picked, Delivery_Out = StartMain, Arrive = StartStock, SignSuc = ArriveMain, Sign = Finished,
    }

    public enum Department
    {
        /// <summary>
        /// Starts at 0 and counts up by one, so the last member is 9.
        /// </summary>
        财务管理部 = 0,
        操作管理部,
        车辆管理,
        调度中心,
        结算应收,
        客服管理部,
        市场管理部,
        行政IT,
        质监管理部,
        总经理办公会,
    }

}
