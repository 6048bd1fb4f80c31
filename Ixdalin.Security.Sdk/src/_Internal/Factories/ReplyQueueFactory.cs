/*
 * Numbers each new reply queue from a static counter shared by every instance of this factory, so
 * the numbers run 1, 2, 3 and so on across the process.
 */
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Queues;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Factories
{
    internal class ReplyQueueFactory : IReplyQueueFactory
    {
        private static readonly ILog Log = LogManager.GetLogger("ReplyQueueFactory");
        private static int _queueNumber = 0;
        private static readonly object Lock = new object();

        public IReplyQueue<ICommand> GetReplyQueue()
        {
            int queueNumber;
            lock (Lock)
            {
                // The counter is incremented under the lock and copied to a local, so the log line
                // and the queue get the same number even when calls overlap.
                queueNumber = ++_queueNumber;
            }
            Log.Info(string.Format("Creating ReplyQueue [{0}]" , queueNumber));
            return new ReplyQueue<ICommand>(queueNumber);
        }
    }
}
