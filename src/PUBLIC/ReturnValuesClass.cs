using System;

namespace Services.PUBLIC
{
    /// <summary>
    /// 操作结果：IsOK 成功与否；Message 失败原因，或成功时带回的结果（如新单号）
    /// </summary>
    [Serializable]
    public class ReturnValuesClass
    {
        public bool IsOK { get; set; }
        public string Message { get; set; }

        public ReturnValuesClass() : this("", true)
        {
        }

        public ReturnValuesClass(string message, bool isOK = true)
        {
            Message = message;
            IsOK = isOK;
        }
    }
}
