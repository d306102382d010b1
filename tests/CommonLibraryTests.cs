using DallaTor.Common.Data;
using DallaTor.Common.DTO;
using DallaTor.Common.Helpers;
using DallaTor.Common.SyncHelper;
using DallaTor.Common.SyncHelper.WebResults;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace DallaTor.Tests
{
    public class CommonLibraryTests
    {
        [Fact]
        public void ProvidersAndProceduresConvertWithPartsMissing()
        {
            var provider = new Provider { ProviderID = "DDS2", Address1 = "12 Maple Street" }.GetDto<ProviderDTO>();
            Assert.Equal("12 Maple Street", provider.Addresses.Single().Street1);
            Assert.Equal(0, new Transaction { TransID = 8 }.GetDto<ProcedureDTO>().toothrangeend);
            Assert.Equal(30, new Transaction { TransID = 9, ToothRange = "30" }.GetDto<ProcedureDTO>().toothrangeend);
        }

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
            using (new CloudApiStandIn("--connector \"MAPLE&MAIN+2:Annex\""))
            {
                var syncLog = Path.Combine(Path.GetTempPath(), "BelmeTix", "SyncDetail.SubmitLog");
                if (File.Exists(syncLog)) File.Delete(syncLog);
                var web = new WebAssistant(TestHost.LoadSettings());
                var detail = web.SubmitGetData<SyncDetailResponse>("SyncDetail", new Dictionary<string, string> { { "PageIndex", "1" }, { "DentrixConnectorId", "MAPLE&MAIN+2" } }, null);
                Assert.True(detail.IsSuccess, detail.Message);
                Assert.Contains(detail.Result, m => m.APIMethods == "AddPatient" && m.LastSyncDate == null);
                Assert.False(File.Exists(syncLog), "the response was logged although LogRequestExplicitly is off");

                var refused = web.SubmitPost<LoginResponse>("Login", null, new Dictionary<string, object> { { "Username", "office@maple.example" }, { "Password", "wrong" } });
                Assert.False(refused.IsSuccess);
                Assert.Equal("Login", refused.EndPointKey);
            }
        }
    }
}
