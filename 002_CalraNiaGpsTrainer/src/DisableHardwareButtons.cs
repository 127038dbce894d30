/*
 * Captures the device's hardware keys (codes 193 to 197) as hotkeys sent to a hidden message
 * window that discards them, and separately tracks all 256 virtual keys by polling. The
 * constructor creates the window and registers the keys. Dispose unregisters them and destroys the
 * window. Callers run Update once per tick, then query the four Key methods, which read the
 * two-bit history Update leaves in keyStates.
 */
using System;
using Microsoft.WindowsCE.Forms;

namespace CalraNia.GpsTrainer
{
    public class DisableHardwareButtons : IDisposable
    {
        /// <summary>
        /// KeyFirstHardwareKey and KeyLastHardwareKey alias the first and last real keys, so loops
        /// run over the inclusive range 193 to 197.
        /// </summary>
        public enum HardwareKeys 
        {
            None = 0,
            KeyFirstHardwareKey = 193,
            KeyHardwareKey1 = 193,
            KeyHardwareKey2 = 194,
            KeyHardwareKey3 = 195,
            KeyHardwareKey4 = 196,
            KeyHardwareKey5 = 197,
            KeyLastHardwareKey = 197,
        };

        protected const uint ModAlt = 1;
        protected const uint ModControl = 2;
        protected const uint ModShift = 4;
        protected const uint ModWin = 8;
        protected const uint ModKeyup = 4096;

        protected const byte KeyCurrentMask = 0x1;     // if in current msecond set
        protected const byte KeyPreviousMask = 0x2;    // if previous msec set
        protected const byte KeyClearMask = 0xfc; // clear current and previous masks
        protected const byte KeyNotPreviousMask = 0xfd;   // clear just previous
        protected const int KeyCurToPrevLeftShift = 1;   // for current to previous 
        protected const int KeyNumKeys = 256;

        /// <summary>
        /// Holds one byte per virtual key code: bit 0 is the state seen by the latest Update, and
        /// bit 1 is the state from the Update before.
        /// </summary>
        internal byte[] keyStates = new byte[KeyNumKeys];
        InputMessageWindow msgWindow = null;

        #region IDisposable Members
        // standard dispose code.
        // no destructor, resources not critical to free up.

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
            // msgWindow is cleared after the first pass, so a second Dispose does nothing.
            if (msgWindow != null)
            {
                // Unregisters the same range the constructor registered, on the handle they were
                // bound to, before the window goes away.
                for (int key = (int)HardwareKeys.KeyFirstHardwareKey; key <= (int)HardwareKeys.KeyLastHardwareKey; ++key)
                    NativeMethods.UnregisterHotKey(msgWindow.Hwnd, key);
                msgWindow.Dispose();
                msgWindow = null;
            }
        }
        #endregion

        /// <summary>
        /// swallows hotkey messages, passes everything else on.
        /// </summary>
        private class InputMessageWindow : MessageWindow
        {
            protected const int WMHotkey = 0x312;

            protected override void WndProc(ref Message m)
            {
                // 0x312 is WM_HOTKEY. Returning without calling the base swallows it.
                if (WMHotkey != m.Msg)
                    base.WndProc(ref m);    // pass to system
            }
        }

        public DisableHardwareButtons()
        {
            msgWindow = new InputMessageWindow();

            // setup hotkeys
            int key;
            for (key = (int)HardwareKeys.KeyFirstHardwareKey; key <= (int)HardwareKeys.KeyLastHardwareKey; ++key)
            {
                // Each key goes to UnregisterFunc1 with the Win modifier, then is registered with
                // that modifier, using the key code as both hotkey id and virtual key.
                NativeMethods.UnregisterFunc1(ModWin, key);
                NativeMethods.RegisterHotKey(msgWindow.Hwnd, key, ModWin, (uint)key);
            }

            // clear key states
            for (key = 0; key < KeyNumKeys; ++key)
                keyStates[key] = 0x00;

        }

        public void Update()
        {
            // The shift moves the last current bit into the previous bit and the mask drops the
            // rest. Bit 0x8000 of GetAsyncKeyState then sets the current bit. A key held over two
            // calls gives 0x1, then 0x3; releasing it then gives 0x2.
            for (int i = 0; i < KeyNumKeys; i += 1)
            {
                // this is the key's previous state
                keyStates[i] = (byte)((keyStates[i] << KeyCurToPrevLeftShift) & KeyPreviousMask);

                // get the new key state
                if (0 != (NativeMethods.GetAsyncKeyState(i) & 0x8000))
                    keyStates[i] |= KeyCurrentMask;
            }
        }

        #region wrapper for mask selection
        /// <summary>
        /// True only for state 0x1. A byte argument always indexes inside the 256-entry array.
        /// </summary>
        public bool KeyJustPressed(byte vKey) 
        {
            return ((KeyCurrentMask == (keyStates[vKey] & KeyCurrentMask) && 
                    KeyPreviousMask != (keyStates[vKey] & KeyPreviousMask))
                );
        }

        /// <summary>
        /// True only for state 0x2.
        /// </summary>
        public bool KeyJustReleased(byte vKey) 
        {
            return ((KeyCurrentMask != (keyStates[vKey] & KeyCurrentMask) && 
                    KeyPreviousMask == (keyStates[vKey] & KeyPreviousMask))
                );
        }

        /// <summary>
        /// Checks only the current bit, so it is true on the first press and on every later Update
        /// while the key is held.
        /// </summary>
        public bool KeyPressed(byte vKey) 
        {
            return ((KeyCurrentMask == (keyStates[vKey] & KeyCurrentMask)));
        }

        public bool KeyReleased(byte vKey) 
        {
            return ((KeyCurrentMask != (keyStates[vKey] & KeyCurrentMask)));
        }
        #endregion Wrapper Methods
    }
}
