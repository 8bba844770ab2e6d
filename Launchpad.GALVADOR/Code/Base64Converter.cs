using System;
using System.Text;
namespace Launchpad.GALVADOR.Code
{
    /// <summary>
    /// This class contains methods for converting natural text strings to and from Base64
    /// This is not a means of protecting data, it simple makes a string unreadable to the eye
    /// </summary>
    static class Base64Converter
    {
        /// <summary>
        /// Stores a string as a Base64 encoded string
        /// This is used to make sensitive strings less likely to be identified as sensitive
        /// strings by reverse engineers.
        /// </summary>
        /// <param name="textString">The string to be encoded in Base64</param>
        /// <returns>A Base64 encoded string</returns>
        public static string ToBase64(string textString)
        {
            // Example: "Hi" encodes to "SGk=", and encoding that again gives "U0drPQ==", so each
            // pass grows the text by about a third. An empty input stays empty after both passes.
            string base64 = "";
            try
            {
                base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(textString));
                // We do this twice to make the string less readable
                base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(base64));
            }
            catch
            {
                // In case the string is <null>
            }
            // A null input makes Encoding.UTF8.GetBytes throw ArgumentNullException, which the
            // catch swallows, so null comes back as an empty string.
            return base64;
        }

        /// <summary>
        /// Returns a Base64 encoded string to a human readable string
        /// </summary>
        /// <param name="base64String">A Base64 encoded string</param>
        /// <returns>The decoded string</returns>
        public static string ToString(string base64String)
        {
            string textString = "";
            // Decoding runs in reverse order of ToBase64, so "U0drPQ==" gives "SGk=" and then
            // "Hi".
            try
            {
                // We do this twice as we've twice encoded to make the string less readable
                textString = Encoding.UTF8.GetString(Convert.FromBase64String(base64String));
                // If the first decode succeeds but this one throws (the input was only encoded
                // once), the once-decoded text is returned instead of an empty string.
                textString = Encoding.UTF8.GetString(Convert.FromBase64String(textString));
            }
            catch
            {
                // In case the string is <null>
            }
            // Null or malformed Base64 in the first decode returns an empty string, never an
            // exception.
            return textString;
        }
    }

    /// <summary>
    /// Enables text obfuscation with a given Caesar shift value
    /// This is subject to brute force attacks because the alphabet isn't scrambled
    /// </summary>
    public static class CaesarShift
    {
        /// <summary>
        /// Obfuscates text using Caesar's shift function, i.e. the matching decrypt method needs to have the same shift value
        /// to un-obscure the text, which needs to be stored centrally
        /// </summary>
        /// <param name="textToObfuscate">The text to obfuscate (encrypt)</param>
        /// <param name="shiftValue">How many chars in the alphabet you want to shift by, defaults to 13</param>
        /// <returns></returns>
        public static string Obfuscate(string textToObfuscate, int shiftValue = 13)
        {
            // Use the Caesar method with an incremental (positive) shift value
            return Caesar(textToObfuscate, shiftValue);
        }

        /// <summary>
        /// De-encrypts text that was obfucsated using a Caesar's shift, where the shift value that must match that of the decrypted
        /// </summary>
        /// <param name="textToDeobfuscate">The text to deobfuscate (decrypt)</param>
        /// <param name="shiftValue">How many chars in the alphabet you want to shift by, defaults to 13</param>
        /// <returns></returns>
        public static string Deobfuscate(string textToDeobfuscate, int shiftValue = 13)
        {
            // Use the Ceaser method with an equivalent but negative shift value
            return Caesar(textToDeobfuscate, -shiftValue);
        }

        /// <summary>
        /// Does the Caesar encoding or de-encoding by converting characters to ASCII, then shifting them up or down by a given amount
        /// to wrap around between ASCII !> 126, or < 33 and then converting back to characters.
        /// 
        /// The method assumes the text is not an emoji or 3+ byte UTF-16 character, in which case it will need to be adapted..  
        /// </summary>
        /// <param name="source">The text to decrypt or encrypt</param>
        /// <param name="shift">The shift value of characters in the ASCII alpabet</param>
        /// <returns>The encrypted or decrypted text based upon teh initial value passed</returns>
        private static string Caesar(string source, int shift)
        {
            // The bounds are 126 ('~') and 33 ('!'). The wrap steps move c by max - min, which is
            // 93.
            int max = Convert.ToInt32('~');
            int min = Convert.ToInt32('!');
            // Convert string to array of chars
            char[] textToEncrypted = source.ToCharArray();
            // Step through each char
            for (int i = 0; i < textToEncrypted.Length; i++)
            {
                // convert char to ascii
                int c = Convert.ToInt32(textToEncrypted[i]);
                // shift value by shift amount
                c += shift;
                // check if over max and wrap
                if (c > max)
                {
                    // Example with shift 13: 'z' (122) becomes 135, minus 93 gives 42 ('*'). Only
                    // one wrap is applied, and Convert.ToChar throws OverflowException if c ends
                    // up below 0 or above 65535.
                    c -= (max - min);
                }
                else if (c < min) // check if less than min and wrap
                {
                    // Characters below '!' also land here when shifted down: a space (32) minus 13
                    // is 19, plus 93 gives 112 ('p').
                    c += (max - min);
                }
                // convert ascii back to char and write back to array
                textToEncrypted[i] = Convert.ToChar(c);
            }
            // Return array as string
            return new string(textToEncrypted);

        }
    }
}
