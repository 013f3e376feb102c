/*
 * Groups static legalization checks for a licensed device, but each method body returns a constant
 * without reading its argument, a field or any device: string methods give an empty string and
 * bool methods give false. Callers of IsAuthorization therefore always get false, and the
 * function, code and ID getters always give an empty string.
 */
namespace Draronia.Legalization
{
    /// <summary>
    /// 安全类
    /// 用来验证设备信息是否合法，防止非法拷贝授权文件
    /// </summary>
    public class SafetyClass
    {
        /// <summary>
        /// Held per instance, unlike every method here, which is static and so cannot read this
        /// property or PublicKey.
        /// </summary>
        private string PrivateKey { get; set; }
        public string PublicKey { get; set; }
        /// <summary>
        /// 得到授权码
        /// </summary>
        /// <returns></returns>
        public static string GetAuthorizationCode()
        {
            return "";
        }
        /// <summary>
        /// 判断是否通过验证
        /// </summary>
        /// <returns></returns>
        public static bool IsAuthorization()
        {
            return false;
        }
        /// <summary>
        /// 得到授权功能
        /// </summary>
        /// <returns></returns>
        public static string GetFunction()
        {
            return "";
        }
        /// <summary>
        /// 获取授权功能
        /// </summary>
        /// <returns></returns>
        public static string GetFunctionID()
        {
            return "";
        }

        #region 获取USB驱动信息
        private static string GetUSBdriveInfo()
        {
            return "";
        }
        /// <summary>
        /// 验证USB驱动是否合法
        /// </summary>
        /// <returns></returns>
        private static bool GetUSBdriveIsOK()
        {
            // Gives false for every drive, whatever GetUSBdriveInfo would report.
            return false;
        }
        #endregion

        #region 获取用户信息
        private static string GetUserInfo()
        {
            return "";
        }
        #endregion

        #region 获得设备序列号
        private static string GetMachineInfo()
        {
            return "";
        }
        #endregion

        #region 加密/解密Str
        /// <summary>
        /// 加密一个字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string EncryptStrByDES(string str)
        {
            // Takes the plaintext as str and returns an empty string for any input, including
            // null, so its result cannot be passed to DecryptStrByDES to get str back.
            return "";
        }
        /// <summary>
        /// 解密一个字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string DecryptStrByDES(string str)
        {
            return "";
        }
        #endregion

        #region MD5加密
        private static string EncryptStrByMD5(string str)
        {
            return "";
        }
        #endregion
    }
}
