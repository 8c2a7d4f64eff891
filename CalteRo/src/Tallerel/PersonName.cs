/*
 * Splits a display name into first and last names and rejects text that looks like an email
 * address.
 */
using System;

namespace Tallerel
{
    /// <summary>
    /// A person's first and last name, parsed from a display name written "Last, First" or
    /// "First [Middle] Last".
    /// </summary>
    public class PersonName
    {
        public PersonName(string firstName, string lastName)
        {
            FirstName = firstName;
            LastName = lastName;
        }

        public string FirstName { get; }

        public string LastName { get; }

        public static bool TryParse(string displayName, out PersonName name)
        {
            name = null;
            var text = displayName?.Trim();
            // Text with "@" is taken for an address, not a name.
            if (string.IsNullOrEmpty(text) || text.Contains("@"))
            {
                return false;
            }

            // Comma form: "Doe, Jane" gives first "Jane", last "Doe"; an empty side fails.
            int comma = text.IndexOf(',');
            if (comma >= 0)
            {
                var last = text.Substring(0, comma).Trim();
                var first = text.Substring(comma + 1).Trim();
                if (last.Length == 0 || first.Length == 0)
                {
                    return false;
                }
                name = new PersonName(first, last);
                return true;
            }

            // Without a comma, the last space splits: "Jane Ann Doe" gives first "Jane Ann", last
            // "Doe"; a single word fails.
            int space = text.LastIndexOf(' ');
            if (space < 0)
            {
                return false;
            }
            name = new PersonName(text.Substring(0, space).Trim(), text.Substring(space + 1));
            return true;
        }

        public override string ToString()
        {
            return FirstName + " " + LastName;
        }
    }
}
