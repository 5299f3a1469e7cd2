using System;
using HMI.Core;
using HMI.Variables;
using System.Text;

namespace HMI.Utils
{
    /// <summary>
    /// Replaces &lt;var:...&gt; and &lt;timestamp:...&gt; tags in display text with live values.
    /// "??" stands in for unknown tags and missing variables.
    /// </summary>
    public class DynamicText
    {
        const string ErrorString = "??";

        public DynamicText ()
        {
        }

        /// <summary>
        /// Builds a .NET custom number format, where total digits include the decimals. Grouping
        /// on, leading zeros, 5 total and 2 decimal digits gives "0,00.0#": at least three integer
        /// digits, grouped, with one or two decimals.
        /// </summary>
        private string BuildFormatString(bool thousandSeparator, bool leadingZero, int totalDigits, int decimalDigits)
        {
            StringBuilder builder = new StringBuilder(30);

            char firstLeadingChar = leadingZero ? '0' : '#';

            int i;

            // First do the leading characters
            int numLeading = totalDigits - decimalDigits;
            for (i = 0; i < numLeading; i++)
            {
                // First build a zero for the left of the decimal, unless we have no leading numbers
                if (i == 0 && numLeading == 1)
                {
                    builder.Append ('0');
                    continue;
                }

                // Then build the separator
                if (i > 0 && i < 2 && numLeading > 2 && thousandSeparator)
                {
                    builder.Append (',');
                }

                // Add a leading digit
                builder.Append (firstLeadingChar);
            }

            // Next do the decimal
            if (decimalDigits > 0)
            {
                // Build the decimal point
                builder.Append ('.');

                // Then add in trailing digits
                for (i = 0; i < decimalDigits; i++)
                {
                    // First build a zero for the right of the decimal
                    if (i == 0)
                    {
                        builder.Append ('0');
                        continue;
                    }

                    // Add in the trailing digit
                    builder.Append ('#');
                }
            }

            return builder.ToString ();
        }


        /// <summary>
        /// Parses the text between < and > and returns the text value
        /// </summary>
        /// <returns>The inner text as a string.</returns>
        /// <param name="innerTxt">Inner txt.</param>
        public string ParseInnerText(string innerTxt)
        {
            // Tag grammar: var:Name or var:Name,[N][0]T.D. N turns on grouping, a leading 0 pads
            // with zeros, T is total digits and D is decimal digits, e.g. var:Speed,N05.2.
            if (innerTxt.StartsWith ("var:", StringComparison.Ordinal))
            {
                bool formatNumber = false;
                bool leadingZeros = false;
                bool hasFormat = false;
                int totalDigits = 0;
                int decimalDigits = 0;
                string varName = innerTxt.Substring (4);
                int indexOfFirstComma = varName.IndexOf (',');
                if (-1 != indexOfFirstComma && indexOfFirstComma < varName.Length - 1)
                {
                    string[] parts = varName.Substring (indexOfFirstComma + 1).Split ('.');
                    if (parts.Length > 1)
                    {
                        formatNumber = parts [0].StartsWith ('N');

                        if (formatNumber)
                        {
                            leadingZeros = (parts [0].Length > 1 && parts [0] [1] == '0');
                            parts [0] = parts [0].Substring (1);
                        }
                        else
                        {
                            leadingZeros = parts [0].StartsWith ('0');
                        }

                        // A count that does not parse stays 0.
                        Int32.TryParse (parts [0], out totalDigits);
                        Int32.TryParse (parts [1], out decimalDigits);
                        hasFormat = true;
                    }

                    // The name is what lies before the comma: offset 4 skips "var:", and the
                    // comma's index within varName serves as the length.
                    varName = innerTxt.Substring (4, indexOfFirstComma);
                }

                if (Global.Project != null && Global.Project.Variables != null && Global.Project.Variables.Count > 0)
                {
                    object varObj = Global.Project.Variables.ContainsKey (varName) ? Global.Project.Variables [varName] : null;
                    if (null != varObj)
                    {
                        Variable variable = (Variable)varObj;
                        HMI.Core.CoreValue varVal = variable.Value;
                        if (varVal.Type == "String" || varVal.Type == "Bool")
                            return varVal.ValueAsString (false);
                        else
                        {
                            string formatString = BuildFormatString (formatNumber, leadingZeros, totalDigits, decimalDigits);
                            if (hasFormat && totalDigits > 0)
                            {
                                // Float and Double values carry their own fraction and are formatted directly.
                                if (varVal.Type == "Float" || varVal.Type == "Double")
                                {
                                    return varVal.ValueAsDouble().ToString(formatString);
                                }
                                else if (decimalDigits > 0)
                                {
                                    decimal realNumber;
                                    string varValStr = varVal.ValueAsString (false);
                                    // Other numeric types are scaled integers, so 1234 with 2
                                    // decimals becomes 12.34. Dividing a decimal by 10 is exact,
                                    // so no binary rounding shows. Text that does not parse is
                                    // shown raw.
                                    if (decimal.TryParse (varValStr, out realNumber))
                                    {
                                        for (int i = 0; i < decimalDigits; i++)
                                        {
                                            realNumber /= 10;
                                        }
                                        return realNumber.ToString (formatString);
                                    }
                                    return varValStr;
                                }
                            }
                            return varVal.ValueAsString (false);
                        }
                    }
                    else
                        return ErrorString;
                }
                else
                    return ErrorString;
            }
            else if (innerTxt.StartsWith ("timestamp:"))
            {
                // Everything after the 10-character prefix is a .NET date format applied to local
                // time, e.g. <timestamp:HH:mm> shows 14:05.
                return DateTime.Now.ToString(innerTxt.Substring(10));
            }

            return ErrorString;
        }

        /// <summary>
        /// Expand the specified input string.
        /// Tags of the form <var:name> and <timestamp:format> are replaced by their values.
        /// </summary>
        /// <param name="input">Input.</param>
        public string Expand(string input)
        {
            if (String.IsNullOrEmpty (input))
                return input;

            StringBuilder builder = new StringBuilder(300);
            int i = 0;
            while (i < input.Length)
            {
                if (input [i] == '<')
                {
                    int startIndex = i;
                    bool foundIt = false;
                    // The scan stops at the first '>' after this '<', so "<a<b>" passes "a<b" as
                    // the tag text.
                    while (i < input.Length - 1 && !foundIt)
                    {
                        i++;
                        if (input [i] == '>')
                        {
                            foundIt = true;
                            break;
                        }
                    }

                    // Without a closing '>', the '<' is copied literally and scanning resumes
                    // right after it.
                    if (foundIt)
                    {
                        // i currently points at '>', we added one character up front, for '<', which we want to ignore
                        var endIndex = i;
                        builder.Append(ParseInnerText(input.Substring(startIndex + 1, endIndex - startIndex - 1)));

                        // We want to parse the character after the '>' in the parent while loop, so increment i
                        i = endIndex + 1;
                    }
                    else
                    {
                        // We didnt find a valid tag after all, so handle it as a normal string
                        i = startIndex;
                        builder.Append (input [i]);
                        i++;
                    }
                }
                else
                {
                    builder.Append (input [i]);
                    i++;
                }
            }

            return builder.ToString();
        }
    }
}
