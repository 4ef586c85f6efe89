using System;
using System.Collections;
using System.Threading;

namespace LANNEVEL.Common.Threading
{
    /// <summary>
    /// Runs registered tasks on the thread pool, each on its own schedule. A task is never run
    /// twice at once: a run that falls due while the last one is still going is skipped.
    /// </summary>
    public static class Scheduler
    {
        private class Task
        {
            public WaitCallback Callback;
            public object State;
            public ConstantPeriodSchedule Schedule;
            public Timer Timer;
            public int Running;

            public void Run(object unused)
            {
                // A tick already queued when the task was unregistered does not run it.
                if (!_oTasks.Contains(this) || Interlocked.CompareExchange(ref Running, 1, 0) != 0)
                {
                    return;
                }
                try
                {
                    Callback(State);
                }
                finally
                {
                    Running = 0;
                }
            }
        }

        // Holds every registered task, so that its timer is not collected while it is registered.
        private static Hashtable _oTasks = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Registers a task and returns the handle that UnregisterTask and ForceTask take.
        /// </summary>
        public static object RegisterTask(WaitCallback callback, object state, ConstantPeriodSchedule schedule)
        {
            Task oTask = new Task();
            oTask.Callback = callback;
            oTask.State = state;
            oTask.Schedule = schedule;
            _oTasks[oTask] = oTask;
            oTask.Timer = new Timer(new TimerCallback(oTask.Run), null,
                schedule.RunImmediately ? TimeSpan.Zero : schedule.Period, schedule.Period);
            return oTask;
        }

        /// <summary>
        /// Stops a task from being run again. A run already going carries on; the task itself may
        /// call this. A null or already unregistered handle is ignored.
        /// </summary>
        public static void UnregisterTask(object task)
        {
            Task oTask = (Task)task;
            if (oTask == null)
            {
                return;
            }
            _oTasks.Remove(oTask);
            oTask.Timer.Dispose();
        }

        /// <summary>
        /// Runs a task now; its next run then follows one period later.
        /// </summary>
        public static void ForceTask(object task)
        {
            Task oTask = (Task)task;
            oTask.Timer.Change(TimeSpan.Zero, oTask.Schedule.Period);
        }
    }
}
