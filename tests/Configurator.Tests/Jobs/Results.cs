/*
 * Ok requires success and shows the error as the failure message. Fails requires failure with an
 * error containing the given text.
 */
using Jalterex.Functional;
using Xunit;

namespace Configurator.Tests.Jobs
{
    public static class Results
    {
        public static void Ok(Result result) => Assert.True(result.IsSuccess, result.IsFailure ? result.Error : null);

        public static void Fails(Result result, string error)
        {
            Assert.True(result.IsFailure);
            Assert.Contains(error, result.Error);
        }
    }
}
