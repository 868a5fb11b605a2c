/*
 * Finds the serial number of the physical disk that holds the application path, using WMI. It goes
 * from the drive letter to its partition, then from the partition to the disk drive, and then
 * reads the matching physical media entry. Each step takes only the first result. When a step
 * finds nothing, an empty string is passed to the next query.
 */
using System;
using System.Management;

namespace Pelrinex
{
    public class License
    {
        Properties.Settings cfg = Properties.Settings.Open();

        public License()
        {
            string path = cfg.AppPath;
            // Keeps the text before the first colon and adds the colon back. For example,
            // D:\Apps\Club gives D:. A path without a colon becomes the whole path followed by a
            // colon.
            string disk = path.Split(new char[] {':'})[0] + ":";

            HddSerialNumber(disk);
        }
        
        private string HddSerialNumber(string disk)
        {
            //получим информацию о разделе жестого диска
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"ASSOCIATORS OF " +
                "{Win32_LogicalDisk.DeviceID='" + disk +
                @"'} WHERE AssocClass=Win32_LogicalDiskToPartition"); 
 
            string deviceID = string.Empty;
 
            foreach (ManagementObject queryObj in searcher.Get()) 
            { 
                deviceID = queryObj["DeviceID"].ToString();
                break;
            }
 
            //получим информацию о физическом жестком диске
            string queryStr = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + deviceID + @"'} WHERE AssocClass=Win32_DiskDriveToDiskPartition";
            ManagementObjectSearcher searcher2 = new ManagementObjectSearcher(queryStr);

            string tag = string.Empty;
            
            foreach (ManagementObject queryObj in searcher2.Get())
            {
                // Each backslash is doubled so the device id stays intact inside the quoted WQL
                // string of the next query.
                tag = queryObj["DeviceID"].ToString().Replace(@"\", @"\\");
                break;
            }
 
            queryStr = @"SELECT * FROM Win32_PhysicalMedia WHERE Tag='" + tag + "'";
            ManagementObjectSearcher searcher3 = new ManagementObjectSearcher(queryStr);
 
            string serialNumber = string.Empty;
 
            foreach (ManagementObject queryObj in searcher3.Get())
            {
                serialNumber = (string)queryObj["SerialNumber"]; 
                break;
            }

            return serialNumber;
        }
    }
}
