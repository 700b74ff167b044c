/*
 * Base for queued tasks that send JSON replies through sender.
 */
using TaskQueueDemo;

namespace pptHelperPlugin
{
    public abstract class TaskExtention : Task
    {
        public IMessageSender sender { get; set; }
    }
}
