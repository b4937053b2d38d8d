/*
 * Signs in through the login endpoint with credentials in the query string and compares the
 * answers before and after. A wrong password gives 403, and so does a user created with null as
 * the third CreateUser argument. Session answers 401 until a sign-in succeeds, and the same client
 * then reaches Session and ServerTime.
 */
using System.Net;
using Xunit;

namespace BRILEVIO.Tests
{
    public class LoginTests
    {
        [Fact]
        public void SignInWithApiRightOpensTheSessionAndOthersAreForbidden()
        {
            string name = "hk" + Api.Unique, noRight = "hk" + Api.Unique;
            Api.CreateUser(name, "pw1", 100);
            Api.CreateUser(noRight, "pw1", null);
            using (var api = new Api())
            {
                Assert.Equal(HttpStatusCode.Forbidden, api.Get("login/?username=" + name + "&password=wrong").StatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, api.Get("login/?username=" + noRight + "&password=pw1").StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, api.Get("Session").StatusCode);

                Assert.Equal(HttpStatusCode.OK, api.Get("login/?username=" + name + "&password=pw1").StatusCode);
                Assert.Equal(HttpStatusCode.OK, api.Get("Session").StatusCode);
                var time = api.Get("ServerTime");
                Assert.Equal(HttpStatusCode.OK, time.StatusCode);
                // The body is a JSON string, hence the opening quote before Timezone.
                Assert.StartsWith("\"Timezone: ", time.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
