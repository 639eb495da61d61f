using System;
using System.Text;

namespace EvsaLix.UI.Results
{
  /// <summary>
  ///   Specifies an exact numerical display format.
  ///   Allows specification of decimal places and notation as decimal or scientific
  /// </summary>
  public class ResultDisplayFormat : IEquatable<ResultDisplayFormat>
  {
    private const string INTEGER_FIXED_FORMAT = "F0";

    public ResultDisplayFormat(int decimalPlaces, ResultValueNotation notation)
    {
      DecimalPlaces = decimalPlaces;
      Notation = notation;
      FormatString = BuildFormatString();
      // Decimal notation shows integers with "F0", so no fractional digits appear. Scientific
      // notation reuses FormatString for integers, e.g. 3 places gives "n3" and "F0" for decimal,
      // or "0.000e+00" for both in scientific.
      IntegerFormatString = Notation == ResultValueNotation.Decimal ? INTEGER_FIXED_FORMAT : FormatString;
    }

    /// <summary>
    ///   Number of digits after the decimal pointer, all results reported as integers regardless of this value.
    /// </summary>
    public int DecimalPlaces { get; }

    /// <summary>
    ///   The exponential notation to use when displaying the value.
    /// </summary>
    public ResultValueNotation Notation { get; }

    /// <summary>
    ///   Returns the format string for non-integer results
    /// </summary>
    public string FormatString { get; }

    /// <summary>
    ///   Returns the format string for integer results.
    ///   This is forced to decimal notation.
    /// </summary>
    public string IntegerFormatString { get; }

    public bool Equals(ResultDisplayFormat other)
    {
      if (other == null) { return false; }

      if (ReferenceEquals(this, other)) { return true; }

      return DecimalPlaces == other.DecimalPlaces && Notation == other.Notation;
    }

    public override bool Equals(object obj)
    {
      if (obj == null) { return false; }

      if (ReferenceEquals(this, obj)) { return true; }

      if (obj.GetType() != GetType()) { return false; }

      return Equals((ResultDisplayFormat)obj);
    }

    public override int GetHashCode()
    {
      // Only DecimalPlaces and Notation go into the hash, the same fields Equals compares, so
      // equal formats hash equally.
      return (DecimalPlaces * 397) ^ (int)Notation;
    }

    public static bool operator ==(ResultDisplayFormat left, ResultDisplayFormat right)
    {
      // The static object.Equals returns true when both sides are null and false when only one is;
      // otherwise it calls Equals(object).
      return Equals(left, right);
    }

    public static bool operator !=(ResultDisplayFormat left, ResultDisplayFormat right)
    {
      return !Equals(left, right);
    }

    private string BuildFormatString()
    {
      switch (Notation)
      {
        case ResultValueNotation.Scientific:
        {
          StringBuilder result = new StringBuilder();
          result.Append("0.");
          for (int i = 0; i < DecimalPlaces; i++)
          {
            result.Append('0');
          }

          // For example, 3 decimal places builds "0.000e+00": one leading digit, three fraction
          // digits and a signed exponent of at least two digits.
          result.Append("e+00");
          return result.ToString();
        }

        default:
          // Standard "n" format adds group separators, e.g. "n2" shows 1234.5 as "1,234.50" under
          // en-US culture.
          return string.Format("n{0}", DecimalPlaces);
      }
    }
  }
}
