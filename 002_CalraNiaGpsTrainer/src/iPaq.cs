using System;
using System.Text;

namespace CalraNia.GpsTrainer {
    internal sealed class iPaq {
        //
        // iPAQ Specific Functions
        //
        const int iPAQ_SUCCESS = 1;

        iPaq() { }

        public static string GetModelID() {
            StringBuilder sb = new StringBuilder(20);
            int           ret;
            if (Environment.OSVersion.Platform == PlatformID.WinCE)  {
                try {
                    ret = NativeMethods.iPAQGetModelID(sb);
                    if (ret == iPAQ_SUCCESS) return sb.ToString();
                } catch (MissingMethodException) {
                    return "";
                }
            }
            return "";
        }

        public static string IntegratedGpsPort() {
            if (GetModelID().IndexOf("6510") >= 0) return "COM7:";
            if (GetModelID().IndexOf("6515") >= 0) return "COM7:";
            return "";
        }

        public static int GetMainBatteryLevel() {
#if !DEBUG
            if (Environment.OSVersion.Platform == PlatformID.WinCE)  {
                try {
                    int percent_left = 0;
                    int ret = NativeMethods.iPAQGetMainBatteryLevel(ref percent_left);
                    if (ret == iPAQ_SUCCESS) return percent_left;
                    throw new InvalidOperationException("GetMainBatteryLevel failed");
                } catch (Exception) {
                    throw;
                }
            }
#endif
            return 100;
        }

        public static int GetOnBatteryDeviceSuspendTimeOut() {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)  {
                try {
                    int timeout = 0;
                    int ret = NativeMethods.iPAQGetOnBatteryDeviceSuspendTimeOut(ref timeout);
                    if (ret == iPAQ_SUCCESS) return timeout;
                    throw new InvalidOperationException("GetOnBatteryDeviceSuspendTimeOut failed");
                } catch (Exception) {
                    throw;
                }
        }
            return 0;
        }

        public static void SetOnBatteryDeviceSuspendTimeOut(int timeout) {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)  {
                try {
                    int suspendTimeout = timeout;
                    int ret = NativeMethods.iPAQSetOnBatteryDeviceSuspendTimeOut(ref suspendTimeout);
                    if (ret == iPAQ_SUCCESS) return;
                    throw new ArgumentException("SetOnBatteryDeviceSuspendTimeOut failed");
                } catch (Exception) {
                    throw;
                }
            }
        }
    }
}
