/*
 * Tests UDiskInfo and Security's device check by filling ManagementObject.Instances with the three
 * WMI objects per drive that tie a physical disk to its drive letter. The constructor empties that
 * static list, so each test starts with no drives. Only disks with the USB interface show up in
 * the results, each as its letter followed by volume serial, PNP serial and size. A licence binds
 * to one drive through that string, DES-encrypted with the default key, in DevicesInfo.ini.
 */
using System.Collections.Generic;
using System.Management;
using Draronia.Legalization;
using Xunit;

namespace Draronia.Tests
{
    /// <summary>
    /// 经 WMI 替身读 U 盘：只有本类用 ManagementObject.Instances，本类的测试不并行，每个测试从空表开始
    /// </summary>
    public class UDiskInfoTests : LicenceFolderTests
    {
        /// <summary>
        /// Drive F's identity without its letter: the volume serial, the serial part of its
        /// PNPDeviceID and its size in bytes, joined by hyphens.
        /// </summary>
        private const string BoundDrive = "0C0D0E0F-4C530001230927109153-30765219840";

        public UDiskInfoTests()
        {
            // Instances is static, so clearing it here keeps drives added by one test out of the
            // next.
            ManagementObject.Instances.Clear();
        }

        /// <summary>
        /// 放入一个盘的三个 WMI 对象
        /// </summary>
        private static void AddDrive(int number, string letter, string interfaceType, string serial, ulong size, string volumeSerialNumber)
        {
            // Win32_DiskDrive carries the physical drive number in Name, plus the interface type
            // used to pick USB disks and the size that ends each serial string.
            ManagementObject.Instances.Add(new ManagementObject("Win32_DiskDrive", new Dictionary<string, object>
            {
                ["Name"] = @"\\.\PHYSICALDRIVE" + number,
                ["InterfaceType"] = interfaceType,
                ["PNPDeviceID"] = @"USBSTOR\DISK&VEN_GENERIC&PROD_FLASH&REV_1.00\" + serial + "&0",
                ["Size"] = size,
            }));
            // The logical disk supplies the letter as DeviceID, which the path constructor of
            // ManagementObject matches, and the volume serial that opens each serial string.
            ManagementObject.Instances.Add(new ManagementObject("Win32_LogicalDisk", new Dictionary<string, object>
            {
                ["DeviceID"] = letter,
                ["VolumeSerialNumber"] = volumeSerialNumber,
            }));
            // This association joins partition "Disk #n" to the logical disk by letter, which is
            // how a drive's number connects to its letter.
            ManagementObject.Instances.Add(new ManagementObject("Win32_LogicalDiskToPartition", new Dictionary<string, object>
            {
                ["Antecedent"] = @"\\PC\root\cimv2:Win32_DiskPartition.DeviceID=""Disk #" + number + @", Partition #0""",
                ["Dependent"] = @"\\PC\root\cimv2:Win32_LogicalDisk.DeviceID=""" + letter + @"""",
            }));
        }

        [Fact]
        public void ReadsTheUSBDrivesOnly()
        {
            // The SCSI drive C is left out, while E and F come back in the order they were added.
            AddDrive(0, "C:", "SCSI", "S4EWNX0R123456", 500107862016, "12345678");
            AddDrive(1, "E:", "USB", "001372982D6AEBB0B5D4", 15518924800, "0A0B0C0D");
            AddDrive(2, "F:", "USB", "4C530001230927109153", 30765219840, "0C0D0E0F");

            UDiskInfo udiskinfo = new UDiskInfo();
            udiskinfo.ReadAllSerialNumber();
            Assert.Equal(new[] { "E:0A0B0C0D-001372982D6AEBB0B5D4-15518924800", "F:" + BoundDrive }, udiskinfo.GetAllSerialNumbers());
            Assert.Equal(new[] { "E:", "F:" }, udiskinfo.GetAllUDiskVolumeNames());
        }

        [Fact]
        public void VerifyUSBdriveInfoWantsTheBoundDrive()
        {
            AddDrive(1, "E:", "USB", "001372982D6AEBB0B5D4", 15518924800, "0A0B0C0D");
            // With no device text nothing matches; with F bound but only E present the check
            // fails, and it passes once F is added.
            Assert.False(Security.VerifyUSBdriveInfo(WriteLicence("")));
            string path = WriteLicence(Security.EncryptDES(BoundDrive, "") + "\r\n");
            Assert.False(Security.VerifyUSBdriveInfo(path));
            AddDrive(2, "F:", "USB", "4C530001230927109153", 30765219840, "0C0D0E0F");
            Assert.True(Security.VerifyUSBdriveInfo(path));
        }

        [Fact]
        public void VerifySignatureChecksTheDeviceFirst()
        {
            // The messages show the order of checks: with no drives the result is "取不到设备信息", with
            // only a non-matching drive it is "设备验证失败", and only with the bound drive present does
            // it reach the signature check, which fails with an empty message.
            string path = WriteLicence(Security.EncryptDES(BoundDrive, "") + "\r\n");
            string message;
            Assert.False(Security.VerifySignature(path, out message));
            Assert.Equal("取不到设备信息", message);
            AddDrive(1, "E:", "USB", "001372982D6AEBB0B5D4", 15518924800, "0A0B0C0D");
            Assert.False(Security.VerifySignature(path, out message));
            Assert.Equal("设备验证失败", message);
            AddDrive(2, "F:", "USB", "4C530001230927109153", 30765219840, "0C0D0E0F");
            Assert.False(Security.VerifySignature(path, out message));
            Assert.Equal("", message);
        }
    }
}
