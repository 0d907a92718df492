/*
 * Checks two rules with xUnit facts: what a contact built from received JSON returns from its
 * getters when fields are odd, empty or absent, and what counts the class definitions give when a
 * peer sends no device information. The second fact reads Phone.Client first, so the shared engine
 * is started before the definitions singleton is loaded.
 */
using JalriDex.com.welvinor.taltalix.core;
using JalriDex.com.welvinor.taltalix.core.Objects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalriDex.Tests
{
    /// <summary>
    /// The rules the app rests on: how a received contact is read, and what a peer's definitions make supported.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ContactGetters_ReadOddOrMissingFields()
        {
            TaltalixContactObject contact = new TaltalixContactObject(JObject.Parse(@"{
                ""event"": [ { ""label"": ""Anniversary"", ""value"": ""2001-06-01"" }, { ""label"": ""birthday"", ""value"": """" },
                             { ""label"": ""BIRTHDAY"", ""value"": ""1990-03-07"" } ],
                ""nickname"": [ { ""label"": """", ""value"": ""Bobby"" } ] }"));
            // The expected birthday skips the empty "birthday" entry, matches "BIRTHDAY" whatever
            // its case, and drops the leading zeros of "1990-03-07".
            Assert.Equal("1990-3-7", contact.getBirthday());
            // A nickname whose label is empty is still expected to be read.
            Assert.Equal("Bobby", contact.getNickname());
            Assert.Equal("", contact.getFirstName());
            Assert.Equal("", contact.getCompanyName());
            Assert.Equal("", contact.getJobTitle());
            Assert.Equal("", contact.getOfficeLocation());

            // With no fields at all, birthday and avatar are expected to be null, but nickname an
            // empty string.
            TaltalixContactObject bare = new TaltalixContactObject(new JObject());
            Assert.Null(bare.getBirthday());
            Assert.Equal("", bare.getNickname());
            Assert.Null(bare.getAvatarIcon());
        }

        [Fact]
        public void ClassDefinitions_WithoutDeviceInformation_SupportNothing()
        {
            Assert.NotNull(Phone.Client); // the definitions describe this phone, so its engine must be running
            TaltalixClassDefinitions definitions = TaltalixClassDefinitions.Instance;
            definitions.LoadLocalClassDefinitions(TaltalixClassDefinitions.EClassDefintionConfiguration.eClassDefinitionConfigurationAsReceiver);
            // Only the light list is sent, with no device information.
            definitions.LoadRemoteClassDefinitions(JObject.Parse(@"{
                ""class.definition.key.local.light"": [ { ""class.data.label"": ""Contacts"", ""class.data.type"": ""3"", ""class.data.supported"": ""True"" } ] }"));

            // All four light and heavy counts are expected to stay at zero.
            Assert.Equal(0, definitions.supportDataClassesLightCount());
            Assert.Equal(0, definitions.unsupportDataClassesLightCount());
            Assert.Equal(0, definitions.supportDataClassesHeavyCount());
            Assert.Equal(0, definitions.unsupportDataClassesHeavyCount());
        }
    }
}
