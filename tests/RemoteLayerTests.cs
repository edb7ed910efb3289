/*
 * Runs the app's data layer against the API server that AppFixture.StartAsync starts, through the
 * AppData instance the fixture exposes. Each test starts its own app, signs in with LoginAsync
 * where the server needs a token, and then calls remote services, tables and downloads. It checks
 * the app's local state alongside the server's State object, which it reads under a lock on that
 * object. The blob test watches downloads through a static messaging-center subscription and
 * removes it in a finally block.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ApiStub;
using RapidServiceRequest.Data;
using RapidServiceRequest.Models;
using Xunit;
using static RapidServiceRequest.Tests.AppFixture;

namespace RapidServiceRequest.Tests
{
    // The request classes and services against the replacement server, as AppData joins them.
    public class RemoteLayerTests
    {
        [Fact]
        public async Task SignInStoresTheUserAndAWrongPasswordGetsTheServersMessageId()
        {
            // Each test starts its own app and server, and await using disposes them when the test
            // ends.
            await using var app = await StartAsync();
            var data = app.App.Data;

            // The password differs from the seeded one, so LoginAsync returns a result with
            // IsError set and the server's message ID instead of throwing, and IsLoggedIn stays
            // false.
            var refused = await data.LoginAsync("alice@example.com", "Alice#2025");
            Assert.True(refused.IsError);
            Assert.Equal(ApiServer.Msg.BadCredentials, refused.MessageID);
            Assert.False(data.IsLoggedIn);

            var user = await data.LoginAsync("alice@example.com", "Alice#2024");
            Assert.False(user.IsError);
            Assert.Equal("alice@example.com", data.UserTable.GetLoggedUser().Username);
            lock (app.Api.State)
            {
                // The token the app now holds must be a key in the server's token map, with the
                // value 1.
                Assert.Equal(1, app.Api.State.Tokens[data.AuthenticationToken]);
            }
        }

        [Fact]
        public async Task AuthenticatedCallsNeedTheTokenAndNon2xxAnswersThrow()
        {
            await using var app = await StartAsync();
            var data = app.App.Data;
            await data.LoginAsync("alice@example.com", "Alice#2024");

            var clients = await data.ServiceClientsRemoteService.Get(data);
            // The IDs are sorted before the comparison because the test does not check the order
            // of the answer.
            Assert.Equal(new[] { 501, 502 }, clients.Select(c => c.ServiceClientID).OrderBy(id => id));

            // A refused activation code is a 400: the add fails and nothing is stored.
            await Assert.ThrowsAsync<HttpRequestException>(() => data.ServiceClientTable.AddLocalAndRemote("NOPE0000"));
            Assert.Equal(0, data.ServiceClientTable.Count());

            // Signed out, the same call has no token and the server answers 401.
            data.Logout();
            // After Logout the call throws HttpRequestException, and its StatusCode carries the
            // 401.
            var refused = await Assert.ThrowsAsync<HttpRequestException>(() => data.ServiceClientsRemoteService.Get(data));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        }

        [Fact]
        public async Task ABlobDownloadsToTheFileAppDataNamesAndAMissingOneReportsAnError()
        {
            await using var app = await StartAsync();
            var data = app.App.Data;
            await data.LoginAsync("alice@example.com", "Alice#2024");
            // Pulling and merging the user's equipment fills the blob table with the seeded blob
            // that FindByKey later looks up by provider key.
            data.MergeReceivedEquipment(await data.EquipmentRemoteService.Get(data.LoggedUser.UserID));
            // This blob is inserted only locally, so the server has no file for its key.
            var missing = new Blob { Name = "gone.pdf", ProviderKey = "no-such-key", DataPath = "equipment" };
            data.BlobTable.InsertItemLocal(missing);

            var reports = new ConcurrentDictionary<string, BlobDownloadInfo>();
            var subscriber = new object();
            // The handler keeps only the latest report for each provider key, so each blob's final
            // state overwrites its Downloading reports.
            RSRMessagingCenter.BlobDownloadStateChanged.AddObservableSubscriber(subscriber, (sender, info) => reports[info.Blob.ProviderKey] = info);
            try
            {
                var blob = data.BlobTable.FindByKey("spec-32m-boom");
                data.GetBlob(blob);
                data.GetBlob(missing);
                // GetBlob is not awaited, so the test sees completion only through the reports:
                // the wait ends when both blobs have a state other than Downloading.
                await Until(() => reports.Values.Count(r => r.DownloadState != BlobDownloadState.Downloading) == 2);

                Assert.Equal(BlobDownloadState.Downloaded, reports["spec-32m-boom"].DownloadState);
                Assert.Equal((int)BlobDownloadState.Downloaded, data.BlobTable.FindByKey("spec-32m-boom").DownloadState);
                var seedFile = Path.Combine(app.Api.State.SeedFolder, app.Api.State.BlobFiles["spec-32m-boom"]);
                Assert.Equal(File.ReadAllBytes(seedFile), File.ReadAllBytes(blob.FullFilePath));

                Assert.True(reports["no-such-key"].ProcessError);
                // A failed download leaves the row NotDownloaded and writes no file at the blob's
                // path.
                Assert.Equal((int)BlobDownloadState.NotDownloaded, data.BlobTable.FindByKey("no-such-key").DownloadState);
                Assert.False(File.Exists(missing.FullFilePath));
            }
            finally
            {
                // This runs in finally so that a failed assertion cannot leave the handler on the
                // static subscriber list for later tests.
                RSRMessagingCenter.BlobDownloadStateChanged.RemoveObservableSubscriber(subscriber);
            }
        }
    }
}
