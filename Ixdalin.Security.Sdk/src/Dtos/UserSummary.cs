/*
 * Pairs a user number with a user name and gives the pair value equality, with a matching hash and
 * readable text.
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class UserSummary
    {
        public int UserNumber { get; set; }
        public string UserName { get; set; }
        public override bool Equals(object obj)
        {
            // The as cast yields null for unrelated types, so those compare unequal; a subclass
            // instance still passes and can equal a base instance.
            var item = obj as UserSummary;
            return item != null &&
                (
                     UserNumber == item.UserNumber &&
                     UserName == item.UserName
                );
        }

        public override int GetHashCode()
        {
            // Combines number and name with a fixed seed and multiplier. EqualityComparer hashes a
            // null name as 0, so two summaries with the same number and null names stay equal and
            // hash alike, as Equals requires.
            var hashCode = 1342669776;
            hashCode = hashCode * -1521134295 + UserNumber.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UserName);
            return hashCode;
        }

        public override string ToString()
        {
            return $"{nameof(UserNumber)}: {UserNumber}, {nameof(UserName)}: {UserName}";
        }
    }
}
