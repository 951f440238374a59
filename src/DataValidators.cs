using System;
using System.Text.RegularExpressions;

namespace belvaLio {
    /**
     * This class has the purpose of verifying the data entered by the user
     * All checks must be done after the fields are filled to ensure than no empty data is entered
     */
    public class DataValidators {

        //Digits Regex
        private static string DigitsPattern = @"^[0-9]*$";

        /*
         * Email validation
         */
        public static bool isValidEmail(string email) {

            //verify for emptiness or unacceptable data
            if (!IsValid(email)) {
                return false;
            }

            // Confirms that an email address is valid.
            try {
                // IsValid above keeps null and blank input out. Only whether the address parses
                // matters; the object is discarded, and a malformed address surfaces as
                // FormatException.
                System.Net.Mail.MailAddress emailaddress = new System.Net.Mail.MailAddress(email);
                return true;
            } catch (FormatException) {
                return false;
            }
        }

        public static bool isValidDigits(string digits) {
            // The pattern alone would match an empty string, but IsValid runs first, so at least
            // one ASCII digit is required.
            return IsValid(digits) &&  Regex.IsMatch(digits, DigitsPattern);
        }
        /*
         * Password Validation : we first evaluate it on password's length
         */
        public static bool isValidPassword(string password) {
            // if password length is between 6 and 16 characters
            if (password.Length > 5 && password.Length <= 16) {
                // Accepts 6 to 16 characters inclusive. For example, length 5 fails and 16 passes;
                // spaces count toward the length.
                return true;
            }
            return false;
        }

        /*
        * Data validator2 : we validate the data integrity 
        */
        public static string GetValidData(string datastring) {

            if (IsValid(datastring)) {
                return datastring;
            }
            // Null or blank values become this display text instead.
            return "Not Available";
        }

        public static bool IsValid(string str) {

            //false if string is null, or empty
            if (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str)) {
                // Null, empty and whitespace-only strings are all rejected.
                return false;
            }
            return true;
        }

    }
}
