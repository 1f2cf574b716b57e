/*
 * Every entity subclass must override _TableName to name its table.
 */
namespace Services.MODEL
{
    /// <summary>
    /// 单表实体的基类：属性名与表的字段名一致，CommonClass.getMdl*Qry 据此生成SQL
    /// </summary>
    public abstract class BaseModel
    {
        public abstract string _TableName { get; }
    }
}
