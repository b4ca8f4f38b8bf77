using System.Threading;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater
{
    internal static class Tasks
    {
        public static Task Delay(int milliseconds, CancellationToken cancellationToken) => Task.Delay(milliseconds, cancellationToken);

        public static Task<T> FromResult<T>(T value) => Task.FromResult(value);
    }
}
