/*
 * Checks the licence folder named by the first argument, prints whether Security.VerifySignature
 * passed along with its message, and only on a pass prints what Security.GetFunction returns for
 * that folder.
 */
using System;
using Draronia.Legalization;

namespace LicenseCheck
{
    /// <summary>
    /// 验证一个授权文件夹，通过时显示授权功能
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: LicenseCheck <licence folder>");
                return;
            }
            string message;
            bool passed = Security.VerifySignature(args[0], out message);
            Console.WriteLine((passed ? "passed" : "did not pass") + ": " + message);
            if (passed)
            {
                Console.WriteLine(Security.GetFunction(args[0]));
            }
        }
    }
}
