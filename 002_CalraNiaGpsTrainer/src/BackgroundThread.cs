/*
 * Creates a named background thread, optionally sets its priority, starts it and returns the
 * running thread so the caller can later join it.
 */
namespace CalraNia.GpsTrainer {
    using System.Threading;

    class BackgroundThread {
        BackgroundThread() {}

        public static Thread Start(ThreadStart start, string name) {
            Thread rc = new Thread(start);
            rc.Name = name;
            // Background threads do not keep the process alive once every foreground thread has
            // ended.
            rc.IsBackground = true;
            rc.Start();

            return rc;
        }

        public static Thread Start(ThreadStart start, string name, ThreadPriority tp) {
            Thread rc = new Thread(start);
            rc.Name = name;
            rc.IsBackground = true;
            rc.Priority = tp;
            rc.Start();

            return rc;
        }
    }
}
