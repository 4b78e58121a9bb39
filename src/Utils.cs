/*
 * Reads the first disk drive's serial number through WMI, turns it into a number and derives an
 * activation key from that number.
 */
using System;
using System.Management;
using System.Windows;

namespace LorriFen
{
    public class Utils
    {
        public static bool isRegistered;

        public static string GetFirstDiskDriveSerial()
        {
            // Only the first drive the query returns is used, and null comes back when there are
            // none.
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                return queryObj.GetPropertyValue("SerialNumber").ToString();
            }
            return null;
        }

        public static int GetSerialNumber(string hdserial)
        {
            // Starts at 20000. The character at position n, counting from 1, adds its value times
            // 2n, where digits count as themselves and A to F, in either case, count as 10 to 15.
            // Other characters add nothing but still advance the position, so "1A" gives 20000 + 2
            // + 40 = 20042.
            int s_num = 20000;
            int s_base = 1;

            foreach (char c in hdserial)
            {
                if (Char.IsDigit(c))
                {
                    s_num = s_num + ((int.Parse(Convert.ToString(c))) * (s_base * 2));
                }
                else if (Char.IsLetter(c))
                {
                    {
                        switch (c.ToString().ToUpper())
                        {
                            case "A":
                                s_num = s_num + (10 * (s_base * 2));
                                break;
                            case "B":
                                s_num = s_num + (11 * (s_base * 2));
                                break;
                            case "C":
                                s_num = s_num + (12 * (s_base * 2));
                                break;
                            case "D":
                                s_num = s_num + (13 * (s_base * 2));
                                break;
                            case "E":
                                s_num = s_num + (14 * (s_base * 2));
                                break;
                            case "F":
                                s_num = s_num + (15 * (s_base * 2));
                                break;
                        }
                    }
                }
                s_base++;
            }
            return s_num;
        }

        public static long GetActivationKey(int x)
        {
            // Integer arithmetic, so 53 / x and x / 4 truncate, and x = 0 throws. For x = 20042
            // this is 401681764 + 0 + 566130 + 1357902 = 403605796.
            return (x * x + 53 / x + 113 * (x / 4) + 1357902);
        }
    }
}
