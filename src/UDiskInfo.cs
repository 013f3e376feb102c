/*
 * Collects identifying strings for USB-attached volumes through WMI. ReadAllSerialNumber walks
 * each logical-disk-to-partition link and finds the physical drive with the same disk index whose
 * interface is USB. For each match it builds drive letter, volume serial, "-", device serial, "-",
 * size, and adds that string and the drive letter to two parallel lists. The getters return the
 * live lists, so callers see entries gathered over every ReadAllSerialNumber call on the instance.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Draronia
{
    /// <summary>
    /// U盘信息
    /// </summary>
    public class UDiskInfo
    {

        public UDiskInfo()
        {
        }

        public List<string> GetAllSerialNumbers()
        {
            return _serialNumber;
        }

        public List<string> GetAllUDiskVolumeNames()
        {
            return _udiskNames;
        }

        /// <summary>
        /// 读取所有U盘的序列号
        /// </summary>
        public void ReadAllSerialNumber()
        {
            // Any WMI or parsing failure stops the scan silently and keeps whatever entries were
            // added before it.
            try
            {
                ManagementObjectSearcher mosLogicalDiskToPartition = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");
                foreach (ManagementObject moLogicalDisk in mosLogicalDiskToPartition.Get())
                {
                    // Antecedent quotes a partition ID such as "Disk #1, Partition #0"; splitting
                    // on the comma and removing "Disk #" leaves the index "1".
                    string[] Driver_partition = GetValueInQuotes(moLogicalDisk["Antecedent"].ToString()).Split(',');
                    string Driver = Driver_partition[0].Remove(0, 6).Trim();

                    ManagementObjectSearcher moeDiskDrive = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                    foreach (ManagementObject moDisk in moeDiskDrive.Get())
                    {
                        // For index 1 this matches "\\.\PHYSICALDRIVE1", and only drives reporting
                        // a USB interface are kept.
                        if (moDisk["Name"].ToString() == "\\\\.\\PHYSICALDRIVE" + Driver & moDisk["InterfaceType"].ToString() == "USB")
                        {
                            string InfoStr = "";
                            InfoStr += GetValueInQuotes(moLogicalDisk["Dependent"].ToString());
                            ManagementObject disk = new ManagementObject("win32_logicaldisk=\"" + GetValueInQuotes(moLogicalDisk["Dependent"].ToString()) + "\"");
                            // An entry looks like "E:" + volume serial + "-" + device serial + "-"
                            // + size in bytes; no separator follows the drive letter, so Security
                            // removes its first two characters.
                            InfoStr += disk["VolumeSerialNumber"].ToString() + "-";
                            InfoStr += parseSerialFromDeviceID(moDisk["PNPDeviceID"].ToString()) + "-";
                            InfoStr += moDisk["Size"].ToString();
                            _serialNumber.Add(InfoStr);
                            _udiskNames.Add(GetValueInQuotes(moLogicalDisk["Dependent"].ToString()));
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 从设备信息中，解析出序列号
        /// </summary>
        /// <param name="deviceID">设备信息，win32_diskdrive的PNPDeviceID</param>
        /// <returns>U盘的序列号</returns>
        private static string parseSerialFromDeviceID(string deviceID)
        {
            string[] splitDeviceInfo = deviceID.Split(new char[] { '\\' });
            int arrayLen = splitDeviceInfo.Length - 1;
            string[] serialArray;
            string serial;
            // Keeps the last backslash-separated segment up to its first '&';
            // "USBSTOR\DISK&VEN_X\0123456789&0" yields "0123456789".
            serialArray = splitDeviceInfo[arrayLen].Split(new char[] { '&' });
            serial = serialArray[0];
            return serial;
        }

        private static string GetValueInQuotes(string inValue)
        {
            // Returns the text between the first two double quotes; if the input lacks two quotes,
            // Substring gets a negative length and throws.
            int pos1 = inValue.IndexOf("\"");
            int pos2 = inValue.IndexOf("\"", pos1 + 1);
            string value = inValue.Substring(pos1 + 1, pos2 - pos1 - 1);
            return value;
        }

        /// <summary>
        /// Filled in step with _udiskNames, so index i in both lists refers to the same volume.
        /// </summary>
        private List<string> _serialNumber = new List<string>();
        private List<string> _udiskNames = new List<string>();


    }
}
