/*
 * One table column's name, its data type name, and whether it is an identity column.
 */
namespace Services.MODEL
{
    /// <summary>
    /// 表结构中的一个字段（CommonClass.AddTblData 查询的结果）
    /// </summary>
    public class TableDataModel
    {
        public string ColumnName { get; set; }
        public string DataType { get; set; }
        public bool IsIdentity { get; set; }
    }
}
