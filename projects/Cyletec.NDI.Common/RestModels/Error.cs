/*
 * Error payload that pairs a code with a description. Equality and hashing look only at the code
 * and ignore its case, so two errors with the same code collapse into one entry in sets or
 * dictionary keys even when their descriptions differ.
 */
using System;

namespace Cyletec.NDI.Common.RestModels
{
    public class Error : IEquatable<Error>
    {
        public string ErrorCode { get; set; }
        public string ErrorDesc { get; set; }

        public Error(string code, string desc)
        {
            ErrorCode = code;
            ErrorDesc = desc;
        }

        bool IEquatable<Error>.Equals(Error other)
        {
            // Null is never equal. Otherwise "E1" and "e1" match whatever their descriptions, and
            // two null codes also match.
            return other != null &&
                    (ReferenceEquals(this, other) ||
                        string.Equals(ErrorCode, other.ErrorCode,
                            StringComparison.OrdinalIgnoreCase));
        }

        public override bool Equals(object obj)
        {
            // Any object that is not an Error becomes null through the as-cast, so it compares
            // unequal.
            return ((IEquatable<Error>) this).Equals(obj as Error);
        }

        /// <summary>
        /// Uses a case-insensitive string hash, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ErrorCode != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(ErrorCode) : 0;
        }
    }
}
