// WMI 的替身（stand-in）：WMI (System.Management) 只有 Windows 有，其他系统上由这里扮演。
// 只有 UDiskInfo 调用的成员；ManagementObject.Instances 扮演本机的 WMI 对象，调用方把设备放进去。
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// WMI 对象
    /// </summary>
    public class ManagementObject
    {
        /// <summary>
        /// 本机的 WMI 对象
        /// </summary>
        public static readonly List<ManagementObject> Instances = new List<ManagementObject>();

        private readonly string _className;
        private readonly IDictionary<string, object> _properties;

        /// <summary>
        /// 生成一个 WMI 对象
        /// </summary>
        /// <param name="className">WMI 类名，如 Win32_DiskDrive</param>
        /// <param name="properties">属性</param>
        public ManagementObject(string className, IDictionary<string, object> properties)
        {
            _className = className;
            _properties = properties;
        }

        /// <summary>
        /// 按路径取 Instances 中的对象，如 win32_logicaldisk="E:"
        /// </summary>
        /// <param name="path">类名="DeviceID"</param>
        public ManagementObject(string path)
        {
            int pos = path.IndexOf('=');
            string className = path.Substring(0, pos);
            string deviceID = path.Substring(pos + 1).Trim('"');
            ManagementObject found = Instances.Find(o => o.IsOf(className) && Equals(o._properties["DeviceID"], deviceID));
            if (found == null)
            {
                throw new InvalidOperationException("Not found: " + path);
            }
            _className = found._className;
            _properties = found._properties;
        }

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
        }

        internal bool IsOf(string className)
        {
            return string.Equals(_className, className, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// WMI 查询，只认 SELECT * FROM 类名
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            const string from = " FROM ";
            _className = queryString.Substring(queryString.IndexOf(from, StringComparison.OrdinalIgnoreCase) + from.Length).Trim();
        }

        public List<ManagementObject> Get()
        {
            return ManagementObject.Instances.FindAll(o => o.IsOf(_className));
        }
    }
}
