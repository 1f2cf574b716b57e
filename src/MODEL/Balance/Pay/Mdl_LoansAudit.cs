/*
 * Model for one loan-approval record, supplying its table name to BaseModel through the _TableName
 * override.
 */
using System;

namespace Services.MODEL.Balance.Pay
{
    /// <summary>
    /// 借款审批 TB_LoansAudit（主键 PC_NO）
    /// </summary>
    public class Mdl_LoansAudit : BaseModel
    {
        public override string _TableName { get { return "TB_LoansAudit"; } }

        public string PC_NO { get; set; }
        public string Auditor { get; set; }
        public DateTime AuditDate { get; set; }
    }
}
