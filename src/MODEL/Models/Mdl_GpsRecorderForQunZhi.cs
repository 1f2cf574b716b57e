/*
 * Two models: a GPS query period and the vehicles bound to it. Each supplies its table name to
 * BaseModel through _TableName.
 */
using System;
using System.Collections.Generic;

namespace Services.MODEL.Models
{
    /// <summary>
    /// 群智GPS查询时段 TB_GpsRecorderForQunZhi
    /// </summary>
    public class Mdl_GpsRecorderForQunZhi : BaseModel
    {
        public override string _TableName { get { return "TB_GpsRecorderForQunZhi"; } }

        public int ID { get; set; }
        public string VehicleNo { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Modifier { get; set; }
        /// <summary>
        /// Null until assigned; each binding also carries its own ParentID.
        /// </summary>
        public List<Mdl_GpsRecorderQunZhiBindings> mdl_Bindings { get; set; }
    }

    /// <summary>
    /// 群智GPS查询时段绑定的车辆 TB_GpsRecorderQunZhiBindings
    /// </summary>
    public class Mdl_GpsRecorderQunZhiBindings : BaseModel
    {
        public override string _TableName { get { return "TB_GpsRecorderQunZhiBindings"; } }

        /// <summary>
        /// Set by whoever builds the binding; nothing here copies the parent's ID into it.
        /// </summary>
        public int ParentID { get; set; }
        public string VehicleNo { get; set; }
    }
}
