/*
 * Carries a call result as an integer status code, a message and an untyped payload; isOk is true
 * only when code is exactly 200, and any other code, including 0 on a new instance, reads as not
 * ok.
 */
namespace Services.DAL.Common
{
    public class ElnevanResultClass
    {
        private int _code;
        private string _msg;
        private object _data;

        public int code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string msg
        {
            get { return _msg; }
            set { _msg = value; }
        }

        public object data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// true:返回数据正常，以此为判断执行后续业务逻辑；
        /// </summary>
        public bool isOk { get { return 200 == code; } }

    }
}
