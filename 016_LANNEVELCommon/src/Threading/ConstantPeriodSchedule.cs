using System;

namespace LANNEVEL.Common.Threading
{
    /// <summary>
    /// A schedule that runs a task once every period, the first time either at once or after one
    /// period.
    /// </summary>
    public class ConstantPeriodSchedule
    {
        private TimeSpan _tsPeriod;
        private bool _bRunImmediately;

        public ConstantPeriodSchedule(TimeSpan period, bool runImmediately)
        {
            _tsPeriod = period;
            _bRunImmediately = runImmediately;
        }

        internal TimeSpan Period
        {
            get { return _tsPeriod; }
        }

        internal bool RunImmediately
        {
            get { return _bRunImmediately; }
        }
    }
}
