using System.Net;
using Xunit;

namespace BRILEVIO.Tests
{
    public class WebApiStartTests
    {
        [Fact]
        public void SessionWithoutCookieAnswers401()
        {
            using (var api = new Api())
                Assert.Equal(HttpStatusCode.Unauthorized, api.Get("Session").StatusCode);
        }
    }
}
