using DallaTor.Common.Helpers;
using DallaTor.Common.SyncHelper;
using DallaTor.Common.SyncHelper.WebResults;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace DallaTor.Tests
{
    public class CommonLibraryTests
    {
        [Fact]
        public void EncryptionRoundTripsAndMachineDataNeedsItsEntropy()
        {
            var key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            var iv = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var cipher = EncryptionHelper.EncryptStringToBytes("Driver={PostgreSQL}", key, iv);
            Assert.Equal("Driver={PostgreSQL}", EncryptionHelper.DecryptStringFromBytes(cipher, key, iv));

            var entropy = Encoding.ASCII.GetBytes("/opt/dallator/mono");
            var sealedData = EncryptionHelper.MachineEncryptData(Encoding.ASCII.GetBytes("secret"), entropy);
            Assert.Equal("secret", Encoding.ASCII.GetString(EncryptionHelper.MachineDecryptData(sealedData, entropy)));
            Assert.Throws<CryptographicException>(() => EncryptionHelper.MachineDecryptData(sealedData, Encoding.ASCII.GetBytes("elsewhere")));

            var protectedText = EncryptionHelper.ProtectString("payload");
            Assert.StartsWith("o==[{", protectedText);
            Assert.EndsWith("}]==o", protectedText);
            Assert.DoesNotContain("payload", protectedText);
        }

        [Fact]
        public void WebAssistantGetsAndPostsToTheConfiguredEndpoints()
        {
            using (new CloudApiStandIn())
            {
                var web = new WebAssistant(TestHost.LoadSettings());
                var detail = web.SubmitGetData<SyncDetailResponse>("SyncDetail", new Dictionary<string, string> { { "DentrixConnectorId", CloudApiStandIn.Connector } }, null);
                Assert.Contains(detail.Result, m => m.APIMethods == "AddPatient" && m.LastSyncDate == null);

                var refused = web.SubmitPost<LoginResponse>("Login", null, new Dictionary<string, object> { { "Username", "office@maple.example" }, { "Password", "wrong" } });
                Assert.False(refused.IsSuccess);
                Assert.Equal("Login", refused.EndPointKey);
            }
        }
    }
}
