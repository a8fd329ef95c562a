/*
 * Checks parsing and resource text without a server, writing into the shared DataStorage.Storage.
 * The assembly attribute below turns off parallel runs for every test class in this assembly, so
 * these tests and the server tests never use that shared store or the sign-up environment variable
 * at the same time.
 */
using jalriRel.dataproxy;
using jalriRel.Resources;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenreRa.Tests
{
    public class CoreTests
    {
        [Fact]
        public void LoginAnswerFillsCurrentUserAndModuleRights()
        {
            new GaltaZoDataParser().ParseLoginData(
                "{\"userId\":\"7\",\"userName\":\"mike\",\"organisationId\":\"2\",\"userDomain\":\"1\"," +
                "\"Acl_mod\":[{\"module\":\"67\",\"active\":\"1\"},{\"module\":\"68\",\"active\":\"0\"}]}");

            var user = DataStorage.Storage.CurrentUser;
            Assert.Equal("7", user.UserId);
            Assert.Equal("mike", user.UserName);
            Assert.Equal("1", user.UserDomain);
            Assert.True(user.GetModuleActiveByParam("67"));
            Assert.False(user.GetModuleActiveByParam("68"));
            // Module 69 is absent from Acl_mod and reads as inactive, just like 68, whose active
            // flag is "0".
            Assert.False(user.GetModuleActiveByParam("69"));

            // Text around the object, such as a server's trailing notice, is cut off before reading.
            new GaltaZoDataParser().ParseLoginData("{\"userId\":\"9\",\"userName\":\"anna\"}\n<!-- served in 0.02 s -->");
            Assert.Equal("anna", DataStorage.Storage.CurrentUser.UserName);
        }

        [Fact]
        public void SingleEquipmentAnswerIsStoredAndSelectedWhateverItsKeyOrder()
        {
            new GaltaZoDataParser().ParseSingleEquipmentData("[{\"name\":\"Mill 7\",\"id\":\"7101\",\"state\":\"2\",\"organisation_name\":\"Tampere plant\"}]");

            var eq = DataStorage.Storage.SelectedEquipment;
            Assert.Equal("7101", eq.Id);
            Assert.Equal("Mill 7", eq.Name);
            Assert.Equal("Tampere plant", eq.Organisation);
            // The parsed equipment must be the same object that lookup by id returns, not a copy.
            Assert.Same(eq, DataStorage.Storage.GetEquipmentById("7101"));
        }

        [Fact]
        public void ResourceTextComesFromTheEmbeddedResx()
        {
            Assert.Equal("Add Worktime", AppResources.AddWorktime);
        }
    }
}
