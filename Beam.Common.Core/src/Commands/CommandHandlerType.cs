/*
 * Kinds of handler: Permanent is the CommandHandlerBase default, and PerRequest is what
 * CommandHandlerPerRequest reports.
 */
namespace Beam.Common.Core.Commands
{
    public enum CommandHandlerType
    {
        Permanent = 0,
        PerRequest = 1,
    }
}
