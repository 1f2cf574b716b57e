/*
 * Attribute usable on classes only, whose FirstLoad flag is fixed by the constructor and cannot be
 * changed afterwards.
 */
using System;

namespace Services.MODEL
{
    /// <summary>
    /// 标记服务启动时先加载的类，写作 [ClassFirstLoad(true)] 或 [ClassFirstLoadAttribute(true)]
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ClassFirstLoadAttribute : Attribute
    {
        public bool FirstLoad { get; private set; }

        public ClassFirstLoadAttribute(bool firstLoad)
        {
            FirstLoad = firstLoad;
        }
    }
}
