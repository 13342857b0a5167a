/*
 * Gives callers a typed remoting proxy to the message queue published at a given URL.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace Galvilix.EvriMex.MessageQueue
{
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class MessageQueueClient
    {
        public static IMessageQueue GetQueue(string path)
        {
            // Only builds a proxy; the remote end is not contacted until the first method call.
            return (IMessageQueue)Activator.GetObject(typeof(IMessageQueue), path);
        }
    }
}
