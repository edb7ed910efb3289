using System;
using RapidServiceRequest.Common;
using Xunit;

namespace RapidServiceRequest.Tests
{
    // The sign-up, profile and password forms rest on these rules.
    public class RulesTests
    {
        [Theory]
        [InlineData("Abcdef1!", true)]
        [InlineData("Abcde1!", false)]     // too short
        [InlineData("abcdef1!", false)]    // no upper case
        [InlineData("ABCDEF1!", false)]    // no lower case
        [InlineData("Abcdefg!", false)]    // no digit
        [InlineData("Abcdefg1", false)]    // no symbol
        [InlineData("        ", false)]    // blank
        public void PasswordRules(string password, bool valid)
        {
            Assert.Equal(valid, ValidationUtil.IsPasswordValid(password));
        }

        [Theory]
        [InlineData("jane.doe@example.com", true)]
        [InlineData("jane.doe", false)]
        [InlineData("", false)]
        public void EmailRule(string email, bool valid)
        {
            Assert.Equal(valid, ValidationUtil.IsEmailValid(email));
        }

        [Theory]
        [InlineData("+1", "(555) 010-2000", true)]
        [InlineData("+44", "7700900123", true)]
        [InlineData("44", "7700900123", false)]        // country code without its plus
        [InlineData("+0", "7700900123", false)]        // country code starting with 0
        [InlineData("+1", "", false)]
        [InlineData("+1", "5550102000123456", false)]  // more than 15 digits in all
        public void PhoneWithCountryCodeRule(string countryCode, string phone, bool valid)
        {
            Assert.Equal(valid, ValidationUtil.IsPhoneValid(countryCode, phone));
        }

        [Fact]
        public void UtcAndLocalConvertThroughTheNamedZone()
        {
            var summer = new DateTime(2026, 7, 1, 12, 0, 0);
            Assert.Equal(new DateTime(2026, 7, 1, 13, 0, 0), DateTimeUtil.UtcToLocal(summer, "Europe/London"));
            Assert.Equal(new DateTime(2026, 7, 1, 11, 0, 0), DateTimeUtil.LocalToUtc(summer, "Europe/London"));
            Assert.Equal(summer, DateTimeUtil.LocalToUtc(DateTimeUtil.UtcToLocal(summer, "America/New_York"), "America/New_York"));
        }

        [Fact]
        public void LocalTimeSkippedByDaylightSavingIsShiftedForward()
        {
            // 02:30 does not exist in New York on 8 March 2026; it is read as 03:30 EDT.
            Assert.Equal(new DateTime(2026, 3, 8, 7, 30, 0),
                DateTimeUtil.LocalToUtc(new DateTime(2026, 3, 8, 2, 30, 0), "America/New_York"));
        }

        [Fact]
        public void UnknownZoneIsRefused()
        {
            Assert.Throws<Exception>(() => DateTimeUtil.UtcToLocal(DateTime.UtcNow, "Mars/Olympus"));
        }
    }
}
