/*
 * Checks DataValidators' static checks on sample strings: email addresses, digit-only text,
 * password length, and blank values with their display fallback. Each case is tried on both sides
 * of its boundary.
 */
using belvaLio;
using Xunit;

namespace belvaLio.Tests
{
    public class DataValidatorsTests
    {
        [Fact]
        public void Email_needs_an_address_that_parses()
        {
            Assert.True(DataValidators.isValidEmail("passenger@example.com"));
            Assert.False(DataValidators.isValidEmail("passenger.example.com"));
            Assert.False(DataValidators.isValidEmail(" "));
        }

        [Fact]
        public void Digits_are_ascii_digits_only_and_at_least_one()
        {
            Assert.True(DataValidators.isValidDigits("0123456789"));
            // '+' is not a digit, and an empty string fails because at least one digit is
            // required.
            Assert.False(DataValidators.isValidDigits("+60123"));
            Assert.False(DataValidators.isValidDigits(""));
        }

        [Fact]
        public void Password_length_is_6_to_16()
        {
            // Five and seventeen characters fail while six and sixteen pass, so both bounds are
            // inclusive.
            Assert.False(DataValidators.isValidPassword("12345"));
            Assert.True(DataValidators.isValidPassword("123456"));
            Assert.True(DataValidators.isValidPassword("1234567890123456"));
            Assert.False(DataValidators.isValidPassword("12345678901234567"));
        }

        [Fact]
        public void Blank_values_are_invalid_and_shown_as_not_available()
        {
            // Text of only whitespace counts as blank. A valid value is returned as it is.
            Assert.False(DataValidators.IsValid(" \t"));
            Assert.Equal("Not Available", DataValidators.GetValidData(""));
            Assert.Equal("Bus 1", DataValidators.GetValidData("Bus 1"));
        }
    }
}
