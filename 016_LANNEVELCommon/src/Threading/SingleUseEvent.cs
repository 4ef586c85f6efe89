using System;
using System.Threading;

namespace LANNEVEL.Common.Threading
{
    /// <summary>
    /// An event that is set once with a value. Every caller of Wait blocks until then and gets
    /// that value.
    /// </summary>
    public class SingleUseEvent
    {
        private object _oValue;
        private bool _bSet;
        private int _iWaiting;

        public object Wait()
        {
            lock (this)
            {
                _iWaiting++;
                try
                {
                    while (!_bSet)
                    {
                        Monitor.Wait(this);
                    }
                    return _oValue;
                }
                finally
                {
                    _iWaiting--;
                }
            }
        }

        public void Set(object value)
        {
            lock (this)
            {
                _oValue = value;
                _bSet = true;
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// True once Set has run and no caller is still inside Wait.
        /// </summary>
        public bool Complete
        {
            get
            {
                lock (this)
                {
                    return _bSet && _iWaiting == 0;
                }
            }
        }
    }
}
