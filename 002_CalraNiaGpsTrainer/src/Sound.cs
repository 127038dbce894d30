/*
 * Plays a sound file through the native PlaySound call that suits the platform, and does nothing
 * when muted. A return code other than 1 is turned into an exception, which is caught and logged,
 * so failures are not passed to the caller.
 */
using System;
namespace CalraNia.GpsTrainer
{
    public sealed class Sound
    {
        private Sound()
        {
        }
        
        public static void Play(string fileName)
        {
            try
            {
                int rc;
                if (Globals.Mute)
                    return;

                if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                    rc = NativeMethods.WCE_PlaySound(fileName, IntPtr.Zero, 0x00020000);
                else
                    rc = NativeMethods.PlaySound(fileName, IntPtr.Zero, 0x00020000);

                if (rc != 1)
                    throw(new Exception("Unable to play sound " + fileName));
            }
            catch (Exception ex)
            {
                Logging.LogErrors.Log(ex);
            }
        }
            
            
    }
}
