using System;
using System.Runtime.InteropServices;

namespace PA_Native
{
    public static class NativeMethods
    {
        /// <summary>
        /// Values combine with |. With SND_ASYNC the call returns before the sound has finished.
        /// </summary>
        [Flags]
        public enum PlaySoundFlags : uint
        {
            SND_ASYNC = 0x0001,
            SND_FILENAME = 0x00020000,
            SND_SYSTEM = 0x00200000
        }

        //winmm's PlaySound; hmod is unused with SND_FILENAME
        [DllImport("winmm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool PlaySound(string pszSound, int hmod, PlaySoundFlags fdwSound);
    }
}
