/*
 * Watches the current user's Control Panel\Desktop registry key, including its subkeys, on a
 * background thread and runs a callback each time a value there is set. Start stores the callback
 * and launches the loop, and Stop sets a flag that the loop checks after each wake-up. The loop
 * blocks in a synchronous wait, so a stop only takes effect once the next change arrives.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace FileHiderPro
{
    // 🌟 v1.5.2 안전한 레지스트리 감시용 로우레벨 C# 코어
    public class RegistryWatcher
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, uint notifyFilter, IntPtr hEvent, bool asynchronous);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, uint ulOptions, uint samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(IntPtr hKey);

        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(-2147483647);
        private const uint REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;
        private const uint KEY_READ = 0x20019;

        private Thread _watchThread;
        private bool _isStop = false;
        private Action _onChanged;

        public void Start(Action onChanged)
        {
            // A second Start while the loop is alive keeps the earlier callback, but cancels a
            // Stop that the blocked loop has not seen yet.
            _isStop = false;
            if (_watchThread != null && _watchThread.IsAlive) return;
            _onChanged = onChanged;
            // IsBackground lets the process exit while this thread is still blocked waiting for a
            // change.
            _watchThread = new Thread(WatchLoop) { IsBackground = true };
            _watchThread.Start();
        }

        public void Stop()
        {
            _isStop = true;
        }

        private void WatchLoop()
        {
            IntPtr keyHandle;
            // A result of 0 means the key opened; any other result ends the thread at once, and no
            // callback ever runs.
            if (RegOpenKeyEx(HKEY_CURRENT_USER, @"Control Panel\Desktop", 0, KEY_READ, out keyHandle) == 0)
            {
                while (!_isStop)
                {
                    // With asynchronous false and no event handle, this call blocks until a value
                    // under the key or its subkeys is written, and each pass of the loop arms the
                    // notification again.
                    RegNotifyChangeKeyValue(keyHandle, true, REG_NOTIFY_CHANGE_LAST_SET, IntPtr.Zero, false);
                    if (!_isStop) _onChanged?.Invoke();
                }
                RegCloseKey(keyHandle);
            }
        }
    }
}
