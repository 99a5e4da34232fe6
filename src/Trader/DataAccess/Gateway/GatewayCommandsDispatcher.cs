/*
 * Keeps pending gateway commands in the order they were added and offers each incoming
 * server-to-client message to them from first to last. The first command whose DispatchResponse
 * claims the message is removed, so a command handles at most one response. Other messages, and
 * messages no command claims, return false.
 */
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    internal sealed class GatewayCommandsDispatcher
    {
        private readonly LinkedList<IGatewayCommand> _commands = new LinkedList<IGatewayCommand>();

        public void AddCommand(IGatewayCommand gatewayCommand)
        {
            lock (_commands)
            {
                _commands.AddLast(gatewayCommand);
            }
        }

        public bool Dispatch(GatewayXmlRoot gatewayXmlRoot)
        {
            var serverToClient = gatewayXmlRoot.Item as GatewayServerToClient;
            if (serverToClient == null) return false;

            lock (_commands)
            {
                for (LinkedListNode<IGatewayCommand> node = _commands.First; node != null; node = node.Next)
                {
                    if (node.Value.DispatchResponse(serverToClient.Item))
                    {
                        // Removing a node inside the loop works only because the method returns
                        // right after; continuing would read Next from a detached node.
                        _commands.Remove(node);
                        return true;
                    }
                }
            }

            return false;
        }

        public void Clear()
        {
            lock (_commands)
            {
                _commands.Clear();
            }
        }

        public int Count
        {
            [DebuggerStepThrough]
            get { return _commands.Count; }
        }
    }
}
