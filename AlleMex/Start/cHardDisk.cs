/*
 * Builds an identifier for the physical disk that holds a drive letter by querying WMI. GetSerial
 * picks the drive letter, AggiornaFromDriveLetter normalizes it, and matchDriveLetterWithSerial
 * follows the logical-disk-to-partition links to the physical drive. It then fills three static
 * fields with that drive's serial number, its model and a token taken from its PNP device ID,
 * which the public methods combine. The fields are shared across calls and are only overwritten on
 * a match, so a lookup that finds nothing leaves values from an earlier call in place.
 */
using System;
using System.Windows.Forms;
using System.Management;

namespace AlleMex.Start
{
    internal static class cHardDisk
    {
        private static string _SerialNumber = "";
        private static string _PNPDeviceID = "";
        private static string _Modello = "";
        internal static string GetSerial()
        {
            try
            {
                String DriveLetter = Application.ExecutablePath;
                // Uses the first character of the executable path as the drive letter:
                // "D:\App\x.exe" gives "D". An empty path falls back to "C".
                if (string.IsNullOrEmpty(DriveLetter) || DriveLetter == "") DriveLetter = "C"; else DriveLetter = DriveLetter.Substring(0, 1);
                return GetSerial(DriveLetter);
            }
            catch(Exception)
            {
                return "";
            }
        }
        internal static string GetSerial(string DriveLetter)
        {
            String serial = "";
            try
            {
                if (string.IsNullOrEmpty(DriveLetter) || DriveLetter == "") return "";
                AggiornaFromDriveLetter(DriveLetter + ":");
                // A serial shorter than 4 characters after trimming is replaced by the PNP token,
                // and the model is appended either way: serial " AB " trims to "AB" (length 2), so
                // the result is PNP token plus model.
                if (_SerialNumber.Trim().Length < 4) serial = _PNPDeviceID.Trim() + _Modello.Trim(); else serial = _SerialNumber.Trim() + _Modello.Trim();
                if (string.IsNullOrEmpty(serial)) return "";
                // The combined identifier is capped at 31 characters.
                if (serial.Length > 31) return serial.Substring(0, 31); else return serial;
            }
            catch(Exception)
            {
                return "";
            }
        }
        private static string GetSerialSmall(string DriveLetter)
        {
            try
            {
                if (string.IsNullOrEmpty(DriveLetter) || DriveLetter == "") return "";
                AggiornaFromDriveLetter(DriveLetter + ":");
                // If the serial or the PNP token is longer than 4 characters, the longer of those
                // two wins, with ties going to the serial. Otherwise the longer of those two is
                // compared with the model, and ties go to the model.
                if (_SerialNumber.Trim().Length > 4 || _PNPDeviceID.Trim().Length > 4)
                {
                    if (_SerialNumber.Trim().Length < _PNPDeviceID.Trim().Length) return _PNPDeviceID.Trim(); else return _SerialNumber.Trim();
                }
                else
                {
                    if (_SerialNumber.Trim().Length < _PNPDeviceID.Trim().Length)
                    {
                        if (_Modello.Trim().Length < _PNPDeviceID.Trim().Length) return _PNPDeviceID.Trim();  else return _Modello.Trim();
                    }
                    else
                    {
                        if (_Modello.Trim().Length < _SerialNumber.Trim().Length) return _SerialNumber.Trim(); else  return _Modello.Trim();
                    }
                }
            }
            catch(Exception)
            {
                return "";
            }
        }
        private static void AggiornaFromDriveLetter(string driveLetter)
        {
            // Uppercasing matches the "C:" form that WMI reports for logical disks, which is
            // compared by exact string equality below.
            String dl =  driveLetter.ToUpper();
            if (!dl.Contains(":")) dl += ":";
            matchDriveLetterWithSerial(dl);
        }
         
        private static void matchDriveLetterWithSerial(string DriveLetter)
        {
            //Get the hard drive's serial number
            try
            {
                String dependentDrive = "";
                String antecedentSerial = "";
                ManagementObjectSearcher look = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");

                foreach (ManagementObject c in look.Get())
                {
                    dependentDrive = getValueInQuotes(c["Dependent"].ToString());
                    // An Antecedent value such as Win32_DiskPartition.DeviceID="Disk #0, Partition
                    // #1" yields "Disk #0" after the split, and removing the first 6 characters
                    // ("Disk #") leaves the disk index "0".
                    antecedentSerial = getValueInQuotes(c["Antecedent"].ToString()).Split(',')[0].Remove(0, 6).Trim();
                    if (dependentDrive == DriveLetter)
                    {
                        ManagementObjectSearcher lookdisk = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                        // The disk index is matched against a Win32_DiskDrive Name such as
                        // \\.\PHYSICALDRIVE0.
                        foreach (ManagementObject c1 in lookdisk.Get())
                        {
                            //If it's the right disk:
                            if (c1["Name"].ToString() == @"\\.\PHYSICALDRIVE" + antecedentSerial)
                            {
                                // Each property is read in its own try, so a null value whose
                                // ToString throws blanks only that field.
                                try
                                {
                                    _SerialNumber = c1["SerialNumber"].ToString();
                                }
                                catch (Exception)
                                {
                                    _SerialNumber = "";
                                }
                                try
                                {
                                    _Modello = c1["model"].ToString();
                                }
                                catch (Exception)
                                {
                                    _Modello = "";
                                }
                                try
                                {
                                    _PNPDeviceID = parseSerialFromDeviceID(c1["PNPDeviceID"].ToString());
                                }
                                catch (Exception)
                                {
                                    _PNPDeviceID = "";
                                }
                                // Stops at the first matching disk.
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private static string parseSerialFromDeviceID(string deviceId)
        {
            int idx = 0;
            string[] components = deviceId.Split('\\');
            idx = components.Length - 1;
            // Keeps the last backslash-separated segment up to its first '&': "X\Y\AB12&0" gives
            // "AB12".
            return components[idx].Split('&')[0];
        }
        private static string getValueInQuotes(string inValue)
        {
            int sPos = 0;
            int ePos = 0;

            sPos = inValue.IndexOf("\"");
            ePos = inValue.IndexOf("\"", sPos + 1);
            // Returns the text between the first two double quotes. Input without quotes makes
            // Substring throw, and the caller's outer catch absorbs that.
            return inValue.Substring(sPos + 1, ePos - sPos - 1);
        }
    }
}
