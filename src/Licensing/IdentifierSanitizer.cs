using System.Linq;
using System.Text;

internal class IdentifierSanitizer
{
    internal static string Sanitize(ref string srcString)
    {
        string newValue;

        if (TrySanitize(ref srcString, out newValue))
            return srcString;
        
        return newValue;
    }

    // Loops through source string and checks if there is an invalid char. If it does, a new string that is a valid identifier is built and returned as out.
    // If srcString is valid, true is returned and newValue is null. If srcString is not valid, false is returned and newValue contains converted string.
    internal static bool TrySanitize(ref string srcString, out string newValue)
    {
        if (string.IsNullOrEmpty(srcString))
        {
            newValue = null;
            return true;
        }

        bool isValid = true;
        char schar;

        // First check if new string is valid
        int a;
        for (a = 0; a < srcString.Length; a++)
        {
            schar = srcString[a];

            if (!(char.IsLetterOrDigit(schar) || schar == '_'))
            {
                isValid = false;
                break;
            }
        }

        if (!isValid) // If new string is not valid
        {
            var newValueBuilder = new StringBuilder(srcString.Length);

            // If first letter is not a letter or underscore
            if (!char.IsLetter(srcString[0]) && srcString[0] != '_')
                newValueBuilder.Append("_");

            for (int i = 0; i < srcString.Length; i++)
            {
                schar = srcString[i];

                if (char.IsLetterOrDigit(schar) || schar == '_')
                    newValueBuilder.Append(schar);
                else
                    newValueBuilder.Append("_");

            }

            newValue = newValueBuilder.ToString();
            return isValid;
        }

        if (!(char.IsLetter(srcString[0]) || srcString[0] == '_')) // If first letter is not a letter or underscore
        {
            newValue = "_" + srcString;
            return false;
        }

        newValue = null;
        return isValid;
    }
}
