/*
 * Wraps a named Mutex so that a second instance can detect the first. TryLock tries to take
 * ownership without waiting and records the result. Unlock, SafeUnlock and Close release the mutex
 * only along the path where ownership was recorded.
 */
using System;
using System.Threading;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// 2つめの起動かどうかを判断するためのクラス
    /// </summary>
    /// <remarks>
    /// Mutexで実装している
    /// </remarks>
    internal class SingletonLock
    {
        /// <summary>
        /// VSTアプリの2重起動防止用のロックキー
        /// </summary>
        public static string kVSTLockKey = ".AppVSTSingletonLock";

        public bool OwnsLock { get { return _owns; } }

        public SingletonLock(string name)
        {
            _mutex = new Mutex(false, name);
        }

        public void Close()
        {
            if (_owns)
            {
                Unlock();
            }
            // Close releases ownership first when it is held, then closes the handle. Later
            // TryLock calls would hit a null mutex.
            _mutex?.Close();
            _mutex = null;
        }

        public bool TryLock()
        {
            // TimeSpan.Zero makes WaitOne return at once. The result is false while another holder
            // keeps the named mutex.
            _owns = _mutex.WaitOne(TimeSpan.Zero, false);
            return _owns;
        }

        public void Unlock()
        {
            _mutex?.ReleaseMutex();
            _owns = false;
        }

        public void SafeUnlock()
        {
            if (_owns)
            {
                Unlock();
            }
        }

        private Mutex _mutex;
        private bool _owns;
    }
}
