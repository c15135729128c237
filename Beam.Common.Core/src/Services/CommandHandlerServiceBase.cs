/*
 * Routes incoming packets to registered command handlers. The first handler whose CanExecute
 * accepts a packet runs it. Handlers of type PerRequest are removed after running once, while
 * other handlers stay for later packets.
 */
namespace Beam.Common.Core.Services
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Beam.Common.Core.Commands;
	using Beam.Common.Core.Logs;

	public class CommandHandlerServiceBase : ICommandHandlerService
	{
		private readonly ILogger _logger;
		private readonly List<CommandHandlerBase> _executors;

		protected CommandHandlerServiceBase(List<CommandHandlerBase> executors, ILogger logger)
		{
			_executors = executors;
			_logger = logger;
		}

		/// <summary>
		/// Derived classes set this prefix for log lines, and the private getter keeps it readable
		/// only inside this class.
		/// </summary>
		protected string Tag { private get; set; }

		public virtual void PackageReceived(Packet packet)
		{
			_logger.Info(Tag + " ->" + packet.PacketName + " received");
			// Registration order decides which handler wins when several accept the same packet.
			var executor = _executors.FirstOrDefault(e => e.CanExecute(packet));
			if (executor != null)
			{
				executor.Execute(packet);
				// If Execute throws, this removal is skipped and the handler stays registered.
				if (executor.Type == CommandHandlerType.PerRequest)
				{
					_executors.Remove(executor);
				}
			}
			else
			{
				_logger.Info(Tag + " -> UnKnown packageType received");
			}
		}

		public void RegisterExecutor(CommandHandlerBase handlerBase)
		{
			_executors.Add(handlerBase);
		}

		public async Task RegisterExecutorAndSendCommandAsync(CommandHandlerPerRequestBase handlerBase, CancellationToken token)
		{
			// Registering before sending lets a reply that arrives during the send find its
			// handler.
			RegisterExecutor(handlerBase);
			await handlerBase.SendCommand(token).ConfigureAwait(false);
		}

		public void ClearResources()
		{
			// Per-request handlers still waiting for replies are dropped, and other handlers
			// remain.
			_executors.RemoveAll(e => e.Type == CommandHandlerType.PerRequest);
		}
	}
}
